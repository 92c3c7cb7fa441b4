using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考点考生的考试情况
    /// </summary>
    [Serializable]
    public class StudentExamInfo : ExRoomset
    {
        public int answerSheetId { get; set; }
        public string centerState { get; set; }
        public string Remarks { get; set; }
    }
}
