using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 答题明细及所属答题卡、考试（视图）
    /// </summary>
    [Serializable]
    public class AnswerSheetDetailWithSheetAndExamInfo
    {
        public int? Id { get; set; }
        public int? SheetId { get; set; }
        public int? ExamID { get; set; }
        public int? ProbId { get; set; }
        public int? Judger { get; set; }
        public double? Score { get; set; }
        public Enum_JudgeState? DetailJudgeState { get; set; }
    }
}
