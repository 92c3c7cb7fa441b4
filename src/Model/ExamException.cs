using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 考试过程中的业务异常（如考试已结束、不允许进入）
    /// </summary>
    [Serializable]
    public class ExamException : Exception
    {
        public ExamException(string message)
            : base(message)
        {
        }
    }
}
