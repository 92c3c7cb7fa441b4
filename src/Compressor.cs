/*
 * Wraps the SevenZip library to extract archives, pack files or whole directories into archives,
 * and LZMA2-compress a byte array in memory. The static constructor points the library at the
 * native 7-Zip DLL that matches the process bitness. C# runs it before any member of the class is
 * used, so every method below starts with that path set. Each call builds its own extractor or
 * compressor, so the only state shared between calls is the library path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SevenZip;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 7Zip 压缩库类
    /// http://www.7-zip.org/
    /// </summary>
    public static class Compressor
    {
        // 压缩库路径
        private static string libPath;

        /// <summary>
        /// 静态构造函数，设置 7-Zip DLL 的路径
        /// </summary>
        static Compressor()
        {
            // libPath is kept in a field so that ExtractFile can quote it in its error message.
            libPath = SystemBiz.GetBinPath();

            // A 64-bit process can only load a 64-bit native DLL, so the X64 build is chosen
            // there. The early return keeps the 32-bit line from overwriting that choice.
            if (Environment.Is64BitProcess)//64位版本
            {
                SevenZipExtractor.SetLibraryPath(libPath + "dlls/7z(X64).dll");
                return;
            }

            SevenZipExtractor.SetLibraryPath(libPath + "dlls/7z.dll");
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param Name="filePath">Name:压缩文件路径</param>
        /// <param Name="extractDirectory">Name:解压存储目录</param>
        public static void ExtractFile(string filePath, string extractDirectory)
        {
            try
            {
                // The target directory and any missing parent directories are created first, so
                // extraction into a new location works.
                if (!Directory.Exists(extractDirectory)) 
                { 
                    Directory.CreateDirectory(extractDirectory); 
                }

                // The using block disposes the extractor, releasing the archive file, even when
                // extraction throws.
                using (SevenZipExtractor extractor = new SevenZipExtractor(filePath))
                {
                    extractor.ExtractArchive(extractDirectory);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether opening the archive or writing files, is rethrown as an
                // ApplicationException. Its message is the 7z.dll path on one line and the
                // original message on the next; the original exception itself is not attached.
                throw new ApplicationException(libPath + "dlls/7z.dll" + Environment.NewLine + ex.Message);
            }
        }

        #region 压缩

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param Name="archiveName">Name:已压缩文件名,如.rar格式</param>
        /// <param Name="sourceFileName">Name:源文件名</param>
        /// <param Name="compressionLevel">Name:压缩比例</param>
        public static void CompressFile(string archiveName, string sourceFileName, CompressionLevel compressionLevel = CompressionLevel.Normal, OutArchiveFormat format = OutArchiveFormat.SevenZip)
        {
            SevenZipCompressor compressor = new SevenZipCompressor();
            // LZMA2 is set explicitly here and in Compress, while CompressFiles and
            // CompressDirectory leave the method to the library default.
            compressor.CompressionMethod = CompressionMethod.Lzma2;
            compressor.CompressionLevel = compressionLevel;
            compressor.ArchiveFormat = format;
            // Forward slashes become backslashes, and the single file is wrapped in an array
            // because the library call takes a list.
            string[] files = { sourceFileName.Replace("/", "\\") };
            compressor.CompressFiles(archiveName, files);
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param Name="archiveName">Name:已压缩文件名,如.rar格式</param>
        /// <param Name="fileNames">Name:源文件名</param>
        /// <param Name="compressionLevel">Name:压缩比率</param>
        /// <param Name="format">Name:压缩文件格式</param>
        public static void CompressFiles(string archiveName, IEnumerable<string> fileNames, IEnumerable<string> directoryNames = null, OutArchiveFormat format = OutArchiveFormat.SevenZip)
        {
            SevenZipCompressor compressor = new SevenZipCompressor();
            compressor.ArchiveFormat = format;

            // Explicit file names come first, followed by every file found under each directory by
            // a recursive search.
            List<string> list = new List<string>(fileNames);
            if (directoryNames != null)
            {
                foreach (string directoryName in directoryNames)
                {
                    // A directory that does not exist is skipped without error. A file given both
                    // directly and inside a listed directory is added twice.
                    if (Directory.Exists(directoryName))
                    {
                        string[] directoryFileNames = Directory.GetFiles(directoryName, "*.*", SearchOption.AllDirectories);
                        list.AddRange(directoryFileNames);
                    }
                }
            }

            // Separators are normalised after the expansion, so explicit and discovered paths are
            // treated the same.
            list = list.ConvertAll(fileName => fileName.Replace("/", "\\"));

            compressor.CompressFiles(archiveName, list.ToArray());
        }

        /// <summary>
        /// 压缩数据
        /// </summary>
        /// <param Name="data"></param>
        /// <param Name="compressLevel">Name:压缩比率</param>
        /// <returns></returns>
        public static byte[] Compress(byte[] data, CompressionLevel compressLevel = CompressionLevel.Normal)
        {
            SevenZipCompressor lzma = new SevenZipCompressor();
            lzma.CompressionMethod = CompressionMethod.Lzma2;
            lzma.CompressionLevel = compressLevel;
            MemoryStream inStream = new MemoryStream(data);
            MemoryStream outStream = new MemoryStream();
            lzma.CompressStream(inStream, outStream);
            // ToArray copies the whole compressed output, whatever the stream position is after
            // compression.
            return outStream.ToArray();
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param Name="directory">待压缩的文件或文件夹路径</param>
        /// <param Name="archiveName">已压缩文件名,如.rar格式</param>
        /// <param Name="format">压缩文件格式</param>
        /// <param Name="compressionLevel">压缩比率</param>
        public static void CompressDirectory(string directory, string archiveName, OutArchiveFormat format = OutArchiveFormat.SevenZip, CompressionLevel compressionLevel = CompressionLevel.Normal, Progress progress = null)
        {
            SevenZipCompressor sevenZipCompressor = new SevenZipCompressor();
            sevenZipCompressor.ArchiveFormat = format;
            sevenZipCompressor.CompressionLevel = compressionLevel;
            // Progress is optional. When it is given, its PercentDone is overwritten with the
            // event's value each time the library starts a new file, so a reader sees it change
            // once per file.
            if (progress != null)
            {
                sevenZipCompressor.FileCompressionStarted += new EventHandler<FileNameEventArgs>((s, e) => { progress.PercentDone = e.PercentDone; });
            }

            sevenZipCompressor.CompressDirectory(directory, archiveName);
        }

        /// <summary>
        /// 进度类
        /// </summary>
        public class Progress
        {
            /// <summary>
            /// 进度
            /// </summary>
            public byte PercentDone { get; set; }
        }

        #endregion
    }
}
