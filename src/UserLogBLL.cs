/*
 * Records, pages through and deletes user log entries via a static DAL shared by all instances.
 * Retrieval joins AND criteria and optional OR criteria into one query, fetches one page plus the
 * total count, and rewrites client IPs for display.
 */
using System;
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class UserLogBLL : BLL_Root
    {
        private static UserLogDAL logDAL = new UserLogDAL();

        public UserLogBLL()
            : base()
        {
        }

        public UserLogBLL(int CurrentUserID) : base(CurrentUserID)
        {
            CurrentUserId = CurrentUserID;
        }

        /// <summary>
        /// 创建日志
        /// </summary>
        public int Create(Log l)
        {
            return logDAL.Add(l);
        }

        /// <summary>
        /// 日志查询
        /// </summary>
        public Enum_Result Retrieve(Filter_Log filter_and, int RowsPerPage, int CurrentPageNo, out DataList<Log> result, Filter_Log filter_or = null)
        {
            try
            {
                result = new DataList<Log>();

                int totalCount = 0;
                Query query = new Query(false, false);
                query.AddAndCriterion(filter_and.GetCriterions());
                if (filter_or != null)
                {
                    // OR criteria are added only when a second filter is given.
                    query.AddOrCriterion(filter_or.GetCriterions());
                }
                // The start row is 1-based: page 3 with 20 rows per page starts at row 41;
                // totalCount comes back by ref with the full match count.
                System.Collections.Generic.IList<Log> logs = logDAL.FindBy(query, (CurrentPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref totalCount);
                result.count = totalCount;
                result.data.rows = logs.ToList();
                result.data.rows.ForEach(x => {
                    // The IPv6 loopback is shown in its IPv4 form, and a missing address as "-".
                    if (x.ClientIP == "::1") x.ClientIP = "127.0.0.1"; 
                    if(string.IsNullOrEmpty(x.ClientIP)) x.ClientIP = "-";
                    });
                return Enum_Result.Success;
            }
            catch (ApplicationException ex)
            {

                // Only ApplicationException is caught, and it is rethrown as a new one that
                // carries just the message; other exceptions pass through unchanged.
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// 通过LogId获取一个log对象
        /// </summary>
        public Log RetrieveLogById(int logId)
        {
            return logDAL.FindBy(logId);
        }

        /// <summary>
        /// 通过ids数组删除日志表中的数据
        /// </summary>
        public Enum_Result Delete(int[] IDs)
        {
            // Each id is removed with a separate call; an exception stops the loop and keeps the
            // earlier removals.
            foreach (int id in IDs)
            {
                logDAL.Remove(id);
            }
            return Enum_Result.Success;
        }

        public Enum_Result Delete()
        {
            try
            {
                // Any exception from the parameterless Remove is replaced by an
                // ApplicationException with a fixed message, dropping the original details.
                logDAL.Remove();
            }
            catch (Exception)
            {

                throw new ApplicationException("删除失败");
            }

            return Enum_Result.Success;
        }
    }
}
