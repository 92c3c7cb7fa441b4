namespace BELDARIO.Exam.Enum
{
    /// <summary>State of an import job.</summary>
    public enum Enum_ImportResult
    {
        NotImported,
        Importing,
        Processing,
        Ended,
        Cancel,
        Failure,
        预审_已提交教师卷,
        预审_通过,
        预审_废弃
    }
}
