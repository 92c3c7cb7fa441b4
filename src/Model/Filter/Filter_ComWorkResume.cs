namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ComWorkResume : Framework.Model.Filter
    {
        public int? UserID { get; set; }
    }
}
