using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AnswerSheetDetailWithSheetAndExamInfo : Framework.Model.Filter
    {
        public Enum_JudgeState? DetailJudgeState { get; set; }
        public List<int> ExamIDs { get; set; }
        public Enum_ExamJudgeState? ExamJudgeState_NE { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_ExamState? ExamState_GE { get; set; }
        public bool? HasSubmit { get; set; }
        public bool? IsObject { get; set; }
        public bool? ScoreIsNull { get; set; }
    }
}
