/*
 * Queries a hardware token through ET99ExJClass. CheckDog only reports whether the token was
 * found, while RetrieveVersionType also reads the token's verinf value and maps its last character
 * to a SystemInfo version type. Every exception from the token calls is swallowed, so callers see
 * only the returned Enum_Result.
 */
using ET99EX_BELDARIO;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace BELDARIO.Exam.BLL
{
    public static class BeldarioEt99Ex
    {
        /// <summary>
        /// Only NoneConnect and OK are produced in this class; default(Enum_Result) is 0, which
        /// matches no member and is what RetrieveVersionType returns on failure.
        /// </summary>
        public enum Enum_Result
        {
            NoneConnect = 1,
            DataError = 2,
            NoneIdentityVersionType = 3,
            OK = 4,
        }
        public static Enum_Result CheckDog()
        {
            bool flag = false;
            // Any failure while creating or querying the token leaves flag false, so it becomes
            // NoneConnect instead of propagating.
            try
            {
                var PGZYluck = new ET99ExJClass();
                flag = PGZYluck.FindToKen("<ET99EX_PID>", "10000", "<ET99EX_KEY>");
            }
            catch (COMException)
            { }
            catch (InvalidCastException)
            { }
            catch (Exception)
            { }
            if (flag == false)
                return Enum_Result.NoneConnect;

            return Enum_Result.OK;
        }

        public static Enum_Result RetrieveVersionType(out SystemInfo.VersionType versionType)
        {
            // Stays 0 unless a non-empty verinf other than "0" is read, so callers must compare
            // against OK rather than test for a failure member.
            Enum_Result result = default(Enum_Result);
            versionType = default(SystemInfo.VersionType);
            try
            {
                ET99ExJClass ej99 = new ET99ExJClass();
                // The FindToKen result is ignored here; success is judged only from verinf below.
                ej99.FindToKen("<ET99EX_PID>", "10000", "<ET99EX_KEY>");
                string verInf = Convert.ToString(ej99.verinf);
                if (verInf != null && verInf != "0" && verInf != "")
                {
                    // Only the last character decides: "21" gives Center and "10" gives School,
                    // while any other ending keeps the default version type but still returns OK.
                    if (verInf.EndsWith("1"))
                    {
                        versionType = SystemInfo.VersionType.Center;
                    }
                    else if (verInf.EndsWith("0"))
                    {
                        versionType = SystemInfo.VersionType.School;
                    }
                    result = Enum_Result.OK;
                }
            }
            catch (Exception)
            { }
            return result;
        }
    }
}
