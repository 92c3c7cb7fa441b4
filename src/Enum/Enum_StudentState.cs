namespace BELDARIO.Exam.Enum
{
    /// <summary>State of a student in an exam.</summary>
    public enum Enum_StudentState
    {
        正常,
        Normal = 正常,
        按时交卷 = 正常,
        舞弊,
        IsCheat = 舞弊,
        Cheat = 舞弊
    }
}
