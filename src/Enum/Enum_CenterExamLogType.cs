namespace BELDARIO.Exam.Enum
{
    /// <summary>Kind of exam-centre log entry.</summary>
    public enum Enum_CenterExamLogType
    {
        Login,
        开启考试,
        SubmitPaper,
        StudentHandIn,
        MarkCheat,
        ExamTimeDelay,
        ChangeMachine
    }
}
