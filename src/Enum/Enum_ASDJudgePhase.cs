namespace BELDARIO.Exam.Enum
{
    /// <summary>Phase of a disputed answer in group marking.</summary>
    public enum Enum_ASDJudgePhase
    {
        一轮阅卷结束流程,
        集体评议 = 一轮阅卷结束流程,
        阅卷组长判定,
        组长判别 = 阅卷组长判定,
        阅卷组长判定完毕,
        组长已处置 = 阅卷组长判定完毕,
        专家重新判定,
        专家判别 = 专家重新判定,
        专家判定完毕,
        专家已处置 = 专家判定完毕
    }
}
