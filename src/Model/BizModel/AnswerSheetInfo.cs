using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 试卷包中的答题卡及其明细
    /// </summary>
    [Serializable]
    public class AnswerSheetInfo
    {
        public AnswerSheet AnswerSheet { get; set; }
        public List<AnswerSheetDetail> AnswerSheetDetail { get; set; }
    }
}
