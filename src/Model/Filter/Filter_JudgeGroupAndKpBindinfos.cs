using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgeGroupAndKpBindinfos : Framework.Model.Filter
    {
        public int? ExamID { get; set; }
        public int? JudgeGroupID { get; set; }
        public List<int> JudgeGroupIDs { get; set; }
    }
}
