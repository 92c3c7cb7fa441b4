using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 结果包中的答题卡状态
    /// </summary>
    [Serializable]
    public class AnswerSheetBriefInfo
    {
        public int? AnswerSheetID { get; set; }
        public DateTime? ActualStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public DateTime? HandInTime { get; set; }
        public int? TimeDelay { get; set; }
        public int? DelayTimes { get; set; }
        public bool? isManulSubmit { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_StudentState? StudentState { get; set; }
    }
}
