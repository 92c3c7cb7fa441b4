using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试场次
    /// </summary>
    [Serializable]
    public class ExamSession
    {
        public ExamSession()
        {
        }

        public ExamSession(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public string ExamName { get; set; }
        public int? ExamRoomId { get; set; }
        public string RoomName { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public Enum_ExamSessionState? State { get; set; }
        public string ExamClassList { get; set; }
        public List<Classe> ExamClassObjList { get; set; }
        public int? StudentCount { get; set; }
        public int? ActualStudentCount { get; set; }
        public int? CompleteCount { get; set; }
    }
}
