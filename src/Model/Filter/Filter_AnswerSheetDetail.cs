using System.Collections.Generic;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AnswerSheetDetail : Framework.Model.Filter
    {
        public int? AnswerSheetId { get; set; }
        public List<int> AnswerSheetIds { get; set; }
        public int? ExamID { get; set; }
        public bool? HasSubmit { get; set; }
        public int? Id { get; set; }
        public List<int> Ids { get; set; }
        public int? InnerIndex { get; set; }
        public bool? IsObject { get; set; }
        public bool? IsProcessingJudgeIsNull { get; set; }
        public int? KPId { get; set; }
        public List<int> KPIds { get; set; }
        public int? ProbID { get; set; }
        public List<int> ProbIDs { get; set; }
        /// <summary>Positions of the problems in the paper: InnerIndex is one of these.</summary>
        [Field("InnerIndex")]
        public List<int> ProblemIndexes { get; set; }
        public int? ProblemTypeID { get; set; }
        public List<int> ProblemTypeIDs { get; set; }
        public bool? ScoreIsNull { get; set; }
    }
}
