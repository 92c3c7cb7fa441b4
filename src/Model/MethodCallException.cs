using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 当前版本或模式下不允许调用该方法
    /// </summary>
    [Serializable]
    public class MethodCallException : Exception
    {
        public MethodCallException(string message)
            : base(message)
        {
        }
    }
}
