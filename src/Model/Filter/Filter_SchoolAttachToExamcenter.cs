using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_SchoolAttachToExamcenter : Framework.Model.Filter
    {
        public int? ExamcenterId { get; set; }
        public List<int> ExamCenterIDs { get; set; }
        public int? ExamId { get; set; }
        public int? SchoolID { get; set; }
    }
}
