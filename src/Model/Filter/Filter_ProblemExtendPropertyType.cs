using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ProblemExtendPropertyType : Framework.Model.Filter
    {
        /// <summary>Id none of these.</summary>
        public IEnumerable<int> ExcludeIds { get; set; }
        public string ExtendPropertyName { get; set; }
        public IEnumerable<int> Ids { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(ExcludeIds));
            if (ExcludeIds != null) CriterionHelper.AddNotIn(list, "Id", ExcludeIds);
            return list;
        }
    }
}
