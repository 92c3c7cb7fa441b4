namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgeGroup : Framework.Model.Filter
    {
        public int? ExamID { get; set; }
        public int? GroupLeaderUserID { get; set; }
        public int? Id_NE { get; set; }
        public string Name { get; set; }
    }
}
