using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试（表 ExamInfo）
    /// </summary>
    [Serializable]
    public class Exams
    {
        public Exams()
        {
        }

        public Exams(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public string ExamName { get; set; }
        public string ExamNote { get; set; }
        public string ExamPassword { get; set; }
        public Enum_ExamMode? ExamMode { get; set; }
        public Enum_PaperType? PaperType { get; set; }
        public int? PaperSolution { get; set; }
        public string SolutionName { get; set; }
        public UniPaper UniPaper { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_State? State { get; set; }
        public Enum_LoginType? LoginType { get; set; }
        public Enum_ArrangeMentMode? ArrangeMentMode { get; set; }
        public bool? RandomArrange { get; set; }
        public bool? UseExistRoom { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public DateTime? AllowSubmitEndTime { get; set; }
        public int? ExamTime { get; set; }
        public int? MinTime { get; set; }
        public int? LatestEnterTime { get; set; }
        public double? MultiNotAllRightScore { get; set; }
        public double? PassScore { get; set; }
        public string ExamClasses { get; set; }
        public string StdentInfoDesc { get; set; }
        public string DescriptionFileName { get; set; }
        public byte[] DescriptionFile { get; set; }
        public int? StudentCount { get; set; }
        public int? ActualStudentCount { get; set; }
        public int? CompletedCount { get; set; }
        public int? CreatedPaperCount { get; set; }
        public int? ExamSessionCount { get; set; }
        public int? AnsweredSheetCount { get; set; }
        public int? AnsweredSheetWhichHasAnsweredSubjectDetailCount { get; set; }
        public int? JudgedSheetCount { get; set; }
        public int? CreaterID { get; set; }
        public string CreaterName { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int? ErrorLogId { get; set; }
        public Enum_JudgeType? JudgeType { get; set; }
        public Enum_JudgeMode? JudgeMode { get; set; }
        public Enum_ExamJudgeState? JudgeState { get; set; }
        public bool? JudgeHasOpened { get; set; }
        public int? DetailNeedJudgeCount { get; set; }
        public int? DetailJudgedCount { get; set; }
        public int? DetailWaitJudgeCount { get; set; }
        public int? LeastNumberOfJudgersPerASD { get; set; }
        public double? ThreSholdRate { get; set; }
        public bool? ProficientIsArbiter { get; set; }
        public DateTime? PackageDownloadOpenTime { get; set; }
        public DateTime? PackageDownloadCloseTime { get; set; }
        public DateTime? PackageUploadOpenTime { get; set; }
        public DateTime? PackageUploadCloseTime { get; set; }
    }
}
