using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按 Id 判断两个班级是否相同
    /// </summary>
    public class ClassEqualityComparer : IEqualityComparer<Classe>
    {
        public bool Equals(Classe x, Classe y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(Classe obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
