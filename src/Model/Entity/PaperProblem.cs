using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 组卷时可选的一道题
    /// </summary>
    [Serializable]
    public class PaperProblem
    {
        public int? Id { get; set; }
        public Enum_JudgeType? DefaultJudgeType { get; set; }
        public double? Difficulty { get; set; }
        public int? KPId { get; set; }
        public string ObjectAnswer { get; set; }
        public int? ProblemID { get; set; }
        public int? ProblemTypeId { get; set; }
        public double? Score { get; set; }
    }
}
