using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 结果包中的场次状态
    /// </summary>
    [Serializable]
    public class ExamSessionBriefInfo
    {
        public int? ExamSessionID { get; set; }
        public int? ActualStudent { get; set; }
        public int? CompleteCount { get; set; }
        public Enum_ExamSessionState? State { get; set; }
    }
}
