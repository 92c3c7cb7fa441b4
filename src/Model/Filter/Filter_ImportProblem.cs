using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ImportProblem : Framework.Model.Filter
    {
        public int? ImportInfoId { get; set; }
        public IEnumerable<int> ImportInfoIds { get; set; }
        public int? ProblemId { get; set; }
        public IEnumerable<int> ProblemIds { get; set; }
    }
}
