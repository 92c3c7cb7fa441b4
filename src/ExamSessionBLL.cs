/*
 * Handles the business logic for exam sessions. It reads and writes session records through one
 * shared ExamSessionDAL and combines them with exams, answer sheets, rooms, centres and classes
 * fetched through other BLL and DAL classes. On the student entry path, the code checks the exam
 * state, a time window and a last-entry limit, and lets AnswerSheetBLL set up the answer sheet. It
 * then raises the session and exam head counts under a static lock and, in CenterTestMode, writes
 * a login log. Administrative methods open, close, delay or extend a session by saving a fresh
 * entity that carries only the session Id and the changed fields. Other methods list sessions by
 * exam, room, centre, student or monitoring rights, or export them to an Excel sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Transactions;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Methods that work per user read CurrentUserId from BLL_Root; the constructor taking a user
    /// id hands that id to the base class.
    /// </summary>
    public class ExamSessionBLL : BLL_Root
    {
        /// <summary>
        /// Static, so every instance and the static AdjustEndTime share this one DAL object.
        /// </summary>
        private static ExamSessionDAL examSessionDal = new ExamSessionDAL();

        /// <summary>
        /// Static, so all instances in the process share it; it wraps the read-then-save head count
        /// increments so that two concurrent entries cannot both read the same old count and each
        /// save that count plus one.
        /// </summary>
        static Object lockObj = new Object();

        /// <summary>
        /// Moves each session that is not Completed to InProgress while the clock is inside its
        /// StartTime..EndTime window, or to Closed once EndTime has passed. Sessions whose start is
        /// still ahead keep their state.
        /// </summary>
        private void UpdateState()
        {
            // Every session is loaded; the cast to List<ExamSession> lets ForEach be used on the
            // DAL result.
            var examSessions = examSessionDal.FindAll() as List<ExamSession>;
            List<ExamSession> newStateExamSessions = new List<ExamSession>();

            examSessions.ForEach(examSession =>
                {
                    if (examSession.State != Enum.Enum_ExamSessionState.Completed)
                    {
                        // The window is inclusive at both ends. For a session from 09:00 to 11:00:
                        // at 10:00 it becomes InProgress, at 11:05 it becomes Closed, and at 08:00
                        // neither branch runs.
                        if (examSession.StartTime <= DateTime.Now
                            && examSession.EndTime >= DateTime.Now)
                        {
                            if (examSession.State != Enum.Enum_ExamSessionState.InProgress)
                            {
                                // Sessions already in the target state are skipped, so only real
                                // changes get saved. The saved entity carries just the Id and the
                                // new State.
                                newStateExamSessions.Add(new ExamSession(examSession.Id.Value)
                                    {
                                        State = Enum_ExamSessionState.InProgress
                                    });
                            }
                        }
                        else if (examSession.EndTime < DateTime.Now)
                        {
                            if (examSession.State != Enum.Enum_ExamSessionState.Closed)
                            {
                                newStateExamSessions.Add(new ExamSession(examSession.Id.Value)
                                    {
                                        State = Enum_ExamSessionState.Closed
                                    });
                            }
                        }
                    }
                });

            // Saving happens after the whole scan, with one Save per changed session.
            newStateExamSessions.ForEach(examSession =>
                {
                    examSessionDal.Save(examSession);
                });
        }

        /// <summary>
        /// 获取当前学生可参加的考试场次
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetCurrentStudetsExamSessionIDs()
        {
            // Builds the result from the current user's answer sheets rather than from the session
            // table.
            var avaliableExamSessionIds = new List<int>();
            int currentUserId = CurrentUserId;
            var answerDal = new AnswerSheetDAL();

            // 找出所有有效的答题卡
            ((answerDal.FindBy(new Filter_AnswerSheet()
            {
                UserID = currentUserId
            }.ConvertToQuery()) as List<AnswerSheet>)).ForEach(item =>
                {
                    // Each answer sheet whose exam passes CheckIsExam adds its session id. Two
                    // sheets in the same session add that id twice, because duplicates are not
                    // removed. ExamID and ExamSessionID are read with .Value, so every sheet needs
                    // both set.
                    if (CheckIsExam(item.ExamID.Value))
                    {
                        avaliableExamSessionIds.Add(item.ExamSessionID.Value);
                    }
                });

            return avaliableExamSessionIds;
        }

        /// <summary>
        /// 考试是否可以进入，如果可以进入则返回true，否则返回false
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        private bool CheckIsExam(int examId)
        {
            Exams exam;
            // The return value of RetrieveExamById is ignored; the exam is read from the out
            // parameter.
            new ExamBLL().RetrieveExamById(examId, out exam);

            // Free mode and any mode other than Formal or Simulation go straight to false.
            if (exam.ExamMode == Enum.Enum_ExamMode.Formal
                || exam.ExamMode == Enum.Enum_ExamMode.Simulation)
            {
                // Both conditions must hold. For example, a Valid Formal exam whose ExamState is
                // ArrangeTerminated gives true, while the same exam with State not Valid gives
                // false.
                if (
                    exam.State == Enum.Enum_State.Valid
                    && (exam.ExamState == Enum.Enum_ExamState.Running || exam.ExamState == Enum.Enum_ExamState.ArrangeTerminated)
                    )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取有效的免考考试场次
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ExamSession> GetFreeExamSessions()
        {
            // Selects exams that are in Free mode, Valid, and either Running or ArrangeTerminated,
            // then collects all sessions of those exams.
            var examQuery = new Framework.Model.Query(false, null);
            examQuery.AddAndCriterion(new Filter_Exam()
                {
                    ExamMode = Enum_ExamMode.Free,
                    State = Enum_State.Valid,
                    ExamStates = new List<Enum_ExamState>() { Enum.Enum_ExamState.Running, Enum.Enum_ExamState.ArrangeTerminated }
                }.GetCriterions());

            var exams = new ExamDAL().FindBy(examQuery) as List<Exams>;

            // One filter object is reused. ExamId is overwritten for each exam before
            // ConvertToQuery builds that exam's query, so each query matches only the current
            // exam.
            var filter_examSession = new Filter_ExamSession();
            var examSessions = new List<ExamSession>();
            exams.ForEach(exam =>
                {
                    filter_examSession.ExamId = exam.Id.Value;
                    examSessions.AddRange(examSessionDal.FindBy(filter_examSession.ConvertToQuery()));
                });

            // With no matching exams, the list comes back empty.
            return examSessions;
        }

        public ExamSessionBLL() { }
        public ExamSessionBLL(int currentUserID)
            : base(currentUserID) { }

        /// <summary>
        /// 添加考试场次列表
        /// </summary>
        /// <param name="examSession"></param>
        /// <returns></returns>
        public Enum_Result AddExamSession(ExamSession[] examSession)
        {

            // Each session is added in array order through the single-item overload. The method
            // returns Success once the loop ends, whatever count the array had.
            foreach (ExamSession var in examSession)
            {
                AddExamSession(var);
            }

            return Enum_Result.Success;
        }

        /// <summary>
        /// 添加考试场次
        /// </summary>
        /// <param name="examSession"></param>
        /// <returns></returns>
        public Enum_Result AddExamSession(ExamSession examSession)
        {
            // The entity is passed to the DAL as given; the method returns Success once Add
            // completes.
            examSessionDal.Add(examSession, true);

            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取当前正在考试的考试列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ExamSession> RetrieveExamListByStudentID(IEnumerable<int> onlyInExamIds = null)
        {
            return RetrieveExamListByStudentID(Enum_ExamSessionState.InProgress, onlyInExamIds);
        }

        /// <summary>
        /// 获取当前学生的在进行的考试列表(带考场信息)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ExamSession> RetrieveExamListByStudentID(Enum_ExamSessionState state, IEnumerable<int> onlyInExamIds)
        {
            var sessions = new List<ExamSession>();

            var blle = new ExamStudentBLL();
            // Collects the ids of exams the current user is enrolled in as a student. These ids
            // drive the session query below.
            var examIds = blle.RetrieveByUserId(CurrentUserId).Select(item => item.ExamID.Value);

            var filter = new Filter_ExamSession();
            filter.ExamIds = examIds.ToList();

            var allSessions = examSessionDal.FindBy(filter.ConvertToQuery());
            sessions = allSessions.ToList();

            // Only the date parts are compared, so a session that ended earlier today is kept and
            // one that ended yesterday at 23:00 is dropped. A missing EndTime is replaced by now,
            // which keeps that session.
            sessions = sessions.FindAll(examSession => examSession.EndTime.GetValueOrDefault(DateTime.Now).Date >= DateTime.Now.Date);

            var finalSesions = new List<ExamSession>();
            // Sessions are added to the result only in CenterTestMode; in any other mode
            // finalSesions is returned as it was created.
            if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.CenterTestMode)
            {
                var answerSheetBll = new AnswerSheetBLL();
                // Limits the answer sheets to the current user within the sessions that survived
                // the date filter.
                var answerSheetFilter = new Filter_AnswerSheet()
                {
                    // 当前用户开始的答题卡场次。
                    ExamSessionIDs = sessions.Select(item => item.Id.Value),
                    UserID = CurrentUserId
                };

                foreach (var answerSheet in answerSheetBll.Retrieve(answerSheetFilter))
                {
                    // Each answer sheet maps back to its session, giving one entry per sheet.
                    // List.Find yields null when no session has that id.
                    var session = sessions.Find(item => item.Id == answerSheet.ExamSessionID);
                    finalSesions.Add(session);
                }
            }

            return finalSesions;
        }

        /// <summary>
        /// 更新考场信息
        /// </summary>
        /// <param name="examSession"></param>
        public void Update(ExamSession examSession)
        {
            examSessionDal.Save(examSession);
        }

        /// <summary>
        /// 学生进入考试场次
        /// </summary>
        /// <param name="examSessionId"></param>
        public Enum_Result StudentEnterExamSession(int examSessionId, string IPAddress)
        {
            // Loads the session and its exam up front; both are needed for the state, time and
            // mode checks below.
            var examSession = examSessionDal.FindBy(examSessionId);
            var examDal = new ExamDAL();

            var exam = examDal.FindBy(examSession.ExamId.Value);
            var returnResult = Enum_Result.UnKnowErrors;
            var now = DateTime.Now.AddMinutes(0d);
            var status = -1;
            var name = string.Empty;
            try
            {
                // A FormalTestTerminated exam is refused with the message to have it decrypted.
                // Every other exam state continues to the time checks.
                if (exam.ExamState != Enum_ExamState.FormalTestTerminated)
                {
                    // Entry opens ten minutes before StartTime and lasts until EndTime. For a
                    // session starting at 09:00, a student arriving at 08:52 passes (08:52 + 10 =
                    // 09:02 ≥ 09:00), while one arriving at 08:45 is refused.
                    if (
                        // 当前时间大于开始考试时间减去十分钟
                        examSession.StartTime <= now.AddMinutes(10)
                        // 考试时间小于结束
                    && examSession.EndTime >= now
                    )
                    {
                        Enum_ExamState examState;
                        string examIP;
                        AnswerSheetBLL answerSheetBll = new AnswerSheetBLL(this.CurrentUserId);

                        bool finishedExam;
                        // ip为设置的本场考试的IP地址判定方式中所设置的IP地址（或服务器域名）

                        // 历史遗留，之前每次考试的终止时间可以进入，现在的话，需要终止考试时间后20分钟非强制交卷考生可进入考试。
                        if (exam.ExamMode != Enum_ExamMode.Free)
                        {
                            // Outside Free mode, LatestEnterTime is a number of minutes after
                            // StartTime. With StartTime 09:00 and LatestEnterTime 30, any attempt
                            // after 09:30 is refused. Free-mode exams skip this check.
                            if (examSession.StartTime.Value.AddMinutes(exam.LatestEnterTime.Value) < DateTime.Now)
                            {
                                throw new ExamException("已经超过了最后进入的时间");
                            }
                        }

                        // When Init_AnswerState returns true, the entry is counted in the head
                        // counts. When it returns false, the out values examIP, examState and
                        // finishedExam decide between refusing and letting the student back in.
                        if (answerSheetBll.Init_AnswerState(examSession, exam, IPAddress, out examIP, out examState, out finishedExam, out status))
                        {
                            // The count set here comes from the session read before the lock; it
                            // is replaced at the next assignment inside the lock by a fresh read.
                            var actualSessionCountSession = new ExamSession(examSessionId)
                            {
                                ActualStudentCount = examSession.ActualStudentCount + 1
                            };

                            var actualSessionCountExam = new Exams(examSession.ExamId.Value);

                            var examDal2 = new ExamDAL();

                            // Re-reading the session and the exam inside lockObj means each
                            // increment starts from the latest saved count. Without the re-read,
                            // two students entering at the same moment could both write the same
                            // value.
                            lock (lockObj)
                            {
                                /*
                                 * 更新与其相关的考试用的实际考试人数
                                 * 测试，正式
                                 * 每一个人进入考试的时候
                                 * 1.考场的实际人数+1
                                 * 2.考试的实际人数+1
                                 * 免考
                                 * 1.考场实际人数+1
                                 * 2.考试实际人数，考试总人数+1
                                */
                                examSession = examSessionDal.FindBy(examSessionId);
                                actualSessionCountSession.ActualStudentCount = examSession.ActualStudentCount + 1;
                                examSessionDal.Save(actualSessionCountSession);

                                // The exam's ActualStudentCount is also incremented, using a fresh
                                // read of the exam rather than the copy loaded at the start.
                                actualSessionCountExam.ActualStudentCount = examDal2.FindBy(examSession.ExamId.Value).ActualStudentCount + 1;
                                // For a Free-mode exam, StudentCount is set equal to the new
                                // actual count, so the exam total grows with each entry.
                                if (exam.ExamMode == Enum_ExamMode.Free)
                                {
                                    actualSessionCountExam.StudentCount = actualSessionCountExam.ActualStudentCount;
                                }
                                examDal2.Save(actualSessionCountExam);
                            }

                            returnResult = Enum_Result.Success;
                        }
                        else
                        {
                            // An IP change is reported only when both the request address and the
                            // recorded examIP are non-empty and they differ.
                            if (!ExtendMethod.IsNullOrEmpty(IPAddress)
                                && !ExtendMethod.IsNullOrEmpty(examIP)
                                && IPAddress != examIP)
                            {
                                throw new ExamException("被系统禁止进入本场考试！\n系统检测到您在本场考试中IP地址有变化，如需换机，请联系监考老师换机后再试！");
                            }
                            // Running, ArrangeTerminated and ExamTerminated allow re-entry; any
                            // other state is refused, and the message names that state.
                            if (examState != Enum_ExamState.Running
                                && examState != Enum_ExamState.ArrangeTerminated
                                && examState != Enum_ExamState.ExamTerminated)
                            {
                                throw new ExamException("当前考试状态为：" + examState.ToDescription() + "，禁止进入");
                            }
                            else if (finishedExam == true)
                            {
                                throw new ExamException("已经交卷，不能再次进入");
                            }
                            else
                            {
                                returnResult = Enum_Result.Success;
                            }
                        }
                    }
                    else
                    {
                        throw new ExamException("不在考试时间范围内");
                    }
                }
                else
                {
                    throw new ExamException("本考试尚未解密，请联系管理员对本场考试解密");
                }

                // Every path that reaches this point returns Success; each refusal leaves by
                // throwing ExamException instead.
                return Enum_Result.Success;
            }
            catch (ExamException)
            {
                // ExamException is rethrown without setting name, so only other exceptions put
                // their message into the log text.
                throw;
            }
            catch (System.Exception ex)
            {
                name = ex.Message;
                throw;
            }
            finally
            {
                // In CenterTestMode, this block writes a Login log entry for the session on every
                // exit from the try. The text holds the client IP, plus the error message when
                // name was set.
                if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.CenterTestMode)
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "在【" + IPAddress + "】登录";
                    }
                    else
                    {
                        name = "在【" + IPAddress + "】登录失败\n" + name;
                    }

                    new CenterExamLogBLL(CurrentUserId)
                        .WriteExamSessionLog(examSession.Id.Value, Enum_CenterExamLogType.Login, name);
                }
            }
        }

        /// <summary>
        /// 增加本添加考试场次的完成人数
        /// 码农注：方法名称考虑到以后可能升级修改实现，不能起的太死太实
        /// </summary>
        /// <param name="examSessionId"></param>
        internal void AddCompleteStudentCount(int examSessionId)
        {
            // Adds one to CompleteCount based on the value just read. This read-then-save runs
            // inside lockObj.
            lock (lockObj)
            {
                // The read and the save both happen inside lockObj, so the increment works from
                // the count saved just before.
                var examSession = examSessionDal.FindBy(examSessionId);
                var examSessionUpdate = new ExamSession(examSessionId)
                {
                    CompleteCount = examSession.CompleteCount + 1
                };

                examSessionDal.Save(examSessionUpdate);
            }
        }


        public Enum_Result RetrieveExamSession(int examSessionId, out ExamSession examSession)
        {
            // Returns Success whatever FindBy yields for the id; callers read the session from the
            // out parameter.
            examSession = examSessionDal.FindBy(examSessionId);

            return Enum_Result.Success;
        }

        public ExamSession RetrieveExamSession(int examSessionId)
        {
            // Returns the DAL result for the id directly.
            return examSessionDal.FindBy(examSessionId);
        }

        public IEnumerable<ExamSession> RetrieveExamSession(IEnumerable<int> examSessionIds)
        {
            // ToList enumerates the given ids once to build the Ids criterion.
            var filter = new Filter_ExamSession()
            {
                Ids = examSessionIds.ToList()
            };

            return examSessionDal.FindBy(filter.ConvertToQuery());
        }


        public IEnumerable<ExamSession> RetrieveExamSessionByExamRoomIDs(IEnumerable<int> examRoomIds)
        {
            // Selects the sessions held in any of the given rooms.
            var filter = new Filter_ExamSession()
            {
                ExamRoomIDs = examRoomIds.ToList()
            };

            return examSessionDal.FindBy(filter.ConvertToQuery());
        }

        public Enum_Result RetrieveExamSessionsByExamId(int examId, out DataList<ExamSession> examSessions)
        {
            // Wraps the per-exam list in a DataList whose count equals its number of rows.
            examSessions = new DataList<ExamSession>();

            examSessions.data.rows = RetrieveExamSessionsByExamId(examId).ToList();
            examSessions.count = examSessions.data.rows.Count;

            return Enum_Result.Success;

        }

        public IEnumerable<ExamSession> RetrieveExamSessionsByExamId(int examId)
        {
            // Selects every session belonging to one exam.
            var filter = new Filter_ExamSession();
            filter.ExamId = examId;

            return examSessionDal.FindBy(filter.ConvertToQuery());
        }

        public IEnumerable<ExamSession> RetrieveExamSessionsByExamCenterId(int examCenterID)
        {
            ExamRoomBLL roomBll = new ExamRoomBLL();
            var roomIDs = new List<int>();

            ExamCenter examCenter = null;
            // The centre's own ExamId is combined with the centre's room ids, so only sessions of
            // that exam held in those rooms match.
            examCenter = ExamCenterBLL.GetInstance.RetrieveExamCenterByID(examCenterID);

            Filter_ClassRoom filter = new Filter_ClassRoom();

            DataList<ExamRoom> roomList = null;
            ExamRoomBLL.GetInstance.RetrieveExamRoomsByExamCenterId(examCenterID, out roomList);
            roomList.data.rows.ForEach(classRoom => { roomIDs.Add(classRoom.Id.Value); });

            // A centre with no rooms returns an empty list without querying sessions.
            if (roomIDs.Count > 0)
            {
                var examSessionDAL = new ExamSessionDAL();

                Filter_ExamSession fl = new Filter_ExamSession();
                fl.ExamId = examCenter.ExamId.Value;
                fl.ExamRoomIDs = roomIDs;

                return examSessionDAL.FindBy(fl.ConvertToQuery());
            }
            else
            {
                return new List<ExamSession>();
            }
        }

        public Enum_Result RetriveClassesByExamId(int examid, out List<Model.Entity.Classe> classes)
        {
            // classes stays null until classBll.Retrieve fills it.
            classes = null;

            DataList<ExamSession> examSessions = null;
            RetrieveExamSessionsByExamId(examid, out examSessions);

            var classEquality = new ClassEqualityComparer();

            string classIds = "";
            // Each session's ExamClassList is appended to one growing string through
            // AppendLastComma; RemoveLastComma and GetIntList then turn the whole string into the
            // id list used as the class filter.
            examSessions.data.rows.ForEach(e =>
                {
                    classIds += e.ExamClassList.AppendLastComma();
                });

            var classIdList = ExtendMethod.RemoveLastComma(classIds).GetIntList();
            CClassBLL classBll = new CClassBLL(this.CurrentUserId);

            Filter_Class filter = new Filter_Class();
            filter.IDs = classIdList;
            classBll.Retrieve(filter, out classes);

            return Enum_Result.Success;
        }

        public Enum_Result RetrieveAllCanMonitorExamSessions(out DataList<ExamSession> examSessions, bool NeedClassInfo = false)
        {
            Filter_ExamSession filter = new Filter_ExamSession();
            var examDal = new ExamDAL();
            // In a School version running CenterTestMode, monitorable sessions come from the
            // BigExamAdmin rows for the current user, keeping only those whose exam is Valid.
            if (SystemInfo.Version == SystemInfo.VersionType.School
                && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.CenterTestMode)
            {
                filter.Ids = new List<int>();
                Filter_BigAdmin filterBigA = new Filter_BigAdmin();
                filterBigA.UserID = this.CurrentUserId;
                BigExamAdminDAL bigExamAdminDal = new BigExamAdminDAL();

                ((bigExamAdminDal.FindBy(filterBigA.ConvertToQuery()) as List<BigExamAdmin>)).ForEach(item =>
                    {
                        // Each row triggers its own exam lookup, one DAL call per row.
                        var exam = examDal.FindBy(item.ExamID.Value);
                        // 有效的考试
                        if (exam.State == Enum_State.Valid)
                        {
                            filter.Ids.Add(item.ExamSessionID.Value);
                        }
                    });
            }
            else
            {
                var userRoleRangeBll = new UserRoleRangeBindInfosBLL(this.CurrentUserId);
                IEnumerable<int> examIds = null;

                // Users without the ExamRoomRetrieveExamRooms special permission are limited to
                // exams where they hold the ZhiJia or KaiZhuanAdmin identity. Users with the
                // permission leave examIds null.
                if (userRoleRangeBll.CheckSpecialPermisionOfUser(Enum_Operations.ExamRoomRetrieveExamRooms) == false)
                {
                    // 非总管理员
                    var examIdentityUserBindInfosBLL = new ExamIdentityUserBindInfosBLL();
                    examIds = examIdentityUserBindInfosBLL.GetExamIDByIdentityTypeAndUserID(CurrentUserId, new Enum_ExamIdentityType[] { 
                    Enum_ExamIdentityType.ZhiJia, // 总监考
                    Enum_ExamIdentityType.KaiZhuanAdmin, // 开专管理员
                    });
                }

                // Only Valid exams in Formal or Free mode are taken, and their ids become the
                // session filter.
                Filter_Exam filterExam = new Filter_Exam()
                {
                    State = Enum_State.Valid,
                    ExamModes = new List<Enum_ExamMode> { Enum_ExamMode.Formal, Enum_ExamMode.Free },
                    IDs = examIds
                };

                filter.ExamIds = examDal.FindBy(filterExam.ConvertToQuery()).ToList().ConvertAll(item => item.Id.Value);
            }
            //  求出10分钟前结束的考试场次
            filter.EndTime = DateTime.Now.AddMinutes(-10);

            examSessions = new DataList<ExamSession>();

            examSessions.data.rows = examSessionDal.FindBy(filter.ConvertToQuery()) as List<ExamSession>;
            examSessions.count = examSessions.data.rows.Count;

            // Class lists are loaded per session only when asked for, because each session costs
            // further lookups.
            if (NeedClassInfo == true) // 只有在成绩汇总的时候才需要
            {
                examSessions.data.rows.ForEach(examSession =>
                    {
                        examSession.ExamClassObjList = GetClassesFromExamSession(examSession);
                    });
            }

            return Enum_Result.Success;
        }

        private List<Classe> GetClassesFromExamSession(ExamSession examSession)
        {
            var examDal = new ExamDAL();
            var classList = new List<Model.Entity.Classe>();

            var exam = examDal.FindBy(examSession.ExamId.Value);

            // In OSkip arrangement mode the classes come from the session's answer sheets. In
            // other modes they come from the comma-separated ExamClassList stored on the session.
            if (exam.ArrangeMentMode == Enum_ArrangeMentMode.OSkip)
            {
                var answerBll = new AnswerSheetBLL();
                classList.AddRange(answerBll.RetrieveClassIdsAndNames(examSession.Id.Value));
            }
            else
            {
                Model.Entity.Classe tempClass;
                var classBll = new CClassBLL(this.CurrentUserId);

                // A null or empty ExamClassList yields an empty class list.
                if (examSession.ExamClassList != null && examSession.ExamClassList != "")
                {
                    foreach (var var in examSession.ExamClassList.Split(','))
                    {
                        // Each comma-separated piece must be a plain integer, because
                        // Convert.ToInt32 throws FormatException on anything else. One class
                        // lookup is made per id.
                        classBll.Retrieve(Convert.ToInt32(var), out tempClass);
                        classList.Add(tempClass);
                    }
                }
            }

            return classList;
        }

        /// <summary>
        /// 考试延时,（测试，正式，免考）的场次都可以延时
        /// </summary>
        /// <param name="examSessionId"></param>
        /// <param name="minutes"></param>
        /// <returns>无须延时返回:2，成功延时返回：1</returns>
        public Enum_Result ExamTimeDelay(int examSessionId, int minutes)
        {
            Enum_Result returnResult = Enum_Result.ExamSessionTimeDelayDoNotNeedDelay;
            var examSession = examSessionDal.FindBy(examSessionId);

            // 考试场次已经结束，无须延时
            if (examSession.EndTime < DateTime.Now)
            {
                return Enum_Result.ExamSessionTimeDelayDoNotNeedDelay;
            }

            var examSessionUpdate = new ExamSession(examSessionId);
            // The delay is added to the stored end. An EndTime of 10:00 with minutes = 15 becomes
            // 10:15.
            examSessionUpdate.EndTime = examSession.EndTime.Value.AddMinutes(minutes);

            var answerSheetBLL = new AnswerSheetBLL();

            // The answer sheet delay and the session save run in one TransactionScope. If either
            // throws, Complete is never called and the transaction is not committed.
            using (TransactionScope ts = new TransactionScope())
            {
                answerSheetBLL.AllAnswerSheetInExamSessionExamTimeDelay(examSessionId, minutes);

                examSessionDal.Save(examSessionUpdate);

                returnResult = Enum_Result.Success;
                ts.Complete();
            }

            return returnResult;
        }

        /// <summary>
        /// 启动考试场次
        /// </summary>
        /// <param name="examSessionId"></param>
        public Enum_Result OpenExamSession(int examSessionId)
        {
            var session = examSessionDal.FindBy(examSessionId);
            var examDal = new ExamDAL();

            var exam = examDal.FindBy(session.ExamId.Value);
            int examTime;

            // Free-mode exams run for the span between the exam's start and end, while other modes
            // use ExamTime in minutes.
            if (exam.ExamMode != null && exam.ExamMode == Enum_ExamMode.Free)
            {
                // TotalMinutes is truncated by the int cast. For example, an exam from 08:00 to
                // 11:30 gives 210 minutes.
                examTime = (int)((exam.ExamEndTime.Value - exam.ExamStartTime.Value)).TotalMinutes;
            }
            else
            {
                examTime = exam.ExamTime.Value; //如下使用暂行办法
            }

            var examSession = new ExamSession(examSessionId);

            // The session restarts from the current time, whatever its planned StartTime was.
            // EndTime is that moment plus examTime, and the state becomes InProgress.
            examSession.StartTime = DateTime.Now;
            examSession.EndTime = examSession.StartTime.Value.AddMinutes(examTime);
            examSession.State = Enum_ExamSessionState.InProgress;

            examSessionDal.Save(examSession);

            return Enum_Result.Success;
        }

        /// <summary>
        /// 将考试场次强行终止
        /// </summary>
        /// <param name="examSessionId"></param>
        public Enum_Result CloseExamSession(int examSessionId)
        {
            var examSession = examSessionDal.FindBy(examSessionId);
            var examSessionUpdate = new ExamSession(examSessionId);

            // EndTime is only ever pulled forward to the current time. A session whose end has
            // already passed keeps its stored EndTime but is still marked Closed.
            if (DateTime.Now < examSession.EndTime.Value)
            {
                examSessionUpdate.EndTime = DateTime.Now;
            }

            examSessionUpdate.State = Enum_ExamSessionState.Closed;

            var answerFilter = new Filter_AnswerSheet();
            answerFilter.ExamSessionID = examSessionId;
            // The new ExamEndTime is written to the session's answer sheets not handed in yet.
            answerFilter.NotExamState = Enum_ExamState.ExamOver;

            // 强行终止的时候，须将考试场次中没有交卷的答题卡时间统一改为强行终止考试的时间
            var answerSheet = new AnswerSheet
            {
                ExamEndTime = DateTime.Now
            };

            // The session is saved first, and then the answer sheets are updated in a separate
            // call.
            examSessionDal.Save(examSessionUpdate);
            new AnswerSheetDAL().Save(answerSheet, answerFilter.ConvertToQuery());

            return Enum_Result.Success;
        }

        internal static void AdjustEndTime(int examSessionId, DateTime endTime)
        {
            var session = examSessionDal.FindBy(examSessionId);

            // Only lengthens a session; an earlier endTime changes nothing. For a session ending
            // at 10:00, an endTime of 10:20 is saved, while 09:50 is ignored.
            if (session.EndTime.Value < endTime)
            {
                var newSession = new ExamSession(examSessionId);
                newSession.EndTime = endTime;

                examSessionDal.Save(newSession);

                // Outside CenterTestMode, the later end time is also passed on to the exam through
                // ExamBLL.AdjustEndTime.
                if (SystemInfo.SchoolMode != SystemInfo.SchoolExamMode.CenterTestMode)
                {
                    ExamBLL.AdjustEndTime(session.ExamId.Value, endTime);
                }
            }
        }

        /// <summary>
        /// 查询考试下的考试场次数量
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public int RetrieveExamSessionCount(int examId)
        {
            var filter = new Filter_ExamSession()
            {
                ExamId = examId
            };

            // Counts the sessions of the exam through the DAL without loading them.
            return examSessionDal.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 逻辑批量删除考试场次，非物理删除
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public Enum_Result DeleteLogically(Filter_ExamSession filter)
        {
            // Removes every session the filter matches; the method returns Success once Remove
            // completes.
            examSessionDal.Remove(filter.ConvertToQuery());
            return Enum_Result.Success;
        }

        #region 导出考场信息

        /// <summary>
        /// 在文件夹下生成考场信息（带序号）excel表格。
        /// 以考场的名字命名。
        /// 格式为【考场名(考场code)考务信息.xls】
        /// </summary>
        /// <param name="examRoomId"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        public string ExportExamSessionInfosToExcelByExamRoomId(int examRoomId, string directory)
        {
            var filter = new Filter_ExamSession()
            {
                ExamRoomID = examRoomId
            };

            IEnumerable<ExamSession> examSessionList = examSessionDal.FindBy(filter.ConvertToQuery());

            ExamRoomBLL examRoomBll = new ExamRoomBLL();
            ExamRoom room = examRoomBll.RetrieveExamRoomById(examRoomId);

            // Only the file name is returned, not the full path. The file itself is written under
            // directory, joined with a forward slash.
            string fileName = room.RoomName + "(" + room.Code + ")考务信息.xls";

            exportExamSessionInfosToExcel(examSessionList, directory + "/" + fileName);

            return fileName;
        }

        /// <summary>
        /// 在文件夹下生成一个考试点中所有考场信息（带序号）excel表格。
        /// 以考试点的名字命名。
        /// 格式为【考点名(考点code)考务信息.xls】
        /// </summary>
        /// <param name="examCenterId"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        public string ExportExamSessionInfosToExcelByExamCenterId(int examCenterId, string directory)
        {
            var examRoomBll = new ExamRoomBLL();
            // The centre's room ids select every session held in any of its rooms.
            IEnumerable<int> examRoomIds = examRoomBll
                .RetrieveExamRoomsByExamCenterId(examCenterId)
                .Select(item => item.Id.Value);

            var filter = new Filter_ExamSession()
            {
                ExamRoomIDs = examRoomIds
            };

            IEnumerable<ExamSession> examSessionList = examSessionDal.FindBy(filter.ConvertToQuery());

            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            ExamCenter examCenter = examCenterBll.RetrieveExamCenterByID(examCenterId);

            // The file is named after the centre's Name and Code.
            string fileName = examCenter.Name + "(" + examCenter.Code + ")考务信息.xls";

            exportExamSessionInfosToExcel(examSessionList, directory + "/" + fileName);

            return fileName;
        }

        private void exportExamSessionInfosToExcel(IEnumerable<ExamSession> examSessions, string fileName)
        {
            // The typed DataTable columns fix the order and types of the sheet's columns, which
            // WriteExcel writes to a sheet named 考务安排.
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("场次序号", typeof(int));
            dt.Columns.Add("场次名称", typeof(string));
            dt.Columns.Add("开始时间", typeof(DateTime));
            dt.Columns.Add("结束时间", typeof(DateTime));
            dt.Columns.Add("考生人数", typeof(int));
            dt.Columns.Add("考场", typeof(string));

            // Row numbers start at 1 and follow the order in which the DAL returned the sessions.
            int seq = 1;

            foreach (var examSession in examSessions)
            {
                var dr = dt.NewRow();
                dr["场次序号"] = seq++;
                dr["场次名称"] = examSession.Name;
                dr["开始时间"] = examSession.StartTime;
                dr["结束时间"] = examSession.EndTime;
                dr["考生人数"] = examSession.StudentCount;
                dr["考场"] = examSession.RoomName;

                dt.Rows.Add(dr);
            }

            WriteExcel.ExportToExcel(dt, fileName, "考务安排");
        }
        #endregion



        /// <summary>
        /// 根据条件获取考试场次信息
        /// </summary>
        /// <param name="f_examSession"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_ExamSession f_examSession, out List<ExamSession> res, bool needClassInfo = false)
        {
            res = new List<ExamSession>();

            // An empty result returns DataNotExists and leaves res as an empty list rather than
            // null.
            var sessions = examSessionDal.FindBy(f_examSession.ConvertToQuery());
            if (sessions.Count == 0)
            {
                return Enum_Result.DataNotExists;
            }

            // Class objects are filled per session only on request, through
            // GetClassesFromExamSession.
            if (needClassInfo == true)
            {
                foreach (ExamSession session in sessions)
                {
                    session.ExamClassObjList = GetClassesFromExamSession(session);
                }
            }

            res = sessions.ToList();

            return Enum_Result.Success;
        }

        /// <summary>
        /// 获得考试场次列表
        /// </summary>
        /// <param name="f_examSession"></param>
        /// <returns></returns>
        public IEnumerable<ExamSession> Retrieve(Filter_ExamSession f_examSession)
        {
            // Passes the filter's query straight to the DAL and returns its result unchanged.
            return examSessionDal.FindBy(f_examSession.ConvertToQuery());
        }

        /// <summary>
        /// 根据考试场次ID获得单个考试场次实体
        /// </summary>
        /// <param name="examSessionId"></param>
        /// <returns></returns>
        public ExamSession Retrieve(int examSessionId)
        {
            // Returns the single session that the DAL finds for the id.
            return examSessionDal.FindBy(examSessionId);
        }
    }
}
