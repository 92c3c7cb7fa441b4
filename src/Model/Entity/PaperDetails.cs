using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试卷中的一道题
    /// </summary>
    [Serializable]
    public class PaperDetails
    {
        public PaperDetails()
        {
        }

        public PaperDetails(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public double? Difficulty { get; set; }
        public int? InnerIndex { get; set; }
        public int? PaperID { get; set; }
        public bool? IsObject { get; set; }
        public string ObjectProbAnswer { get; set; }
        public int? ProblemId { get; set; }
        public double? ProblemScore { get; set; }
        public int? ProbTypeID { get; set; }
    }
}
