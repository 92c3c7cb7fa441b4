/*
 * Business rules for exams: exam lists for a user with derived times and counts, creating and
 * editing an exam's basic information, session time slots, the minimum number of sessions each
 * arrangement mode needs, and school-to-exam-center bindings. RetrieveUserVisibleExamInfo reads a
 * page of exams, then replaces each exam's start, end, student count and state with figures summed
 * from the sessions of the exam rooms assigned to that user. CreateBasicInfo and UpdateBasicInfo
 * save the exam row first, because the uniform paper solution, the sessions and the register
 * config all need its id. In 大考场编排 mode the exam's sessions are rebuilt as one slot from the
 * exam's own start and end. Manual session changes are refused in that mode, and each session
 * insert resets the exam to EnrollState.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Transactions;
using DataAdapter;
using Framework;
using Framework.SQL;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {
        #region 运营管理界面中获取用户管理的考试信息+Enum_Result RetrieveUserVisibleExamInfo(int userID, int rowsPerpage, int pageNum, out DataList<Exams> exams)
        /// <summary>
        /// Returns the requested page of exams that the user is an admin of and whose state is in
        /// the listed set. The start time, end time, student count and state of each row are then
        /// recomputed from session data, so the stored values are not what the caller sees.
        /// </summary>
        public Enum_Result RetrieveUserVisibleExamInfo(int userID, int rowsPerpage, int pageNum, out DataList<Exams> exams)
        {
            //第一步：根据用户ID查询专管如下考试信息（examID,examRoomID）
            var bigAdminDAL = new BigExamAdminDAL();
            var filter_bigAdmin = new Filter_BigAdmin() { UserID = userID };
            // Each BigExamAdmin row links this user to one exam and one exam room. One exam can
            // appear in several rows, one per room.
            var admins = bigAdminDAL.FindBy(filter_bigAdmin.ConvertToQuery()) as List<BigExamAdmin>;
            var iDs = admins.ConvertAll(admin => admin.ExamID.Value);
            var examRoomIds = admins.ConvertAll(admin => admin.ExamRoomID.Value);
            var filter_exam = new Filter_Exam()
            {
                IDs = iDs,//允许运营用户查看的考试ID
                ExamStates = new List<Enum_ExamState>()
                {
                    Enum_ExamState.EnrollReleased,
                    Enum_ExamState.GeneratePackaged,
                    Enum_ExamState.WaitingBegin2,
                    Enum_ExamState.Ongoing2,
                    Enum_ExamState.Ended2
                }
            };

            #region 查询专管管理的考试中符号条件的考试
            //专管可以管理的考试，与当前的考试状态符合，即满足查询的筛选条件
            RetrieveBrief(filter_exam, rowsPerpage, pageNum, SortOrder.OrderByCreatedTimeDesc, out exams);

            #endregion

            #region 计算满足访问条件的考试信息
            // Works on the already paged rows, so the session lookups run only for exams on the
            // current page.
            exams.data.rows.ForEach(exam =>
            {
                var examState = exam.ExamState;
                DateTime earliestTime, lastTime;
                int studentsCount;
                // Keeps only the rooms this user administers for this exam, so the times and the
                // count cover those rooms and not the whole exam.
                var examRoomIdsOfExam = admins.Where(admin => admin.ExamID == exam.Id).Select(admin => admin.ExamRoomID.Value).ToList();
                GetCenterExamInfoInLocal(exam.Id.Value, examRoomIdsOfExam, out earliestTime, out lastTime, out studentsCount, ref examState);
                exam.ExamStartTime = earliestTime;
                exam.ExamEndTime = lastTime;
                exam.StudentCount = studentsCount;
                exam.ExamState = examState;
            });

            #endregion

            return Enum_Result.success;
        }

        #endregion

        #region -根据ExamRoom中的考试完整信息，统计如下信息：earliestTime, lastTime, studentsCount, examState- void GetCenterExamInfoInLocal(int examID, out DateTime earliestTime, out DateTime lastTime, out int studentsCount)
        /// <summary>
        /// Combines the session records of the given rooms into the earliest start, the latest end
        /// and the total student count, and may overwrite the caller's state. With no sessions, the
        /// times are DateTime.MinValue, the count is 0 and the state is left as passed in.
        /// </summary>
        private void GetCenterExamInfoInLocal(int examId, IEnumerable<int> examRoomIds, out DateTime earliestTime, out DateTime lastTime, out int studentsCount, ref Enum_ExamState? examState)
        {
            var sessionTimeBll = new ExamSessionBLL();
            var sessionList = sessionTimeBll.RetrieveExamSessionByExamRoomIDs(examRoomIds).ToList();
            if (sessionList.Count == 0)
            {
                earliestTime = default(DateTime);
                lastTime = default(DateTime);
                studentsCount = 0;
                return;
            }

            // Example: sessions 09:00–10:30 (30 students) and 13:00–14:30 (25 students) give
            // 09:00, 14:30 and 55. Each session must have StartTime, EndTime and StudentCount set,
            // or .Value throws.
            earliestTime = sessionList.Min(item => item.StartTime.Value);
            lastTime = sessionList.Max(item => item.EndTime.Value);
            studentsCount = sessionList.Sum(item => item.StudentCount.Value);
            // A GeneratePackaged state is kept as is. Any other state, including null, is
            // replaced.
            if (examState != Enum_ExamState.GeneratePackaged)
            {
                // A center installation always reports CenterExamUsing, whatever the clock says.
                if (SystemInfo.Version == SystemInfo.VersionType.Center)//中心开考界面
                {
                    examState = Enum_ExamState.CenterExamUsing;//2012-02-11
                }
                else
                {
                    // Compares against the local clock. Before the first start the state is
                    // WaitingBegin2, strictly between the first start and the last end it is
                    // Ongoing2, and otherwise it is Ended2.
                    var now = DateTime.Now;
                    if (earliestTime > now)
                        examState = Enum_ExamState.WaitingBegin2;
                    else if (now > earliestTime && now < lastTime)
                        examState = Enum_ExamState.Ongoing2;
                    else
                    {
                        examState = Enum_ExamState.Ended2;
                        // Only the first room in the list is used to find the package, so with
                        // several rooms the upload state of that one room decides
                        // SummaryCompleted.
                        var examRoomID = examRoomIds.ToList()[0];
                        var package = new PackageBLL().RetrievePackageByExamIdAndExamRoomID(examId, examRoomID);
                        if (package != null && package.UploadState == Enum_TransState.上传成功)//数据汇总完成
                        {
                            examState = Enum_ExamState.SummaryCompleted;
                        }
                    }
                }
            }
        }
        #endregion

        #region +CreateBasicInfo(Exams exam, bool registerIsOpen)
        /// <summary>
        /// Saves a new exam with its uniform paper solution, its sessions in 大考场编排 mode, a 考试管理员
        /// identity for the current user and a register config, all inside one ReadCommitted
        /// transaction. Returns the new exam id.
        /// </summary>
        public int CreateBasicInfo(Exams exam, bool registerIsOpen)
        {
            // A 统一卷 exam needs UniPaper, its IsRandomOrder and a non-empty PapersCollection. These
            // are checked before anything is written.
            if (exam.PaperType.Value == Enum_PaperType.统一卷)
            {
                if (exam.UniPaper == null || exam.UniPaper.IsRandomOrder == null || exam.UniPaper.PapersCollection.IsNullOrEmpty())
                {
                    throw new PropertyException("使用统一卷进行考试时，需要填充UniPaper属性（IsRandomOrder,PapersCollection）");
                }
            }
            // Defaults are filled in before the fixed mode and state are forced, so these two
            // settings always win over any default.
            GetDefaultExamProperty(exam);
            exam.ExamMode = Enum_ExamMode.断网考试;
            exam.ExamState = Enum_ExamState.EnrollState;
            var option = new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted };
            // If an exception is thrown before Complete, the transaction is rolled back on
            // dispose, so the exam row is not kept without its related rows.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                #region 新增考试
                //如果传入的考试说明文件不为空，且通过检验，则保存根据考试名称，并且找到对应的临时目录，改名后放入数据库，
                //如果传入的考试说明文件为空，则置空考试说明文件，传入的名字属性为空即可。
                if (!string.IsNullOrEmpty(exam.DescriptionFileName))
                {
                    // The file is read under its uploaded temp name, so this must run before the
                    // next line renames DescriptionFileName. Example: exam "Final" with file
                    // "a.docx" becomes "Final说明.docx". A name with no '.' makes Substring(-1)
                    // throw.
                    exam.DescriptionFile = getDescriptionFile(exam.DescriptionFileName);
                    exam.DescriptionFileName = exam.ExamName + "说明" + exam.DescriptionFileName.Substring(exam.DescriptionFileName.LastIndexOf('.'));
                }
                // The id returned here is needed by every later step: the paper solution, the
                // session, the identity and the register config.
                exam.Id = examDAL.Add(exam, true);//添加考试基本信息，获取exam.ID的值
                //同时需要修改划分方案的信息（创建方案，然后修改它的examid,然后还需要修改exams中的PaperSolutionId）
                if (exam.PaperType == Enum_PaperType.统一卷)
                {
                    var uniPaperSolutionBLL = new UniPaperSolutionBLL();
                    exam.UniPaper.ExamID = exam.Id;
                    int uniSolution;
                    // Counts the comma-separated entries. Example: "3,7,9" gives 3.
                    exam.UniPaper.PapersCount = exam.UniPaper.PapersCollection.Split(',').Length;
                    uniPaperSolutionBLL.Create(exam.UniPaper, out uniSolution);
                    exam.PaperSolution = uniSolution;
                    // The exam row was inserted before the solution existed, so a second object
                    // holding only the id and the new solution id is saved.
                    var temp = new Exams(exam.Id.Value){ PaperSolution = uniSolution };//更换时需要修改
                    examDAL.Save(temp);
                }
                if (exam.ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
                {
                    // Replaces any sessions with one slot that covers the exam's own start and end
                    // time.
                    setSessionTimeWhenNewMode(exam);
                }

                var userTypeIsExamAdmin = new ExamIdentityUserBindInfosBLL();
                //自动给考试创建人添加考试身份
                userTypeIsExamAdmin.Reset(new int[] { CurrentUserId },exam.Id.Value, Enum_ExamIdentityType.考试管理员);
                //创建网报配置信息
                ExamRegisterConfig registerConfigInfo = new ExamRegisterConfig()
                {
                    ExamId = exam.Id.Value,
                    ExamName = exam.ExamName,
                    RegisterIsOpen = registerIsOpen
                };
                var registerConfigBLL = new ExamRegisterConfigDAL();
                // Each new exam gets its register config row here, within the same transaction.
                registerConfigBLL.Add(registerConfigInfo, true);


                scope.Complete();
                #endregion
            }
            // Reached only after Complete, so the id belongs to a committed exam.
            return exam.Id.Value;
        }
        #endregion

        #region -创建考试基本信息时自动生成一个session时间段
        /// <summary>
        /// Deletes every session of the exam and inserts one from ExamStartTime to ExamEndTime.
        /// Passing isManual false skips the rule that refuses manual adds in 大考场编排 mode. In that
        /// mode the end time is also not recalculated, so ExamEndTime is kept.
        /// </summary>
        private void setSessionTimeWhenNewMode(Exams exam)
        {
            //清空该考试下的所有session
            RemoveSessionTimeByExamId(exam.Id.Value);
            //生成一个场次
            var sessionTimeInfo = new SessionTime
                {
                    ExamID = exam.Id.Value,
                    StartTime = exam.ExamStartTime,
                    EndTime = exam.ExamEndTime
                };
            CreateBigExam_SessionTime(sessionTimeInfo, false);
        }
        #endregion

        #region 修改考试基本信息 +UpdateBasicInfo(Exams exam, bool registerIsOpen)
        /// <summary>
        /// Saves changes to an existing exam. Unlike CreateBasicInfo it opens no transaction, so a
        /// failure partway through leaves the earlier writes saved.
        /// </summary>
        public Enum_Result UpdateBasicInfo(Exams exam, bool registerIsOpen)
        {
            if (exam.Id == null)
            {
                throw new PropertyException("修改考试基本信息时未指定待修改的考试编号");
            }
            #region 修改考试基本信息
            //1.比对修改的划分方案是否有更新
            //2.刷新划分方案（更换方案时，如果涉及统一卷，则按照统一卷进行，否则修改ExamAndeExamRoomRelation表中的PaperSolution字段）
            if (exam.PaperType == Enum_PaperType.统一卷)
            {
                // A new uniform solution is created on every update of a 统一卷 exam. The save below
                // also sets the exam back to EnrollState.
                var uniPaperSolution = new UniPaperSolutionBLL();

                exam.UniPaper.ExamID = exam.Id;
                int uniSolution;
                uniPaperSolution.Create(exam.UniPaper, out uniSolution);
                exam.PaperSolution = uniSolution;
                var temp = new Exams(exam.Id.Value){ PaperSolution = uniSolution, ExamState = Enum_ExamState.EnrollState };//更换时需要修改
                examDAL.Save(temp);
            }
            //如果传入的考试说明文件不为空，且通过检验，则保存根据考试名称，并且找到对应的临时目录，改名后放入数据库，
            //如果传入的考试说明文件为空，则置空考试说明文件，传入的名字属性为空即可。
            if (!string.IsNullOrEmpty(exam.DescriptionFileName))
            {
                // Same read-then-rename order as in CreateBasicInfo: the temp file is found by the
                // uploaded name before it is replaced.
                exam.DescriptionFile = getDescriptionFile(exam.DescriptionFileName);
                exam.DescriptionFileName = exam.ExamName + "说明" + exam.DescriptionFileName.Substring(exam.DescriptionFileName.LastIndexOf('.'));
            }
            
            // Saves the whole object passed in, so the solution id set above is included.
            examDAL.Save(exam);

            if (exam.ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
            {
                setSessionTimeWhenNewMode(exam);
            }

            ExamRegisterConfigBLL registerConfigBLL = new ExamRegisterConfigBLL();
            // The register config is inserted if the exam has none yet and updated otherwise, so
            // exams without a config row also work here.
            if (registerConfigBLL.Retrieve(exam.Id.Value) == null)
            {
                registerConfigBLL.Create(exam.Id.Value, exam.ExamName, registerIsOpen);           
            }
            else
            {
               registerConfigBLL.Update(exam.Id.Value, exam.ExamName, registerIsOpen);
            }
            #endregion
            return Enum_Result.success;
        }

        #endregion

        #region 根据成绩发布时间，修改可操作的截止时间
        /// <summary>
        /// 根据大考场，修改成绩发布后允许有操作的截止时间
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="endTime"></param>
        public void UpdateAllowSubmitTime(int examId, DateTime endTime)
        {
            // An object holding only the id and AllowSubmitEndTime, so only that field is given a
            // value before the save.
            Exams examInfo = new Exams()
            {
                Id =examId,
                AllowSubmitEndTime = endTime
            };
            examDAL.Save(examInfo);
        }
        #endregion

        #region 读取考试说明文件的二进制内容,并且删除临时文件
        /// <summary>
        /// Returns the bytes of a file in the temp folder and then deletes that file. Returns null
        /// for an empty name, a missing file, or a path that resolves outside the temp folder.
        /// </summary>
        private byte[] getDescriptionFile(string fileName)
        {
            byte[] descriptionFile = null;
            if (!string.IsNullOrEmpty(fileName))
            {
                var path = Path.GetFullPath(GlobleVariable.TempPath + @"/" + fileName);
                // The temp root gets exactly one trailing separator, so the prefix test cannot
                // match a sibling folder such as "Temp2". A name like "../x" resolves outside the
                // root and is skipped.
                var tempRoot = Path.GetFullPath(GlobleVariable.TempPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                if (path.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        descriptionFile = new byte[fs.Length];
                        // Reads the whole file in one call into a buffer sized to its length. A
                        // file over int.MaxValue bytes does not fit the cast.
                        fs.Read(descriptionFile,0,(int)fs.Length);
                        fs.Close();
                    }
                    File.Delete(path);
                }
            }
            return descriptionFile;
        }
        #endregion

        #region 以场次列表的形式创建SessionTime 数组 +CreateSessionTime(List<SessionTime> sessionTimes)
        /// <summary>
        /// 给没有场次时间的考试添加场次时间 2012-08-06 
        /// </summary>
        /// <param name="sessionTimes"></param>
        public void CreateBigExam_SessionTime(List<SessionTime> sessionTimes)
        {
            // Adds several sessions that the caller supplies. Each end time is start plus ExamTime
            // minutes, the whole list is validated before any insert, and then the exam of the
            // first item is reset to EnrollState.
            SessionTimeDAL sessionTimeDal = new SQLServerDAL.SessionTimeDAL();
            var changed = false;
            sessionTimes.ForEach(sessionTime =>
            {
                var exam = examDAL.FindBy(sessionTime.ExamID.Value);
                if (exam.ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
                {
                    throw new ApplicationException("大考场模式下不允许添加场次时间");
                }
                if (exam != null)
                {
                    // Example: a start of 09:00 with ExamTime 120 gives an end of 11:00. A null
                    // start leaves EndTime null through the ?. operator.
                    sessionTime.EndTime = sessionTime.StartTime?.AddMinutes(exam.ExamTime.Value);
                }
            });
            // Validation runs before the insert loop, so if it throws, none of the list is
            // inserted.
            CheckSessionTimeProperties(sessionTimes);//验证场次时间属性是否合法
            sessionTimes.ForEach(sessionTime =>
            {
                sessionTimeDal.Add(sessionTime, true);
                changed = true;
            });
            if (changed)
            {
                // Uses the exam of the first item only, so all items are expected to belong to one
                // exam. An empty list leaves changed false and skips this step.
                SetState(sessionTimes[0].ExamID.Value,Enum_ExamState.EnrollState);
            }
        }
        #endregion

        #region 创建一条SessionTime记录（用于在已经生成场次的情况下调用，就调整实战后，修改此方法的第二个参数2011-11-08-修改）
        /// <summary>
        /// 手工调整场次，添加场次时间，调用此方法
        /// </summary>
        /// <param name="sessionTime"></param>
        /// <param name="isManual">是否手动添加场次（只有手工添加场次才添加检测数据库中存在该场次的数据）</param>
        public void CreateBigExam_SessionTime(SessionTime sessionTime, bool isManual)
        {
            // Adds one session. When isManual is true, exams in 大考场编排 mode are refused. In any
            // other mode the end time is always recalculated as start plus ExamTime minutes, so a
            // caller-supplied EndTime is ignored.
            if (sessionTime != null)
            {
                SessionTimeDAL sessionTimeDAL = new SQLServerDAL.SessionTimeDAL();
                var exam = examDAL.FindBy(sessionTime.ExamID.Value);
                if (isManual)
                {
                    if (exam.ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
                    {
                        throw new ApplicationException("大考场模式下不允许添加场次时间");
                    }
                }
                // In 大考场编排 mode the caller's EndTime is kept, and setSessionTimeWhenNewMode relies
                // on this to store ExamEndTime.
                if (exam.ArrangeMentMode.Value != BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
                {
                    sessionTime.EndTime = sessionTime.StartTime.Value.AddMinutes(exam.ExamTime.Value);
                }
                //检查场次时间ExamID属性是否合法
                //检查StartTime属性是否合法
                //检查EndTime属性是否合法
                //检查时间段是否与已存在的场次时间段重叠
                CheckSessionTimeProperties(new List<SessionTime>() { sessionTime });
                var changed = false;
                if (exam != null)
                {
                    sessionTimeDAL.Add(sessionTime, true);//插入场次时间语句
                    changed = true;
                }
                if (changed)//重设考试状态，改为报名状态
                {
                    // Any added session sends the exam back to EnrollState, so later steps run
                    // again against the new schedule.
                    SetState(sessionTime.ExamID.Value,Enum_ExamState.EnrollState);
                }
            }

        }
        #endregion

        #region 传入第一场考试开考时间和场次之家的时间间隔，按照允许无人监考的场次数目量最大的方式，为该考试创建场次时间表
        /// <summary>
        /// Adds sessions starting at firstSessionStartTime, one every intervalBetweenTwoSessions
        /// minutes from start to start. It stops when the minimum session count minus the sessions
        /// already stored is used up, or when the next slot would not end before ExamEndTime.
        /// </summary>
        public void AutoCrateSessionTime(int examId, DateTime firstSessionStartTime, int intervalBetweenTwoSessions)
        {
            var exam = examDAL.FindBy(examId);
            var examTime = exam.ExamTime.Value;
            var sessionDAL = new SessionTimeDAL();
            // Starts one interval early because the loop adds the interval before it uses the
            // start time. The same object is reused for every insert.
            var sessionTime = new SessionTime { ExamID = examId, StartTime = firstSessionStartTime.AddMinutes(-1 * intervalBetweenTwoSessions) };//时间间隔向前推一次，以便循环
            var maxSessionCountLeft = RetrieveMinSessionCount(examId);
            //获得已经存在的场次数目
            var existSessionTimeCount = RetrieveExistSessionTimeCount(examId);
            // Example: a minimum of 4 with 1 stored session leaves 3 to add. If the stored
            // sessions already reach the minimum, the loop does not run.
            maxSessionCountLeft -= existSessionTimeCount;//减去已经存在的场次数
            // Example: first start 08:00, interval 120, exam 90 minutes, exam end 13:00. The loop
            // inserts 08:00–09:30 and 10:00–11:30, and stops at 12:00–13:30 because 13:30 is not
            // before 13:00. A null ExamEndTime makes the comparison false, so nothing is added.
            while (maxSessionCountLeft-- > 0 && sessionTime.StartTime.Value.AddMinutes(intervalBetweenTwoSessions + examTime) < exam.ExamEndTime)
            {
                //创建一个符合条件的场次时间信息
                sessionTime.StartTime = sessionTime.StartTime.Value.AddMinutes(intervalBetweenTwoSessions);
                sessionTime.EndTime = sessionTime.StartTime.Value.AddMinutes(examTime);
                try
                {
                    CheckSessinoTimeLegal(new List<SessionTime>() { sessionTime }, examId);
                    sessionDAL.Add(sessionTime, true);
                }
                catch (PropertyException)
                {
                    // A rejected slot gives its quota back, but its start has already moved
                    // forward, so the next attempt is one interval later.
                    maxSessionCountLeft++;
                    continue;
                }
            }
        }
        #endregion
        #region 读取考试安排信息 +Enum_Result RetrieveSessionTime(int bigExamId, out List<SessionTime> sessionTimes)
        /// <summary>
        /// Returns every session of the exam without paging, so count is simply the number of rows.
        /// </summary>
        public Enum_Result RetrieveSessionTime(int bigExamId, out DataList<SessionTime> sessionTimes)
        {
            Filter_SessionTime filter = new Filter_SessionTime() { ExamID = bigExamId };
            var dal = new SessionTimeDAL();
            sessionTimes = new DataList<SessionTime>();
            sessionTimes.data.rows = (dal.FindBy(filter.ConvertToQuery()) as List<SessionTime>);
            sessionTimes.count = sessionTimes.data.rows.Count;
            return Enum_Result.success;
        }
        #endregion
        #region 修改某场考试时间 +Enum_Result UpdateSessionTime(SessionTime sessetionTime)
        /// <summary>
        /// Refuses the change without an id, or for an exam in 大考场编排 mode, whose single session is
        /// only rebuilt from the exam's own times.
        /// </summary>
        public Enum_Result UpdateSessionTime(SessionTime sessetionTime)
        {
            if (sessetionTime.Id == null)
            {
                //通常因为调用端没有传递SessionTimeID而遇到这样的情况
                throw new PropertyException("修改场次时间时必须指定待修改的场次时间编号");
            }
            // The stored exam is loaded through the session's ExamID, so ExamID must be set as
            // well as Id.
            if (examDAL.FindBy(sessetionTime.ExamID.Value).ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
            {
                throw new ApplicationException("大考场模式下不允许修改场次时间");
            }
            SessionTimeDAL sessionTimeDAL = new SQLServerDAL.SessionTimeDAL();
            sessionTimeDAL.Save(sessetionTime);
            return Enum_Result.success;
        }
        #endregion

        #region 删除一场考试时间 +Enum_Result RemoveSessionTime(int sessionTimeId)
        public Enum_Result RemoveSessionTime(int sessionTimeId)
        {
            SessionTimeDAL sessionTimeDAL = new SQLServerDAL.SessionTimeDAL();
            // The session is loaded first because only it holds the ExamID that is needed for the
            // mode check.
            var sessionTimeInfo = sessionTimeDAL.FindBy(sessionTimeId);
            if (examDAL.FindBy(sessionTimeInfo.ExamID.Value).ArrangeMentMode.Value == BELDARIO.Exam.Enum.Enum_ArrangeMentMode.大考场编排)
            {
                throw new ApplicationException("大考场模式下不允许修改场次时间");
            }
            sessionTimeDAL.Remove(sessionTimeId);
            return Enum_Result.success;
        }
        #endregion

        #region 删除所有考试时间 + Enum_Result RemoveSessionTimeByExamId(int examId)
        /// <summary>
        /// Removes every session of the exam, with no mode check. setSessionTimeWhenNewMode calls
        /// it before inserting the replacement slot.
        /// </summary>
        public Enum_Result RemoveSessionTimeByExamId(int examId)
        {
            SessionTimeDAL sessionTimeDAL = new SQLServerDAL.SessionTimeDAL();
            var filter = new Filter_SessionTime() { ExamID = examId };
            sessionTimeDAL.Remove(filter.ConvertToQuery());
            return Enum_Result.success;
        }
        #endregion

        #region 删除所有场次时间
        /// <summary>
        /// 只用于删除大考场的场次，与参数无关。
        /// </summary>
        /// <param name="examId"></param>
        public void DeleteAllSessionTime(int examId)
        {
            // Same filter and removal as RemoveSessionTimeByExamId, without a return value.
            SessionTimeDAL sessionTimeDAL = new SQLServerDAL.SessionTimeDAL();
            var filter = new Filter_SessionTime() { ExamID = examId };
            sessionTimeDAL.Remove(filter.ConvertToQuery());
        }
        #endregion

        #region 获得已存在的场次数目 +int RetrieveExistSessionTimeCount(int examId)
        private int RetrieveExistSessionTimeCount(int examId)
        {
            SessionTimeDAL sessionTimeDal = new SQLServerDAL.SessionTimeDAL();
            var filter = new Filter_SessionTime() { ExamID = examId };
            return sessionTimeDal.Count(filter.ConvertToQuery());
        }
        #endregion

        #region 根据编排模式，获得最少的场次数目*+int RetrieveMinSessionCount(int examId)
        /// <summary>
        /// 根据编排模式，获得最少的场次数目
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public int RetrieveMinSessionCount(int examId)
        {
            // A null ArrangeMentMode counts as 自由编排. A mode outside the three cases returns 0.
            var exam = RetrieveExamById(examId);
            var arrangementMode = exam.ArrangeMentMode == null ? Enum_ArrangeMentMode.自由编排 : exam.ArrangeMentMode.Value;
            var minSessionCount = 0;
            switch (arrangementMode)
            {
                case Enum_ArrangeMentMode.自由编排:
                    minSessionCount = GetMinSessionCountByRandom(examId);
                    break;
                case Enum_ArrangeMentMode.按班级编排:
                    minSessionCount = GetMinSessionCountByClass(examId);
                    break;
                case Enum_ArrangeMentMode.大考场编排:
                    minSessionCount = GetMinSessinoCountByNewMode(examId);
                    break;
            }

            return minSessionCount;
        }

        #endregion

        #region 根据指定的新模式的考试编号，返回能够运行的最少场次数目，目前只能返回1
        /// <summary>
        /// 大考场编排 mode runs as one session, which matches the single slot that
        /// setSessionTimeWhenNewMode creates.
        /// </summary>
        private int GetMinSessinoCountByNewMode(int examId)
        {
            return 1;
        }
        #endregion

        #region 根据随机编排的考试编号，统计能够运行的最少的场次个数
        /// <summary>
        /// For each exam center, divides its total students by the number of exam computers in all
        /// its rooms and rounds up. The result is the largest of these values, since the busiest
        /// center decides the session count.
        /// </summary>
        private int GetMinSessionCountByRandom(int examId)
        {
            //变量声明
            List<ExamRoom> rooms;
            int sessionCount;

            var examCenters = GetTotalStudentCountInExamCenters(examId);
            var testStuOneTime = 0;
            var maxSessionCount = 0;
            //遍历每个考场，计算该考试的最大的场次数目
            examCenters.ForEach(examCenter =>
                {
                    rooms = BLL_Root<ExamRoomBLL>.GetInstance.RetrieveExamRoomsByExamCenterId(examCenter.ID);
                    testStuOneTime = rooms.Sum(room => room.ComputersForExamingCount.Value);
                    // Example: 250 students and rooms with 40 and 40 computers give ceil(250 /
                    // 80.0) = ceil(3.125) = 4 sessions.
                    sessionCount = (int)Math.Ceiling(examCenter.TotalStudents * 1.0 / testStuOneTime);
                    if (sessionCount > maxSessionCount)
                    {
                        maxSessionCount = sessionCount;
                    }
                });
            return maxSessionCount;
        }
        #endregion
        #region 根据班级编排的考试编号，统计能够运行的最小场次数目
        /// <summary>
        /// Groups the exam's students by school and counts the distinct classes in each school. The
        /// result is the largest count, e.g. school A with classes {1, 2, 3} and school B with {4}
        /// gives 3. No students gives 0.
        /// </summary>
        private int GetMinSessionCountByClass(int examId)
        {
            var bll = new ExamStudentBLL();
            int classCount;
            var maxSessionCount = 0;
            foreach (var schools in bll.RetrieveStudentsByExamID(examId).GroupBy(item => item.SchoolID.Value))
            {
                classCount = schools.ToList().ConvertAll(item => item.ClassID.Value).Distinct().Count();
                maxSessionCount = classCount > maxSessionCount ? classCount : maxSessionCount;
            }
            return maxSessionCount;
        }
        #endregion
        #region 绑定学校和考试中心之间的关系

        /// <summary>
        /// 绑定学校和考试中心之间的关系。
        /// </summary>
        /// <param name="bigExamId"></param>
        /// <param name="examCenters">传入的参数实际包含每个考试中心对应的学校编号信息，通常从前台页面传入</param>
        /// <returns></returns>
        public Enum_Result AddExamCenterBind(int bigExamId, List<BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter> examCenters)
        {
            CreateExamCenters(examCenters, bigExamId);
            return Enum_Result.success;
        }

        public Enum_Result AddExamCenterBind(int bigExamId, BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter examCenter)
        {
            CreateExamCenters(new List<BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter>() { examCenter }, bigExamId);
            return Enum_Result.success;
        }

        public Enum_Result UpdateExamCenterBind(int bigExamId, BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter examCenter)
        {
            // Deletes every school binding of this center and then adds the new set, so schools
            // missing from examCenter are unbound.
            SchoolAttachToExamcenterDAL sattecDAL = new SQLServerDAL.SchoolAttachToExamcenterDAL();
            Filter_SchoolAttachToExamcenter sattecFilter = new Filter_SchoolAttachToExamcenter();
            sattecFilter.ExamcenterId = examCenter.ID;
            sattecDAL.Remove(sattecFilter.ConvertToQuery());
            AddExamCenterBind(bigExamId, examCenter);
            return Enum_Result.success;
        }
        #endregion
        #region 查询某一考试中心下的学生数目
        /// <summary>
        /// Adds StudentsCount over the school bindings that match the filter on ExamcenterId. Each
        /// binding must have StudentsCount set, or .Value throws.
        /// </summary>
        public int RetrieveExamCenterBindedStudentsCount(int? examCenterId = null)
        {
            var count = 0;
            var filter_school = new Filter_SchoolAttachToExamcenter() { ExamcenterId = examCenterId };
            var schools = new SQLServerDAL.SchoolAttachToExamcenterDAL().FindBy(filter_school.ConvertToQuery());
            foreach (var school in schools)
            {
                count += school.StudentsCount.Value;
            }
            return count;
        }
        #endregion

        #region 根据区域编码，考试编号，获取考试的容纳的来自区域内的学生数目
        /// <summary>
        /// 根据区域编码，考试编号，获取考试的容纳的来自区域内的学生数目
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public int RetrieveExamCenterBindedStudentsCount(int examID, string areaCode)
        {
            var count = 0;
            // Adds the bound student counts of each center of this exam that
            // GetExamCenterByAreaCode returns. With no centers the result is 0.
            var examCenters = GetExamCenterByAreaCode(examID, areaCode);
            foreach (var examCenter in examCenters)
            {
                count += RetrieveExamCenterBindedStudentsCount(examCenter.Id.Value);
            }
            return count;
        }

        #endregion
    }
}
