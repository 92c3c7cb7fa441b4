using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 知识点
    /// </summary>
    [Serializable]
    public class KP
    {
        public int? Id { get; set; }
        public string FullPath { get; set; }
        public string FullPathWithName { get; set; }
        public string KPCode { get; set; }
        public string KPName { get; set; }
        public int? ParentKPID { get; set; }
        public Enum_State? State { get; set; }
    }
}
