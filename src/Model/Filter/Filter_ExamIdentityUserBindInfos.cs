using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamIdentityUserBindInfos : Framework.Model.Filter
    {
        public int? ExamID { get; set; }
        public Enum_ExamIdentityType? IdentityType { get; set; }
        public List<Enum_ExamIdentityType> IdentityTypes { get; set; }
        public int? UserID { get; set; }
    }
}
