using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组与阅卷试题的对应
    /// </summary>
    [Serializable]
    public class JudgeGroupAndKpBindinfos
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? JudgeGroupID { get; set; }
        public int? KpID { get; set; }
        public int? TotalASDofKp { get; set; }
    }
}
