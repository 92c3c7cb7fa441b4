using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 答题明细及其知识点（视图）
    /// </summary>
    [Serializable]
    public class AnswerSheetDetailWithKpId
    {
        public int? ProID { get; set; }
        public int? KpId { get; set; }
        public bool? HasSubmit { get; set; }
        public double? Score { get; set; }
        public double? ProblemScore { get; set; }
    }
}
