namespace BELDARIO.Exam.Enum
{
    /// <summary>Account state.</summary>
    public enum Enum_ActiveFlag
    {
        Enabled,
        Forbidden,
        Deleted,
        Delete = Deleted,
        已删除 = Deleted
    }
}
