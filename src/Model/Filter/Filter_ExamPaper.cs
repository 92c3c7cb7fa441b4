namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamPaper : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
    }
}
