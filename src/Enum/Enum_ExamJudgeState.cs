namespace BELDARIO.Exam.Enum
{
    /// <summary>Marking state of an exam.</summary>
    public enum Enum_ExamJudgeState
    {
        NotJudge,
        JudgeNotStarted = NotJudge,
        JudgeStarted,
        JudgeStoped,
        已完成,
        已结束 = 已完成,
        All
    }
}
