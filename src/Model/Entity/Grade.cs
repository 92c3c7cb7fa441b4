using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 年级
    /// </summary>
    [Serializable]
    public class Grade
    {
        public int? Id { get; set; }
        public int? GradeCode { get; set; }
        public string GradeName { get; set; }
        public int? SchoolID { get; set; }
    }
}
