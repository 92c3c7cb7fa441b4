using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 相似试题
    /// </summary>
    [Serializable]
    public class SimilarProblem
    {
        public string Content { get; set; }
        public int? ProblemId { get; set; }
        public short ShortestEditDistance { get; set; }
        public double? Similarity { get; set; }
    }
}
