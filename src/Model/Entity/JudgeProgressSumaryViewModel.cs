using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 分组阅卷的进度汇总
    /// </summary>
    [Serializable]
    public class JudgeProgressSumaryViewModel
    {
        public int? CoundOfJudged_JGroupLeader { get; set; }
        public int? CoundOfJudged_NomalJGroup { get; set; }
        public int? CoundOfJudged_Proficient { get; set; }
        public int? CoundOfJudging_JGroupLeader { get; set; }
        public int? CoundOfJudging_NomalJGroup { get; set; }
        public int? CoundOfJudging_Proficient { get; set; }
        public int? CountOfAmbiguous_FirstTrial { get; set; }
        public int? CountOfAmbiguous_ReTrial { get; set; }
        public List<string> KpNames { get; set; }
        public List<string> RealNames { get; set; }
        public int? Remainder { get; set; }
        public int? TotalASDByTeacher { get; set; }
        public string UserNameAndRealNames { get; set; }
        public List<string> UserNames { get; set; }
    }
}
