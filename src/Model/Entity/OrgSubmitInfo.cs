using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机构向中心提交报名的状态
    /// </summary>
    [Serializable]
    public class OrgSubmitInfo
    {
        public int? Id { get; set; }
        public Enum_SubmitState? CenterAudit { get; set; }
        public int? ExamId { get; set; }
        public int? OrgId { get; set; }
        public Enum_SubmitState? SubmitState { get; set; }
    }
}
