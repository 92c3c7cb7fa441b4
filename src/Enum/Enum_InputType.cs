namespace BELDARIO.Exam.Enum
{
    /// <summary>Answer input type of a problem type.</summary>
    public enum Enum_InputType
    {
        Radio,
        Mrq,
        Operate,
        Judge,
        Completion,
        Resume,
        TextInput,
        文件编程,
        TfnChoice
    }
}
