using System;
using System.Linq;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 答题卡明细（每题一条）
    /// </summary>
    [Serializable]
    public class AnswerSheetDetail
    {
        public AnswerSheetDetail()
        {
        }

        public AnswerSheetDetail(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public int? AnswerSheetID { get; set; }
        public int? ExamID { get; set; }
        public int? PaperId { get; set; }
        public int? SchoolId { get; set; }
        public int? ProbID { get; set; }
        public int? ProblemTypeID { get; set; }
        public int? KPId { get; set; }
        public string KPIDs { get; set; }
        public int? InnerIndex { get; set; }
        public bool? IsObject { get; set; }
        public double? ProblemScore { get; set; }
        public double? Difficulty { get; set; }
        public Enum_HardDegree? DifficultyLevel { get; set; }
        public string ObjectProbAnswer { get; set; }
        public string StudentObjectAnswer { get; set; }
        /// <summary>
        /// 学生客观题答案的各个选项（多选题部分作答时逐项核对）
        /// </summary>
        public string[] StudentObjectAnswerArr
        {
            get { return StudentObjectAnswer == null ? new string[0] : StudentObjectAnswer.Trim().Select(c => c.ToString()).ToArray(); }
        }
        public byte[] StudentSubjectAnswer { get; set; }
        public bool StudentSubjectAnswerIsNull
        {
            get { return StudentSubjectAnswer == null; }
        }
        public string StudentSubjectFileName { get; set; }
        public string StudentSubjectFileType { get; set; }
        public Enum_InputType? InputType { get; set; }
        public bool? HasSubmit { get; set; }
        public bool? HasCounted { get; set; }
        public bool? IsProcessingJudge { get; set; }
        public Enum_JudgeState? JudgeState { get; set; }
        public int? JudgeStandardCount { get; set; }
        public double? Score { get; set; }
        public Problem ProblemInfo { get; set; }
    }
}
