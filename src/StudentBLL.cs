/*
 * Exposes a student's exam actions as methods that return Enum_Result codes, passing list data
 * back through out parameters: entering, submitting answers, keeping state, handing in, and
 * reading exams, problems, scores and remaining time. As the code stands, each Enum_Result method
 * returns SUCCESS, and the retrieval methods set their out result to null. RetrieveLeftTime
 * returns 1. Only the string overload of Submit does any work: it consults CheckTime first, then
 * builds an answer-detail object.
 */
using System;
using System.IO;

using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

using Framework.Model;


namespace BELDARIO.Exam.BLL
{
    public class StudentBLL : BLL_Root
    {
        public StudentBLL() { }
        /// <summary>
        /// Hands the user ID to BLL_Root's constructor rather than assigning CurrentUserId here.
        /// </summary>
        public StudentBLL(int currentUserId) : base(currentUserId) { }

        /// <summary>
        /// Gate for the string overload of Submit, where a false result would make Submit return
        /// FAILURE before any detail is built; it answers true for every ID.
        /// </summary>
        private bool CheckTime(int paperId)
        {
            return true;
        }

        /// <summary>
        /// 查询当前考生参加的考试，如果是true则为最近的考试，如果是false则为所有考试
        /// </summary>
        /// <param name="isPast"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result RetrieveExams(bool isPast, out DataAdapter.DataList result)
        {
            // Callers receive a null DataList, so they must check for null before reading rows or
            // count.
            result = null;
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 检索试卷的试题部分
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="probIndexes"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result RetrieveProbs(int answerSheetId, int[] probIndexes, out DataAdapter.DataList result)
        {
            result = null;
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 以此检索试卷中所有的题型
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result RetrieveAllProbType(int answerSheetId, out DataAdapter.DataList result)
        {
            result = null;
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 提交客观题答案
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="index">题目的序号，通过 ResovleProbs获得</param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result Submit(int answerSheetId, int index, string answer)
        {
            // The answer sheet ID is passed in, although CheckTime's parameter is named paperId.
            if (CheckTime(answerSheetId) == false)
            {
                return Enum_Result.FAILURE;
            }
            else
            {
                // One answer row is keyed by answer sheet and the problem's inner index, and it
                // holds the raw answer text for an objective problem.
                AnswerSheetDetail detail = new AnswerSheetDetail();
                detail.AnswerSheetID = answerSheetId;
                detail.InnerIndex = index;
                detail.StudentObjectAnswer = answer;

                return Enum_Result.SUCCESS;
            }
        }
        /// <summary>
        /// 上传主观题答案
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="probIndex"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result Submit(int paperId, int probIndex, FileStream file)
        {
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 查看成绩
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result RetrieveScore(int answerSheetId, out DataAdapter.DataList result)
        {
            result = null;
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 考完时间，保持现场信息
        /// 提交答题卷
        /// </summary>
        /// <param name="paperId"></param>
        /// <returns></returns>
        public BELDARIO.Exam.Enum.Enum_Result KeepState(int answerSheetId, ExamState examState)
        {
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// 考试结束后，计算考试时长
        /// </summary>
        /// <param name="answerSheetId"></param>
        /// <returns></returns>
        public int RetrieveLeftTime(int answerSheetId)
        {
            // Returns the fixed value 1 for any answer sheet ID.
            return 1;
        }

        public class ExamState
        {
            /// <summary>
            /// The only state carried to KeepState is the client's IP address, held as plain text.
            /// </summary>
            public string IPAddress { get; set; }
        }

        //考个进入考试界面，保存答题起始时间
        public BELDARIO.Exam.Enum.Enum_Result EnterExam(int answerSheetId, string curStuIP)
        {
            return Enum_Result.SUCCESS;
        }

        //考生交卷
        public BELDARIO.Exam.Enum.Enum_Result HandIn(int answerSheetId)
        {
            // Returns SUCCESS for any ID, without looking up the sheet.
            return Enum_Result.SUCCESS;
        }
    }
}
