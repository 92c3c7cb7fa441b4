using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_OrgSumitInfo : Framework.Model.Filter
    {
        public Enum_SubmitState? CenterAudit { get; set; }
        public int? ExamId { get; set; }
        public int? OrgId { get; set; }
        public IEnumerable<int> OrgIds { get; set; }
        public Enum_SubmitState? SubmitState { get; set; }
    }
}
