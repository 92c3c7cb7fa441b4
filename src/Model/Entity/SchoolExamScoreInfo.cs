using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学校的考试成绩汇总
    /// </summary>
    [Serializable]
    public class SchoolExamScoreInfo
    {
        public int? Id { get; set; }
        public double? Avarage { get; set; }
        public int? ExamId { get; set; }
        public int? Rank { get; set; }
        public int? SchoolId { get; set; }
        public string ScoreDistribution { get; set; }
        public List<int> ScoreDistribution_int { get; set; }
        public int? StudentsCount { get; set; }
    }
}
