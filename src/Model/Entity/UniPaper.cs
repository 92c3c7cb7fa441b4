using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试的统一试卷方案（所用试卷及是否随机）
    /// </summary>
    [Serializable]
    public class UniPaper
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public bool? IsRandomOrder { get; set; }
        public List<string> PaperNames { get; set; }
        public string PapersCollection { get; set; }
        public int? PapersCount { get; set; }
    }
}
