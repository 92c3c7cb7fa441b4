using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 没有操作权限
    /// </summary>
    [Serializable]
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException(string message)
            : base(message)
        {
        }
    }
}
