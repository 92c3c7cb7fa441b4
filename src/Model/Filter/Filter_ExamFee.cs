namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamFee : Framework.Model.Filter
    {
        public int? CompanyId { get; set; }
        public int? ExamId { get; set; }
        public int? OrgId { get; set; }
        public bool? Payed { get; set; }
    }
}
