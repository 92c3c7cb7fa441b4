using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 用户、角色与管理范围的对应
    /// </summary>
    [Serializable]
    public class UserRoleRangeBindInfos
    {
        public int? Id { get; set; }
        public int? RangeID { get; set; }
        public string RangePath { get; set; }
        public Enum_RangeType? RangeType { get; set; }
        public int? RoleID { get; set; }
        public int? UserID { get; set; }
    }
}
