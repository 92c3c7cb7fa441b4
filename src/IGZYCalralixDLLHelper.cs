/*
 * Declares a helper contract whose four operations take a working path, database server
 * credentials and document paths or ids and report an int result, plus a fixed-layout struct for
 * passing a name and a length to unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

namespace BELDARIO.Exam.BLL
{
    public interface IGZYCalralixDLLHelper
    {
        void workpath(string path);       
        int ProbToDB(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName);
        int ProbToWord(string IP, string UserNamer, string PassWord, string DBName, string ProbIDs, string OutWordPath);
        int Papertodb(string OpUserIP, string OpuserID, string wordpath, string author, string userName, string Userpassword, string Servername, string DBName);
    }

    [Serializable]
    internal struct FileNameAndLength
    {
        /// <summary>
        /// Name is marshaled as exactly 60 inline bytes and Length as exactly 4, giving the struct
        /// a 64-byte native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] Name;
                      
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Length;
    }
}
