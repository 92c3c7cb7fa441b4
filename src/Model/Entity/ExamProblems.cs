using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试试题
    /// </summary>
    [Serializable]
    public class ExamProblems
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? PaperId { get; set; }
        public int? ProblemId { get; set; }
        public int? KpId { get; set; }
        public int? InnerIndex { get; set; }
        public double? ExpectedDifficulty { get; set; }
        public double? ActualDifficulty { get; set; }
        public double? Score { get; set; }
    }
}
