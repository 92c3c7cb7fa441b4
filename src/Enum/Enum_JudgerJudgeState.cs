namespace BELDARIO.Exam.Enum
{
    public enum Enum_JudgerJudgeState
    {
        未分配抢标,
        分配未抢标,
        评分结束
    }
}
