using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgerAndASDBindInfo : Framework.Model.Filter
    {
        public int? ASDID { get; set; }
        public List<int> ASDIDs { get; set; }
        public int? ExamID { get; set; }
        public Enum_JudgerJudgeState? JudgeState { get; set; }
        public Enum_JudgerJudgeState? JudgeState_NE { get; set; }
        public int? UserID { get; set; }
    }
}
