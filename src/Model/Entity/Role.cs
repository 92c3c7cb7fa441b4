using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 角色
    /// </summary>
    [Serializable]
    public class Role
    {
        public int? Id { get; set; }
        public string RoleName { get; set; }
    }
}
