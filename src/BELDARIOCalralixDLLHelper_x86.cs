/*
 * Exposes four functions of a native x86 library through the IGZYCalralixDLLHelper interface. Each
 * interface method passes its arguments unchanged to a matching P/Invoke extern and returns the
 * extern's int result, if it has one. The library is loaded from the relative path
 * "dlls\PGZYluckjALLDLLx86.dll" the first time any extern is called.
 */
using System.Runtime.InteropServices;
using BELDARIO.Exam.Model;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// luckj动态链接库的调用帮助类
    /// </summary>
    public class BELDARIOCalralixDLLHelper_x86 : IGZYCalralixDLLHelper
    {
        [DllImport("dlls\\PGZYluckjALLDLLx86.dll")]
        private static extern void workpath(string path);

        /// <summary>
        /// Returns the native int result as is; no code in this class checks or translates it.
        /// </summary>
        [DllImport("dlls\\PGZYluckjALLDLLx86.dll")]
        private static extern int ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author,
           string userName, string Userpassword, string Servername, string DBName);

        [DllImport("dlls\\PGZYluckjALLDLLx86.dll")]
        private static extern int ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs,
            string OutWordPath);

        [DllImport("dlls\\PGZYluckjALLDLLx86.dll")]
        private static extern int Papertodb(string OpUserIP, string OpuserID, string wordpath, string author,
            string userName, string Userpassword, string Servername, string DBName);

        /// <summary>
        /// Explicit interface implementations let these wrappers share names with the private
        /// externs without clashing. Callers reach them only through IGZYCalralixDLLHelper.
        /// </summary>
        void IGZYCalralixDLLHelper.workpath(string path)
        {
            // Inside the class, the simple name resolves to the private static extern, not to the
            // explicit interface member, so this forwards to native code instead of recursing.
            workpath(path);
        }

        int IGZYCalralixDLLHelper.ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return ProbToDB(OpUserIP, OpuserID, wordpath, author, userName, Userpassword, Servername, DBName);
        }

        int IGZYCalralixDLLHelper.ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs, string OutWordPath)
        {
            return ProbToWord(IP, UserNamer, PassWord, DBName, ProbIDs, OutWordPath);
        }

        int IGZYCalralixDLLHelper.Papertodb(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return Papertodb(OpUserIP, OpuserID, wordpath, author, userName, Userpassword, Servername, DBName);
        }
    }
}
