using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 数据库备份失败
    /// </summary>
    [Serializable]
    public class BackUpException : Exception
    {
        public BackUpException(string message)
            : base(message)
        {
        }
    }
}
