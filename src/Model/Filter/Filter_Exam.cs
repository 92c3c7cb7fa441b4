using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Exam : Framework.Model.Filter
    {
        public int? CreaterID { get; set; }
        public Enum_Currency? Currency { get; set; }
        /// <summary>Exams ended by this time: ExamEndTime not later than this.</summary>
        public DateTime? ExamEndTime { get; set; }
        /// <summary>ExamEndTime earlier than this.</summary>
        public DateTime? ExamEndTimeLessThan { get; set; }
        public Enum_ExamMode? ExamMode { get; set; }
        public List<Enum_ExamMode> ExamModes { get; set; }
        public string ExamName { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public List<Enum_ExamState> ExamStates { get; set; }
        public int? Id { get; set; }
        /// <summary>Id other than this.</summary>
        public int? IdNotEqual { get; set; }
        public IEnumerable<int> IDs { get; set; }
        public Enum_ExamJudgeState? JudgeState { get; set; }
        public Enum_Position? Position { get; set; }
        public Enum_State? State { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(ExamEndTime), nameof(ExamEndTimeLessThan), nameof(IdNotEqual));
            if (ExamEndTime != null) list.Add(new Criterion("ExamEndTime", CriterionOperator.LessOrEqual, ExamEndTime.Value));
            if (ExamEndTimeLessThan != null) list.Add(new Criterion("ExamEndTime", CriterionOperator.Less, ExamEndTimeLessThan.Value));
            if (IdNotEqual != null) list.Add(new Criterion("Id", CriterionOperator.NotEqual, IdNotEqual.Value));
            return list;
        }
    }
}
