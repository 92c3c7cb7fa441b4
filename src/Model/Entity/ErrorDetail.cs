using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题错误率统计
    /// </summary>
    [Serializable]
    public class ErrorDetail
    {
        public int ProbID { get; set; }
        public Problem ProbInfo { get; set; }
        public int KpID { get; set; }
        public string KpName { get; set; }
        public int DetailCount { get; set; }
        public int SubmitCount { get; set; }
        public int ErrorCount { get; set; }
        public double ErrorRate { get; set; }
        public double CurrentDifficulty { get; set; }
        public double TotalDifficulty { get; set; }
        public double ExpectedDifficulty { get; set; }
    }
}
