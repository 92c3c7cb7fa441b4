using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题与知识点的对应
    /// </summary>
    [Serializable]
    public class Prob_KP
    {
        public int? Id { get; set; }
        public double? Difficulty { get; set; }
        public int? KPId { get; set; }
        public int? ProblemTypeId { get; set; }
    }
}
