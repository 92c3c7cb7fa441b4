using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 用委托判断相等的比较器（用于 Distinct 等）
    /// </summary>
    public class Compare<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> equals;

        public Compare(Func<T, T, bool> equals)
        {
            this.equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return equals(x, y);
        }

        /// <summary>
        /// 委托无法给出散列值，统一返回 0，相等与否全由委托决定
        /// </summary>
        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
