using System;
using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_SubScore : Framework.Model.Filter
    {
        /// <summary>IdCardNumber is one of these.</summary>
        [Field("IdCardNumber")]
        public IEnumerable<string> IDcards { get; set; }
        /// <summary>Recorded (column DateTime) after this.</summary>
        public DateTime? TimeGreaterThan { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(TimeGreaterThan));
            if (TimeGreaterThan != null) list.Add(new Criterion("DateTime", CriterionOperator.Greater, TimeGreaterThan.Value));
            return list;
        }
    }
}
