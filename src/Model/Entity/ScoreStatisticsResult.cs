using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 知识点得分统计结果
    /// </summary>
    [Serializable]
    public class ScoreStatisticsResult
    {
        public int? Id { get; set; }
        public double? KpCompletionScoringAvg { get; set; }
        public double? KpEasyScoringAvg { get; set; }
        public double? KpGeneralScoringAvg { get; set; }
        public double? KpHardScoringAvg { get; set; }
        public int? KpID { get; set; }
        public double? KpJudgeScoringAvg { get; set; }
        public double? KpMrqScoringAvg { get; set; }
        public double? KpOperateScoringAvg { get; set; }
        public double? KpRadioScoringAvg { get; set; }
        public double? KpResumeScoringAvg { get; set; }
        public double? KpScoringAvg { get; set; }
        public double? KpTotalScore { get; set; }
        public double? KpTypeScoring { get; set; }
    }
}
