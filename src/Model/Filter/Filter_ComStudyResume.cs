namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ComStudyResume : Framework.Model.Filter
    {
        public int? UserID { get; set; }
    }
}
