using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 系统设置项
    /// </summary>
    [Serializable]
    public class SystemSettings
    {
        public int? Id { get; set; }
        public string CfgName { get; set; }
        public string CfgValue { get; set; }
    }
}
