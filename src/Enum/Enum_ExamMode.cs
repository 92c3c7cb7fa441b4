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
        Simulation,
        不发包,
        // 练习 hands papers out one by one (DistributePaper) and times each student from entry; 考试 runs
        // everyone to the session's end and lets no one back after handing in
        Distributed = 练习,
        Centralized = 考试,
        // a big exam at the centres runs offline (断网) from its package; the exam lists of both versions know it as 会议考试
        断网考试 = 会议考试,
        ProtectExam = 会议考试
    }
}
