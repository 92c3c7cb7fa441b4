using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Register : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public Enum_StudentAudit? FirstAudit { get; set; }
        public string IDCard { get; set; }
        public string Name { get; set; }
        public string OrgCode { get; set; }
        public IEnumerable<string> OrgCodes { get; set; }
        public int? ParentOrgId { get; set; }
    }
}
