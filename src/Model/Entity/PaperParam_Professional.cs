using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 专业组卷：题型分值、难度比例和各知识点的分数比例
    /// </summary>
    public class PaperParam_Professional : PaperParamType
    {
        public int Accuracy { get; set; }
        public bool IsKPPriority { get; set; }
        public DifficultyProportion DifficultyProportion { get; set; }
        public List<ProblemTypeAndValue> ProblemTypeAndValue { get; set; }
        public List<CKPAndProblemTypeRange> KPAndProblemTypeRange { get; set; }

        /// <summary>
        /// 知识点所占百分比、分数及允许的题型
        /// </summary>
        public class CKPAndProblemTypeRange
        {
            public int KPId { get; set; }
            public int Percentage { get; set; }
            public int Score { get; set; }
            public List<int> ProblemTypeId { get; set; }
        }
    }
}
