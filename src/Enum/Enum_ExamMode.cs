namespace BELDARIO.Exam.Enum
{
    /// <summary>Kind and paper-delivery mode of an exam.</summary>
    public enum Enum_ExamMode
    {
        考试,
        Formal = 考试,
        正常考试 = 考试,
        练习,
        Free = 练习,
        会议考试,
        学校考试,
        断网考试,
        Simulation,
        Distributed = 考试,
        Centralized = Simulation + 2,
        ProtectExam,
        不发包
    }
}
