using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AmbiguousDetails : Framework.Model.Filter
    {
        public int? ASDID { get; set; }
        public bool? Disposed { get; set; }
        public bool? DisposedIsNull { get; set; }
        public int? ExamID { get; set; }
        public int? GroupLeaderUserID { get; set; }
        public int? Id { get; set; }
        public bool? IsInExpertPool { get; set; }
        public int? JudgeGroupID { get; set; }
        public bool? NoAmbiguous { get; set; }
        public bool? NoAmbiguousIsNull { get; set; }
        public Enum_ASDJudgePhase? ProcessPhase { get; set; }
        public Enum_ASDJudgePhase? ProcessPhase_GT { get; set; }
        public bool? Score1IsNull { get; set; }
        public bool? Score2IsNull { get; set; }
        public bool? Score3IsNull { get; set; }
        public int? Specialist { get; set; }
    }
}
