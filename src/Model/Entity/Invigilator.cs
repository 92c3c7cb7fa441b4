using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 监考老师与考试场次的对应
    /// </summary>
    [Serializable]
    public class Invigilator
    {
        public int? Id { get; set; }
        public int? InvigilatorID { get; set; }
        public int? ExamSessionId { get; set; }
    }
}
