/*
 * Holds two process-wide path strings as static properties, set and read elsewhere.
 */
namespace BELDARIO.Exam.BLL
{
    public static class GlobleVariable
    {
        public static string TempPath
        {
            get;
            set;
        }

        public static string RootPath
        {
            get;
            set;
        }
    }
}
