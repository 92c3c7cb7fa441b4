namespace BELDARIO.Exam.Enum
{
    /// <summary>Default judge type of a problem type.</summary>
    public enum Enum_JudgeType
    {
        Objective,
        Subjective
    }
}
