namespace BELDARIO.Exam.Enum
{
    /// <summary>How students, rooms and papers are arranged.</summary>
    public enum Enum_ArrangeMentMode
    {
        自由编排,
        RandomMode = 自由编排,
        按班级编排,
        ArrangeWithClassInConjunction = 按班级编排,
        大考场编排,
        ByNewMode = 大考场编排,
        PersonalizedExamination = 大考场编排,
        OrderOfPaper,
        Role,
        OSkip,
        Scatter
    }
}
