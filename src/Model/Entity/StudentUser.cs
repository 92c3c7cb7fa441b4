using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学生
    /// </summary>
    [Serializable]
    public class StudentUser : UserInfo
    {
        public Enum_ChangeFlag? ChangeFlag { get; set; }
        public int? ClassID { get; set; }
        public int? ClassID_Cur { get; set; }
        public string ClassName { get; set; }
        public Enum_DeleteStudentResult? ClassRefInfo { get; set; }
        public Enum_Sex? Gender { get; set; }
        public int? GradeID { get; set; }
        public int? GradeID_Cur { get; set; }
        public string GradeName { get; set; }
        public string SchoolName { get; set; }
    }
}
