namespace BELDARIO.Exam.Enum
{
    /// <summary>Problem type id; 0 and 1 are the single and multiple choice types (ProblemBLL).</summary>
    public enum Enum_ProblemType
    {
        Single_Choice = 0,
        Multiple_Choice = 1,
        MultipleObjectAboutCourse = Multiple_Choice
    }
}
