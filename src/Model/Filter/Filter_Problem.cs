using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Problem : Framework.Model.Filter
    {
        public Enum_HardDegree? Difficulty { get; set; }
        /// <summary>Difficulty between Min and Max.</summary>
        [Field("Difficulty")]
        public Range<double> DifficultyOfDouble { get; set; }
        public string GUID { get; set; }
        /// <summary>Problems of the bank, not the copies that belong to a fixed paper: PaperID is null.</summary>
        public bool? IsNotFixedPaperProblem { get; set; }
        /// <summary>Problems linked to this knowledge point (Prob_KP); KpIds, when set, takes its place.</summary>
        public int? KpId { get; set; }
        /// <summary>Problems linked to one of these knowledge points (Prob_KP).</summary>
        public List<int> KpIds { get; set; }
        /// <summary>Id none of these; callers add to it, so it starts empty.</summary>
        public List<int> NotInProblemIds { get; set; } = new List<int>();
        public int? PaperID { get; set; }
        /// <summary>Id is one of these.</summary>
        [Field("Id")]
        public IEnumerable<int> ProblemIds { get; set; }
        /// <summary>The problem type id (ProbTypeID).</summary>
        [Field("ProbTypeID")]
        public int? ProblemType { get; set; }
        public Enum_State? State { get; set; }
        public List<Enum_State> States { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(IsNotFixedPaperProblem), nameof(NotInProblemIds), nameof(KpId), nameof(KpIds));
            var kpIds = KpIds ?? (KpId != null ? new List<int> { KpId.Value } : null);
            if (kpIds != null) list.Add(new Criterion(null, CriterionOperator.Sql)
            {
                Sql = kpIds.Count == 0 ? "1 = 0" : "\"id\" IN (SELECT \"id\" FROM \"prob_kp\" WHERE \"kpid\" IN (" + string.Join(", ", kpIds) + "))"
            });
            if (IsNotFixedPaperProblem != null) list.Add(new Criterion("PaperID", IsNotFixedPaperProblem.Value ? CriterionOperator.IsNull : CriterionOperator.IsNotNull));
            if (NotInProblemIds != null) CriterionHelper.AddNotIn(list, "Id", NotInProblemIds);
            return list;
        }
    }
}
