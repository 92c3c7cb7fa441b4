using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Web;

namespace BELDARIO.Exam.BLL.Judge.Controller
{
    #region 辅助类，用于结构化判卷入参，对应2种不同的判卷方法
    /// <summary>
    /// 对应ByManual
    /// </summary>
    public class AnswerDetail
    {
        /// <summary>
        /// AnswerSheetDetail的ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 试题ID
        /// </summary>
        public int ProblemID { get; set; }
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int AnswerSheetID { get; set; }
        /// <summary>
        /// 考试ID
        /// </summary>
        public int ExamID { get; set; }
        /// <summary>
        /// 判卷次数
        /// </summary>
        public JudgeTimes_enum JudgeTimes { get; set; }
    }

    /// <summary>
    /// 对应AnswerSheetJudge
    /// </summary>
    public class AnswerSheetDetailJudgeDetail
    {
        /// <summary>
        /// AnswerSheetDetail的ID
        /// </summary>
        public int AnswerDetailID { get; set; }
        /// <summary>
        /// 分数
        /// </summary>
        public double? Score { get; set; }
        /// <summary>
        /// 判卷次数 
        /// </summary>
        public JudgeTimes_enum JudgeTimes { get; set; }
        /// <summary>
        /// 判卷员
        /// </summary>
        public int Judger { get; set; }
    }
    #endregion

    #region 判卷事件参数基类
    /// <summary>
    /// 判卷事件参数基类
    /// </summary>
    public class JudgingEventArgs : EventArgs
    {
        /// <summary>
        /// AnswerSheetDetail的ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 试题ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 试卷ID
        /// </summary>
        public int AnswerSheetID { get; set; }

        /// <summary>
        /// 考试ID
        /// </summary>
        public int ExamID { get; set; }
    }
    #endregion

    #region 判卷完成事件参数基类
    /// <summary>
    /// 判卷完成事件参数基类
    /// </summary>
    public class JudgedEventArgs : EventArgs
    {
        /// <summary>
        /// AnswerSheetDetail的ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 试题ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 试卷ID
        /// </summary>
        public int AnswerSheetID { get; set; }

        /// <summary>
        /// 考试ID
        /// </summary>
        public int ExamID { get; set; }
    } 
    #endregion
}
