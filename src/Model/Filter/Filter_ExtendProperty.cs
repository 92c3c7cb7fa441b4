namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExtendProperty : Framework.Model.Filter
    {
        public int? ProblemId { get; set; }
    }
}
