using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 按方案组卷失败
    /// </summary>
    [Serializable]
    public class PaperGeneratingException : Exception
    {
        public PaperGeneratingException(string message)
            : base(message)
        {
        }
    }
}
