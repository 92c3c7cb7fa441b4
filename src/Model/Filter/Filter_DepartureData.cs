namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_DepartureData : Framework.Model.Filter
    {
        public int? UserID { get; set; }
    }
}
