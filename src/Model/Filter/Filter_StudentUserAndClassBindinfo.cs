using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_StudentUserAndClassBindinfo : Framework.Model.Filter
    {
        public int? ClassID { get; set; }
        public int? ClassID_NE { get; set; }
        public List<int> ClassIDs { get; set; }
        public int? UserID { get; set; }
        public List<int> UserIDs { get; set; }
    }
}
