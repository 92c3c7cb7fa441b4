/*
 * Implements IGZYCalralixDLLHelper by passing every call and its arguments unchanged to a
 * GZYluckjALLClass COM object and returning that object's integer result as is.
 */
using Microsoft.Office.Interop.Word;
using PGZYluckjALL;

namespace BELDARIO.Exam.BLL
{
    public class BELDARIOCalralixDLLHelper_COM : IGZYCalralixDLLHelper
    {
        /// <summary>
        /// There is one COM instance per helper object, so the path given to workpath and the later
        /// import and export calls all reach the same instance.
        /// </summary>
        GZYluckjALLClass comTool = new GZYluckjALLClass();
        public void workpath(string path)
        {
            comTool.WorkPath(path);
        }
        public int ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return comTool.ProbToDB(OpUserIP, OpuserID, wordpath, author, userName, Userpassword, Servername, DBName);
        }

        public int ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs, string OutWordPath)
        {
            return comTool.ProbToWord(IP, UserNamer, PassWord, DBName, ProbIDs, OutWordPath);
        }

        public int Papertodb(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName)
        {
            return comTool.Papertodb(OpUserIP, OpuserID, wordpath, author, userName, Userpassword, Servername, DBName);
        }
    }
}
