using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 单位考生报名的审核状态
    /// </summary>
    [Serializable]
    public class OrgStudentsAudit
    {
        public int? Id { get; set; }
        public Enum_StudentAudit? AuditState { get; set; }
        public int? ExamId { get; set; }
        public int? ParentId { get; set; }
        public int? SchoolId { get; set; }
    }
}
