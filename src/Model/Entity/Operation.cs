using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 功能权限
    /// </summary>
    [Serializable]
    public class Operation
    {
        public int? Id { get; set; }
    }
}
