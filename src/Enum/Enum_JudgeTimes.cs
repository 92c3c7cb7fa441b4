namespace BELDARIO.Exam.Enum
{
    /// <summary>Marking round, numbered from 1.</summary>
    public enum Enum_JudgeTimes
    {
        NA,
        First,
        Second,
        Third
    }
}
