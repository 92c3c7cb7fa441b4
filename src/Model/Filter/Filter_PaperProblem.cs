using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PaperProblem : Framework.Model.Filter
    {
        public Range<double> Difficulty { get; set; }
        public List<int> ID_NotIn { get; set; }
        public int? ItemType { get; set; }
        public int? KPID { get; set; }
        public List<int> KPIds { get; set; }
    }
}
