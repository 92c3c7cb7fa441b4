using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgeGroupAndUserBindinfos : Framework.Model.Filter
    {
        public int? ExamID { get; set; }
        public int? JudgeGroupID { get; set; }
        public int? JudgeGroupID_NE { get; set; }
        public List<int> JudgeGroupIDs { get; set; }
        public int? UserID { get; set; }
    }
}
