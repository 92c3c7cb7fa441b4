using BELDARIO.Exam.Enum;
using Framework.Model;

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
        [Field("Score_1")]
        public bool? Score1IsNull { get; set; }
        [Field("Score_2")]
        public bool? Score2IsNull { get; set; }
        [Field("Score_3")]
        public bool? Score3IsNull { get; set; }
        public int? Specialist { get; set; }
    }
}
