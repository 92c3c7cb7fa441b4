using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PersonalProblemLib : Framework.Model.Filter
    {
        public Enum_PersonalProblemLibCategory? Category { get; set; }
        public IEnumerable<int> Ids { get; set; }
        public int? ProblemId { get; set; }
        public Enum_State? State { get; set; }
        public int? UserId { get; set; }
    }
}
