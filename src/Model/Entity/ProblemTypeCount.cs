using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 题型及其试题数
    /// </summary>
    [Serializable]
    public class ProblemTypeCount
    {
        public double? ProblemScore { get; set; }
        public int ProblemsCount { get; set; }
        public int? ProblemTypeID { get; set; }
        public string ProblemTypeName { get; set; }
    }
}
