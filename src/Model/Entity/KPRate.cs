using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 知识点得分率
    /// </summary>
    [Serializable]
    public class KPRate
    {
        public double? KpCompletionScoringAvg { get; set; }
        public int? KPID { get; set; }
        public double? KpJudgeScoringAvg { get; set; }
        public double? KpMrqScoringAvg { get; set; }
        public string KPName { get; set; }
        public double? KpOperateScoringAvg { get; set; }
        public double? KpRadioScoringAvg { get; set; }
        public double? KpResumeScoringAvg { get; set; }
        public double? KpTypeScoring { get; set; }
        public double? RateOfEasy { get; set; }
        public double? RateOfGenerate { get; set; }
        public double? RateOfHard { get; set; }
        public double? RateOfKP { get; set; }
        public double? ScoreOfKP { get; set; }
    }
}
