namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 题型的题数与每题分值
    /// </summary>
    public class ProblemTypeAndValue
    {
        public int ProblemTypeID { get; set; }
        public int ProblemsCount { get; set; }
        public int Value { get; set; }
    }
}
