/*
 * Two static helpers: one reads a whole text file into a string, the other writes a string to a
 * file, either overwriting it or appending to it.
 */
using System.IO;
using System.Text;

namespace BELDARIO.Exam.BLL
{
    public static class FileOperation
    {
        /// <summary>
        /// 读取文本文件内容
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encoding">文本编码类型,默认为本机的默认编码类型</param>
        /// <returns></returns>
        public static string ReadFromFile(string filePath, Encoding encoding = null)
        {
            if (encoding == null)
            {
                // A null encoding falls back to the platform's Encoding.Default.
                encoding = Encoding.Default;
            }
            // A missing file raises FileNotFoundException with the path, before any reader is
            // opened.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("未找到文件" + filePath);
            }
            using (StreamReader reader = new StreamReader(filePath, encoding))
            {
                string result = reader.ReadToEnd();
                reader.Close();
                return result;
            }
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="content">文件内容</param>
        /// <param name="append">是否追加</param>
        public static void WriteToFile(string filePath, string content, bool append = false)
        {
            // With append false the file is overwritten; this StreamWriter constructor writes
            // UTF-8 by default.
            using (StreamWriter writer = new StreamWriter(filePath, append))
            {
                writer.Write(content);
                writer.Flush();
                writer.Close();
            }
        }
    }

}
