/*
 * Hands out exam papers through a static queue shared by all callers. ApplyForDistributingPaper
 * adds at most one pending request per session and student. Distributing is an endless loop that
 * takes requests one at a time and gives each student a free answer sheet. When a session has no
 * free sheet, Distribute has more papers pre-created and puts the request back at the end of the
 * queue for a later pass. Every enqueue and dequeue happens while holding a lock on the queue
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;
using System.Data.SqlClient;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 试卷发放
    /// </summary>
    public class DistributePaper : BLL_Root
    {
        /// <summary>
        /// 试卷申请队列
        /// </summary>
        private static Queue<PaperApply> paperApplyQueue = new Queue<PaperApply>();

        private static AnswerSheetDAL answerSheetDal = new AnswerSheetDAL();
        private static ExamBLL examBll = new ExamBLL();
        private static ExamStudentBLL examStudentBll = new ExamStudentBLL();

        /// <summary>
        /// 试卷申请类
        /// </summary>
        private class PaperApply 
        {
            /// <summary>
            /// 考试节次ID
            /// </summary>
            public int ExamSessionId;

            /// <summary>
            /// 学生ID
            /// </summary>
            public int StudentId;
        }

        /// <summary>
        /// 申请发放试卷
        /// </summary>
        /// <param name="examSessionId">考试节次ID</param>
        /// <param name="studentId">学生ID</param>
        public static void ApplyForDistributingPaper(int examSessionId, int studentId) 
        {
            // The duplicate check and the enqueue share one lock, so two simultaneous requests for
            // the same student and session cannot both pass the check.
            lock (paperApplyQueue)
            {
                if (!CheckExsit(examSessionId, studentId))
                {
                    paperApplyQueue.Enqueue(new PaperApply() { ExamSessionId = examSessionId, StudentId = studentId });
                }
            }
        }

        /// <summary>
        /// 发放试卷
        /// </summary>
        public static void Distributing()
        {
            while (true)
            {
                // When the queue is empty the loop waits four seconds before looking again, so a
                // new request can wait up to that long to be picked up.
                if (paperApplyQueue.Count <= 0)
                {
                    Thread.Sleep(4000);
                    continue;
                }                

                PaperApply paperApply;
                lock (paperApplyQueue)
                {
                    paperApply = paperApplyQueue.Dequeue();
                }
                // A request that throws is logged and not queued again, and the loop goes on
                // serving the rest.
                try
                {
                    Distribute(paperApply);
                }
                catch (SqlException e) 
                {
                    WriteSystemLog(e.Message);
                }
                catch (Exception e)
                {
                    WriteSystemLog(e.Message);
                }
            }
        }

        /// <summary>
        /// 检测该信息是否已存在
        /// </summary>
        /// <param name="examSessionId">考试节次ID</param>
        /// <param name="studentId">学生ID</param>
        /// <returns></returns>
        private static bool CheckExsit(int examSessionId, int studentId) 
        {
            try
            {
                // First throws InvalidOperationException when nothing matches, which becomes
                // false. It scans the whole queue and is only called while the caller holds the
                // queue lock.
                paperApplyQueue.First(apply => apply.StudentId == studentId && apply.ExamSessionId == examSessionId);

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// 发放
        /// </summary>
        /// <param name="paperApply">试卷申请类</param>
        private static void Distribute(PaperApply paperApply) 
        {
            // The query asks for this session's sheets whose UserID is -1. The first match has its
            // UserID replaced by the student's below, so it stops matching, and the next request
            // gets a different sheet.
            Filter_AnswerSheet filter = new Filter_AnswerSheet()
            {
                ExamSessionID = paperApply.ExamSessionId,
                UserID = -1
            };

            IList<AnswerSheet>  answerSheetist = answerSheetDal.FindBy(filter.ConvertToQuery());
            if (answerSheetist.Count > 0) 
            {
                // Only the Id is taken from the found sheet. A new AnswerSheet carrying that Id is
                // filled with the student's details and saved.
                AnswerSheet parentAnswerSheet = new AnswerSheet(answerSheetist[0].Id.Value);

                // The student's name, class and school are looked up through the exam that the
                // found sheet belongs to.
                ExamStudent examStudent = examStudentBll.RetrieveStudentByExamIdAndUserId(answerSheetist[0].ExamID.Value, paperApply.StudentId);

                parentAnswerSheet.UserID = paperApply.StudentId;
                parentAnswerSheet.StudentName = examStudent.RealName;
                parentAnswerSheet.ClassId = examStudent.ClassID;
                parentAnswerSheet.ClassName = examStudent.ClassName;
                parentAnswerSheet.ExamState = Enum_ExamState.Doing;
                parentAnswerSheet.SchoolName = examStudent.SchoolName;

                answerSheetDal.Save(parentAnswerSheet);
            }
            else
            {
                // The number of papers to pre-create is a system setting converted to int. A
                // non-numeric value makes Convert throw, and Distributing then logs the error and
                // drops the request.
                examBll.PreCreatePapers(paperApply.ExamSessionId, Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey, true)));
                              
                // The request is queued again without the duplicate check, so it is retried once
                // the new papers exist.
                lock (paperApplyQueue)
                {
                    paperApplyQueue.Enqueue(paperApply);
                }
            }          
        } 
    }
}
