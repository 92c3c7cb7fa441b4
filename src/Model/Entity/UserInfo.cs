using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 用户
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public int? Id { get; set; }
        public Enum_ActiveFlag? Active_Flag { get; set; }
        public DateTime? CurrentLoginDate { get; set; }
        public int? Group_ID { get; set; }
        public DateTime? LastLoginDate { get; set; }
        public int? LoginNum { get; set; }
        public string Password { get; set; }
        public byte[] Permision { get; set; }
        public string PersonNumber { get; set; }
        public string RandomType { get; set; }
        public string RealName { get; set; }
        public DateTime? RegDate { get; set; }
        public string RoleIDs { get; set; }
        public string RoleNames { get; set; }
        public Enum_UserType? Type { get; set; }
        public string UserName { get; set; }
    }
}
