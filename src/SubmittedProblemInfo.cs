using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 试卷交卷信息
    /// </summary>
    public class SubmittedProblemInfos
    {
        /// <summary>
        /// Null unless a caller sets it; consumers must handle a missing list.
        /// </summary>
        public IEnumerable<SubmittedProblemsInProblemType> SubmittedProblemsInProblemType { get; set; }
    }

    /// <summary>
    /// 题型交卷信息
    /// </summary>
    public class SubmittedProblemsInProblemType
    {
        public string ProblemTypeName { get; set; }

        /// <summary>
        /// 当前交卷时的已作答的题目序列（该题型下所有题目的序列）
        /// </summary>
        public IEnumerable<int> SubmittedProblemIndexes { get; set; }

        /// <summary>
        /// Count of all problems in this type, so answered versus total can be compared against
        /// SubmittedProblemIndexes.
        /// </summary>
        public int TotalProblemCountInProblemType { get; set; }

    }
}
