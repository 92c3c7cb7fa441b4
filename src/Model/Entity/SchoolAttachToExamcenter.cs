using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学校与考点、场次的对应
    /// </summary>
    [Serializable]
    public class SchoolAttachToExamcenter
    {
        public int? Id { get; set; }
        public int? ExamCenterId { get; set; }
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
        public int? SessionTimeId { get; set; }
        public int? StudentsCount { get; set; }
    }
}
