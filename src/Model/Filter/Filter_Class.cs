using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Class : Framework.Model.Filter
    {
        public int? AcademicStartYear { get; set; }
        public int? AcademicStartYear_NE { get; set; }
        public string ClassName { get; set; }
        public int? GradeCode { get; set; }
        public int? ID_NE { get; set; }
        public List<int> IDs { get; set; }
        public int? SchoolID { get; set; }
    }
}
