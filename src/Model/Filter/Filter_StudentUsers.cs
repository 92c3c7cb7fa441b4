using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_StudentUsers : Framework.Model.Filter
    {
        public Enum_ActiveFlag? Active_Flag { get; set; }
        public Enum_ActiveFlag? Active_Flag_NE { get; set; }
        public Enum_ChangeFlag? ChangeFlag { get; set; }
        public int? ClassID_Cur { get; set; }
        public List<int> ClassIDs_Cur_NI { get; set; }
        public int? ClassNumber { get; set; }
        public int? CreateYear_LE { get; set; }
        public int? Group_ID { get; set; }
        public int? Id { get; set; }
        public List<int> Ids { get; set; }
        public string PersonNumber { get; set; }
        public string RealName { get; set; }
        public Enum_UserType? Type { get; set; }
        public string UserName { get; set; }
    }
}
