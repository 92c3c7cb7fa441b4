using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamStudent : Framework.Model.Filter
    {
        public IEnumerable<int> ClassIds { get; set; }
        public int? ExamCenterID { get; set; }
        public int? ExamID { get; set; }
        public List<int> ExamIDs { get; set; }
        public string ExamPassWord { get; set; }
        public int? ExamRoomID { get; set; }
        public int? SchoolID { get; set; }
        public List<int> SchoolIds { get; set; }
        public string StudentNum { get; set; }
        public string TestCardNum { get; set; }
        public int? UserID { get; set; }
        public List<int> UserIDs { get; set; }
    }
}
