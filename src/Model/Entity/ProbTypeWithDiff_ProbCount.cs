using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 题型在各难度下的试题数
    /// </summary>
    [Serializable]
    public class ProbTypeWithDiff_ProbCount
    {
        public int? EasyProblemsCount { get; set; }
        public int? GeneralProblemsCount { get; set; }
        public int? HardProblemsCount { get; set; }
        public int? ProblemTypeID { get; set; }
        public string ProblemTypeName { get; set; }
    }
}
