namespace BELDARIO.Exam.Enum
{
    /// <summary>Which academic years a class query covers.</summary>
    public enum Enum_AcademicYearRange
    {
        All,
        NoCurrentAcademicYear,
        Expired,
        Group,
        Former,
        Default
    }
}
