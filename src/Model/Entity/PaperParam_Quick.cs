using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 快速组卷：按题型给出题数与分值，难度按比例分配
    /// </summary>
    public class PaperParam_Quick : PaperParamType
    {
        public List<int> KPs { get; set; }
        public DifficultyProportion DifficultyProportion { get; set; }
        public List<ProblemTypeAndValue> ProblemTypeAndValue { get; set; }
    }
}
