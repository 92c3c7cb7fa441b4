using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 答题卡
    /// </summary>
    [Serializable]
    public class AnswerSheet
    {
        public AnswerSheet()
        {
        }

        public AnswerSheet(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ExamSessionID { get; set; }
        public int? UserID { get; set; }
        public int? PaperId { get; set; }
        public int? SchoolId { get; set; }
        public int? ClassId { get; set; }
        public string ExamName { get; set; }
        public string PaperName { get; set; }
        public string SchoolName { get; set; }
        public string ClassName { get; set; }
        public string StudentName { get; set; }
        public Enum_Sex? Sex { get; set; }
        public string IDCardNumber { get; set; }
        public string PersonNumber { get; set; }
        public string TestCardNum { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_StudentState? StudentState { get; set; }
        public Enum_StudentState? CenterStudentState { get; set; }
        public Enum_PaperJudgeState? PaperJudgeState { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public DateTime? HandInTime { get; set; }
        public DateTime? LastContact { get; set; }
        public int? TimeDelay { get; set; }
        public int? DelayTimes { get; set; }
        public bool? IsOnline { get; set; }
        public bool? IsManulSubmit { get; set; }
        public string IPAddress { get; set; }
        public double? PaperScore { get; set; }
        public double? ObjectiveScore { get; set; }
        public double? SubjectiveScore { get; set; }
        public double? TotalScore { get; set; }
        public bool? SubPassed { get; set; }
        public Enum_ScoreLevels? ScoreLevel { get; set; }
        public int? Ranking { get; set; }
        public List<ProblemTypeCount> ProblemTypeCountList { get; set; }
    }
}
