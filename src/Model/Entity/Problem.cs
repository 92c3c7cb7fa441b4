using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题
    /// </summary>
    [Serializable]
    public class Problem
    {
        public Problem()
        {
        }

        public Problem(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public string Answer { get; set; }
        public byte[] AnswerBin { get; set; }
        public byte[] AttachData { get; set; }
        public string AttachFileName { get; set; }
        public string AuditAdvice { get; set; }
        public string Auditor { get; set; }
        public DateTime? AuditTime { get; set; }
        public string Author { get; set; }
        public string Category { get; set; }
        public string ClassicalLevel { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int? CreaterID { get; set; }
        public double? Difficulty { get; set; }
        public string DifficultyText { get; set; }
        public int? Discrimination { get; set; }
        public int? DoneTime { get; set; }
        public string DownLoadFileExtensionName { get; set; }
        public string EduStage { get; set; }
        public DateTime? ExposalDate { get; set; }
        public List<ProblemExtendProperties> ExtendProperties { get; set; }
        public int? FiledCount { get; set; }
        public string FingerPrintCode { get; set; }
        public string FixPaperName { get; set; }
        public int? GenerateTimes { get; set; }
        public string GUID { get; set; }
        public bool? HasBeenAddedToLib { get; set; }
        public ProblemIntegrityInfo IntegrityInfo { get; set; }
        public bool? IsUploadFileSameWithDownloadFile { get; set; }
        public string ItemCategory { get; set; }
        public byte[] JudgeStandard { get; set; }
        public int? JudgeStandardCount { get; set; }
        public string JudgeStandardFileName { get; set; }
        public string KPIDs { get; set; }
        public string LastModifyName { get; set; }
        public DateTime? LastModifyTime { get; set; }
        public double? ModifiedDifficulty { get; set; }
        public int? ModifiedDiscrimination { get; set; }
        public int? PaperID { get; set; }
        public string ProblemFileName { get; set; }
        public int? ProbTypeID { get; set; }
        public string ProbTypeName { get; set; }
        public byte[] ProContent { get; set; }
        public string ProContentText { get; set; }
        public byte[] ProDetail { get; set; }
        public string ProDetailFileName { get; set; }
        public int? RightCount { get; set; }
        public int? Score { get; set; }
        public string Secrecy { get; set; }
        public string Source { get; set; }
        public Enum_State? State { get; set; }
        public string TeachDemand { get; set; }
        public string TestRequirement { get; set; }
        public string UploadFileExtensionName { get; set; }
        public int? UsageID { get; set; }
        public int? UsedCount { get; set; }
        public int? WrongCount { get; set; }
    }
}
