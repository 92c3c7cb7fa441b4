using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 常规组卷：按题型给出各难度的题数
    /// </summary>
    public class PaperParam_Normal : PaperParamType
    {
        public List<int> KPs { get; set; }
        public List<ProblemTypeAndDifficulty> ProblemTypeAndDifficulty { get; set; }
    }
}
