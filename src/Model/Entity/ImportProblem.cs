using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 导入记录与导入所得试题的对应
    /// </summary>
    [Serializable]
    public class ImportProblem
    {
        public int? Id { get; set; }
        public Enum_ChangeType? ChangeType { get; set; }
        public int? ImportInfoId { get; set; }
        public int? ProblemId { get; set; }
    }
}
