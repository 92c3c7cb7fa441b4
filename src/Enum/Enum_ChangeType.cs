namespace BELDARIO.Exam.Enum
{
    /// <summary>Change made by an import; the WithInfoIdNew names read the same rows.</summary>
    public enum Enum_ChangeType
    {
        Add,
        AddWithInfoIdNew = Add,
        Update,
        UpdateWithInfoIdNew = Update,
        Delete,
        DeleteWithInfoIdNew = Delete
    }
}
