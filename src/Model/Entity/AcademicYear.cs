using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学年
    /// </summary>
    [Serializable]
    public class AcademicYear
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public int? StartYear { get; set; }
        public bool? IsCurrent { get; set; }
    }
}
