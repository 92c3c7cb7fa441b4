using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Grade : Framework.Model.Filter
    {
        public int? GradeCode { get; set; }
        public string GradeName { get; set; }
        public List<int> ID { get; set; }
        public int? SchoolID { get; set; }
    }
}
