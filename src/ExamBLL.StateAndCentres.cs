/*
 * Moves exams and their sessions to new states based on the current time. It also checks whether
 * an exam can be arranged and gathers lookups: exam centres and the schools attached to them,
 * per-centre student totals, administrator account details and answer-sheet counts.
 * UpdateExamState collects all pending changes in two lists before writing any of them.
 * CheckCanArrange and UpdateExamInfo report problems by throwing PropertyException. The school
 * lookup for an exam goes through the centre ids from GetExamCenterIdsByExamId. Each helper
 * creates its own BLL or DAL objects, so calls share no state except examDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Model;
using DataAdapter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System.Runtime.CompilerServices;
#pragma warning disable 1591

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {

        /// <summary>
        /// Pairs an exam id with a web root URL string as one value.
        /// </summary>
        private struct TestCardSendInfo
        {
            public int ExamId
            {
                get;
                set;
            }

            public string webRootUrl
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Takes a list of exams and changes, in memory and through Update, those whose time window
        /// has opened or passed. The passed-in Exams objects are changed too, so the caller sees
        /// the new ExamState.
        /// </summary>
        public void UpdateExamState(List<BELDARIO.Exam.Model.Entity.Exams> exams)
        {
            // The time is read once, so both passes compare against the same instant.
            DateTime now = DateTime.Now;

            ExamSessionBLL examSessionBll = new ExamSessionBLL();

            List<Exams> needUpdateExams = new List<Exams>();
            List<ExamSession> needUpdateExamSessions = new List<ExamSession>();


            // An exam is picked here when it is 已发布 and start <= now < end. For example, with
            // start 09:00, end 11:00 and now 10:00, it becomes 进行中. An exam whose end equals now
            // exactly matches neither pass.
            exams.FindAll(exam => { return exam.ExamStartTime <= now && exam.ExamEndTime > now && exam.ExamState == Enum.Enum_ExamState.已发布; })
                    .ForEach(exam =>
                    {
                        // Only the Id and the new state are put on this object. The full exam is
                        // not sent to Update.
                        needUpdateExams.Add(new Exams(exam.Id.Value)
                        {
                            ExamState = Enum.Enum_ExamState.进行中
                        });

                        // The in-memory state changes here, but this exam can't match the second
                        // pass, because that pass needs end < now while this one needed end > now.
                        exam.ExamState = Enum.Enum_ExamState.进行中;

                        DataList<ExamSession> examSessionList;
                        examSessionBll.RetrieveExamSessionsByExamId(exam.Id.Value, out examSessionList);

                        examSessionList.data.rows.ForEach(examSession =>
                        {
                            // Every session of the exam follows it into 进行中.
                            needUpdateExamSessions.Add(new ExamSession(examSession.Id.Value) { State = Enum.Enum_ExamSessionState.进行中 });
                        });
                    });

            // Exams still 进行中 after their end time become 已截止, and their sessions become 已结束.
            exams.FindAll(exam => { return exam.ExamEndTime < now && exam.ExamState == Enum.Enum_ExamState.进行中; })
                        .ForEach(exam =>
                        {
                            needUpdateExams.Add(new Exams(exam.Id.Value)
                            {
                                ExamState = Enum.Enum_ExamState.已截止
                            });

                            exam.ExamState = Enum.Enum_ExamState.已截止;

                            DataList<ExamSession> examSessionList;
                            examSessionBll.RetrieveExamSessionsByExamId(exam.Id.Value, out examSessionList);

                            examSessionList.data.rows.ForEach(examSession =>
                            {
                                needUpdateExamSessions.Add(new ExamSession(examSession.Id.Value) { State = Enum.Enum_ExamSessionState.已结束 });
                            });
                        });

            //更新状态
            needUpdateExams.ForEach(
                exam =>
                {
                    // Writes happen only after both passes, with exams first and then sessions. An
                    // exception partway through leaves the earlier writes in place.
                    Update(exam);
                }
            );
            needUpdateExamSessions.ForEach(methodDescription =>
            {
                examSessionBll.Update(methodDescription);
            });
        }

        /// <summary>
        /// Saves an existing exam. It needs a non-null Id, so it can't create one.
        /// </summary>
        public void UpdateExamInfo(Exams exam)
        {
            if (exam.Id == null)
            {
                throw new Framework.Model.PropertyException("修改时考试编号不能为空");
            }
            examDAL.Save(exam);
        }

        /// <summary>
        /// Looks up the administrator account linked to an exam session and returns that user's
        /// name and stored password. If UserID is null, .Value throws InvalidOperationException.
        /// </summary>
        private void GetInviligatorInfo(int examSessionId, out string username, out string psw)
        {
            BigExamAdminBLL busi = new BigExamAdminBLL();
            BigExamAdmin model = busi.RetrieveAdminByExamSessionID(examSessionId);
            UserInfo userInfo;
            new UserBLL().Retrieve(model.UserID.Value, out userInfo, null);
            username = userInfo.UserName;
            psw = userInfo.Password;
        }

        /// <summary>
        /// Does the same as GetInviligatorInfo, but finds the room administrator by exam id and
        /// room id.
        /// </summary>
        private void GetRoomAdminInfo(int examId, int roomId, out string username, out string psw)
        {
            BigExamAdminBLL busi = new BigExamAdminBLL();
            BigExamAdmin model = busi.RetrieveRoomAdminByExamIdAndRoomID(examId, roomId);
            UserInfo userInfo;
            new UserBLL().Retrieve(model.UserID.Value, out userInfo, null);
            username = userInfo.UserName;
            psw = userInfo.Password;
        }


        private List<int> GetExamCenterIdsByExamId(int examID)
        {
            Filter_ExamCenter filterExamCenter = new Model.Filter.Filter_ExamCenter();
            filterExamCenter.ExamId = examID;

            ExamCentersDAL examCenterDAL = new ExamCentersDAL();
            // The `as` cast gives null for any result type other than List<ExamCenter>, so
            // ConvertAll depends on FindBy returning that list type.
            return (examCenterDAL.FindBy(filterExamCenter.ConvertToQuery()) as List<ExamCenter>)
                                                                     .ConvertAll<int>(examcenter => { return examcenter.Id.Value; });
        }

        /// <summary>
        /// Makes two queries: first the exam's centre ids, then the attachments that match any of
        /// those ids.
        /// </summary>
        private List<SchoolAttachToExamcenter> GetSchoolAttachToExamcentersByExamID(int examID)
        {
            List<int> examCenterIDs = GetExamCenterIdsByExamId(examID);

            Filter_SchoolAttachToExamcenter filterSchoolAttachToExamcenter = new Model.Filter.Filter_SchoolAttachToExamcenter();
            filterSchoolAttachToExamcenter.ExamCenterIDs = examCenterIDs;

            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDAL = new SchoolAttachToExamcenterDAL();
            return schoolAttachToExamcenterDAL.FindBy(filterSchoolAttachToExamcenter.ConvertToQuery()) as List<SchoolAttachToExamcenter>;
        }

        /// <summary>
        /// Filters by a single centre id, not by a list of ids.
        /// </summary>
        private List<SchoolAttachToExamcenter> GetSchoolAttachToExamcentersByExamCenters(int examCenterID)
        {
            Filter_SchoolAttachToExamcenter filterSchoolAttachToExamcenter = new Model.Filter.Filter_SchoolAttachToExamcenter();
            filterSchoolAttachToExamcenter.ExamcenterId = examCenterID;

            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDAL = new SchoolAttachToExamcenterDAL();
            return schoolAttachToExamcenterDAL.FindBy(filterSchoolAttachToExamcenter.ConvertToQuery()) as List<SchoolAttachToExamcenter>;
        }

        /// <summary>
        /// Maps each centre into the business model. A null StudentCount becomes 0, but Id and
        /// SchoolId must have values.
        /// </summary>
        private List<BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter> GetTotalStudentCountInExamCenters(int examID)
        {
            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            return examCenterBll.RetrieveExamCentersByExamID(examID)
                                    .ConvertAll<BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter>(examCenter =>
                                    {
                                        return new BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter()
                                        {
                                            ID = examCenter.Id.Value,
                                            ExamCenterSchoolID = examCenter.SchoolId.Value,
                                            TotalStudents = examCenter.StudentCount.GetValueOrDefault(0)
                                        };
                                    });
        }

        /// <summary>
        /// The checks run in order, and the first one that fails sets the message that is thrown.
        /// The exam must be 创建中 and have students. It must also have at least one centre, at least
        /// as many session times as RetrieveMinSessionCount gives, and no unbound students.
        /// </summary>
        private void CheckCanArrange(int examId)
        {
            string result = "";
            //获取考试信息
            Exams exam = examDAL.FindBy(examId);

            if (exam.ExamState.Value != Enum.Enum_ExamState.创建中)
            {
                result = "只有创建中的考试才能进行考试编排";
            }
            else if (exam.StudentCount == 0)
            {
                result = "当前考试中未添加考生";
            }
            else
            {
                ExamCenterBLL examCenterBll = new ExamCenterBLL();
                if (examCenterBll.RetrieveExamCentersByExamID(examId).Count == 0)
                {
                    result = "当前考试未添加考点";
                }
                else
                {
                    int minSessionCount = RetrieveMinSessionCount(examId);
                    SessionTimeBLL sessionTimeBll = new SessionTimeBLL();
                    DataList<SessionTime> sessionTimeList;
                    sessionTimeBll.RetrieveSessionTimesByExamID(examId, out sessionTimeList);

                    // For example, a minimum of 3 with 2 configured session times fails with both
                    // numbers in the message.
                    if (sessionTimeList.count < minSessionCount)
                    {
                        result = "当前考试场次时间至少需要" + minSessionCount + "场，目前只配置了" + sessionTimeList.count + "场";
                    }
                    else if (RetrieveSchoolUnBindStudentsCount(examId) > 0)
                    {
                        result = "还有未绑定的学生，请绑定后再试";
                    }
                }
            }

            // An empty result means every check passed, and the method returns normally.
            if (result != "")
            {
                throw new Framework.Model.PropertyException(result);
            }
        }

        /// <summary>
        /// Counts answer sheets for the exam across the direct child groups of orgId.
        /// </summary>
        public void RetrieveSubScoreImport(int examId, int orgId, out int importedCount, out int totalCount)
        {
            //获得指定存组织的所有学校
            ComGroupBLL comBll = new ComGroupBLL();
            IList<ComGroup> schools = comBll.Retrieve(new Model.Filter.Filter_ComGroup { Parent_ID = orgId });
            IEnumerable<int> schoolIds = schools.Select(item => item.Id.Value);
            //总科目
            AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
            totalCount = answerSheetDAL.Count(new Model.Filter.Filter_AnswerSheet { ExamID = examId, SchoolIds = schoolIds }.ConvertToQuery());

            int unImportCount = answerSheetDAL.Count(new Model.Filter.Filter_AnswerSheet { ExamID = examId, SchoolIds = schoolIds, SubPassed = true }.ConvertToQuery());

            // The answer sheets that also match SubPassed = true are taken off the total. For
            // example, 40 total and 15 matching gives importedCount 25.
            importedCount = totalCount - unImportCount;
        }


    }
}
