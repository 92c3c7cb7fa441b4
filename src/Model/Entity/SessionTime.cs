using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 大型考试的场次时间段
    /// </summary>
    [Serializable]
    public class SessionTime
    {
        public int? Id { get; set; }
        public DateTime? EndTime { get; set; }
        public int? ExamID { get; set; }
        public DateTime? StartTime { get; set; }
    }
}
