using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 一次评分记录（表 JudgeDetails）
    /// </summary>
    [Serializable]
    public class JudgeDetail
    {
        public int? Id { get; set; }
        public int? AnswerSheetDetailID { get; set; }
        public int? AnswerSheetID { get; set; }
        public bool? Disposed { get; set; }
        public int? ExamID { get; set; }
        public double? FinalScore { get; set; }
        public int? JGroupID { get; set; }
        public Enum_JudgeMode? JudgeMode { get; set; }
        public int? Judger { get; set; }
        public DateTime? JudgeTime { get; set; }
        public Enum_JudgeTimes? JudgeTimes { get; set; }
        public int? KpID { get; set; }
        public int? ProbID { get; set; }
        public double? Score { get; set; }
        public DateTime? StartTime { get; set; }
    }
}
