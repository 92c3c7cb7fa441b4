namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamRegisterConfig : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
    }
}
