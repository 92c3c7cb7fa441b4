using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgeDetail : Framework.Model.Filter
    {
        public int? AnswerSheetDetailID { get; set; }
        public List<int> AnswerSheetDetailIDs { get; set; }
        public bool? Disposed { get; set; }
        public int? ExamID { get; set; }
        public int? JGroupID { get; set; }
        public Enum_JudgeMode? JudgeMode { get; set; }
        public int? Judger { get; set; }
        public List<int> Judgers { get; set; }
        public Enum_JudgeTimes? JudgeTimes { get; set; }
        public Enum_JudgeTimes? JudgeTimes_NE { get; set; }
        public bool? ScoreIsNull { get; set; }
    }
}
