using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 专家阅卷模式下内存中的一条待阅任务（一道答题详情）
    /// </summary>
    [Serializable]
    public class GlobalTask
    {
        public int DetailID { get; set; }
        public int ExamID { get; set; }
        public int ProbID { get; set; }
        public int SheetID { get; set; }
        public Enum_JudgeState AnswerSheetDetailJudgeState { get; set; }
    }
}
