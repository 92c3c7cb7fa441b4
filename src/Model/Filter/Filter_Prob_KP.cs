using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Prob_KP : Framework.Model.Filter
    {
        public int? ID { get; set; }
        public int? KPID { get; set; }
        public IEnumerable<int> KPIds { get; set; }
        public int? ProblemTypeId { get; set; }
        public Enum_State? State { get; set; }

        /// <summary>KPIds, when set, takes the place of KPID (callers give both: the node and its subtree).</summary>
        public override List<Criterion> GetCriterions()
        {
            return KPIds != null ? CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(KPID)) : base.GetCriterions();
        }
    }
}
