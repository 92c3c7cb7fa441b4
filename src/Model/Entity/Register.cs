using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考生自助报名
    /// </summary>
    [Serializable]
    public class Register
    {
        public int? Id { get; set; }
        public string Email { get; set; }
        public int? ExamId { get; set; }
        public Enum_StudentAudit? FirstAudit { get; set; }
        public string IDCard { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public string OrgCode { get; set; }
        public int? ParentOrgId { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public Enum_StudentAudit? SecondAudit { get; set; }
        public Enum_Sex? Sex { get; set; }
    }
}
