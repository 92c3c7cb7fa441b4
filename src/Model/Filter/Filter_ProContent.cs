using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ProContent : Framework.Model.Filter
    {
        public string FingerPrintCode { get; set; }
        public int? ProblemID { get; set; }
        /// <summary>ProblemID other than this.</summary>
        public int? ProblemIDNotEqual { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(ProblemIDNotEqual));
            if (ProblemIDNotEqual != null) list.Add(new Criterion("ProblemID", CriterionOperator.NotEqual, ProblemIDNotEqual.Value));
            return list;
        }
    }
}
