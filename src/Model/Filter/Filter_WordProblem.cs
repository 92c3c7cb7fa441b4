using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_WordProblem : Framework.Model.Filter
    {
        public IEnumerable<int> Ids { get; set; }
        [Field("ImporterId")]
        public int? Importer { get; set; }
    }
}
