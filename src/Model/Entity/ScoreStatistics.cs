using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 一次考试的成绩统计
    /// </summary>
    [Serializable]
    public class ScoreStatistics
    {
        public List<int> AbsentStudentUserID { get; set; }
        public int? ActiveHandInStudents { get; set; }
        public int? ActualArriveStudents { get; set; }
        public int? AutoHandInStudents { get; set; }
        public double? AverageScore { get; set; }
        public string BarGraphFilePath { get; set; }
        public string BrokenGraphFilePath { get; set; }
        public int? ClassID { get; set; }
        public List<ErrorDetail> ErrorDetails { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public string ExamName { get; set; }
        public TimeSpan? ExamSessionTimeSpan { get; set; }
        public string ExamSolution { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public int? ExceptionalStudents { get; set; }
        public int? FailStudents { get; set; }
        public int? GeneralStudents { get; set; }
        public List<KPRate> KnowledgePointOfRate { get; set; }
        public double? MaxScore { get; set; }
        public double? MinScore { get; set; }
        public int? PaperScore { get; set; }
        public string PaperType { get; set; }
        public string PieGraphFilePath { get; set; }
        public double? RateOfAbsent { get; set; }
        public double? RateOfExceptional { get; set; }
        public double? RateOfGeneral { get; set; }
        public double? RateOfNonePass { get; set; }
        public double? RateOfWell { get; set; }
        public int? ShouldArriveStudents { get; set; }
        public string StandardDistributionGraphFilePath { get; set; }
        public double? VarianceOfClass { get; set; }
        public int? WellStudents { get; set; }
    }
}
