using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AnswerSheet : Framework.Model.Filter
    {
        public int? ClassId { get; set; }
        public int? DelayTimes { get; set; }
        /// <summary>The sheet's end time: ExamEndTime is null (true) or not null (false).</summary>
        [Field("ExamEndTime")]
        public bool? EndTimeIsNull { get; set; }
        public DateTime? ExamEndTime_LE { get; set; }
        public int? ExamID { get; set; }
        public int? ExamSessionID { get; set; }
        public IEnumerable<int> ExamSessionIDs { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_ExamState? ExamState_GE { get; set; }
        public Enum_ExamState? ExamState_LE { get; set; }
        public IEnumerable<Enum_ExamState> ExamStates { get; set; }
        public List<int> Ids { get; set; }
        public bool? IsManulSubmit { get; set; }
        public bool? IsOnline { get; set; }
        public DateTime? LastContact { get; set; }
        /// <summary>LastContact earlier than this.</summary>
        public DateTime? LastContactLessThan { get; set; }
        /// <summary>ExamState other than this.</summary>
        public Enum_ExamState? NotExamState { get; set; }
        public Enum_PaperJudgeState? PaperJudgeState { get; set; }
        public int? SchoolID { get; set; }
        public IEnumerable<int> SchoolIds { get; set; }
        /// <summary>The students' classes: ClassId is one of these.</summary>
        [Field("ClassId")]
        public List<int> StudentClass { get; set; }
        /// <summary>ClassId is null (true) or not null (false).</summary>
        [Field("ClassId")]
        public bool? StudentClassIsNull { get; set; }
        /// <summary>StudentName contains this text.</summary>
        public string StudentNameLike { get; set; }
        public Enum_StudentState? StudentState { get; set; }
        public bool? SubPassed { get; set; }
        /// <summary>TimeDelay (minutes added) greater than this.</summary>
        public int? TimeDelayGreaterThan { get; set; }
        public int? UserID { get; set; }
        public bool? UserId_IsNull { get; set; }
        public int? UserID_NE { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(LastContactLessThan), nameof(NotExamState), nameof(StudentNameLike), nameof(TimeDelayGreaterThan));
            if (LastContactLessThan != null) list.Add(new Criterion("LastContact", CriterionOperator.Less, LastContactLessThan.Value));
            if (NotExamState != null) list.Add(new Criterion("ExamState", CriterionOperator.NotEqual, (int)NotExamState.Value));
            if (StudentNameLike != null) list.Add(new Criterion("StudentName", CriterionOperator.Like, "%" + StudentNameLike + "%"));
            if (TimeDelayGreaterThan != null) list.Add(new Criterion("TimeDelay", CriterionOperator.Greater, TimeDelayGreaterThan.Value));
            return list;
        }
    }
}
