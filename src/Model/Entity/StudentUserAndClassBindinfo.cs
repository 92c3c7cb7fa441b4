using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学生与班级的对应
    /// </summary>
    [Serializable]
    public class StudentUserAndClassBindinfo
    {
        public int? Id { get; set; }
        public Enum_ChangeFlag? ChangeFlag { get; set; }
        public int? ClassID { get; set; }
        public int? UserID { get; set; }
    }
}
