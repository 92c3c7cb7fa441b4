using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考生
    /// </summary>
    [Serializable]
    public class ExamStudent
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public string RealName { get; set; }
        public Enum_Sex? Gender { get; set; }
        public string StudentNum { get; set; }
        public string TestCardNum { get; set; }
        public string ExamPassWord { get; set; }
        public int? SchoolID { get; set; }
        public string SchoolName { get; set; }
        public int? SchoolParentId { get; set; }
        public int? ClassID { get; set; }
        public string ClassName { get; set; }
        public int? ExamCenterID { get; set; }
        public int? ExamCenterId { get; set; }
        public int? ExamRoomID { get; set; }
        public int? RoomID { get; set; }
        public int? ExamSessionID { get; set; }
        public string CompanyName { get; set; }
        public string DepartName { get; set; }
        public string Duty { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public string AddressDetail { get; set; }
    }
}
