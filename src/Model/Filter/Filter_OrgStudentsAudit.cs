using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_OrgStudentsAudit : Framework.Model.Filter
    {
        public Enum_StudentAudit? AuditState { get; set; }
        public int? ExamId { get; set; }
        public IEnumerable<int> Ids { get; set; }
        public int? ParentId { get; set; }
        public int? SchoolId { get; set; }
        public IEnumerable<int> SchoolIds { get; set; }
    }
}
