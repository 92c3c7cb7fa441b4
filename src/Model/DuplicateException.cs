using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 数据重复（同名、同指纹等）
    /// </summary>
    [Serializable]
    public class DuplicateException : Exception
    {
        public DuplicateException(string message)
            : base(message)
        {
        }
    }
}
