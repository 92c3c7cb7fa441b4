using System;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 结果包中的答题明细
    /// </summary>
    [Serializable]
    public class AnswerSheetDetailBriefInfo
    {
        public int? AnswerSheetDetailID { get; set; }
        public bool? HasSubmit { get; set; }
        public string StudentObjectAnswer { get; set; }
        public byte[] StudentSubjectAnswer { get; set; }
        public string StudentSubjectFileName { get; set; }
        public string StudentSubjectFileType { get; set; }
    }
}
