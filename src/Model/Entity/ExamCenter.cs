using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考点
    /// </summary>
    [Serializable]
    public class ExamCenter
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
        public int? SchoolParentId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? StudentCount { get; set; }
    }
}
