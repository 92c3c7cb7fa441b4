namespace BELDARIO.Exam.Enum
{
    /// <summary>Kind of paper-generation scheme.</summary>
    public enum Enum_PaperParamType
    {
        Normal,
        General = Normal,
        Quick,
        Professional
    }
}
