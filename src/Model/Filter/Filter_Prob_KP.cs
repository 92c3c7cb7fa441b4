using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Prob_KP : Framework.Model.Filter
    {
        public int? ID { get; set; }
        public int? KPID { get; set; }
        public IEnumerable<int> KPIds { get; set; }
        public int? ProblemTypeId { get; set; }
        public Enum_State? State { get; set; }
    }
}
