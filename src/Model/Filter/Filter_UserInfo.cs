using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_UserInfo : Framework.Model.Filter
    {
        public Enum_ActiveFlag? Active_Flag_NE { get; set; }
        public int? Group_ID { get; set; }
        public List<int> Group_IDs { get; set; }
        public int? Id { get; set; }
        public List<int> Ids { get; set; }
        public List<int> Ids_NE { get; set; }
        public string PersonNumber { get; set; }
        public Enum_UserType? Type { get; set; }
        public Enum_UserType? Type_NE { get; set; }
    }
}
