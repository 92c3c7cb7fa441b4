using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_WordProblem : Framework.Model.Filter
    {
        public IEnumerable<int> Ids { get; set; }
        public int? Importer { get; set; }
    }
}
