using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机构（单位或学校）
    /// </summary>
    [Serializable]
    public class ComGroup
    {
        public int? Id { get; set; }
        public int? Parent_ID { get; set; }
        public string Path { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Enum_GroupFlags? Group_Flag { get; set; }
        public string AreaCode { get; set; }
        public string GovernAreaCode { get; set; }
        public string AdminDepartment { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
        public string Password { get; set; }
        public Enum_State? Status { get; set; }
        public string AdminUserName { get; set; }
        public string AdminRealName { get; set; }
    }
}
