/*
 * Starts score analysis for one exam by handing its ID to a new ScoreAnalysisDAL; nothing is
 * returned.
 */
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ScoreAnalysis
    {
        /// <summary>
        /// 对某一个机考考试进行成绩分析。
        /// </summary>
        /// <param name="examId">考试编号</param>
        public static void Analysis(int examId)
        {
            new ScoreAnalysisDAL().StartAnaylysis(examId);
        }
    }

}
