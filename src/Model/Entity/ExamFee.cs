using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试缴费
    /// </summary>
    [Serializable]
    public class ExamFee
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? OrgId { get; set; }
        public int? CompanyId { get; set; }
        public bool? Payed { get; set; }
    }
}
