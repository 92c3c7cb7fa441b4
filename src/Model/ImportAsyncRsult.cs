using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 异步导入的进度与结果
    /// </summary>
    [Serializable]
    public class ImportAsyncRsult
    {
        public int DonePercent { get; set; }
        public List<string> Errors { get; set; }
        public int ImportedLine { get; set; }
        public bool IsCompleted { get; set; }
        public Enum_Result Result { get; set; }
        public int SuccedCount { get; set; }
        public int TotalCount { get; set; }
    }
}
