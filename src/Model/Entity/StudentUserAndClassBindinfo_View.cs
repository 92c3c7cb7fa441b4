using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学生及其班级（视图）
    /// </summary>
    [Serializable]
    public class StudentUserAndClassBindinfo_View
    {
        public int? ClassID { get; set; }
        public Enum_Sex? Gender { get; set; }
        public string PersonNumber { get; set; }
        public string RealName { get; set; }
        public int? SchoolID { get; set; }
        public int? UserID { get; set; }
    }
}
