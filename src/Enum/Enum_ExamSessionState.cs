namespace BELDARIO.Exam.Enum
{
    /// <summary>State of an exam session.</summary>
    public enum Enum_ExamSessionState
    {
        WaitExam,
        Available = WaitExam,
        进行中,
        InProgress = 进行中,
        Examing = 进行中,
        已结束,
        Closed = 已结束,
        Finish = 已结束,
        Completed
    }
}
