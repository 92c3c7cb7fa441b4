using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 简单模式下阅卷老师的任务分配
    /// </summary>
    [Serializable]
    public class JudgerAllocate
    {
        public int? Id { get; set; }
        public int? DoneSize { get; set; }
        public int? ExamId { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        public string Realname { get; set; }
        public int? TaskSize { get; set; }
        public int? UserID { get; set; }
        public string Username { get; set; }
    }
}
