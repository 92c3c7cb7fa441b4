namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_DimissionData : Framework.Model.Filter
    {
        public int? UserID { get; set; }
    }
}
