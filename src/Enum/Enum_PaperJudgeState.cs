namespace BELDARIO.Exam.Enum
{
    /// <summary>Marking state of an answer sheet.</summary>
    public enum Enum_PaperJudgeState
    {
        unstarting,
        Judging,
        JudgeDone,
        MarkingFinished = JudgeDone
    }
}
