namespace BELDARIO.Exam.Enum
{
    /// <summary>Enrolment flag of a student; the code treats New and StillStudent as Normal.</summary>
    public enum Enum_ChangeFlag
    {
        Normal,
        New = Normal,
        StillStudent = Normal
    }
}
