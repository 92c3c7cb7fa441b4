using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 可空分数的排序比较，null 小于任何分数
    /// </summary>
    public class NullableDoubleComparer : IComparer<double?>
    {
        public int Compare(double? x, double? y)
        {
            return Nullable.Compare(x, y);
        }
    }
}
