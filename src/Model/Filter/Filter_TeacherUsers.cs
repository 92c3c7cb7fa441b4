using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_TeacherUsers : Framework.Model.Filter
    {
        public Enum_ActiveFlag? Active_Flag_NE { get; set; }
        public int? Group_ID { get; set; }
        public List<int> Group_IDs { get; set; }
        public Enum_UserType? Type { get; set; }
        public Enum_UserType? Type_NE { get; set; }
    }
}
