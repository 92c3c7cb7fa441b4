using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamCenter : Framework.Model.Filter
    {
        public string Code { get; set; }
        public int? ExamId { get; set; }
        public int? ID { get; set; }
        public List<int> IDs { get; set; }
        public int? SchoolID { get; set; }
        public List<int> SchoolIds { get; set; }
    }
}
