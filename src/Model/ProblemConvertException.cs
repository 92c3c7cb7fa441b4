using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// Word 试题转换为试题时格式有误
    /// </summary>
    [Serializable]
    public class ProblemConvertException : Exception
    {
        public ProblemConvertException(string message)
            : base(message)
        {
        }
    }
}
