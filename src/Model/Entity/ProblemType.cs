using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 题型
    /// </summary>
    [Serializable]
    public class ProblemType
    {
        public int? Id { get; set; }
        public Enum_JudgeType? DefaultJudgeType { get; set; }
        public Enum_InputType? InputType { get; set; }
        public string Name { get; set; }
        public double? RateOfProblemType { get; set; }
    }
}
