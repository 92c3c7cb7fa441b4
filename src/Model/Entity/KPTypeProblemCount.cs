using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 知识点下各题型的试题数
    /// </summary>
    [Serializable]
    public class KPTypeProblemCount
    {
        public string FullPath { get; set; }
        public int? KPID { get; set; }
        public string KPName { get; set; }
        public List<ProblemTypeCount> ProblemTypeCountList { get; set; }
    }
}
