using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_DBBackUP : Framework.Model.Filter
    {
        public Range<DateTime> BackUpTimeRange { get; set; }
        public Enum_DBBackUpType? BackUpType { get; set; }
        /// <summary>FullBackUpFilePath other than this.</summary>
        public string FullBackUpFilePathNotEqual { get; set; }
        public IEnumerable<int> Ids { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(FullBackUpFilePathNotEqual));
            if (FullBackUpFilePathNotEqual != null) list.Add(new Criterion("FullBackUpFilePath", CriterionOperator.NotEqual, FullBackUpFilePathNotEqual));
            return list;
        }
    }
}
