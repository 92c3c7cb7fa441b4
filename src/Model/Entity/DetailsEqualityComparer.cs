using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按 Id 判断两条答题明细是否相同
    /// </summary>
    public class DetailsEqualityComparer : IEqualityComparer<AnswerSheetDetail>
    {
        public bool Equals(AnswerSheetDetail x, AnswerSheetDetail y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(AnswerSheetDetail obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
