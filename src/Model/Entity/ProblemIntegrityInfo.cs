using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题完整性检查的结果
    /// </summary>
    [Serializable]
    public class ProblemIntegrityInfo
    {
        public List<string> InfoDetail { get; set; } = new List<string>();
        public string InfoType { get; set; }
        public bool? IsIntegrity { get; set; }
    }
}
