/*
 * Reads the session times of an exam through a single static data-access object shared by every
 * instance. A filter holding only the exam ID is turned into a query and passed to the DAL. The
 * results are either returned as they are, wrapped in a DataList together with their row count, or
 * counted. One session time can also be fetched by its ID, and no method here writes data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 用于对试场时间的操作
    /// </summary>
    public class SessionTimeBLL : BLL_Root
    {
        /// <summary>
        /// Static, so every SessionTimeBLL object queries through this same instance.
        /// </summary>
        static BELDARIO.Exam.SQLServerDAL.SessionTimeDAL sessionTimeDal = new SQLServerDAL.SessionTimeDAL();


        public SessionTimeBLL(int currentUserId)
        {
            // Assigns CurrentUserId directly, where StudentBLL passes the ID to the BLL_Root
            // constructor instead.
            CurrentUserId = currentUserId;
        }

        public SessionTimeBLL()
        {
        }

        public BELDARIO.Exam.Enum.Enum_Result RetrieveSessionTimesByExamID(int examID, out DataAdapter.DataList<SessionTime> sessionTimes)
        {
            sessionTimes = new DataAdapter.DataList<SessionTime>();

            var filter = new Filter_SessionTime();
            filter.ExamID = examID;
            // The as-cast expects FindBy to return a List<SessionTime>; for any other result type
            // rows becomes null and reading Count on the next line throws.
            sessionTimes.data.rows = sessionTimeDal.FindBy(filter.ConvertToQuery()) as List<SessionTime>;
            sessionTimes.count = sessionTimes.data.rows.Count;

            return Enum_Result.SUCCESS;
        }

        public IEnumerable<SessionTime> RetrieveSessionTimesByExamID(int examId)
        {
            var filter = new Filter_SessionTime();
            filter.ExamID = examId;
            return sessionTimeDal.FindBy(filter.ConvertToQuery());
        }

        public SessionTime Retrieve(int id)
        {
            return sessionTimeDal.FindBy(id);
        }

        public int RetrieveSessionTimeCount(int examId)
        {
            return sessionTimeDal.Count(new Filter_SessionTime() { ExamID = examId }.ConvertToQuery());
        }
    }
}
