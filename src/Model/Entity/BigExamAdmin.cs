using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 统考考务人员（考点、考场管理员）
    /// </summary>
    [Serializable]
    public class BigExamAdmin
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ExamCenterID { get; set; }
        public int? ExamRoomID { get; set; }
        public int? ExamSessionID { get; set; }
        public int? UserID { get; set; }
        public Enum_AdminType? AdminType { get; set; }
        public string AdminTypeName { get; set; }
        public string ExamName { get; set; }
        public string ExamCenterName { get; set; }
        public string RoomName { get; set; }
        public string ExamSessionName { get; set; }
        public string SessionStartTime { get; set; }
        public string SessionEndTime { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
    }
}
