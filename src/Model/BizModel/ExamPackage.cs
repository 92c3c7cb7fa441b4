using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 考场试卷包
    /// </summary>
    [Serializable]
    public class ExamPackage
    {
        public string PackageName { get; set; }
        public Package Package { get; set; }
        public ExamInfo ExamInfo { get; set; }
        public ExamCenter ExamCenterInfo { get; set; }
        public ExamRoom ExamRoomInfo { get; set; }
        public List<Problem> ProblemsInfo { get; set; }
        public List<ProblemType> ProblemTypeInfo { get; set; }
        public IEnumerable<ExamStudent> ExamStudents { get; set; }
        public List<UserInfo> TeachersInfo { get; set; }
        public List<BigExamAdmin> Admins { get; set; }
    }
}
