namespace BELDARIO.Exam.Enum
{
    /// <summary>Seat distribution in a session; the value is how many sheets from the session's first are read.</summary>
    public enum EnumDistributedMode
    {
        FixationDistribute = 1
    }
}
