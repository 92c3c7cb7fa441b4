namespace BELDARIO.Exam.Enum
{
    /// <summary>Marking state of an answer detail; states below JudgeCompletedFirst still wait for the first marking.</summary>
    public enum Enum_JudgeState
    {
        NotJudged,
        NotJudge = NotJudged,
        UnJudge = NotJudged,
        Judging,
        JudgeCompletedFirst,
        FirstJudged = JudgeCompletedFirst,
        ModifyJudging,
        ModifiedCompetedSecond,
        SecondJudged = ModifiedCompetedSecond,
        JudgeCompletedSecond = ModifiedCompetedSecond,
        JudgeCompletedThird,
        ThirdJudged = JudgeCompletedThird
    }
}
