using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 从 Word 文件分析出的一道试题
    /// </summary>
    [Serializable]
    public class WordProblem
    {
        public int? Id { get; set; }
        public byte[] Answer { get; set; }
        public string AnswerText { get; set; }
        public string AttachFileName { get; set; }
        public string Auditor { get; set; }
        public string Author { get; set; }
        public double? Difficulty { get; set; }
        public string DownloadFileEx { get; set; }
        public string ExtendInfo { get; set; }
        public bool? FileDownUpSame { get; set; }
        public string FingerPrintCode { get; set; }
        public int? ImporterId { get; set; }
        public bool? IsPaper { get; set; }
        public byte[] JudgeStandard { get; set; }
        public string JudgeStandardText { get; set; }
        public string KPCodes { get; set; }
        public string PaperName { get; set; }
        public double? PaperScore { get; set; }
        public byte[] ProAttach { get; set; }
        public byte[] ProContent { get; set; }
        public string ProContentText { get; set; }
        public string ProTypeName { get; set; }
        public string UploadFileEx { get; set; }
    }
}
