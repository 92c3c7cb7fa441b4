using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 试卷包中的考试及场次
    /// </summary>
    [Serializable]
    public class ExamInfo
    {
        public Exams Exam { get; set; }
        public List<ExamSessionInfo> ExamSessions { get; set; }
    }
}
