using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_StudentUserAndClassBindinfo_View : Framework.Model.Filter
    {
        public Enum_ChangeFlag? ChangeFlag { get; set; }
        public int? ClassID { get; set; }
        public List<int> ClassIDs { get; set; }
        public Enum_UserType? Type { get; set; }
    }
}
