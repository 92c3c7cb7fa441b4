using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PaperDetail : Framework.Model.Filter
    {
        /// <summary>InnerIndex not less than this.</summary>
        public int? GreaterOrEqualThanInnerIndex { get; set; }
        public int? InnerIndex { get; set; }
        public int? PaperID { get; set; }
        public int? ProblemId { get; set; }
        public IEnumerable<int> ProblemIds { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(GreaterOrEqualThanInnerIndex));
            if (GreaterOrEqualThanInnerIndex != null) list.Add(new Criterion("InnerIndex", CriterionOperator.GreaterOrEqual, GreaterOrEqualThanInnerIndex.Value));
            return list;
        }
    }
}
