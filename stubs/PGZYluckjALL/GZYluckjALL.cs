// Stand-in for the vendor Word/database question converter (PGZYluckjALL, a COM component): converts nothing and reports that it is not installed.
using System;
using System.IO;
using System.Text;

namespace PGZYluckjALL
{
    public class GZYluckjALLClass
    {
        private string workPath = "";

        public void WorkPath(string path)
        {
            workPath = path;
        }

        public int ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return Fail("ProbToDB");
        }

        public int ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs, string OutWordPath)
        {
            return Fail("ProbToWord");
        }

        public int Papertodb(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return Fail("Papertodb");
        }

        /// <summary>Returns non-zero; the callers then read the message from "&lt;work path&gt;\&lt;method&gt;.txt" (GB2312).</summary>
        private int Fail(string method)
        {
            try
            {
                File.WriteAllText(workPath + "\\" + method + ".txt", "试题转换组件未安装", Encoding.GetEncoding("GB2312"));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
            return 1;
        }
    }
}
