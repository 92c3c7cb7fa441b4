using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 班级
    /// </summary>
    [Serializable]
    public class Classe
    {
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
        public string SchoolName { get; set; }
        public int? GradeID { get; set; }
        public int? GradeCode { get; set; }
        public string Gradename { get; set; }
        public string ClassName { get; set; }
        public int? ClassNumber { get; set; }
        public int? AcademicYearID { get; set; }
        public int? AcademicStartYear { get; set; }
        public string CreateDate { get; set; }
        public bool? HasUpgrated { get; set; }
        public bool? CanUpgrated { get; set; }
        public int? StudentCount { get; set; }
        public int? HasDividedCount { get; set; }
        public int? NormalStatusStudentCount { get; set; }
        public int? NoneDividedCount { get; set; }
        public int? CanReDividedCount { get; set; }
    }
}
