using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 主观题评分歧义记录
    /// </summary>
    [Serializable]
    public class AmbiguousDetails
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ASDID { get; set; }
        public int? ProbID { get; set; }
        public int? JudgeGroupID { get; set; }
        public double? Score { get; set; }
        public double? ThresholdValue { get; set; }
        public int? Judger_1 { get; set; }
        public int? Judger_2 { get; set; }
        public int? Judger_3 { get; set; }
        public double? Score_1 { get; set; }
        public double? Score_2 { get; set; }
        public double? Score_3 { get; set; }
        public string UserName_1 { get; set; }
        public string UserName_2 { get; set; }
        public string UserName_3 { get; set; }
        public string Diffs_Rounded1 { get; set; }
        public string Diffs_Rounded2 { get; set; }
        public bool? NoAmbiguous { get; set; }
        public double? FinalScore { get; set; }
        public double? AdoptedDiff { get; set; }
        public string AdoptedDiffSource { get; set; }
        public Enum_AdoptedCause? AdoptedCause { get; set; }
        public Enum_AdoptedFinalscoreCause? AdoptedFinalscoreCause { get; set; }
        public double? FirstReviewScore { get; set; }
        public int? GroupLeaderUserID { get; set; }
        public string GroupLeaderName { get; set; }
        public int? Specialist { get; set; }
        public string ProficientName { get; set; }
        public double? SpecialisticScore { get; set; }
        public bool? IsInExpertPool { get; set; }
        public bool? Disposed { get; set; }
        public Enum_ASDJudgePhase? ProcessPhase { get; set; }
        public DateTime? GeneratedTime { get; set; }
        public DateTime? ProcessedTime { get; set; }
    }
}
