using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 一次 Word 试题或试卷导入的记录
    /// </summary>
    [Serializable]
    public class ImportInfo
    {
        public int? Id { get; set; }
        public int? ImporterId { get; set; }
        public Enum_ImportType? ImportType { get; set; }
        public string Info { get; set; }
        public bool? IsClosed { get; set; }
        public Enum_ImportResult? Result { get; set; }
        public DateTime? SubmitTime { get; set; }
    }
}
