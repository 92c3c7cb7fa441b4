/*
 * Implements IGZYCalralixDLLHelper on top of four native functions exported by
 * PGZYluckjALLDLLx64.dll and called through P/Invoke. Each interface method is an explicit
 * implementation that forwards its arguments to the static extern of the same name and returns its
 * result unchanged.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace BELDARIO.Exam.BLL
{
    public class BELDARIOCalralixDLLHelper_x64 : IGZYCalralixDLLHelper
    {
        /// <summary>
        /// The library is resolved on the first call to one of these functions, not when the class
        /// is created. With no CharSet given, the string arguments are marshalled as ANSI strings.
        /// </summary>
        [DllImport(@"dlls\PGZYluckjALLDLLx64.dll", EntryPoint = "workpath")]
        static extern void workpath(string path);

        [DllImport(@"dlls\PGZYluckjALLDLLx64.dll", EntryPoint = "ProbToDB")]
        static extern int ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName);

        [DllImport(@"dlls\PGZYluckjALLDLLx64.dll", EntryPoint = "ProbToWord")]
        static extern int ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs, string OutWordPath);

        [DllImport(@"dlls\PGZYluckjALLDLLx64.dll", EntryPoint = "Papertodb")]
        static extern int Papertodb(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName);

        /// <summary>
        /// Explicit implementation is needed because the static externs already use these names and
        /// signatures. Inside the body, the unqualified call binds to the static extern, not back
        /// to this method.
        /// </summary>
        void IGZYCalralixDLLHelper.workpath(string path)
        {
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
