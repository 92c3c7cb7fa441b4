using System.Collections.Generic;
using DataAdapter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL:ExamBLLBase
    {
        /// <summary>
        /// Start-time and created-time orderings are separate values; the numeric values start at
        /// 1, so a default of 0 matches none of them.
        /// </summary>
        public enum SortOrder
        {
            /// <summary>
            /// 按时间升序
            /// </summary>
            OrderByStartTimeAsc=1,

            /// <summary>
            /// 按时间降序
            /// </summary>
            OrderByStartTimeDesc=2,

            /// <summary>
            /// 按创建时间降序
            /// </summary>
            OrderByCreatedTimeDesc=3,
        }

        /// <summary>
        /// 创建考试参数
        /// </summary>
        private struct CreateExamStruct
        {
            /// <summary>
            /// 考试
            /// </summary>
            public Exams exam;
            /// <summary>
            /// 考试场次
            /// </summary>
            public ExamSession[] examSessions;

            /// <summary>
            /// 参加考试的班级Id集合
            /// </summary>
            public IEnumerable<int> examClassIds;
        }
    }
}
