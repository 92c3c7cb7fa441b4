/*
 * Manages each organization's submission record for an exam through one shared static data-access
 * object, using filter queries. Organizations submit or withdraw, and the center then audits.
 * Refusals are saved at once. Approvals go into a static queue guarded by a static lock and are
 * drained by a static timer created on demand. The timer handler pushes each queued submission to
 * the exam system through ExamBLL, marks it passed, and then clears the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.Enum;
using System.Timers;

namespace BELDARIO.Exam.BLL
{
    public class OrgSumitInfoBLL : BLL_Root
    {
        private static OrgSumitInfoDAL dal = new OrgSumitInfoDAL();

        /// <summary>
        /// Returns the first record matching both exam and organization, or null when there is
        /// none.
        /// </summary>
        public OrgSubmitInfo Retrieve(int examId, int orgId)
        {
            Filter_OrgSumitInfo filter = new Filter_OrgSumitInfo()
            {
                ExamId = examId,
                OrgId = orgId
            };
            return dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
        }

        public IEnumerable<OrgSubmitInfo> Retrieve(int examId, Enum_SubmitState? submitState = null, Enum_SubmitState? centerAudit = null)
        {
            Filter_OrgSumitInfo filter = new Filter_OrgSumitInfo()
            {
                ExamId = examId,
                SubmitState = submitState,
                CenterAudit=centerAudit
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        public IEnumerable<OrgSubmitInfo> Retrieve(int examId, IEnumerable<int> orgIds, Enum_SubmitState? submitState = null)
        {
            Filter_OrgSumitInfo filter = new Filter_OrgSumitInfo()
            {
                ExamId = examId,
                SubmitState = submitState,
                OrgIds=orgIds
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// A new record stores only the given state, while an existing one also has its center
        /// audit reset to submit, so a refused record goes back for review.
        /// </summary>
        public void OrgSubmit(int examId, int orgId, Enum_SubmitState submitState)
        {
            OrgSubmitInfo info = Retrieve(examId, orgId);
            //验证
            if (info != null && (info.SubmitState == Enum_SubmitState.pass || info.CenterAudit == Enum_SubmitState.pass))
            {
                throw new ApplicationException("报名信息已经提交成功，不能重复提交");
            }
            if (info == null)
            {
                info = new OrgSubmitInfo();
                info.ExamId = examId;
                info.OrgId = orgId;
                info.SubmitState = submitState;
                dal.Add(info, true);
            }
            else
            {
                info.SubmitState = submitState;
                info.CenterAudit = Enum_SubmitState.submit;
                dal.Save(info);
            }
        }


        /// <summary>
        /// Withdrawal deletes the record by its id.
        /// </summary>
        public void ReBack(int examId, int orgId)
        {
            OrgSubmitInfo info = Retrieve(examId, orgId);
            if (info == null || info.CenterAudit == Enum_SubmitState.pass)
            {
                throw new ApplicationException("报名信息未提交或者已经通过中心审核，无法撤回");
            }
            dal.Remove(info.Id.Value);
        }

        public void Clear(int examId)
        {
            Filter_OrgSumitInfo filter = new Filter_OrgSumitInfo()
            {
                ExamId = examId
            };
            dal.Remove(filter.ConvertToQuery());
        }

        /// <summary>
        /// Ids of approved records waiting to be pushed; enqueue and dequeue run under locker.
        /// </summary>
        public static Queue<int> SubmitToExamSystemQueue=new Queue<int>();

        /// <summary>
        /// Set just before each push, so it holds the id being processed or last processed.
        /// </summary>
        public static int CurrentOrgSubmitId { get; private set; }

        public void CenterAuditOrgSubmit(int id, bool pass)
        {
            // A partial object: for a refusal it is saved with both states set to refuse, while an
            // approval is saved later by the timer handler.
            OrgSubmitInfo info = new OrgSubmitInfo()
            {
                Id = id,
                CenterAudit = pass ? Enum_SubmitState.pass : Enum_SubmitState.refuse
            };
            if (pass)
            {
                lock (locker)
                {
                    SubmitToExamSystemQueue.Enqueue(id);
                }
                Start();
            }
            else
            {
                info.SubmitState = Enum_SubmitState.refuse;
                dal.Save(info);
            }
        }

        private static object locker = new object();

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once a timer exists, and the
        /// inner test keeps two callers from both creating one.
        /// </summary>
        private void Start()
        {
            if (timer == null)
            {
                lock (locker)
                {
                    if (timer == null)
                    {
                        timer = new System.Timers.Timer();
                        timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                        timer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Batch form of the single-id audit; all approved ids are enqueued inside one lock before
        /// the timer starts.
        /// </summary>
        public void CenterAuditOrgSubmit(IEnumerable<int> ids, bool pass)
        {
            if (pass)
            {
                lock (locker)
                {
                    foreach (var id in ids)
                    {
                        SubmitToExamSystemQueue.Enqueue(id);
                    }
                }
                Start();
            }
            else
            {
                // Each refused id is saved as its own partial object with both states set to
                // refuse.
                foreach (var id in ids)
                {
                    OrgSubmitInfo info = new OrgSubmitInfo()
                    {
                        Id = id,
                        CenterAudit = Enum_SubmitState.refuse,
                    };
                    info.SubmitState = Enum_SubmitState.refuse;
                    dal.Save(info);
                }
            }
        }

        private static System.Timers.Timer timer = null;

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ExamBLL bll = new ExamBLL();
            // Stopping the timer first keeps later ticks from starting a second drain while this
            // loop runs.
            timer.Stop();
            // One object serves every id and only Id changes, so each save marks that record's
            // center audit as pass.
            OrgSubmitInfo info = new OrgSubmitInfo()
            {
                CenterAudit = Enum_SubmitState.pass
            };
            while (SubmitToExamSystemQueue.Count > 0)
            {
                try
                {
                    int id;
                    lock (locker)
                    {
                        id = SubmitToExamSystemQueue.Dequeue();
                    }
                    info.Id = id;
                    // Loads the stored record to get the exam and organization ids the push needs.
                    OrgSubmitInfo submitInfo = dal.FindBy(id);
                    CurrentOrgSubmitId = id;
                    bll.SubmitToExamSystem(submitInfo.ExamId.Value, submitInfo.OrgId.Value);
                    // Pass is saved only after the push returns; if a step throws, the id is
                    // already dequeued and stays unmarked.
                    dal.Save(info);
                }
                catch (Exception)
                {
                }
            }
            // Clearing the reference lets the next call to Start create a new timer.
            timer = null;
        }
    }
}
