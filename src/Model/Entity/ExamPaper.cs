using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试使用的试卷
    /// </summary>
    [Serializable]
    public class ExamPaper
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? PaperId { get; set; }
        public string ExamName { get; set; }
        public double? ExpectedDifficulty { get; set; }
    }
}
