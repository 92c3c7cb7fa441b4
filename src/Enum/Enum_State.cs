namespace BELDARIO.Exam.Enum
{
    /// <summary>Record state shared by exams, papers, problems, knowledge points and schemes.</summary>
    public enum Enum_State
    {
        Normal,
        有效 = Normal,
        正常 = Normal,
        Valid = Normal,
        Enabled = Normal,
        Used = Normal,
        NotStarted = Normal,
        Audited = Normal,
        NotAudited,
        UnExamined = NotAudited,
        FailToPass,
        NotPassed = FailToPass,
        PreExaminded,
        Deleted,
        Delete = Deleted,
        DeletedButKept,
        InRecycleBin,
        snapshot
    }
}
