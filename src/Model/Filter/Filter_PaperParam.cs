using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PaperParam : Framework.Model.Filter
    {
        public int? AuthorID { get; set; }
        /// <summary>Id other than this.</summary>
        public int? IdIsNot { get; set; }
        public string Name { get; set; }
        public Enum_State? State { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(IdIsNot));
            if (IdIsNot != null) list.Add(new Criterion("Id", CriterionOperator.NotEqual, IdIsNot.Value));
            return list;
        }
    }
}
