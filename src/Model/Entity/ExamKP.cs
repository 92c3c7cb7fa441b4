using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试知识点得分统计
    /// </summary>
    [Serializable]
    public class ExamKP
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
        public int? KPId { get; set; }
        public string KPName { get; set; }
        public double? KPTotoalScore { get; set; }
        public double? KPAvarageScore { get; set; }
        public double? KPScoreRate { get; set; }
    }
}
