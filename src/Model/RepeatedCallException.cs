using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 正在进行的操作被重复调用
    /// </summary>
    [Serializable]
    public class RepeatedCallException : Exception
    {
        public RepeatedCallException(string message)
            : base(message)
        {
        }
    }
}
