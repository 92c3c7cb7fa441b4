using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_RegisterExamCenterBind : Framework.Model.Filter
    {
        public int? ExamCenterId { get; set; }
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
        public IEnumerable<int> SchoolIds { get; set; }
    }
}
