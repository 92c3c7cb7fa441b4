namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AnswerSheetWithUserInfo : Framework.Model.Filter
    {
        public int? ClassID { get; set; }
        public int? ExamID { get; set; }
        public int? GroupID { get; set; }
    }
}
