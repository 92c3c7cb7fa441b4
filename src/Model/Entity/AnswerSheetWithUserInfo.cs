using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 答题卡及考生信息（视图）
    /// </summary>
    [Serializable]
    public class AnswerSheetWithUserInfo
    {
        public int? StudentId { get; set; }
        public int? ExamState { get; set; }
        public bool? IsManulSubmit { get; set; }
        public double? ObjScore { get; set; }
        public double? SubScore { get; set; }
        public int? PaperScore { get; set; }
    }
}
