using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 基础代码（含行政区划）
    /// </summary>
    [Serializable]
    public class BaseCode
    {
        public int? Id { get; set; }
        public string Code { get; set; }
        public string Code_Type { get; set; }
        public string Name { get; set; }
    }
}
