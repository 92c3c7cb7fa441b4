namespace BELDARIO.Exam.Enum
{
    public enum Enum_JudgeMode
    {
        Averag,
        WholePaper,
        CurrentProb,
        第一轮评分
    }
}
