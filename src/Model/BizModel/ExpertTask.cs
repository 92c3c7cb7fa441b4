using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 专家组待评的答题明细队列（每场考试一个）
    /// </summary>
    [Serializable]
    public class ExpertTask
    {
        public int ExamID { get; set; }
        public Queue<int> DetailIDs { get; set; } = new Queue<int>();
    }
}
