namespace BELDARIO.Exam.Enum
{
    /// <summary>Kind of organisation node.</summary>
    public enum Enum_GroupFlags
    {
        School,
        Control,
        Organization,
        Org = Organization,
        ExamCenter
    }
}
