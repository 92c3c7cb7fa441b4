using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_BigAdmin : Framework.Model.Filter
    {
        public Enum_AdminType? AdminType { get; set; }
        public List<Enum_AdminType> AdminTypes { get; set; }
        public int? ExamCenterID { get; set; }
        public int? ExamID { get; set; }
        public List<int> ExamIDs { get; set; }
        public int? ExamRoomID { get; set; }
        public int? ExamSessionID { get; set; }
        public int? UserID { get; set; }
    }
}
