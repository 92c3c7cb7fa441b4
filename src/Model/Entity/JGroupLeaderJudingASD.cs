using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组长当前仲裁的答题详情
    /// </summary>
    [Serializable]
    public class JGroupLeaderJudingASD
    {
        public int? AmbiguousDetailsID { get; set; }
        public int? ASDID { get; set; }
        public int? ExamID { get; set; }
        public bool? GotOnLast { get; set; }
        public bool? IamArbiter { get; set; }
        public int? JGroupID { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        public int? UserID { get; set; }
    }
}
