using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考点考试日志
    /// </summary>
    [Serializable]
    public class CenterExamLog
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public int? ExamRoomId { get; set; }
        public int? ExamSessionId { get; set; }
        public int? OperatorId { get; set; }
        public int? ReceiverId { get; set; }
        public Enum_CenterExamLogType? OperationType { get; set; }
        public string OperationInfo { get; set; }
        public DateTime? OperateTime { get; set; }
    }
}
