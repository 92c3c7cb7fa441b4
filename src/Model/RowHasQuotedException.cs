using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 数据已被引用，不能删除
    /// </summary>
    [Serializable]
    public class RowHasQuotedException : Exception
    {
        public RowHasQuotedException(string message)
            : base(message)
        {
        }
    }
}
