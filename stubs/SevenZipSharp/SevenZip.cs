// Replacement of SevenZipSharp (outside code): the members this project calls, on System.IO.Compression (archives are written as zip whatever the format).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZipLevel = System.IO.Compression.CompressionLevel;

namespace SevenZip
{
    public enum OutArchiveFormat { SevenZip, Zip }

    public enum CompressionLevel { Normal, High }

    public enum CompressionMethod { Lzma2 }

    public class FileNameEventArgs : EventArgs
    {
        public byte PercentDone { get; internal set; }
    }

    public class SevenZipCompressor
    {
        public OutArchiveFormat ArchiveFormat { get; set; }
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;
        public CompressionMethod CompressionMethod { get; set; }

        /// <summary>Raised before each file goes into the archive.</summary>
        public event EventHandler<FileNameEventArgs> FileCompressionStarted;

        /// <summary>Entries are named relative to the deepest folder that holds all the files.</summary>
        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            var files = fileFullNames.Select(Native).Select(Path.GetFullPath).ToList();
            string root = files.Count == 0 ? "" : Path.GetDirectoryName(files[0]);
            while (root.Length > 0 && !files.All(f => f.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)))
            {
                root = Path.GetDirectoryName(root) ?? "";
            }
            Write(archiveName, root, files);
        }

        /// <summary>All files under the folder, recursively, named relative to it.</summary>
        public void CompressDirectory(string directory, string archiveName)
        {
            string root = Path.GetFullPath(Native(directory));
            Write(archiveName, root, Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList());
        }

        /// <summary>Writes an archive holding the input stream as its one entry.</summary>
        public void CompressStream(Stream inStream, Stream outStream)
        {
            using (var zip = new ZipArchive(outStream, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry("data", ZipLevel.Optimal).Open())
            {
                inStream.CopyTo(entry);
            }
        }

        public static byte[] CompressBytes(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, ZipLevel.Optimal, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        private void Write(string archiveName, string root, List<string> files)
        {
            string prefix = root.Length == 0 ? "" : root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var zip = new ZipArchive(new FileStream(Native(archiveName), FileMode.Create), ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Count; i++)
                {
                    FileCompressionStarted?.Invoke(this, new FileNameEventArgs { PercentDone = (byte)(i * 100 / files.Count) });
                    string name = files[i].Substring(prefix.Length).Replace(Path.DirectorySeparatorChar, '/');
                    zip.CreateEntryFromFile(files[i], name, ZipLevel.Optimal);
                }
            }
        }

        /// <summary>Callers build Windows paths ("a\b.txt"); on other systems the backslash is turned into the separator.</summary>
        internal static string Native(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly string archiveFullName;

        public SevenZipExtractor(string archiveFullName)
        {
            this.archiveFullName = SevenZipCompressor.Native(archiveFullName);
        }

        /// <summary>No native 7z library is loaded, so the path is not used.</summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }

        /// <summary>Extracts every entry, overwriting files of the same name.</summary>
        public void ExtractArchive(string directory)
        {
            string root = Path.GetFullPath(SevenZipCompressor.Native(directory)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var zip = ZipFile.OpenRead(archiveFullName))
            {
                foreach (var entry in zip.Entries)
                {
                    string target = Path.GetFullPath(root + entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                    if (!target.StartsWith(root))
                    {
                        throw new IOException("Entry outside the target folder: " + entry.FullName);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }

        /// <summary>The archive is opened only while extracting, so nothing stays open.</summary>
        public void Dispose()
        {
        }

        public static byte[] ExtractBytes(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
