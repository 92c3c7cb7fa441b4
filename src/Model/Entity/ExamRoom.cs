using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考场
    /// </summary>
    [Serializable]
    public class ExamRoom
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? ExamCenterId { get; set; }
        public int? SchoolID { get; set; }
        public int? RoomId { get; set; }
        public string RoomName { get; set; }
        public string Code { get; set; }
        public string Location { get; set; }
        public string IPRange { get; set; }
        public int? ComputerCount { get; set; }
        public int? ComputersForExamingCount { get; set; }
        public string AdminName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
    }
}
