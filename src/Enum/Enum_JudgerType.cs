namespace BELDARIO.Exam.Enum
{
    /// <summary>Role of a marker.</summary>
    public enum Enum_JudgerType
    {
        NormalGroup,
        阅卷老师 = NormalGroup,
        ExpertGroup,
        专家 = ExpertGroup,
        阅卷组长
    }
}
