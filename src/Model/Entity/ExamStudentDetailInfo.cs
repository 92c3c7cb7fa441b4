using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考生考试安排明细（视图）
    /// </summary>
    [Serializable]
    public class ExamStudentDetailInfo
    {
        public int? ExamCenterID { get; set; }
        public string ExamCenterName { get; set; }
        public string ExamName { get; set; }
        public string ExamRoomName { get; set; }
        public int? ExamSessionID { get; set; }
        public string ExamSessionName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? SchoolID { get; set; }
        public string RealName { get; set; }
        public string StudentNum { get; set; }
        public string TestCardNum { get; set; }
        public string ExamPassWord { get; set; }
        public int? ExamRoomID { get; set; }
    }
}
