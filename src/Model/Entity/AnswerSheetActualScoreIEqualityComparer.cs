using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按实际得分（客观分与主观分之和）判断两份答题卡的成绩是否相同
    /// </summary>
    public class AnswerSheetActualScoreIEqualityComparer : IEqualityComparer<AnswerSheet>
    {
        public bool Equals(AnswerSheet x, AnswerSheet y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return ActualScore(x) == ActualScore(y);
        }

        public int GetHashCode(AnswerSheet obj)
        {
            return ActualScore(obj).GetHashCode();
        }

        private static double ActualScore(AnswerSheet sheet)
        {
            return sheet.ObjectiveScore.GetValueOrDefault() + sheet.SubjectiveScore.GetValueOrDefault();
        }
    }
}
