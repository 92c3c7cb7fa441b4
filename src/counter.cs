namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Global value shared by the whole process; reads and writes are not synchronised.
    /// </summary>
    public static class counter
    {
        private static int _i;

        public static int i
        {
            get { return _i; }
            set { _i = value; }
        }
    }
}
