using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_SchoolExamScoreInfo : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
        public List<int> SchoolIds { get; set; }
    }
}
