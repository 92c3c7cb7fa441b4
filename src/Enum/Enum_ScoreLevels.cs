namespace BELDARIO.Exam.Enum
{
    /// <summary>Score level; the names follow ScoreBLL's export texts.</summary>
    public enum Enum_ScoreLevels
    {
        优秀,
        Exceptional = 优秀,
        及格,
        Well = 及格,
        合格,
        General = 合格,
        不合格,
        Unqualified = 不合格,
        None_pass = 不合格
    }
}
