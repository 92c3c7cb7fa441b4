using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 专家当前仲裁的答题详情
    /// </summary>
    [Serializable]
    public class ProficientJudingASD
    {
        public int? AmbiguousDetailsID { get; set; }
        public int? ASDID { get; set; }
        public int? ExamID { get; set; }
        public bool? GotOnLast { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        public int? UserID { get; set; }
    }
}
