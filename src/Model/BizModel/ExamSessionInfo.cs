using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 试卷包中的场次及答题卡
    /// </summary>
    [Serializable]
    public class ExamSessionInfo
    {
        public ExamSession ExamSession { get; set; }
        public List<AnswerSheetInfo> AnswerSheetInfos { get; set; }
    }
}
