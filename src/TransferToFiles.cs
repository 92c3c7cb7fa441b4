/*
 * Packs an HTML document and its attachments into one byte package, and unpacks such packages into
 * files under a working directory. A package is a four-byte header followed by records, each with
 * a 64-byte header (60 NUL-padded name bytes in Encoding.Default, then a 4-byte length stored low
 * byte first) and then that many content bytes. ToBinary and ToBinaryFromFile build packages. The
 * ToHtmlFiles overloads write packages through WriteEncodedDataToFile and raw attachment bytes
 * through WriteNormalDataToFile. Every target path goes through GetPathInsideBaseDir, which
 * resolves names against htmlTmpFileDir, the only state, set by the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BELDARIO.Exam.BLL
{
    public class TransferToFiles
    {
        /// <summary>
        /// Root directory for all output. It stays null with the parameterless constructor; the
        /// writers then skip WriteFile, but they still resolve paths and may create folders.
        /// </summary>
        private string htmlTmpFileDir;

        /// <summary>
        /// 字节流转换成结构体
        /// </summary>
        /// <param name="bytes">字节流</param>
        /// <param name="type">结构体类型</param>
        /// <returns>转换后的结构体</returns>
        private object BytesToStruct(byte[] bytes, int index, Type type)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(type);
            //字节长度小于结构体的大小
            if (size > bytes.Length)
            {//返回空
                return null;
            }
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷贝到分配好的内存空间
            Marshal.Copy(bytes, index, structPtr, size);
            //将内存空间转换为目标结构体
            object obj = Marshal.PtrToStructure(structPtr, type);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回结构体
            return obj;
        }
        /// <summary>
        /// 将二进制转换为长度
        /// 默认高位在前
        /// </summary>
        /// <param name="length">长度的二进制</param>
        /// <returns>长度</returns>
        private int GetLength(byte[] length)
        {
            // Each byte becomes exactly two hex digits and the string is parsed as base 16, high
            // byte first: bytes 00 00 01 2C give "0000012c", which is 300.
            string strF = "";
            string strZero;
            foreach (byte bf in length)
            {
                strZero = bf.ToString("x");
                // Padding keeps a byte such as 0x0A from shrinking to one digit, which would shift
                // every later digit.
                strF += strZero.Length == 2 ? strZero : "0" + strZero;
            }
            return Convert.ToInt32(strF, 16);
        }

        /// <summary>
        /// Inverse of GetLength: formats the int as eight hex digits and splits them into four
        /// bytes, high byte first, so 300 becomes "0000012c" and then 00 00 01 2C.
        /// </summary>
        private byte[] SetLength(int length)
        {
            string strL = length.ToString("x");
            while (strL.Length < 8)
            {
                strL = "0" + strL;
            }
            int temp;
            List<byte> list = new List<byte>();
            for (int i = 0; i < strL.Length; i += 2)
            {
                temp = Convert.ToInt32(strL[i].ToString() + strL[i + 1].ToString(), 16);
                list.Add(Convert.ToByte(temp));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="buff">字节流</param>
        /// <param name="index">起始位置</param>
        /// <param name="count">长度</param>
        /// <param name="persist">是否持久化</param>
        private void WriteFile(string fileName, byte[] buff, int index, int count, bool persist)
        {

            BinaryWriter writer = null;
            try
            {
                // Without persist, an existing file is left untouched and the call returns; with
                // persist, the file is rewritten.
                if (!persist && File.Exists(fileName))
                {
                    return;
                }

                // Create truncates an existing file, so no old tail bytes remain after a rewrite.
                writer = new BinaryWriter(new FileStream(fileName, FileMode.Create));
                writer.Write(buff, index, count);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (writer != null)
                {
                    // Closing the writer also closes the FileStream it wraps, so the file is
                    // released even when Write throws.
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// 取得临时文件夹下的完整路径，路径不得超出临时文件夹
        /// </summary>
        /// <param name="relativeName">相对临时文件夹的文件名</param>
        /// <returns>完整路径</returns>
        private string GetPathInsideBaseDir(string relativeName)
        {
            // Both paths get a trailing separator before they are normalised, so a sibling such as
            // C:\tmp2 cannot pass the prefix test for C:\tmp.
            string baseDir = Path.GetFullPath(htmlTmpFileDir + "\\");
            string fullPath = Path.GetFullPath(htmlTmpFileDir + "\\" + relativeName);
            // GetFullPath resolves ".." segments before this case-insensitive prefix check: with
            // base C:\tmp, the name "..\x.html" resolves to C:\x.html and is rejected.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("文件名超出临时文件夹: " + relativeName);
            }
            return fullPath;
        }

        /// <summary>
        /// 倒置字节流
        /// </summary>
        /// <param name="bytes">字节流数组</param>
        private void Reverse(byte[] bytes)
        {
            // Reverses in place through a copy, so callers see the change in the array they
            // passed; it flips the 4-byte length between stream order and GetLength/SetLength
            // order.
            if (bytes.Length == 0)
            {
                return;
            }
            byte[] temp = new byte[bytes.Length];
            //拷贝原数组的内容
            bytes.CopyTo(temp, 0);
            //遍历数组
            for (int i = 0, j = bytes.Length - 1; i < bytes.Length; i++, j--)
            {
                bytes[i] = temp[j];
            }
        }
        public TransferToFiles(string fileDirectoryPath)
        {
            htmlTmpFileDir = fileDirectoryPath;
        }
        /// <summary>
        /// Leaves htmlTmpFileDir null; ToBinary, ToBinaryFromFile and GetFileBytes do not depend on
        /// it.
        /// </summary>
        public TransferToFiles()
        {
        }
        /// <summary>
        /// 将流写入文件
        /// </summary>
        /// <param name="htmlbuff">html所需字节流</param>
        /// <param name="attachBuff">附件所需字节流</param>
        /// <param name="proDetail">评卷缴费字节流</param>
        /// <param name="judgeStandard">html中带图片返回类型</param>
        /// <param name="attachFileName">附件名称</param>
        /// <param name="persist">是否需要持久化保存（是否需要覆盖文件）</param>
        public string ToHtmlFiles(byte[] htmlbuff, byte[] attachBuff, byte[] judgeStandard, byte[] proDetail, ref string attachFileName, out string proDetailFileName, out string judgeStandardFileName, bool persist = false)
        {
            string htmlFile = null;
            // The out names stay null for any buffer that is not supplied.
            judgeStandardFileName = proDetailFileName = null;
            if (htmlbuff != null)
            {
                htmlFile = WriteEncodedDataToFile(htmlbuff, persist);
            }
           
            // The attachment folder is the HTML file name up to its first '.', plus ".files", so
            // "2014_X.html" gives "2014_X.files"; attachFileName comes back as that relative path.
            if (attachBuff != null)
            {
                //参数1：需要写入文件流 参数2：该文件放入的文件夹  参数3：写到文件中的文件名   参数4：是否去重 
                attachFileName = WriteNormalDataToFile(attachBuff, htmlFile.Split('.')[0] + ".files", attachFileName, persist);//附件的字节流
            }
            if (proDetail != null)
            {
                proDetailFileName = WriteEncodedDataToFile(proDetail, persist);//评卷缴费进度的字节流
            }
            if (judgeStandard != null)
            {
                // judgeStandard is unpacked with onlyOneFile, so its single record takes every
                // byte after its header whatever length is stored.
                judgeStandardFileName = WriteEncodedDataToFile(judgeStandard, persist, true);
            }
            return htmlFile;
        }
        /// <summary>
        /// Unpacks only the HTML package and returns the name of its first record, or null when
        /// htmlbuff is null.
        /// </summary>
        public string ToHtmlFiles(byte[] htmlbuff, bool persist = false)
        {
            string htmlFile = null;
            if (htmlbuff != null)
            {
                htmlFile = WriteEncodedDataToFile(htmlbuff, persist);
            }
            return htmlFile;
        }

        /// <summary>
        /// Writes one attachment into parentDirName and reports its relative path through
        /// attachFileName; the return value is always null.
        /// </summary>
        public string ToHtmlFiles(byte[] attachBuff, string parentDirName, ref string attachFileName, ref string fullattachname, bool persist = false)
        {
            if (attachBuff != null)
            {
                attachFileName = WriteNormalDataToFile(attachBuff, parentDirName, attachFileName, persist);
            }
            return null;
        }

        /// <summary>
        /// 附件和html文件写入指定文件夹
        /// </summary>
        /// <param name="attachBuff">需要写入文件流</param>
        /// <param name="parentDirName">写入的文件夹</param>
        /// <param name="attachFileName">写入的附件名</param>
        /// <param name="persist">文件去重</param>
        /// <returns>附件名称</returns>
        private string WriteNormalDataToFile(byte[] attachBuff, string parentDirName, string attachFileName, bool persist)
        {
            //去除保存文件名中的多级地址 C:\a\b\a.png ---a.png
            string[] arrayname = ("\\" + attachFileName).Split('\\');
            // Only backslashes act as separators here; a forward slash stays in the name, and
            // GetPathInsideBaseDir still keeps the result under the root.
            attachFileName = arrayname[arrayname.Length - 1];

            if (!parentDirName.IsNullOrEmpty())
            {
                attachFileName = parentDirName + "\\" + attachFileName;//2014_XXX.files\xxx.png
            }

            // The name is resolved and checked before any folder is created, so a rejected name
            // creates nothing.
            FileInfo fileInfo = new FileInfo(GetPathInsideBaseDir(attachFileName));
            if (!Directory.Exists(fileInfo.DirectoryName))//判断临时文件夹是否存在
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            if (htmlTmpFileDir != null)
            {
                WriteFile(fileInfo.FullName, attachBuff, 0, attachBuff.Length, persist);
            }


            // Returns the relative name (folder plus file), not the resolved full path.
            return attachFileName;
        }

        /// <summary>
        /// 将html正文转换为文件
        /// </summary>
        /// <param name="buff">字节流</param>
        /// <param name="persist">文件去重</param>
        /// <param name="onlyOneFile">判断是否只有一个文件(带图片返回类型使用)</param>
        /// <returns>html正文文件名称</returns>
        private string WriteEncodedDataToFile(byte[] buff, bool persist, bool onlyOneFile = false)
        {
            //初始化解析方法需要
            int index = 4;
            int endPos = 0;//解析到的位置
            int length = 0;//文件的大小
            string fileName;//文件名
            string folderPath;//文件夹地址
            string htmlFileName = "";
            FileNameAndLength info;//文件信息
            bool firstWrite = true;
            // A null buffer leaves endPos at 0, so the loop never runs and the empty string is
            // returned.
            if (buff != null)
            {
                endPos = buff.Length;
            }
            #region 反解析每一个文件
            // Parsing starts after the four header bytes that ToBinary writes; their content is
            // not checked.
            index = 4;//初始化位置
            while (index < endPos)//判断条件当前位置小于文件总长度 结束解析
            {
                //解析每一个文件
                //得到结构体信息
                info = (FileNameAndLength)BytesToStruct(buff, index, typeof(FileNameAndLength));
                // Skips the 64-byte record header: 60 name bytes plus 4 length bytes.
                index += 64;//跳过
                // Stored 2C 01 00 00 becomes 00 00 01 2C, the high-byte-first order GetLength
                // reads as 300.
                this.Reverse(info.Length);//因为原来是倒着取的
                // In single-file mode the record runs to the end of the buffer instead of using
                // the stored length.
                if (onlyOneFile)
                {
                    length = endPos - index;
                }
                else
                {
                    length = GetLength(info.Length);
                }
                //去除空格
                fileName = Encoding.Default.GetString(info.Name).Replace("\0", "").Trim();
                // Only the first record names the HTML file; its name is returned and decides the
                // companion folder.
                if (firstWrite)
                {
                    htmlFileName = fileName;//获得html文件名称
                    #region 创建临时文件夹
                    FileInfo fi = new FileInfo(GetPathInsideBaseDir(htmlFileName));
                    // Drops the last four characters: "a.html" gives "a." and "a.htm" gives "a",
                    // which gets a '.' added, so both lead to "a.files".
                    string temppath = fi.Name.Remove(fi.Name.Length - 4);//xxx.html
                    if (!temppath.EndsWith("."))
                    {
                        temppath += ".";
                    }
                    folderPath = temppath + "files";//xxx.files
                    // A separator is added only when DirectoryName lacks one, as a drive root such
                    // as C:\ already has one.
                    var directoryName = fi.DirectoryName.EndsWith("\\") ? fi.DirectoryName : fi.DirectoryName + "\\";

                    if (!Directory.Exists(directoryName + folderPath))//判断临时文件夹是否存在
                    {
                        Directory.CreateDirectory(directoryName + folderPath);//创建临时文件夹
                    }
                    firstWrite = false; ///临时文件夹结束
                    #endregion
                }

                if (htmlTmpFileDir != null)
                {
                    // Every record, the first included, is written under its own stored name;
                    // attachment names built by ToBinary point into the .files folder.
                    WriteFile(GetPathInsideBaseDir(fileName), buff, index, length, persist);//将文件写入文件中
                }

                // Advancing by the record length lands on the next 64-byte header; the loop ends
                // once index reaches the buffer end.
                index += length;//放到下一个文件的位置
            }
            #endregion
            return htmlFileName;
        }


        /// <summary>
        /// Names longer than 60 bytes are cut to 60 bytes, since the reader always assumes a
        /// 64-byte record.
        /// </summary>
        public byte[] ToBinary(string text, string    textFileName, FileInfo[] files)
        {
            List<byte> list = new List<byte>();
            list.AddRange(Encoding.Default.GetBytes("GZYP"));

            FileNameAndLength fileinfo;
            byte[] textArray = Encoding.Default.GetBytes(text);

            //处理html文件
            fileinfo = new FileNameAndLength();
            // The HTML record must come first, because the reader treats the first record as the
            // HTML file and names the folder from it.
            fileinfo.Name = GetNameBytes(textFileName);
            // The length is the encoded byte count, not the character count, which matches how
            // many bytes the reader slices.
            fileinfo.Length = SetLength(textArray.Length);
            // Stored low byte first; WriteEncodedDataToFile reverses it back before GetLength.
            Reverse(fileinfo.Length);
            list.AddRange(fileinfo.Name);
            list.AddRange(fileinfo.Length);
            list.AddRange(textArray);

            //处理其他附件
            if (files != null)
            {
                // fileinfo is reused, and both of its fields are reassigned before each record is
                // appended.
                foreach (FileInfo f in files)
                {
                    // Attachment names use a forward slash, which GetFullPath treats as a
                    // separator on Windows when unpacking, so the files land in the .files folder.
                    fileinfo.Name = GetNameBytes(textFileName.Split('.')[0] + ".files/" + f.Name);
                    fileinfo.Length = SetLength((int)f.Length);
                    Reverse(fileinfo.Length);
                    list.AddRange(fileinfo.Name);
                    list.AddRange(fileinfo.Length);
                    list.AddRange(GetFileBytes(f.FullName));
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Same layout as ToBinary, but the HTML text is read from htmlFileName first; textFileName
        /// is only the name stored in the package.
        /// </summary>
        public byte[] ToBinaryFromFile(string htmlFileName, string textFileName, FileInfo[] files)
        {
            List<byte> list = new List<byte>();
            list.AddRange(Encoding.Default.GetBytes("GZYP"));//解析出错  是因为html中存在 "GZYP"，但是这种情况基本不存在

            FileNameAndLength fileinfo;
            string textStr = FileOperation.ReadFromFile(htmlFileName);
            byte[] textArray = Encoding.Default.GetBytes(textStr);


            //处理html文件
            fileinfo = new FileNameAndLength();
            fileinfo.Name = GetNameBytes(textFileName);
            fileinfo.Length = SetLength(textArray.Length);
            Reverse(fileinfo.Length);
            list.AddRange(fileinfo.Name);
            list.AddRange(fileinfo.Length);
            list.AddRange(textArray);

            //处理其他附件
            if (files != null)
            {
                foreach (FileInfo f in files)
                {
                    fileinfo.Name = GetNameBytes(textFileName.Split('.')[0] + ".files/" + f.Name);
                    fileinfo.Length = SetLength((int)f.Length);
                    Reverse(fileinfo.Length);
                    list.AddRange(fileinfo.Name);
                    list.AddRange(fileinfo.Length);
                    list.AddRange(GetFileBytes(f.FullName));
                }
            }
            return list.ToArray();
        }

        private byte[] GetNameBytes(string name)
        {
            // Zero-filled, so a shorter name is NUL-padded, and the reader removes that padding
            // before trimming.
            byte[] nameBytes = new byte[60];
            byte[] raw = Encoding.Default.GetBytes(name);
            Array.Copy(raw, nameBytes, Math.Min(raw.Length, 60));
            return nameBytes;
        }

        public byte[] GetFileBytes(string filePath)
        {
            byte[] buff;
            // FileMode.Open throws when the file does not exist; the buffer is sized to the whole
            // file and filled by one Read call.
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                buff = new byte[fs.Length];//实例化缓存的字节流
                fs.Read(buff, 0, buff.Length);//读取了文件
            }
            return buff;
        }
    }
}
