using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 考场结果包
    /// </summary>
    [Serializable]
    public class ExamResultPackage
    {
        public List<ExamSessionBriefInfo> ExamSessionInfo { get; set; }
        public List<AnswerSheetBriefInfo> AnswerSheetInfos { get; set; }
        public List<BizCenterExamLog> CenterExamLog { get; set; }
    }
}
