using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷老师当前评阅的答题详情
    /// </summary>
    [Serializable]
    public class JGroupMemberJudingASD
    {
        public int ASDID { get; set; }
        public int? CurrentJudgeTimesOnJudging { get; set; }
        public int? ExamID { get; set; }
        public bool? GotOnLast { get; set; }
        public int? JGroupID { get; set; }
        public int? JudgeDetailID { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        public int? TotalTimesOfJudgeOnRound1 { get; set; }
        public int? UserID { get; set; }
    }
}
