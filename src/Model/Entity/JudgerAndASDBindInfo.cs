using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷老师与答题详情的对应
    /// </summary>
    [Serializable]
    public class JudgerAndASDBindInfo
    {
        public int? Id { get; set; }
        public int? ASDID { get; set; }
        public int? ExamID { get; set; }
        public Enum_JudgerJudgeState? JudgeState { get; set; }
        public Enum_JudgeTimes? JudgeTimes { get; set; }
        public int? UserID { get; set; }
    }
}
