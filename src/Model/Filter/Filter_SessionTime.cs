namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_SessionTime : Framework.Model.Filter
    {
        public int? ExamID { get; set; }
    }
}
