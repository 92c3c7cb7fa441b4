using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按 Id 判断两张答卷是否相同
    /// </summary>
    public class SheetEqualityComparer : IEqualityComparer<AnswerSheet>
    {
        public bool Equals(AnswerSheet x, AnswerSheet y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(AnswerSheet obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
