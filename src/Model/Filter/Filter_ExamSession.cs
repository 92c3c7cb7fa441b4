using System;
using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamSession : Framework.Model.Filter
    {
        /// <summary>Sessions ended by this time: EndTime not later than this.</summary>
        public DateTime? EndTime { get; set; }
        public int? ExamId { get; set; }
        public List<int> ExamIds { get; set; }
        public int? ExamRoomID { get; set; }
        public IEnumerable<int> ExamRoomIDs { get; set; }
        public List<int> Ids { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(EndTime));
            if (EndTime != null) list.Add(new Criterion("EndTime", CriterionOperator.LessOrEqual, EndTime.Value));
            return list;
        }
    }
}
