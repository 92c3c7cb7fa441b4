/*
 * Exam business logic for pushing approved registrations into exam centers, students and center
 * bindings, for listing and loading exams, and for creating, updating, deleting and counting them.
 * Listing goes through RetrieveBrief, which fills the caller's Filter_Exam with mode, admin and
 * state criteria before paging through examDAL. Updates either save the changed row in place or
 * delete the exam and add it again under a new id, keeping its room setting and creation time.
 * Whether deletion is logical or physical depends on CheckUsed. The exam-center rows made by
 * SubmitExamCenters are read back by SubmitBindInfo.
 */
using DataAdapter;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// 提交考点
        /// </summary>
        /// <param name="examId"></param>
        private void SubmitExamCenters(int examId, int orgId)
        {
            // Creates one exam center per distinct center id among the approved registration
            // bindings for this exam and organisation, but only when none exists yet for that exam
            // and id.
            RegisterExamCenterBindBLL bll = new RegisterExamCenterBindBLL();
            ComGroupBLL comBll = new ComGroupBLL();
            var bindList = bll.RetrieveByExamId(examId, orgId, Enum_StudentAudit.审核通过);
            // Value is read on each ExamCenterId, so every approved binding must carry a center
            // id.
            var schoolIds = bindList.Select(item => item.ExamCenterId.Value).Distinct();
            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            ExamCenter examCenter = new ExamCenter();
            foreach (int schoolId in schoolIds)
            {
                // The found center is discarded when it already exists, so an existing center's
                // name and student count are left as they are.
                examCenter = examCenterBll.RetrieveExamCenterBySchooIdAndExamId(examId, schoolId);
                if (examCenter == null)
                {
                    // The center id doubles as a ComGroup id: the center's name, code and parent
                    // are copied from that group.
                    ComGroup comGroup = comBll.Retrieve(schoolId);
                    examCenter = new ExamCenter();
                    examCenter.Name = comGroup.Name;
                    examCenter.SchoolId = schoolId;
                    examCenter.SchoolParentId = comGroup.Parent_ID;
                    examCenter.Code = comGroup.Code.ToString();
                    examCenter.ExamId = examId;
                    // Student count is the sum over all bindings with this center id; for example,
                    // bindings of 30 and 25 students give 55.
                    examCenter.StudentCount = bindList.Where(item => item.ExamCenterId.Value == schoolId).Sum(item => item.StudentsCount.Value);
                    int cmn;
                    examCenterBll.CreateExamCenter(examCenter, out cmn);
                }
            }
        }
        /// <summary>
        /// 提交考生信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="orgId"></param>
        private void SubmitStudentsInfo(int examId, int orgId)
        {
            RegisterBLL bll = new RegisterBLL();
            // Only registrations with approved audit status for this exam and organisation are
            // passed on to ImportStudents.
            var list = bll.RetrieveByExamId(examId, orgId, Enum_StudentAudit.审核通过);

            StudentUserBLL studentUserBll = new StudentUserBLL();
            studentUserBll.ImportStudents(list, examId);
        }
        /// <summary>
        /// 提交绑定信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="orgId"></param>
        private void SubmitBindInfo(int examId, int orgId)
        {
            RegisterExamCenterBindBLL bll = new RegisterExamCenterBindBLL();
            // Reads the same approved bindings as SubmitExamCenters and sends one bind request per
            // exam center.
            var list = bll.RetrieveByExamId(examId, orgId, Enum_StudentAudit.审核通过);
            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            // One list object is shared across groups and cleared at the start of each, so it
            // holds only the current center's schools when AddExamCenterBind runs.
            List<BigExam.ExamSchool> examSchools = new List<BigExam.ExamSchool>();
            foreach (var group in list.GroupBy(item => item.ExamCenterId.Value))
            {
                examSchools.Clear();
                foreach (var val in group)
                {
                    examSchools.Add(new BigExam.ExamSchool()
                    {
                        SchoolID = val.SchoolId.Value,
                        StudentsCount = val.StudentsCount.Value,
                        SessionTimeId=val.SessionTimeId.Value
                    });
                }
                // Id.Value is read without a null check, so an exam center for this exam and key
                // must already exist, such as one created by SubmitExamCenters.
                var examCenter = examCenterBll.RetrieveExamCenterBySchooIdAndExamId(examId, group.Key);
                BigExam.ExamCenter centerModel = new BigExam.ExamCenter()
                                                {
                                                    ID = examCenter.Id.Value,
                                                    ExamSchools = examSchools
                                                };
                AddExamCenterBind(examId, centerModel);
            }
        }
        
        /// <summary>
        /// Read-only view of the _status field.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
        }
        
        
        /// <summary>
        /// 分页查询考试类简要信息。
        /// </summary>
        /// <param name="f_exam"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <param name="sortOrder"></param>
        /// <param name="forJudge">标记用于阅卷还是学生查询课程列表</param>
        /// <returns></returns>
        public Enum_Result RetrieveBrief(Filter_Exam f_exam, int rowsPerPage, int pageNum, SortOrder sortOrder, out DataList<Exams> result, bool forJudge = false, bool onlyCreaterOwnExams = false)
        {
            // Builds ordering from sortOrder, fills the filter, pages through the DAL and
            // refreshes each returned exam's state.
            result = new DataList<Exams>();
            Query query = new Query();
            if (sortOrder == SortOrder.OrderByStartTimeAsc)
                query.AddOrderByClause(new OrderByClause("ExamStartTime", true));
            else if (sortOrder == SortOrder.OrderByStartTimeDesc)
                query.AddOrderByClause(new OrderByClause("ExamStartTime", false));
            else
                query.AddOrderByClause(new OrderByClause("CreatedTime", false));

            // The caller's filter is modified here: ExamModes is replaced, and State and possibly
            // IDs, Id and CreaterID are overwritten.
            f_exam.ExamModes = new List<Enum_ExamMode>();
            // On the Center version, or when SchoolMode is non-zero, meeting and school exams are
            // listed; otherwise plain exams and practice.
            if (SystemInfo.Version == SystemInfo.VersionType.Center ||
                (int)SystemInfo.SchoolMode != 0)
            {
                f_exam.ExamModes.Add(Enum_ExamMode.会议考试);
                f_exam.ExamModes.Add(Enum_ExamMode.学校考试);
                #region 登录的用户是管理员
                if (currentUserType != Enum_UserType.学生)
                {
                    BigExamAdminBLL bigExamAdminBll = new BigExamAdminBLL();
                    // Non-student users only see exams they administer through BigExamAdmin.
                    f_exam.IDs = bigExamAdminBll.RetrieveByAdminId(this.CurrentUserId).ConvertAll(item => item.ExamID.Value);
                    // With no administered exams, Id is set to -1 in place of the empty id list.
                    if (f_exam.IDs == null || f_exam.IDs.Count() == 0)
                        f_exam.Id = -1;
                }
                #endregion
            }
            else
            {
                f_exam.ExamModes.Add(Enum_ExamMode.考试);
                f_exam.ExamModes.Add(Enum_ExamMode.练习);
            }

            // Listing is always restricted to the valid state.
            f_exam.State = Enum_State.有效;

            if (onlyCreaterOwnExams)
                f_exam.CreaterID = this.CurrentUserId;

            query.AddAndCriterion(f_exam.GetCriterions());
            int rowCount = 0;
            List<Exams> lstExams;
            // The start row is one-based: 20 rows per page on page 3 gives 20 * 2 + 1 = 41.
            if (!forJudge)
                lstExams = examDAL.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, out rowCount) as List<Exams>;
            else
                lstExams = examDAL.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, out rowCount, isForJudge: true) as List<Exams>;

            List<Exams> lstRemove = new List<Exams>();

            for (int i = 0; i < lstRemove.Count; i++)
            {
                lstExams.Remove(lstRemove[i]);
            }
            //实时更新考试状态
            UpdateExamState(lstExams);
            // rowCount is the total match count from the DAL, not the size of this page.
            result.data.rows = lstExams;
            result.count = rowCount;
            return Enum_Result.Succeed;
        }

        /// <summary>
        /// 得到考试列表的概要信息
        /// </summary>
        /// <param name="examIds"></param>
        /// <returns></returns>
        public IEnumerable<Exams> RetrieveExamsBrief(IEnumerable<int> examIds)
        {
            // Looks the exams up by id only, with no mode or state criteria.
            Filter_Exam filter = new Filter_Exam
            {
                IDs = examIds.ToList()
            };
            return examDAL.FindBy(filter.ConvertToQuery());
        }
        /// <summary>
        /// 检测当前操作的用户是考试的创建者还是大型考试的管理员
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool CheckIsCenterAdminOrCreater(int examId, int userId)
        {
            // True when userId created the exam or appears as an admin of it; false when the exam
            // is not found.
            bool result = false;
            var Exam = examDAL.FindBy(examId);
            if (Exam != null)
            {
                if (Exam.CreaterID.Value == userId)
                    result = true;
                else
                {
                    Filter_BigAdmin filter = new Filter_BigAdmin();
                    filter.ExamID = examId;
                    filter.UserID = userId;
                    result = new BigExamAdminDAL().FindBy(filter.ConvertToQuery()).Count > 0;
                }
            }
            return result;
        }
        /// <summary>
        /// 查询单个考试的详细信息,不查询子考试
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="exam"></param>
        /// <returns></returns>
        public Enum_Result RetrieveDetails(int examId, out Exams exam)
        {
            // Loads one exam and, on the Center version or when SchoolMode is zero, attaches the
            // name of its paper source.
            exam = examDAL.FindBy(examId);

            if (SystemInfo.Version == SystemInfo.VersionType.Center || (int)SystemInfo.SchoolMode == 0)
            {
                // A custom paper solution is resolved to its PaperParam name; any other type loads
                // the unified paper and the names of its papers.
                if (exam.PaperType == Enum_PaperType.自选方案)
                {
                    PaperParamBLL bll = new PaperParamBLL();
                    PaperParamBasic paperBasic;
                    bll.RetrieveBrief(exam.PaperSolution.Value, out paperBasic);
                    exam.SolutionName = paperBasic.Name;
                }
                else
                {
                    UniPaper paperDb = new UniPaperSolutionDAL().FindBy(exam.PaperSolution.Value);
                    exam.UniPaper = paperDb;
                    List<string> PaperNames = new List<string>();
                    PaperDAL paperDal = new PaperDAL();
                    // Paper names are collected in the order of the ids in PapersCollection, with
                    // one DAL lookup per paper.
                    paperDb.PapersCollection.GetIntList().ForEach(paperId =>
                        {
                            PaperNames.Add(paperDal.FindBy(paperId).PaperName);
                        });
                    exam.UniPaper.PaperNames = PaperNames;
                }
            }
            return Enum_Result.Succeed;
        }

        /// <summary>
        /// 检索考试
        /// </summary>
        /// <param name="ExamID">考试编号</param>
        /// <param name="props">需要查询的字段</param>
        /// <returns></returns>
        public Exams Retrieve(int ExamID, IEnumerable<string> props = null)
        {
            // props limits which columns are loaded; null passes no column restriction.
            return examDAL.FindBy(ExamID, true, props);
        }
        public IEnumerable<Exams> Retrieve(Enum_Currency currency, Enum_Position position)
        {
            // Finds exams with the given currency and position that are still in the new state.
            Filter_Exam filter = new Filter_Exam();
            filter.Currency = currency;
            filter.Position = position;
            filter.ExamState = Enum_ExamState.新建;
            return examDAL.FindBy(filter.ConvertToQuery());
        }
        public string GetExamName(int ExamID)
        {
            // Loads only the ExamName column.
            return Retrieve(ExamID, new string[] { "ExamName" }).ExamName;
        }

        /// <summary>
        /// 获取当前登录类型【主要是用于在线互动】
        /// </summary>
        /// <returns></returns>
        public Enum_LoginType? GetCurrentLoginType()
        {
            // The login type is taken from the first exam FindAll returns; null when there are no
            // exams.
            var exam = examDAL.FindAll(null).FirstOrDefault();
            if (exam != null)
                return exam.LoginType;
            return null;
        }

        public List<int> GetAllExamIDs()
        {
            DataList<Exams> dataList;
            // int.MaxValue rows on page 1 gives a start row of int.MaxValue * 0 + 1 = 1, so every
            // matching exam is loaded in one page.
            RetrieveBrief(new Filter_Exam(), int.MaxValue, 1, SortOrder.OrderByCreatedTimeDesc, out dataList, forJudge: true);
            return dataList.data.rows.Select(x => x.Id.Value).ToList();
        }

        public bool IHaveCreateSomeExam()
        {
            DataList<Exams> dataList;
            // Same full listing, narrowed to exams whose creator is the current user; true when at
            // least one is found.
            RetrieveBrief(new Filter_Exam(), int.MaxValue, 1, SortOrder.OrderByCreatedTimeDesc, out dataList, forJudge: true,onlyCreaterOwnExams:true);
            if (dataList.data.rows.Select(x => x.Id.Value).Count() <= 0)
                return false;
            return true;
        }


        /// <summary>
        /// 根据学年根据学年枚举值和考试ID返回开学的年份，如2015学年返回2015
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public int GetAcademicStartYearByExamID(int ExamID,out int AcademicYearID)
        {
            // The academic year starts on 1 August: a start on 10 March 2015 gives 2014, and one
            // on 1 September 2015 gives 2015.
            Exams exam = Retrieve(ExamID);
            int year = exam.ExamStartTime.Value.Year;
            DateTime t1 = DateTime.Parse(year + "/8/1 00:00:00");
            int getYear = year;
            if (exam.ExamStartTime.Value < t1)
            {
                getYear = year - 1;
            }
            // AcademicYearID is looked up from the computed start year and returned alongside it.
            AcademicYearID = AcademicYearBLL.GetAcademicYearIDByStartYear(getYear);
            return getYear;
        }
        public Enum_Result Create(Exams exam, IEnumerable<int> classIds, List<int> examClassesIds)
        {
            // Runs the dog check and property validation before any data is written.
            CheckSoftDog();
            CheckProperty(exam);

            if (examClassesIds.Count == 0)
            {
                throw new PropertyException("没有参加考试班级的信息");
            }
            // A normal exam has exactly one session, built by GetDefaultExamSession from the
            // participating class ids.
            exam.ExamSessionCount = 1;

            ExamSession examSession = GetDefaultExamSession(exam, examClassesIds);

            Create(exam, classIds, examSession);
            return Enum_Result.Succeed;
        }

        public Enum_Result CreateExercise(Exams exam, IEnumerable<int> classIds)
        {
            CheckSoftDog();
            // Exercises are created without a session and without the class-list check.
            CheckProperty(exam);
            createExercise(exam, classIds);
            return Enum_Result.Succeed;
        }

        public void RefreshFailedExams()
        {
            // Exams still in the creating or created-success state are all marked as failed,
            // sharing one error log entry.
            Filter_Exam filter = new Filter_Exam();
            filter.ExamStates = new List<Enum_ExamState>() { Enum_ExamState.创建中, Enum_ExamState.创建成功 };
            var failExams = examDAL.FindBy(filter.ConvertToQuery()).ToList();
            if (failExams.Count > 0)
            {
                var log = WriteLog(Enum_AllOperaion.创建考试, "由于创建过程中系统中断导致创建失败", true);
                // One partial Exams object is reused; only its Id changes per exam, so each save
                // carries the same log id and failed state.
                Exams newExam = new Exams()
                { ErrorLogId = log, ExamState = Enum_ExamState.创建失败 };
                failExams.ForEach(exam =>
                {
                    newExam.Id = exam.Id.Value;
                    examDAL.Save(newExam);
                });
            }

        }
        /// <summary>
        /// 更新考试。
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="classids"></param>
        /// <param name="examSessions"></param>
        /// <returns></returns>
        public Enum_Result Update(Exams exam, IEnumerable<int> classids, params ExamSession[] examSessions)
        {
            // With no sessions only the exam row is saved; otherwise the exam is removed and
            // rebuilt by CreateExam.
            if (exam.Id == null)
            {
                throw new PropertyException("考试编号不能为空");
            }
            if (examSessions == null || examSessions.Length == 0)
            {
                examDAL.Save(exam);
            }
            else if (CheckUsed(exam))
            {
                DeleteLogically(exam.Id.Value);
                CreateExam(exam, classids, examSessions);
            }
            else
            {
                DeletePhysically(exam.Id.Value);
                CreateExam(exam, classids, examSessions);
            }
            return Enum_Result.Succeed;
        }

        public Enum_Result UpdateExercise(Exams exam, IEnumerable<int> classIds)
        {
            if (exam.Id == null)
                throw new PropertyException("考试编号不能为空");
            // Recreation is needed when the stored exam had failed, or its paper type or paper
            // solution changed; otherwise the row is just saved.
            var oldExam = examDAL.FindBy(exam.Id.Value);
            bool needRecreate = false;
            if (oldExam.ExamState != Enum_ExamState.创建失败)
            {
                if (exam.PaperType != oldExam.PaperType)
                {
                    needRecreate = true;
                }
                else if (exam.PaperSolution != oldExam.PaperSolution)
                {
                    needRecreate = true;
                }

            }
            else
            {
                needRecreate = true;
            }
            if (needRecreate)
            {
                bool success = false;
                // Physical delete and re-add run in one transaction scope, so an exception before
                // Complete rolls both back.
                using (TransactionScope tx = new TransactionScope())
                {
                    DeletePhysically(exam.Id.Value);
                    // The old room setting and creation time are carried over to the replacement
                    // row.
                    exam.UseExistRoom = oldExam.UseExistRoom;
                    exam.CreatedTime = oldExam.CreatedTime;
                    CheckProperty(exam);
                    // Add returns the new id, which replaces the exam's id.
                    exam.Id = examDAL.Add(exam, true);
                    success = true;
                    tx.Complete();
                }
                // createExercise runs after the scope has committed, so its work is outside that
                // transaction.
                if (success)
                    createExercise(exam, classIds);
            }
            else
            {
                examDAL.Save(exam);
            }
            return Enum_Result.Succeed;
        }
        /// <summary>
        /// 不更新考试对象的session属性
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        public Enum_Result Update(Exams exam)
        {
            // Saves the exam row only; sessions are left as they are.
            examDAL.Save(exam);
            return Enum_Result.Succeed;
        }

        public Enum_Result UpdateExam(Exams exam, List<int> examClassesIds, out int newId)
        {
            newId = exam.Id.Value;
            bool needRecreate = false;
            if (exam.Id == null)
            {
                throw new PropertyException("考试编号不能为空");
            }
            // A stored exam that failed to create is rebuilt directly, skipping validation and the
            // start-time check.
            Exams oldExam = examDAL.FindBy(exam.Id.Value);
            if (oldExam.ExamState == Enum_ExamState.创建失败)
            {
                needRecreate = true;
            }
            else
            {
                CheckProperty(exam);

                if (examClassesIds.Count == 0)
                {
                    throw new PropertyException("没有参加考试班级的信息");
                }
                exam.ExamSessionCount = 1;

                //不是创建后或失败状态
                if (oldExam.ExamState != Enum_ExamState.创建失败)
                {
                    //考试开始前才能进行更新操作
                    if (oldExam.ExamStartTime <= DateTime.Now)
                    {
                        throw new PropertyException("考试已经开始，不能修改");
                    }
                }
                Filter_ExamSession filter = new Filter_ExamSession();
                filter.ExamId = oldExam.Id.Value;
                ExamSessionDAL sessionDal = new ExamSessionDAL();
                List<int> oldExamClassesIds = new List<int>();
                foreach (var session in sessionDal.FindBy(filter.ConvertToQuery()))
                {
                    // ExamClassList holds comma-separated class ids, and the ids from all sessions
                    // are collected into one list.
                    foreach (var classId in session.ExamClassList.Split(','))
                    {
                        oldExamClassesIds.Add(Convert.ToInt32(classId));
                    }
                }

                // This branch tests the incoming exam's state, not the stored one.
                if (exam.ExamState != Enum_ExamState.创建失败)
                {
                    if (exam.PaperType != oldExam.PaperType)
                    {
                        needRecreate = true;
                    }
                    else if (exam.PaperSolution != oldExam.PaperSolution)
                    {
                        needRecreate = true;
                    }
                    else if (examClassesIds.Count != oldExamClassesIds.Count)
                    {
                        needRecreate = true;
                    }
                    else
                    {
                        examClassesIds.ForEach(id =>
                        {
                            if (!oldExamClassesIds.Exists(oldId => oldId == id))
                            {
                                needRecreate = true;
                            }
                        });
                    }
                }
                else
                {
                    needRecreate = true;
                }
            }
            if (needRecreate)
            {
                bool success = false;
                // Recreation runs under ReadCommitted isolation: the old exam is deleted
                // physically and the edited one added with Creating state.
                using (TransactionScope tx = new TransactionScope(TransactionScopeOption.Required,
                                                       new TransactionOptions()
                                                       {
                                                           IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
                                                       }))
                {
                    DeletePhysically(oldExam.Id.Value);
                    exam.UseExistRoom = oldExam.UseExistRoom;
                    exam.CreatedTime = oldExam.CreatedTime;
                    exam.ExamState = Enum_ExamState.Creating;
                    exam.Id = examDAL.Add(exam, true);
                    // newId reports the replacement id to the caller; without recreation it stays
                    // the original id.
                    newId = exam.Id.Value;
                    success = true;
                    tx.Complete();
                }
                if (success)
                {
                    // The default session and its dependent data are built after the transaction
                    // has committed.
                    ExamSession examSession = GetDefaultExamSession(exam, examClassesIds);

                    Create(exam, examClassesIds, examSession);
                }

            }
            else
            {
                examDAL.Save(exam);
            }

            return Enum_Result.Succeed;
        }

        /// <summary>
        /// 设置阅卷参数
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        public Enum_Result SetJudgeSettings(Exams exam)
        {
            // Judge settings are persisted with a plain save of the exam row.
            examDAL.Save(exam);
            return Enum_Result.Succeed;
        }
        /// <summary>
        /// 知识点分数的统计
        /// </summary>
        /// <param name="ExamID"></param>
        public void ExecKpStatistics(int ExamID)
        {
            bool b = true;
            // The last argument is true only on the Center version.
            new ScoreStaticsDAL().ExecKpStatistics(ExamID, b, null, SystemInfo.Version == SystemInfo.VersionType.Center ? true : false);
        }

        public List<int> GetClassIDsByExamID(int ExamID)
        {
            AnswerSheetDAL dal = new AnswerSheetDAL();
            // Reads the class of every answer sheet in the exam that has one, loading only the
            // StudentClass column.
            Filter_AnswerSheet filterAnswerSheet = new Filter_AnswerSheet
            {
                ExamID = ExamID,
                StudentClassIsNull = false
            };
            // The ids are not deduplicated, so a class appears once per answer sheet.
            return dal.FindBy(filterAnswerSheet.ConvertToQuery(), new string[] { "StudentClass" }).Select(x=>x.ClassId.Value).ToList();
        }
        public void ExecCalculateSubjectScore(int ExamID)
        {
            examDAL.CalculateSubjectScore(ExamID);
        }

        public Enum_Result Delete(int examId)
        {
            // A used exam is only marked deleted; an unused one is removed physically.
            if (CheckUsed(examId))
            {
                DeleteLogically(examId);
            }
            else
            {
                DeletePhysically(examId);
            }

            return Enum_Result.Succeed;
        }
        /// <summary>
        /// 往考试表里添加完成数量
        /// </summary>
        /// <param name="examId"></param>
        internal void AddCompleteStudentCount(int examId)
        {
            // Reads the current count and saves a partial Exams object carrying only the id and
            // the new CompletedCount.
            Exams exam = examDAL.FindBy(examId);
            Exams exam2 = new Exams(examId);
            // A null count stays null; otherwise it rises by one, for example from 4 to 5.
            exam2.CompletedCount = ((exam.CompletedCount == null) ? null : (int?)(exam.CompletedCount + 1));
            Exams exam3 = exam2;
            examDAL.Save(exam3);
        }
    }
}
