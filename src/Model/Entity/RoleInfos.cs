using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 角色及其功能权限
    /// </summary>
    [Serializable]
    public class RoleInfos
    {
        public int? Id { get; set; }
        public DateTime? Createtime { get; set; }
        public bool? Enabled { get; set; }
        public bool? IsPartial { get; set; }
        public List<int> OperationIDs { get; set; }
        public List<string> OperationNames { get; set; }
        public string RoleName { get; set; }
        public Enum_RoleType? RoleType { get; set; }
    }
}
