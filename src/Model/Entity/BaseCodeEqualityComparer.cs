using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按 Id 判断两条基础代码是否相同
    /// </summary>
    public class BaseCodeEqualityComparer : IEqualityComparer<BaseCode>
    {
        public bool Equals(BaseCode x, BaseCode y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(BaseCode obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
