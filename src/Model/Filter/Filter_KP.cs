using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_KP : Framework.Model.Filter
    {
        /// <summary>Id other than this.</summary>
        public int? ExcludeID { get; set; }
        public string KPCode { get; set; }
        public IEnumerable<string> KPCodes { get; set; }
        public string KPName { get; set; }
        public int? ParentKPID { get; set; }
        public Enum_State? State { get; set; }
        public int? SubjectId { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(ExcludeID));
            if (ExcludeID != null) list.Add(new Criterion("Id", CriterionOperator.NotEqual, ExcludeID.Value));
            return list;
        }
    }
}
