using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考场开考记录
    /// </summary>
    [Serializable]
    public class ExamOpenInfo
    {
        public int? Id { get; set; }
        public int? ExamRoomId { get; set; }
        public string MachineCode { get; set; }
        public DateTime? OpenTime { get; set; }
    }
}
