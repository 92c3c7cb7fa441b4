namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamKP : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public int? SchoolId { get; set; }
    }
}
