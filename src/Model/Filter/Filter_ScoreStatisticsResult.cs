namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ScoreStatisticsResult : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public int? GroupID { get; set; }
        public bool? GroupIDIsNull { get; set; }
    }
}
