/*
 * Notice business logic runs through one static NoticeDAL that every call shares. It pages a
 * listing sorted by DisplayIndex and then Id, finds a notice by id, inserts with a creation time,
 * deletes by id and pins notices by restamping DisplayIndex with the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Model;
using BELDARIO.Exam.Model.Entity;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    public class NoticeBLL : BLL_Root
    {
        private static SQLServerDAL.NoticeDAL dal = new BELDARIO.Exam.SQLServerDAL.NoticeDAL();

        public static Notice GetLatestNotice()
        {
            // Asks the DAL for at most one row and returns it, or null when there are no notices.
            Notice notice = dal.FindBy(new Query(false, false), 1, null).FirstOrDefault();
            if (notice != null)
                return notice;
            else
                return null;
        }

        public static IEnumerable<Notice> GetNotice(int page, int pageSize, ref int total)
        {
            Query query = new Query();
            query.AddOrderByClause(new OrderByClause("DisplayIndex"));
            query.AddOrderByClause(new OrderByClause("Id"));
            // The page number becomes a 1-based starting row: page 3 with pageSize 10 starts at
            // row 21; total goes to the DAL by reference.
            return dal.FindBy(query, (page - 1) * pageSize + 1, pageSize, ref total);
        }
        public static Notice GetNotice(int id)
        {
            return dal.FindBy(id);
        }
        public static void Save(Notice notice)
        {
            notice.CreateTime = DateTime.Now;
            dal.Add(notice, true);
        }
        public static void Delete(IEnumerable<int> ids)
        {
            foreach (var item in ids)
            {
                dal.Remove(item);
            }
        }

        /// <summary>
        /// 置顶，首页公告的排序虽然是DisplayIndex大的在前，但是Id小的在前，因此置顶时只要改变ID比原来只要大就行了，这里利用时间
        /// </summary>
        /// <param name="ids"></param>
        public static void Top(IEnumerable<int> ids)
        {
            Notice notice = new Notice();
            // One timestamp is taken before the loop and the same Notice instance is reused, so
            // every id in the batch gets an identical DisplayIndex.
            notice.DisplayIndex = DateTime.Now;
            foreach (var item in ids)
            {
                notice.Id = item;
                dal.Save(notice);
            }
        }
    }
}
