using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 角色与功能权限的对应
    /// </summary>
    [Serializable]
    public class RoleOperationBindInfos
    {
        public int? Id { get; set; }
        public int? OperationID { get; set; }
        public int? RoleID { get; set; }
    }
}
