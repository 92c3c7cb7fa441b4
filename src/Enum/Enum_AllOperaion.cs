namespace BELDARIO.Exam.Enum
{
    /// <summary>Logged and authorised operations.</summary>
    public enum Enum_AllOperaion
    {
        Login,
        登录系统 = Login,
        CheckSelectedExam,
        创建考试,
        ExamManagement_CreateBatch,
        BigExamAdmin,
        UpdateProblem,
        AuditProblem,
        RetrieveProblemImportHistory,
        导入套卷,
        Enum_AutoJudge,
        CanChangeArrangementMode,
        CanEditAnswerSheet,
        CanChangeExamState,
        CanGraded,
        GetRealTimeInfo,
        查看考场分配界面,
        考试监控_场次详情,
        考试监控_单场次查询
    }
}
