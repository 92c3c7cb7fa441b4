using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 导入记录与导入所得试卷的对应
    /// </summary>
    [Serializable]
    public class ImportPaper
    {
        public int? Id { get; set; }
        public int? ImportInfoId { get; set; }
        public int? PaperId { get; set; }
    }
}
