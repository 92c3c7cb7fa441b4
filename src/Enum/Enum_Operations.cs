namespace BELDARIO.Exam.Enum
{
    /// <summary>Permission; the value is the 1-based position in the permission code.</summary>
    public enum Enum_Operations
    {
        查看所有考试 = 1,
        IW002 = 查看所有考试,
        ExamRoomRetrieveExamRooms,
        SelfStudyModeAccess,
        管理指定考试,
        管理考场及考场分配,
        监控考试及管理试卷
    }
}
