namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ResultStatistics : Framework.Model.Filter
    {
        public int? ClassID { get; set; }
        public int? examID { get; set; }
        public int? SchoolID { get; set; }
    }
}
