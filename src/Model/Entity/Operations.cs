using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 功能权限（权限树的节点）
    /// </summary>
    [Serializable]
    public class Operations
    {
        public int? Id { get; set; }
        public bool? IsLeaf { get; set; }
        public bool? IsPartial { get; set; }
        public string OperationName { get; set; }
        public string OperationCode { get; set; }
    }
}
