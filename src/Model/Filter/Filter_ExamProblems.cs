namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamProblems : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public int? KpId { get; set; }
        public int? PaperId { get; set; }
    }
}
