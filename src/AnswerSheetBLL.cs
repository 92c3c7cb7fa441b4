/*
 * Runs the business rules for exam answer sheets: reading them by filter, with or without paging,
 * moving a sheet through its exam states, saving submitted answers, extending and reopening exam
 * time, counting sheets by state, and statistics for judging. Almost every method reads or writes
 * through the shared static AnswerSheetDAL and AnswerSheetDetailDAL, usually by filling a
 * Filter_AnswerSheet and converting it to a query. Time checks share one formula: a sheet ends at
 * ExamEndTime plus TimeDelay minutes. Many retrievals pass their sheets through GetPersonNum,
 * which fills test card number and sex from a static, lock-guarded cache shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using DataAdapter;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.BLL
{
    public class AnswerSheetBLL : BLL_Root
    {
        /// <summary>
        /// Static and public, so every instance and the static RefreshOnlineState work through this
        /// one DAL object.
        /// </summary>
        public static AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
        static AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();
        protected   static JudgeExamBLL judgeBll;
        private static ExamDAL examDal = new ExamDAL();
        /// <summary>
        /// Default directory handed to problem retrieval by the overloads that take no path. It is
        /// static and is filled from GlobleVariable.TempPath by the first constructor that finds it
        /// empty.
        /// </summary>
        private static string temppath;
        private AnswerSheetDetailsBLL answerSheetDetailsBLL;
        private StudentUserBLL studentUserBLL;

        /// <summary>
        /// Upper bound on personNumberCache; once it holds this many entries, each new entry first
        /// evicts the oldest one.
        /// </summary>
        private const int maxPersonNumberCacheSize = 5000;
        /// <summary>
        /// Time of the most recent GetPersonNum call. The cache is emptied only when more than one
        /// hour passes between two calls, not one hour after an entry was added.
        /// </summary>
        private static DateTime lastCacheTime;
        private static Dictionary<int, StudentInfo> personNumberCache = new Dictionary<int, StudentInfo>();
        /// <summary>
        /// Records user IDs in the order they were added to personNumberCache, so eviction is
        /// first-in-first-out: the earliest inserted ID is dropped even if it was read a moment
        /// ago.
        /// </summary>
        private static Queue<int> cachedUserIds = new Queue<int>();
        /// <summary>
        /// Guards personNumberCache and cachedUserIds together, so the dictionary and the queue
        /// always hold the same set of user IDs.
        /// </summary>
        private static object cacheLock = new object();
        private static JudgerAllocateDAL judgerAllocateDAL = new JudgerAllocateDAL();
        private static JudgeDetailDAL judgeDetailDAL = new JudgeDetailDAL();

        #region 根据试卷ID获取试卷信息
        /// <summary>
        ///     根据试卷ID获取试卷信息
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        /// <param name="answerSheet">用于存放试卷信息的区域</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveByAnswerSheetID(int answerSheetId, out AnswerSheet answerSheet)
        {
            // Always reports Success, whatever the lookup found; callers must check the out value
            // themselves.
            answerSheet = RetrieveByAnswerSheetID(answerSheetId);

            return Enum_Result.Success;
        }

        public AnswerSheet RetrieveByStudentIdAndExamId(int studentId, int examId)
        {
            var filter = new Filter_AnswerSheet
            {
                UserID = studentId,
                ExamID = examId
            };
            // A student is expected to have at most one sheet per exam; this returns the first
            // match, or null when none exists.
            return answerSheetDAL.FindBy(filter.ConvertToQuery()).FirstOrDefault();
        }

        /// <summary>
        ///     根据试卷ID获取试卷信息
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        /// <returns>此方法的操作结果</returns>
        public AnswerSheet RetrieveByAnswerSheetID(int answerSheetId)
        {
            var passAnswerShee = answerSheetDAL.FindBy(answerSheetId);
            // Fills PersonNumber and Sex on the loaded sheet from the student cache before
            // returning it.
            GetPersonNum(passAnswerShee);
            return passAnswerShee;
        }

        #endregion

        #region 根据过滤器属性的值检索对象集合（既试卷集合）

        /// <summary>
        ///     根据过滤器属性的值检索对象集合（既试卷集合）
        /// </summary>
        /// <param name="filterAnswerSheet">用于过滤的属性的值</param>
        /// <param name="rowsPerPage">每页行数</param>
        /// <param name="PageNo">当前页</param>
        /// <param name="result">试卷列表</param>
        /// <returns>试卷列表</returns>
        public Enum_Result RetriveList(Filter_AnswerSheet filterAnswerSheet, int rowsPerPage, int PageNo, out DataList<AnswerSheet> result)
        {
            try
            {
                result = new DataList<AnswerSheet>();

                var count = 0;
                // Page numbers are 1-based and the DAL takes a 1-based start row: page 3 with 20
                // rows per page starts at row (3-1)*20+1 = 41. count receives the total number of
                // matching rows, not just this page.
                var answerSheets =
                    answerSheetDAL.FindBy(filterAnswerSheet.ConvertToQuery(),
                                          (PageNo - 1) * rowsPerPage + 1,
                                          rowsPerPage,
                                          ref count).ToList();
                GetPersonNum(answerSheets);

                result.count = count;
                result.data.rows = answerSheets;

                return Enum_Result.Success;
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception is not attached as the inner
                // exception.
                throw new ApplicationException(ex.Message);
            }
        }

        public Enum_Result RetriveList(Filter_AnswerSheet filterAnswerSheet, out DataList<AnswerSheet> result)
        {
            try
            {
                result = new DataList<AnswerSheet>();

                // Unlike the paged overload, this one does not call GetPersonNum, so PersonNumber
                // and Sex stay as the DAL returned them, and count is simply the number of rows
                // found.
                var answerSheets =
                    answerSheetDAL.FindBy(filterAnswerSheet.ConvertToQuery()).ToList();

                result.count = answerSheets.Count;
                result.data.rows = answerSheets;

                return Enum_Result.Success;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        #endregion

        public AnswerSheet RetrieveByExamSessionId(int examSessionId)
        {
            AnswerSheet answerSheet;
            // Goes through the out overload, so it inherits its effects: only the current user's
            // unfinished sheet is found, and an entered sheet may be switched to ongoing.
            RetrieveByExamSessionId(examSessionId, out answerSheet);
            return answerSheet;
        }

        public AnswerSheet RetrieveByExamSessionId(int examSessionId, int topN)
        {
            var filter = new Filter_AnswerSheet() { ExamSessionID = examSessionId };
            Query query = new Query(false, true);
            query.AddAndCriterion(filter.GetCriterions());
            // Builds the query directly from the filter's criterions and returns the first of at
            // most topN rows, or null.
            return answerSheetDAL.FindBy(query, topN).FirstOrDefault();
        }
        #region 根据场次ID获取试卷信息
        /// <summary>
        ///     根据场次ID获取试卷信息
        /// </summary>
        /// <param name="examSessionId">场次ID</param>
        /// <param name="answerSheet">用于存放试卷信息的区域</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveByExamSessionId(int examSessionId, out AnswerSheet answerSheet)
        {
            var result = Enum_Result.Success;
            var filterAnswerSheet = new Filter_AnswerSheet();
            filterAnswerSheet.ExamSessionID = examSessionId;
            // Restricts the lookup to the current user and skips sheets already in ExamOver, so a
            // student with a finished sheet in this session gets NotFound.
            filterAnswerSheet.UserID = CurrentUserId;
            filterAnswerSheet.NotExamState = Enum_ExamState.ExamOver;
            var answerSheetList = answerSheetDAL.FindBy(filterAnswerSheet.ConvertToQuery());
            answerSheet = answerSheetList.Count > 0
                              ? answerSheetList[0]
                              : null;
            if (answerSheet != null)
            {
                // Nothing below runs once end time plus delay has passed; the sheet is then
                // returned as stored, without problem counts.
                if (!CheckIsOver((int) answerSheet.Id))
                {

                    // EndedExam is the state Init_AnswerState writes when the student first
                    // enters; on this first load the sheet is switched to Ongoing, its delay
                    // counters are reset and its clock starts now.
                    if (answerSheet.ExamState == Enum_ExamState.EndedExam)
                    {
                        var testPLBLL = new ExamBLL();
                        Exams tpEntity;
                        testPLBLL.RetrieveDetails((int) answerSheet.ExamID, out tpEntity);
                        var examSessionBll = new ExamSessionBLL();
                        ExamSession examSessionEntity;
                        examSessionBll.RetrieveExamSession((int) answerSheet.ExamSessionID, out examSessionEntity);
                        var answerSheetUp = new AnswerSheet((int) answerSheet.Id)
                        {
                            ExamState = Enum_ExamState.Ongoing,
                            TimeDelay = 0,
                            DelayTimes = 0
                        };
                        var nowTime = DateTime.Now;
                        answerSheetUp.ExamStartTime = nowTime;
                        //该场次的考试时长
                        if (tpEntity.ExamMode == Enum_ExamMode.Distributed)
                        {
                            // Distributed exams give each student a full ExamTime, capped at the
                            // session end: starting at 9:00 with ExamTime 90 and a session ending
                            // at 10:00 gives an end of 10:00, not 10:30.
                            var examTime = (int) tpEntity.ExamTime;
                            var examEndTime = nowTime.AddMinutes(examTime);
                            answerSheetUp.ExamEndTime = examEndTime > examSessionEntity.EndTime
                                                            ? examSessionEntity.EndTime
                                                            : examEndTime;
                        }
                        else
                        {
                            // Under personalized arrangement the end time is left out of the
                            // update, so whatever end time the sheet already has (OpenExam sets
                            // one) is kept.
                            if (tpEntity.ArrangeMentMode ==
                                Enum_ArrangeMentMode.PersonalizedExamination)
                            {
                                //个性化编排每个学生结束时间分开
                            }
                            else
                            {
                                answerSheetUp.ExamEndTime = examSessionEntity.EndTime;
                            }
                        }

                        // Only the fields set on answerSheetUp are written; the answerSheet
                        // returned to the caller still holds the values read before this save.
                        answerSheetDAL.Save(answerSheetUp);
                    }

                    //获取相应场次独立试卷的所有大题信息

                    var asdFilter = new Filter_AnswerSheetDetail();
                    asdFilter.AnswerSheetId = answerSheet.Id;
                    // Loads every detail row of this sheet once, so the grouping below runs in
                    // memory rather than with one query per problem type.
                    var answerSheetDetails = answerSheetDetailDAL.FindBy(asdFilter.ConvertToQuery()) as List<AnswerSheetDetail>; //所有的试卷详细信息


                    answerSheet.ProblemTypeCountList = new List<ProblemTypeCount>();

                    var problemTypeDal = new ProblemTypeDAL();
                    var problemTypes = problemTypeDal.FindAll() as List<ProblemType>;
                    var problemTypeCounts = new List<ProblemTypeCount>();
                    // Produces one ProblemTypeCount per problem type that has at least one detail
                    // on this sheet, in the order the DAL returns the types; types with no detail
                    // are left out.
                    problemTypes.ForEach(problemType =>
                    {
                        //问题类型对应的问题详细信息
                        var details = answerSheetDetails.FindAll(ans => ans.ProblemTypeID == problemType.Id);
                        if (details != null && details.Count > 0)
                        {
                            var ptc = new ProblemTypeCount();
                            ptc.ProblemTypeID = (int)problemType.Id;
                            ptc.ProblemTypeName = problemType.Name;
                            ptc.ProblemsCount = details.Count;
                            // The per-problem score is taken from the first detail of that type,
                            // so all problems of one type are treated as having the same score.
                            ptc.ProblemScore = (double)details[0].ProblemScore;
                            problemTypeCounts.Add(ptc); 
                        }

                    });
                    answerSheet.ProblemTypeCountList.AddRange(problemTypeCounts);
                }
            }
            else
            {
                result = Enum_Result.NotFound;
            }

            // Runs even when nothing was found; GetPersonNum ignores a null sheet but still
            // refreshes the cache timestamp.
            GetPersonNum(answerSheet);

            return result;
        }

        /// <summary>
        /// 根据场次ID获取该场次下的所有人的试卷
        /// </summary>
        /// <param name="examSessionId">场次ID</param>
        /// <param name="answerSheets">试卷集合</param>
        /// <param name="classId">列名,null返回场次下的所有人</param>
        /// <returns>在最后设置每个考生试卷考试状态，以有可能随着每个考生的状态变化而变化</returns>
        public Enum_Result RetrieveAllStudentInfoByExamSessionId(int examSessionId, out DataList<AnswerSheet> answerSheets, int? classId = null)
        {
            var filter = new Filter_AnswerSheet();
            filter.ExamSessionID = examSessionId;
            // With a class ID only that class is returned; without one, UserID_NE = -1 leaves out
            // rows whose user ID is -1.
            if (classId.HasValue)
            {
                filter.ClassId = classId;
            }
            else
            {
                filter.UserID_NE = -1;
            }
            answerSheets = new DataList<AnswerSheet>();

            var passAnswerSheet = answerSheetDAL.FindBy(filter.ConvertToQuery());

            var exBll = new PaperBLL(CurrentUserId);
            var eBll = new ExamBLL(CurrentUserId);

            if (passAnswerSheet.Count > 0)
            {
                Exams eEntity;
                eBll.RetrieveExamById((int) passAnswerSheet[0].ExamID, out eEntity);
                // The exam is read from the first sheet only, since all sheets of one session
                // belong to one exam. Random papers get no paper name here.
                if (eEntity.PaperType != Enum_PaperType.Random)
                {
                    var dictionaryTemp = new Hashtable();
                    foreach (var item in passAnswerSheet)
                    {
                        if (item.PaperId.HasValue)
                        {
                            // The Hashtable memoizes paper names per paper ID, so each distinct
                            // paper is loaded once however many students share it.
                            if (dictionaryTemp[item.PaperId.Value] == null)
                            {
                                Paper pEntity;
                                exBll.RetrieveDetails((int) item.PaperId, out pEntity);
                                dictionaryTemp[item.PaperId.Value] = pEntity.PaperName;
                            }
                            item.PaperName = dictionaryTemp[item.PaperId.Value].ToString();
                        }
                    }
                }
            }
            // count is the number of rows returned; there is no paging here.
            answerSheets.data.rows = passAnswerSheet.ToList();
            answerSheets.count = answerSheets.data.rows.Count;

            GetPersonNum(answerSheets.data.rows);

            return Enum_Result.Success;
        }

        #endregion

        #region 创建评语

        /// <summary>
        ///     创建评语
        /// </summary>
        /// <param name="answerSheetDetail">试卷详细信息</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result CreateComment(AnswerSheetDetail answerSheetDetail)
        {
            return Enum_Result.Success;
        }


        public void SetCenterState(int answerSheetId, bool isCheat)
        {
            // Writes only CenterStudentState: true marks the sheet as cheating, false resets it to
            // normal.
            var answerSheer = new AnswerSheet(answerSheetId)
            {
                CenterStudentState = isCheat ? Enum_StudentState.IsCheat : Enum_StudentState.Normal
            };
            answerSheetDAL.Save(answerSheer);
        }

        public IEnumerable<Classe> RetrieveClassIdsAndNames(int examSessionId, int? examId = null)
        {
            var filter = new Filter_AnswerSheet();
            filter.ExamSessionID = examSessionId;
            filter.ExamID = examId;
            // Asks the DAL for only the ClassId and ClassName columns, then maps each row into a
            // Classe.
            var temp = answerSheetDAL.FindBy(filter.ConvertToQuery(), new[] { "ClassId", "ClassName" }, true).ToList();
            return temp.ConvertAll(item => new Classe { Id = item.ClassId, ClassName = item.ClassName });
        }

        internal int AddAnswerSheet(AnswerSheet answerSheet)
        {
            return answerSheetDAL.Add(answerSheet);
        }

        internal void AddAnswerSheet(List<AnswerSheet> answerSheets)
        {
            answerSheetDAL.Add(answerSheets);
        }

        internal List<int> RetrieveAnswerSheetIdsByExamSessionId(int examSessionId)
        {
            var filter=new Filter_AnswerSheet();
            filter.ExamSessionID = examSessionId;
            int count=0;
            // Fetches only the id column, from row 1 up to int.MaxValue rows, so every sheet of
            // the session is returned; count receives the total.
            var temp=answerSheetDAL.FindBy(filter.ConvertToQuery(),1,int.MaxValue, ref count, new List<string>() { "id" },false).ToList();
            return temp.ConvertAll(item => item.Id.Value);
        }

        internal void AddAnswerSheets(IEnumerable<AnswerSheet> answerSheets)
        {
            // An empty sequence returns before the DAL is called. The sequence is enumerated
            // twice, once here and once by ToArray.
            if (answerSheets.Count() == 0)
            {
                return;
            }
            answerSheetDAL.Add(answerSheets.ToArray());
        }


        /// <summary>
        ///     根据场次ID和试卷ID获取该试卷下的所有题目
        /// </summary>
        /// <param name="answerSheetID">试卷ID</param>
        /// <param name="probIndex">题目的题号</param>
        /// <param name="answerSheetDetail">题目</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveCurrentStudentPaperProblems(int answerSheetID, int probIndex, out AnswerSheetDetail answerSheetDetail)
        {
            DataList<AnswerSheetDetail> temp;
            // Wraps the single index in an array and uses the static temppath as directory.
            Enum_Result result=RetrieveCurrentStudentPaperProblems(answerSheetID, new int[] { probIndex }, out temp, temppath);
            // First throws InvalidOperationException when no detail matches this index.
            answerSheetDetail = temp.data.rows.First();
            
            return result;
        }


        /// <summary>
        ///     根据场次ID和试卷ID获取该试卷下的所有题目
        /// </summary>
        /// <param name="answerSheetID">试卷ID</param>
        /// <param name="answerSheetDetails">题目集合</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveCurrentStudentPaperProblems(int answerSheetID, int[] probIndex, out DataList<AnswerSheetDetail> answerSheetDetails)
        {
            return RetrieveCurrentStudentPaperProblems(answerSheetID, probIndex, out answerSheetDetails, temppath);
        }


        /// <summary>
        ///     根据场次ID和试卷ID获取该试卷下的所有题目
        /// </summary>
        /// <param name="answerSheetID">试卷ID</param>
        /// <param name="answerSheetDetails">题目集合</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveCurrentStudentPaperProblems(int answerSheetID, 
            int[] probIndex, out DataList<AnswerSheetDetail> answerSheetDetails, string fileDirectoryPath)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = answerSheetID;
            filter.ProblemIndexes = new List<int>();
            filter.ProblemIndexes.AddRange(probIndex);
            var answerSheetDetailDal = new AnswerSheetDetailDAL();
            answerSheetDetails = new DataList<AnswerSheetDetail>();
            // Rows are ordered by InnerIndex, so the result follows question order whatever order
            // the DAL returns.
            answerSheetDetails.data.rows =
                answerSheetDetailDal.FindBy(filter.ConvertToQuery()).OrderBy(item => item.InnerIndex).ToList();

            // Attaches the full Problem and the subjective file path to each detail before the
            // count is taken.
            GetProblemInfo(answerSheetDetails.data.rows, fileDirectoryPath);

            answerSheetDetails.count = answerSheetDetails.data.rows.Count;
            return Enum_Result.Success;
        }

        
        /// <summary>
        ///     根据场次ID和试卷ID获取该试卷下的所有题目
        /// </summary>
        /// <param name="answerSheetID">试卷ID</param>
        /// <param name="answerSheetDetails">题目集合</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result RetrieveCurrentStudentPaperProblems(int answerSheetID, out DataList<AnswerSheetDetail> answerSheetDetails)
        {
            return RetrieveCurrentStudentPaperProblems(answerSheetID,  out answerSheetDetails, temppath);
        }

        /// <summary>
        ///     根据场次ID和试卷ID获取该试卷下的所有题目
        /// </summary>
        /// <param name="answerSheetID">试卷ID</param>
        /// <param name="answerSheetDetails">题目集合</param>
        /// <returns>此方法的操作结果</returns>
       public Enum_Result RetrieveCurrentStudentPaperProblems(int answerSheetID, out DataList<AnswerSheetDetail> answerSheetDetails ,string fileDirectoryPath)
        {
            //把学生试卷IDanswerSheetID放入实体类相应属性中
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = answerSheetID;
            var answerSheetDetailDal = new AnswerSheetDetailDAL();
            answerSheetDetails = new DataList<AnswerSheetDetail>();
            answerSheetDetails.data.rows =
                answerSheetDetailDal.FindBy(filter.ConvertToQuery()).OrderBy(item => item.InnerIndex).ToList();

            // Same steps as the overload with indexes, but with no index filter, so every detail
            // of the sheet is returned.
            GetProblemInfo(answerSheetDetails.data.rows,fileDirectoryPath);

            answerSheetDetails.count = answerSheetDetails.data.rows.Count;
            return Enum_Result.Success;
        }

        internal void GetProblemInfo(List<AnswerSheetDetail> answerSheetDetails,string fileDirectorypath)
        {
            ProblemDAL probDal = new ProblemDAL();
            ProblemBLL probBll = new ProblemBLL();
            answerSheetDetails.ForEach(answerSheetDetail =>
                            {

                                Problem probEntity;

                                // One RetrieveDetail call per detail row, so a sheet with 50
                                // questions makes 50 problem lookups.
                                probBll.RetrieveDetail((int)answerSheetDetail.ProbID, out probEntity, fileDirectorypath);
                                answerSheetDetail.ProblemInfo = probEntity;
                                GetStuSubAnswerSub(answerSheetDetail, fileDirectorypath);

                            });
        }
        

        /// <summary>
        ///     把学生的主观题附加文件全名给定义好,为了在试卷小题时显示，将里面的____替代，去掉。
        /// </summary>
        /// <param name="answerSheet">学生的试卷</param>
        private void GetStuSubAnswerSub(AnswerSheetDetail answerSheet, string fileDirectoryPath)
        {

            if (answerSheet.StudentSubjectAnswerIsNull==false)
            {
                // Prefixes the stored file name with the subject answer directory; it runs on each
                // freshly loaded detail, so the prefix is added once per retrieval.
                answerSheet.StudentSubjectFileName =AnswerSheetDetailDAL.SubjectAnswerFileDirectory + "/" + answerSheet.StudentSubjectFileName;
            }

        }

        #endregion

        #region 交卷
        /// <summary>
        ///     交卷
        /// </summary>
        /// <param name="answerSheetId">试卷Id</param>
        /// <returns>此方法的操作结果</returns>
        public void HandIn(int answerSheetId, bool isManul = true)
        {
            
            Enum_Result result;
            // Throws when a manual hand-in comes before the exam's MinTime; a forced hand-in
            // (isManul false) passes. The result value it sets is not read.
            CheckCanHandIn(answerSheetId, out result, isManul);
            // A sheet already in ExamOver cannot be handed in again; this goes to the exception
            // below instead of counting the student twice.
            if (!CheckHasSubmit(answerSheetId))
            {
                //交卷更新
                var answerSheetUpdate = GetSubmitUpdateEntity(answerSheetId, isManul);

                answerSheetDAL.Save(answerSheetUpdate);

                //增加场次交卷数量
                var examSessionBll = new ExamSessionBLL(CurrentUserId);
                // The update entity carries only the changed fields, so the sheet is read again to
                // get its session and exam IDs for the completion counters.
                var asEntity=answerSheetDAL.FindBy(answerSheetId);
                examSessionBll.AddCompleteStudentCount((int)asEntity.ExamSessionID);

                //增加考试交卷数量
                var examBll = new ExamBLL(CurrentUserId);
                examBll.AddCompleteStudentCount((int)asEntity.ExamID);

                // In center test mode the hand-in is logged, worded as manual or forced by
                // isManul.
                if (SystemInfo.SchoolMode==SystemInfo.SchoolExamMode.CenterTestMode)
                {
                    var examSessionLogBll = new CenterExamLogBLL(CurrentUserId);
                    examSessionLogBll.WriteStudentLog(answerSheetId, Enum_CenterExamLogType.StudentHandIn, isManul?"手动交卷":"强制收卷");
                }
            }
            else
            {
                throw new ExamException("考试已经结束或该份试卷已经交卷!");
            }
        }

        #endregion
        /// <summary>
        /// 巡考：监控学生状态
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        /// <param name="examState">考试状态：考试未开始，考试开始，考试中，完成考试</param>
        public void SetSate(int answerSheetId, Enum_StudentState examState)
        {
            var entity = answerSheetDAL.FindBy(answerSheetId);
            // A sheet that has never started cannot be marked; any other state is accepted.
            if (entity.ExamState==Enum_ExamState.Initialized)
            {
                throw new ExamException("不能对未开始考试的学生设置"+examState.ToDescription()+"状态");
            }
            var nAnswerSheet = new AnswerSheet(answerSheetId) { StudentState = examState };
            answerSheetDAL.Save(nAnswerSheet);
            if (SystemInfo.SchoolMode==SystemInfo.SchoolExamMode.CenterTestMode)
            {
                var info = "";
                // Only IsCheat is logged as a cheat mark; every other state is logged as removing
                // the mark.
                if (examState==Enum_StudentState.IsCheat)
                {
                    info = "被标记舞弊";
                }else
                {
                    info = "取消舞弊标记";
                }
                var centerLogBll = new CenterExamLogBLL(CurrentUserId);
                centerLogBll.WriteExamSessionLog((int)entity.ExamSessionID, Enum_CenterExamLogType.MarkCheat, info, (int)entity.UserID);
            }

        }

        /// <summary>
        /// 设置考试状态 
        /// </summary>
        /// <param name="filter">筛选条件</param>
        /// <param name="examState">考试状态,因为程序中需要从考试未开始切换到考试中(见StartExam方法)和考试中切换到交卷两种状态，
        ///                         所以这个方法直接设置考试状态，不检查相应状态的合法性并且设置考试状态之前不获取相应的试卷，直接进行的是一个修改操作
        ///                         而不是像SetSate一样，实现了状态检查逻辑</param>
        public void SetExamSate(Filter_AnswerSheet filter, Enum_ExamState examState)
        {
            var nAnswerSheet = new AnswerSheet() { ExamState = examState };
            // A bulk update: every sheet matched by the filter gets ExamState set, and no other
            // field is written.
            answerSheetDAL.Save(nAnswerSheet, filter.ConvertToQuery());
        }


        #region 保持考试状态

        /// <summary>
        ///     保持考试状态
        /// </summary>
        /// <param name="answerSheetId">可唯一确定该考试的试卷ID</param>
        /// <param name="examState">考试状态</param>
        /// <param name="remainingTime">剩余考试秒数</param>
        /// <param name="studentState">学生状态</param>
        /// <returns>此方法的操作结果</returns>
        public Enum_Result KeepState(int answerSheetId, out Enum_ExamState examState, out Enum_StudentState studentState, out int remainingTime, string IPAddress = "")
        {
            var answerSheer = answerSheetDAL.FindBy(answerSheetId);
            examState = Enum_ExamState.Initialized;
            studentState = Enum_StudentState.Normal;
            remainingTime = 0;//剩余考试时间
            if (answerSheer != null)
            {
                // Reports the state as stored before this call; the update below may move it from
                // another state to Ongoing without changing this value.
                examState = (Enum_ExamState)answerSheer.ExamState;

                //更新答卷最后联系日期
                var asUpdate = new AnswerSheet(answerSheetId);
                asUpdate.LastContact = DateTime.Now;
                asUpdate.IsOnline = true;//设置在线状态
                asUpdate.IPAddress = IPAddress;
                // Each heartbeat records contact time, online flag and IP, and moves any
                // unfinished sheet to Ongoing, including one still in Initialized or EndedExam.
                if (answerSheer.ExamState != Enum_ExamState.ExamOver) asUpdate.ExamState = Enum_ExamState.Ongoing;
                answerSheetDAL.Save(asUpdate);
                var startTime = answerSheer.ExamEndTime ?? DateTime.Now;
                // Remaining seconds are end time plus delay minus now: end 10:30, delay 5 and now
                // 10:20 give 900. With no end time, now is used, so the result is just TimeDelay
                // in seconds.
                var endTimeSSpan = startTime.AddMinutes(answerSheer.TimeDelay ?? 0) - DateTime.Now;
                remainingTime = (int)endTimeSSpan.TotalSeconds;

                // Only a negative value closes the sheet; exactly 0 seconds leaves it open until
                // the next heartbeat.
                if (remainingTime < 0)
                {
                    answerSheetDAL.Save(new AnswerSheet(answerSheetId) { ExamState = Enum_ExamState.ExamOver });
                    examState = Enum_ExamState.ExamOver;
                }
                // A null student state is reported as Normal.
                studentState = answerSheer.StudentState ?? Enum_StudentState.Normal;
            }
            return Enum_Result.Success;
        }

        #endregion

        #region 开始考试

        /// <summary>
        /// 考试初始化显示状态
        /// </summary>
        /// <param name="examSession"></param>
        /// <param name="exam"></param>
        /// <param name="currentIPAddress"></param>
        /// <param name="lastIPAddress">最后一次登陆IP</param>
        /// <param name="examState"></param>
        /// <returns>返回考试状态</returns>
        internal bool Init_AnswerState(ExamSession examSession, Exams exam, string currentIPAddress, out string lastIPAddress, out Enum_ExamState examState,out bool hasSubmited,out int answerSheetId)
        {
            var filterAnswerSheet = new Filter_AnswerSheet();
            filterAnswerSheet.ExamSessionID = (int)examSession.Id;
            filterAnswerSheet.UserID = CurrentUserId;

            hasSubmited = false;
            answerSheetId = -1;
            // A student has at most one sheet per session, but more than one may come back; only
            // the first is used.
            var result = (List<AnswerSheet>)(answerSheetDAL.FindBy(filterAnswerSheet.ConvertToQuery()));
            bool enterAllowed = false;
            if (exam.ExamMode == Enum_ExamMode.Distributed)
            {
                // In distributed mode finished sheets are ignored, so a student whose sheet is
                // over falls into the no-sheet branch and applies for a new paper.
                result = result.FindAll((item) => { return item.ExamState != Enum_ExamState.ExamOver; });
            }
            if (result.Count != 0)
            {
                answerSheetId = (int)result[0].Id;
                if (result[0].ExamEndTime != null)
                {
                    // Uses <=, so entering at the exact end minute is refused, while CheckIsOver
                    // uses < and still treats that minute as open.
                    if (result[0].ExamEndTime.Value.AddMinutes(result[0].TimeDelay ?? 0) <= DateTime.Now)
                    {
                        throw new ExamException("考试已经结束，无法再进入！");
                    }
                }
                // A sheet never entered (null or Initialized) may be entered now; OpenExam puts
                // waiting sheets into Initialized.
                if (!result[0].ExamState.HasValue || result[0].ExamState == Enum_ExamState.Initialized)
                {
                    // Centralized and protected exams accept first entry only until session start
                    // plus LatestEnterTime: start 9:00 with 15 minutes allows 9:15, but at 9:16
                    // the sheet is not moved to EndedExam.
                    if (exam.ExamMode == Enum_ExamMode.Distributed ||
                        ((exam.ExamMode == Enum_ExamMode.Centralized || exam.ExamMode == Enum_ExamMode.ProtectExam) &&
                         examSession.StartTime.Value.AddMinutes((int)exam.LatestEnterTime) >= DateTime.Now))
                    {
                        ////更新为进入考试状态
                        var answerSheerUpdate = new AnswerSheet((int)result[0].Id)
                        {
                            ExamState = Enum_ExamState.EndedExam,
                            LastContact = DateTime.Now,
                            IPAddress = currentIPAddress,
                            StudentState = Enum_StudentState.Normal
                        };
                        answerSheetDAL.Save(answerSheerUpdate);

                    }
                    // enterAllowed is true in this branch even when the late-entry check above
                    // skipped the update. examState is the value read before the update.
                    enterAllowed = true;
                    examState = result[0].ExamState ?? Enum_ExamState.Initialized;
                    lastIPAddress = currentIPAddress;
                }
                else
                {
                    // WaitingStart sheets are refused with a message to ask the invigilator to
                    // start the exam.
                    if (result[0].ExamState == Enum_ExamState.WaitingStart)
                    {
                        throw new ExamException("考试未开启，请联系监考老师开启考试！");
                    }
                    // A sheet already entered reports Ongoing and the last stored IP, so the
                    // caller can compare it with the current IP.
                    examState = Enum_ExamState.Ongoing;
                    enterAllowed = false;
                    lastIPAddress = result[0].IPAddress;
                }
                // Set after either branch, so it reflects the state as read, before any update
                // here.
                hasSubmited = result[0].ExamState == Enum_ExamState.ExamOver;
            }
            else
            {
                enterAllowed = true;
                lastIPAddress = currentIPAddress;
                // With no sheet yet, a paper request is recorded and the state reported is
                // Applying; enterAllowed is true.
                ApplyForPaper((int)examSession.Id);
                examState=Enum_ExamState.Applying;
            }
            return enterAllowed;
        }
        /// <summary>
        ///     提交单个试题
        /// </summary>
        /// <param name="answerSheetId">考试试卷ID</param>
        /// <param name="innerIndex">大题的第几个</param>
        /// <param name="answers">学生回答的内容</param>
        /// <returns>此方法的操作结果</returns>
        public void Submit(int answerSheetId, int innerIndex, string[] answers)
        {
            // The private overload repeats this check, so the sheet is read twice; it is passed
            // with only the objective answers set.
            if (!CheckIsOver(answerSheetId))
            {
                Submit(answerSheetId, innerIndex, answers, null, null, null);
            }else
            {
                throw new ExamException("考试已经结束");
            }
        }

        /// <summary>
        ///     提交单个试题
        /// </summary>
        /// <param name="answerSheetId">考试试卷ID</param>
        /// <param name="innerIndex">大题的第几个</param>
        /// <param name="answer">学生回答的内容</param>
        /// <returns>此方法的操作结果</returns>
        public void Submit(int answerSheetId, int innerIndex, byte[] answer, string contentType, string fileName)
        {
            if (!CheckIsOver(answerSheetId))
            {
                Submit(answerSheetId, innerIndex, null, answer, contentType, fileName);
            }
            else
            {
                throw new ExamException("考试已经结束");
            }
        }

        private void Submit(int answerSheetId, int innerIndex, string[] objAnswers = null, byte[] subAnswer = null, string contentType = null, string fileName = null)
        {
            if (!CheckIsOver(answerSheetId))
            {
                var judgeDetailDal = new AnswerSheetDetailDAL();
                var filter = new Filter_AnswerSheetDetail();
                filter.AnswerSheetId = answerSheetId;
                filter.InnerIndex = innerIndex;
                // Indexing [0] throws when no detail has this InnerIndex on the sheet.
                var answerSheetDetail = judgeDetailDal.FindBy(filter.ConvertToQuery())[0];

                var asUpdate = new AnswerSheetDetail((int)answerSheetDetail.Id);
                asUpdate.HasSubmit = true;
                if (objAnswers != null)
                {
                    // Multiple-answer choices are joined with character 31, so an answer like A
                    // and C is stored as A, char 31, C.
                    var answer = String.Join(((char)31).ToString(), objAnswers); //31是UnitSeparator
                    asUpdate.StudentObjectAnswer = answer;
                }
                if (subAnswer != null)
                {
                    asUpdate.StudentSubjectAnswer = subAnswer;
                    asUpdate.StudentSubjectFileType = contentType;
                    var extensionIndex = fileName.LastIndexOf('.');
                    // The stored file name is a new 32-hex-digit GUID plus the uploaded extension:
                    // for essay.final.docx that is .docx; a name with no dot gets no extension.
                    asUpdate.StudentSubjectFileName = Guid.NewGuid().ToString("N") + (extensionIndex >= 0 ? fileName.Substring(extensionIndex) : "");
                }
                judgeDetailDal.Save(asUpdate);
                 // Objective answers trigger immediate judging, which ObjectProblemJudge only runs
                 // in distributed exams; subjective uploads are left for judging later.
                 if (objAnswers != null)
                    {
                        ObjectProblemJudge((int)answerSheetDetail.Id, (int)answerSheetDetail.ExamID);
                    }

                if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.CenterTestMode)
                {
                    var examSessionLogBll = new CenterExamLogBLL(CurrentUserId);
                    examSessionLogBll.WriteStudentLog(answerSheetId, Enum_CenterExamLogType.SubmitPaper, "成功提交第" + innerIndex + "题");
                }
            }
            else
            {
                throw new ExamException("考试已经结束");
            }
        }

        #endregion

        #region 考试延时
        /// <summary>
        ///     进行考试时间延后
        /// </summary>
        /// <param name="answerSheetId"></param>
        /// <param name="delayMinutes">要延长考试的时间，以分钟为单位</param>
        /// <returns>此方法成功与否的结果</returns>
        public void ExamTimeDelay(int answerSheetId, int delayMinutes,bool changeMachine=false)
        {
            var  entity = answerSheetDAL.FindBy(answerSheetId);
            // Sheets not yet started cannot be delayed; the check runs before the state and cap
            // checks below.
            if (entity.ExamState==Enum_ExamState.Initialized)
            {
                throw new ExamException("不能对未开始考试的学生进行延时");
            }
            if (SystemInfo.SchoolMode==SystemInfo.SchoolExamMode.CenterTestMode)
            {
                // In center test mode a sheet may be delayed at most five times; ChangeMachine
                // passes changeMachine true to get past this cap.
                if (entity.DelayTimes>=5&&!changeMachine)
                {
                    throw new ExamException("不能对同一学生累计延时超过"+5+"次");
                }
            }
            var stuBll = studentUserBLL;
            // The student record is loaded in every mode, but only the center mode log below uses
            // its test card number.
            var stuEntity = stuBll.RetrieveByID((int)entity.UserID, (int)entity.ExamID);
            // Only Ongoing sheets are delayed; for any other started state the call returns
            // without change or error.
            if (entity.ExamState==Enum_ExamState.Ongoing)
            {
                var endTime = ExamTimeDelay(entity, delayMinutes);
                // The session end is moved to this sheet's new end time so the session does not
                // close before the delayed student finishes.
                ExamSessionBLL.AdjustEndTime((int)entity.ExamSessionID, endTime);
                
                if (SystemInfo.SchoolMode==SystemInfo.SchoolExamMode.CenterTestMode)
                {
                    var notLoginLogBll = new CenterExamLogBLL(CurrentUserId);
                    notLoginLogBll.WriteExamSessionLog((int)entity.ExamSessionID, Enum_CenterExamLogType.ExamTimeDelay,
                                                       "学生【" + stuEntity.TestCardNum + "】延时" + delayMinutes + "分钟", (int)entity.UserID);

                }
            }
        }

        /// <summary>
        /// 恢复考试
        /// 该方法应该包括这样的操作：
        /// 1，当考生并不是主动交卷却离开考场时，总监考重新让该考生进入考场，并且考试还在时间范围内进行，则上位机会提示允许考生重新登录
        /// 2，在证明允许重新登录的情况下，把考试状态从已经交卷设置为考试中状态
        /// 3，考试剩余时间不会丢失
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        public void ReOpenExam(int answerSheetId)
        {
            
            var tpBll = new ExamBLL();
            var ssBll = new ExamSessionBLL();

            var asEntity = answerSheetDAL.FindBy(answerSheetId);
            var ssEntity = ssBll.RetrieveExamSession((int)asEntity.ExamSessionID);
            var tpEntity = tpBll.Retrieve((int)asEntity.ExamID);

            // Outside the session time window this throws; inside it, sheets that do not qualify
            // are left unchanged and the method returns quietly.
            if (ssEntity.StartTime <= DateTime.Now && ssEntity.EndTime >= DateTime.Now)
            {
                if (asEntity.ExamState==Enum_ExamState.ExamOver)
                {
                    // Only sheets closed automatically (IsManulSubmit false) are reopened; a null
                    // value counts as manual and is left closed.
                    if (!(asEntity.IsManulSubmit??true))
                    {
                        var asUpdate = new AnswerSheet();
                        asUpdate.Id = asEntity.Id;
                        asUpdate.ExamState = Enum_ExamState.Ongoing;
                        // The delay stays in TimeDelay; the time checks add it to this end time.
                        asUpdate.ExamEndTime = asEntity.ExamStartTime.Value.AddMinutes(tpEntity.ExamTime.Value);
                        answerSheetDAL.Save(asUpdate);
                        if (SystemInfo.SchoolMode==SystemInfo.SchoolExamMode.CenterTestMode)
                        {
                            var stuEntity = studentUserBLL.RetrieveByID((int)asEntity.UserID, (int)asEntity.ExamID);
                            var examSessionLogBll = new CenterExamLogBLL(CurrentUserId);
                            examSessionLogBll.WriteExamSessionLog((int)asEntity.ExamSessionID, Enum_CenterExamLogType.StudentHandIn, "学生【" + stuEntity.TestCardNum + "】恢复考试状态", (int)asEntity.UserID);
                        }
                    }
                }
                // Returns whether or not anything was reopened, as long as the session is in
                // progress.
                return;
            }
            throw new ApplicationException("只能在考试时间范围内恢复考试");
        }


        /// <summary>
        /// 考试场次时间延长
        /// </summary>
        /// <param name="examSessionId">考试场次编号</param>
        /// <param name="delayMinutes">延长时间</param>
        internal void AllAnswerSheetInExamSessionExamTimeDelay(int examSessionId, int delayMinutes)
        {
            var filter = new Filter_AnswerSheet();
            filter.ExamSessionID = examSessionId;
            filter.UserID_NE = -1;
            filter.UserId_IsNull = false;
            filter.EndTimeIsNull = false;
            // Only sheets with a real user and a set end time are delayed, and in any exam state,
            // unlike the public ExamTimeDelay, which accepts only Ongoing.
            var answerSheets = answerSheetDAL.FindBy(filter.ConvertToQuery()) as List<AnswerSheet>;
            var MaxEndTime = DateTime.MinValue;
            answerSheets.ForEach(answerSheet =>
            {
                DateTime tmp_EndTime = this.ExamTimeDelay(answerSheet, delayMinutes);
                if (tmp_EndTime > MaxEndTime)
                {
                    MaxEndTime = tmp_EndTime;
                }
            });

            // The session end becomes the latest new end time among its sheets; with no matching
            // sheets it stays DateTime.MinValue and is passed as is.
            ExamSessionBLL.AdjustEndTime(examSessionId, MaxEndTime);
        }
        #endregion

        #region 得到AnswerSheetID

        /// <summary>
        ///     得到AnswerSheetID
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns>
        ///     AnswerSheetID
        /// </returns>
        public List<int> GetSheetsID(int ExamID)
        {
            var filter = new Filter_AnswerSheet();
            filter.ExamID = ExamID;
            filter.UserID = CurrentUserId;
            DataList<AnswerSheet> result;
            // Goes through the non-paged RetriveList, so the IDs come from every sheet of this
            // exam owned by the current user.
            RetriveList(filter, out result);
            return result.data.rows.ConvertAll(s=>(int)s.Id);
        }

        /// <summary>
        /// 允许学生换机
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        /// <param name="timeDelay">延时分钟数</param>
        /// <param name="destiIPAddress">目标机器IP</param>
        public void ChangeMachine(int answerSheetId, int timeDelay = 0, string destiIPAddress = "")
        {
            // Loaded through RetrieveByAnswerSheetID, so StudentName and PersonNumber are
            // available for the log below.
            var entity = RetrieveByAnswerSheetID(answerSheetId);
            if (entity.ExamState == Enum_ExamState.Initialized)
            {
                throw new ExamException("不能对未开始考试的学生进行换机");
            }
            var asUpdate = new AnswerSheet(answerSheetId);
            // The stored IP is cleared so the next check does not hold the old machine's address.
            asUpdate.IPAddress = "";
            // Calls the public delay with changeMachine true, so the five-delay cap is bypassed;
            // even a delay of 0 adds one to DelayTimes when the sheet is Ongoing.
            ExamTimeDelay(answerSheetId, timeDelay, true);
            answerSheetDAL.Save(asUpdate);
            if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.CenterTestMode)
            {
                // In center test mode the student's current login is also ended, so they must log
                // in again on the new machine.
                ReLoginManager.Logout((int)entity.UserID);
                var centerLogBll = new CenterExamLogBLL(CurrentUserId);
                centerLogBll.WriteExamSessionLog((int)entity.ExamSessionID, Enum_CenterExamLogType.ChangeMachine, "允许学生【" + entity.StudentName + "】换机", (int)entity.UserID);
            }
        }

        private AnswerSheet GetSubmitUpdateEntity(int answerSheetId,bool isManul)
        {
            //更新考试状态
            var answerSheer = new AnswerSheet(answerSheetId)
            {
                HandInTime = DateTime.Now,
                IsManulSubmit = isManul,
                IsOnline=false
            };
            // LastContact is set to the same instant as HandInTime, and IsOnline is cleared at
            // hand-in.
            answerSheer.LastContact = answerSheer.HandInTime;
            answerSheer.ExamState = Enum_ExamState.ExamOver;

            return answerSheer;
        }

        private int GetAnswerSheetID(int ExamID)
        {
            var rnd = new Random();
            var MarkingSheetIds = answerSheetDAL.FindAll().Where(asWhere => asWhere.Id == ExamID && asWhere.PaperJudgeState == Enum_PaperJudgeState.MarkingFinished).Select(asSelect => asSelect.Id).ToArray();
            var answersheetID = (int)MarkingSheetIds.GetValue(rnd.Next(MarkingSheetIds.Length));

            return answersheetID;
        }

        #endregion
        #region 检测是否可以交卷
        /// <summary>
        /// 检查考试是已经提交试卷
        /// </summary>
        /// <param name="answerSheetId">试卷ID</param>
        private bool CheckHasSubmit(int answerSheetId)
        {
            // A sheet counts as submitted only when its state is ExamOver; all other states,
            // including null, return false.
            var examState = answerSheetDAL.FindBy(answerSheetId).ExamState;

            if (examState != Enum_ExamState.ExamOver)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检验是否已经超时
        /// </summary>
        /// <param name="answerSheetId"></param>
        /// <returns></returns>
        private bool CheckIsOver(int answerSheetId)
        {
            var answerSheet = answerSheetDAL.FindBy(answerSheetId);
            // A sheet with no end time is never over; otherwise it is over strictly after end plus
            // delay, so end 10:30 with delay 5 is still open at exactly 10:35.
            if (answerSheet.ExamEndTime != null)
                return answerSheet.ExamEndTime.Value.AddMinutes(answerSheet.TimeDelay ?? 0) < DateTime.Now;
            else
                return false;
        }

        /// <summary>
        /// 检查考试是否已经开始
        /// </summary>
        /// <param name="answerSheetId">试卷编号</param>
        /// <returns></returns>
        private bool CheckIsStarted(int answerSheetId)
        {
            var examSessionEntity =
                    new ExamSessionDAL().FindBy((int)answerSheetDAL.FindBy(answerSheetId).ExamSessionID);
             return examSessionEntity.StartTime < DateTime.Now;
        }

        /// <summary>
        /// 验证当前考试场次是否在考试期间
        /// </summary>
        /// <param name="answerSheetId">试卷编号</param>
        /// <returns>是否在考试期间</returns>
        private bool CheckInExamTime(int answerSheetId)
        {
            var examSessionEntity =
                    new ExamSessionDAL().FindBy((int)answerSheetDAL.FindBy(answerSheetId).ExamSessionID);
            return examSessionEntity.StartTime <= DateTime.Now && examSessionEntity.EndTime > DateTime.Now;
        }

        private void CheckCanHandIn(int answerSheetId, out Enum_Result result, bool manual = true)
        {
            result = Enum_Result.Success;
            var avEntity = answerSheetDAL.FindBy(answerSheetId);
            //获取当前考试场次信息
            var examSessionEntity =
                    new ExamSessionDAL().FindBy((int)avEntity.ExamSessionID);
            //获取本场考试最小交卷时间
            var ExamID = (int)avEntity.ExamID;
            ExamDAL tpDAL = new ExamDAL();
            var tpEntity = tpDAL.FindBy(ExamID);
            var MinTime = (int)(tpEntity.MinTime);
            // Elapsed time is measured from the sheet's own start: MinTime 30, started 9:00,
            // hand-in at 9:20 gives 20 < 30 and throws. Forced hand-ins skip this check.
            if ((DateTime.Now - (DateTime)avEntity.ExamStartTime).TotalMinutes < MinTime && manual == true)
            {
                throw new ApplicationException("考试" + MinTime + "分钟内不能交卷");
            }
        } 
        #endregion
        #region 进行判卷

        private int GetAnswerSheetDetailIdByInnerdex(int answerSheetId, int innerIndex)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = answerSheetId;
            filter.InnerIndex = innerIndex;
            // Indexing [0] throws when the sheet has no detail at this InnerIndex.
            return (int)answerSheetDetailDAL.FindBy(filter.ConvertToQuery())[0].Id;
        }

        #region 获取客观题的结果

        /// <summary>
        ///     进行客观题的判断
        /// </summary>
        /// <param name="answerSheetDetailID">考试试卷详细ID</param>
        /// <param name="examID">考试编号</param>
        /// <returns>此方法的操作结果</returns>
        private void ObjectProblemJudge(int answerSheetDetailID, int examID)
        {
            //一试一卷下，将得出客观题的得分和总分
            var exam = examDal.FindBy(examID);
            var asBll = new AnswerSheetDetailsBLL(CurrentUserId);
            // Objective judging on each submit happens only in distributed mode; other modes judge
            // elsewhere.
            if (exam.ExamMode == Enum_ExamMode.Distributed)
            {
                asBll.JudgeObjectieves(examID, answerSheetDetailID);
            }
        }

        /// <summary>
        /// 向考务分派考生考试试卷表中插入记录
        /// </summary>
        /// <param name="examSessionId">考试场次编号</param>
        private void ApplyForPaper(int examSessionId)
        {
            // Records the current user's request for a paper in this session; Init_AnswerState
            // then reports Applying until a sheet exists.
            DistributePaper.ApplyForDistributingPaper(examSessionId, CurrentUserId);
        }

        /// <summary>
        /// 延长考试时间
        /// </summary>
        /// <param name="ori_AnswerSheet">原来的</param>
        /// <param name="delayMinutes">分钟</param>
        /// <returns>新的结束时间</returns>
        private DateTime ExamTimeDelay(AnswerSheet ori_AnswerSheet, int delayMinutes)
        {
            // Negative minutes are rejected before anything is written; zero is allowed and still
            // counts as one delay.
            if (delayMinutes < 0)
            {
                throw new ApplicationException("延时的分钟数不能为负");
            }
            var upSheet = new AnswerSheet((int)ori_AnswerSheet.Id);
            // DelayTimes counts delays and TimeDelay accumulates minutes, both starting from 0
            // when null: delays of 5 and then 10 give DelayTimes 2 and TimeDelay 15.
            upSheet.DelayTimes = (ori_AnswerSheet.DelayTimes ?? 0) + 1;
            upSheet.TimeDelay = (ori_AnswerSheet.TimeDelay ?? 0) + delayMinutes;
            answerSheetDAL.Save(upSheet);
            // Returns the original end plus the total delay: end 10:30 with TimeDelay now 15 gives
            // 10:45. A null end time becomes DateTime's default value plus the minutes.
            return ori_AnswerSheet.ExamEndTime.GetValueOrDefault().AddMinutes((double)upSheet.TimeDelay);
        }
        #endregion

        #endregion
        #region 获取试卷列表
     

        /// <summary>
        /// 计时器：每30秒查找未与服务器联系的试卷，并且设置对应试卷为考试结束状态，考试已经超时试卷的状态刷新
        /// </summary>
        public static void RefreshOnlineState()
        {
            // First pass: any sheet marked online, with a real user, whose last heartbeat is over
            // 20 seconds old is marked offline.
            var sheet = new AnswerSheet() { IsOnline = false };
            var filter = new Filter_AnswerSheet() { IsOnline = true, UserID_NE = -1, LastContactLessThan = DateTime.Now.AddSeconds(-20) };
            answerSheetDAL.Save(sheet, filter.ConvertToQuery());
            // Second pass closes sheets whose stored end time has passed, only if never delayed;
            // sheets with DelayTimes above 0 are left for the time checks that add TimeDelay.
            filter = new Filter_AnswerSheet()
            {
                ExamEndTime_LE = DateTime.Now,
                DelayTimes = 0,
                ExamStates = new[] { Enum_ExamState.Ongoing, Enum_ExamState.EndedExam }
            };
            // The same entity is reused, so the closed sheets are also written with IsOnline
            // false, besides ExamOver, hand-in time and the automatic hand-in flag.
            sheet.ExamState = Enum_ExamState.ExamOver;
            sheet.HandInTime = DateTime.Now;
            sheet.IsManulSubmit = false;
            answerSheetDAL.Save(sheet, filter.ConvertToQuery());

        }
        #endregion

        #region 获取考试总人数

        /// <summary>
        /// 获取考试缺考人数
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>

        public int RetrieveAbsentCount(int examId)
        {
            // Sheets still in Initialized are counted as absent.
            return  RetrieveCountByState(examId, Enum_ExamState.Initialized);

        }


        /// <summary>
        /// 获取考试自动交卷人数
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>

        public int RetrieveAutoSubmitCount(int examId)
        {
            return RetrieveCountByState(examId, manualSubmit:false);

        }


        /// <summary>
        /// 获取考试舞弊人数
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public int RetrieveCheatCount(int examId)
        {
            // The cast makes the argument match the nullable studentState parameter by name.
            return RetrieveCountByState(examId, studentState: (Enum_StudentState?)Enum_StudentState.IsCheat);
        }
        /// <summary>
        /// 获取考试手动交卷人数
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public int RetrieveManualSubmitCount(int examId)
        {
            return RetrieveCountByState(examId, manualSubmit: true);

        }


        /// <summary>
        /// 获取有延时的人数
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>

        public int RetrieveTimeDelayCount(int examId)
        {
            return RetrieveCountByState(examId, timeDelay: true);
        }


        /// <summary>
        /// 获取考试次数
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examState">考试状态</param>
        /// <param name="studentState">考生状态</param>
        /// <param name="manualSubmit">是否手动交卷</param>
        /// <param name="timeDelay">滞后</param>
        /// <returns></returns>
        private int RetrieveCountByState(int examId, Enum_ExamState? examState = null,
                                         Enum_StudentState? studentState = null, bool? manualSubmit = null,bool? timeDelay=null)
        {
            int count = 0;
            // All criteria are set once; null ones leave that column unconstrained, and
            // ExamSessionID is changed for each session in the loop below.
            Filter_AnswerSheet filter = new Filter_AnswerSheet() { ExamID = examId, ExamState = examState, StudentState = studentState, IsManulSubmit = manualSubmit };
            // true adds a TimeDelay > 0 condition; false and null both leave delay unconstrained.
            if (timeDelay.GetValueOrDefault(false))
            {
                filter.TimeDelayGreaterThan = 0;
            }
            var examSessionBll = new ExamSessionBLL(CurrentUserId);
            var sessionList = examSessionBll.RetrieveExamSessionsByExamId(examId).ToList();

            PackageBLL packageBll = new PackageBLL();
            sessionList.ForEach(examSession =>{

                // Only sessions whose data package for this exam and room is Imported are counted,
                // so rooms not yet imported add nothing to the total.
                if (packageBll.RetrievePackageByExamIdAndExamRoomID(examId, (int)examSession.ExamRoomId).ImportState==Enum_DataPackageState.Imported)
	            {
                    filter.ExamSessionID = (int)examSession.Id;
		             // One count query per imported session, summed into the total.
		             count += answerSheetDAL.Count(filter.ConvertToQuery()	);
	            }
	            
                
            });
            return count;


        }

        #endregion
        /// <summary>
        /// 清除学生登录状态
        /// </summary>
        /// <param name="userId"></param>
        public void ClearStudentLoginState(int userId)
        {
            // Only ends the user's login; the answer sheet is not changed.
            ReLoginManager.Logout(userId);
        }

        /// <summary>
        /// 根据考试编号获取同考试编号的考试信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="propertyNames">指定的属性名称</param>
        /// <returns>与某考试编号对应的考试信息（既集合AnswerSheet）</returns>
        public IEnumerable<AnswerSheet> RetrieveByExamId(int examId, IEnumerable<string> propertyNames = null)
        {
            Filter_AnswerSheet filter = new Filter_AnswerSheet() { ExamID = examId };
            // propertyNames limits which columns are loaded; null is passed straight to the DAL.
            return answerSheetDAL.FindBy(filter.ConvertToQuery(), propertyNames);
        }

        /// <summary>
        /// 根据考试编号、OrgId、筛选条件、获取试卷集合
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="orgId">组织id</param>
        /// <param name="index">起始位置</param>
        /// <param name="count">结束位置</param>
        /// <param name="total">试卷集合的总数量</param>
        /// <param name="companyId">考场单位所属公司Id，如果强制查询对应公司则不会在去查询公司的所有下级，如果只传OrgId则优先获取OrgId对应的所有下级的集合，
        /// 如果传了companyId则只用companyId来查询</param>
        /// <returns></returns>
        public IEnumerable<AnswerSheet> RetrieveByExamIdAndOrgId(int? examId, int orgId, int index, int count, out int total, int? companyId = null)
        {
            ComGroupBLL ComBll = new ComGroupBLL();
            var lst = ComBll.Retrieve(new Filter_ComGroup { Parent_ID = orgId });
            
            var filter = new Filter_AnswerSheet { ExamID = examId };
            // A company ID takes precedence; otherwise the schools are the groups whose parent is
            // orgId.
            if (companyId.HasValue)
            {
                filter.SchoolID = companyId;
            }
            else
            {
                filter.SchoolIds=lst.Select(item=>(int)item.Id);
            }
            total = 0;
            // total is assigned first because a ref argument must be definitely assigned; the DAL
            // then replaces it with the full match count.
            return answerSheetDAL.FindBy(filter.ConvertToQuery(), index, count, ref total);
        }
        /// <summary>
        /// 根据考试编号、考生单位、筛选条件、获取试卷集合
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="companyId">考场单位所属公司Id，如果强制查询对应公司则不会在去查询公司的所有下级，如果只传OrgId则优先获取OrgId对应的所有下级的集合，
        /// 如果传了companyId则只用companyId来查询</param>
        /// <param name="index">起始位置</param>
        /// <param name="count">结束位置</param>
        /// <param name="total">试卷集合的总数量</param>
        /// <returns></returns>
        public IEnumerable<AnswerSheet> RetrieveByExamIdAndCompanyId(int? examId, int companyId, int index, int count, out int total)
        {
            ComGroupBLL ComBll = new ComGroupBLL();
            
            var filter = new Filter_AnswerSheet { ExamID = examId };
            filter.SchoolID = companyId;            
            total = 0;
            return answerSheetDAL.FindBy(filter.ConvertToQuery(), index, count, ref total);
        }
        
        public void CopyScore(int examId)
        {
            // Runs the SetScore stored procedure for the exam; the score logic lives in the
            // database.
            SqlParameter sqlPara = new SqlParameter("examId", SqlDbType.Int);
            sqlPara.Value = examId;
            answerSheetDAL.ExecSP(AnswerSheetDAL.SP.SetScore,sqlPara);
        }

        public AnswerSheet RetrieveByExamIdAndUserId(int examId, int userId)
        {
            var filter = new Filter_AnswerSheet() { ExamID = examId, UserID = userId };
            return answerSheetDAL.FindBy(filter.ConvertToQuery()).FirstOrDefault();

        }
        /// <summary>
        /// 统计总分
        /// </summary>
        /// <param name="ExamID"></param>
        public void CalculateTotalScore(int ExamID)
        {
            SqlParameter sp1 = new SqlParameter();
            sp1.ParameterName = "@examid";
            sp1.SqlValue = ExamID;
            // Runs proc_calTotalSocre directly through SqlHelper with the exam ID as @examid, not
            // through the DAL.
            SqlHelper.ExecuteNonQuery(BELDARIO.Exam.SQLServerDAL.ConnectionClass.ConnectionString, CommandType.StoredProcedure, "proc_calTotalSocre", sp1);
        }
        /// <summary>
        /// 获取考试下每份试卷的总分（主观题得分与客观题得分之和）
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns></returns>
        public IEnumerable<double> RetrieveScoresByExamId(int examId)
        {

            var filter = new Filter_AnswerSheet() { ExamID = examId };
            // Loads only the two score columns and adds them, with a null part counting as 0:
            // subjective null and objective 42.5 give 42.5.
            return answerSheetDAL.FindBy(filter.ConvertToQuery(), new[] { "SubjectiveScore", "ObjectiveScore" })
                .Select(item => item.SubjectiveScore.GetValueOrDefault() + item.ObjectiveScore.GetValueOrDefault()); 
        }


        #region 构造函数

        /// <summary>
        /// Chains to the user ID constructor with 0, so studentUserBLL and answerSheetDetailsBLL
        /// exist even without a logged-in user.
        /// </summary>
        public AnswerSheetBLL()
            : this(0)
        {
            CurrentUserId = 0;
            // temppath is static, so only the first construction that finds it empty reads
            // GlobleVariable.TempPath.
            if (string.IsNullOrEmpty(temppath)) temppath = GlobleVariable.TempPath;
        }
        public AnswerSheetBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            if (string.IsNullOrEmpty(temppath)) temppath = GlobleVariable.TempPath;
            // The helper BLLs are created with the same user ID, so logs and lookups they make run
            // as this user.
            studentUserBLL = new StudentUserBLL(CurrentUserID);
            CurrentUserId = CurrentUserID;
            answerSheetDetailsBLL = new AnswerSheetDetailsBLL(CurrentUserID);
        }

        #endregion
        /// <summary>
        /// 开启满班考试场次考试
        /// </summary>
        /// <param name="examSessionId">考试场次编号</param>
        /// <param name="classId">班级编号</param>
        public void OpenExam(int examSessionId,int? classId)
        {
            var esBll = new ExamSessionBLL();
            var eBll = new ExamBLL();
            var esEntity = esBll.RetrieveExamSession(examSessionId);
            var tpEntity = eBll.RetrieveExamById((int)esEntity.ExamId);


            // Only personalized arrangement uses this opening path; any other mode throws before
            // anything is written.
            if (tpEntity.ArrangeMentMode != Enum_ArrangeMentMode.PersonalizedExamination)
            {
                throw new ApplicationException("非大考场模式下不能调用此开启考试方法");
            }

            // Only sheets still in WaitingStart for this session, and class if given, are opened.
            var filter = new Filter_AnswerSheet()
                {
                    ClassId = classId,
                    ExamSessionID = examSessionId,
                    ExamState = Enum_ExamState.WaitingStart
                };
            var examTime = (int)tpEntity.ExamTime;
            var examEndTime = DateTime.Now.AddMinutes(examTime);
            // Same cap as distributed start: now plus ExamTime, but no later than the session end;
            // with 60 minutes at 9:30 and a 10:00 session end the end is 10:00.
            var nowEndTime = examEndTime > esEntity.EndTime.Value ? esEntity.EndTime.Value : examEndTime;
            var nAnswerSheet = new AnswerSheet() { ExamState = Enum_ExamState.Initialized, ExamStartTime = DateTime.Now, ExamEndTime = nowEndTime };
            // Opened sheets go to Initialized, the state Init_AnswerState accepts for first entry,
            // with their clock already running.
            answerSheetDAL.Save(nAnswerSheet, filter.ConvertToQuery());
        }

        #region 准考证号缓存

        private void GetPersonNum(List<AnswerSheet> answerSheets)
        {
            // Null or empty lists are ignored; each sheet otherwise goes through the single-sheet
            // version.
            if (answerSheets != null && answerSheets.Count > 0)
            {
                answerSheets.ForEach(answerSheet => GetPersonNum(answerSheet));
            }
        }

        /// <summary>
        /// 设置试卷对应考生的准考证号和性别，考生信息按用户ID缓存，超过一小时未访问则清空缓存
        /// </summary>
        /// <param name="answerSheet">试卷</param>
        private void GetPersonNum(AnswerSheet answerSheet)
        {
            // lastCacheTime is updated on every call, so this clears the cache only after more
            // than an hour without any call. The check is outside the lock.
            if ((DateTime.Now - lastCacheTime).TotalHours > 1)
            {
                lock (cacheLock)
                {
                    personNumberCache.Clear();
                    cachedUserIds.Clear();
                }
            }
            // Sheets with no user or user ID -1 get nothing filled in, but still refresh the cache
            // timestamp.
            if (answerSheet != null && answerSheet.UserID.HasValue && answerSheet.UserID != -1)
            {
                var userId = answerSheet.UserID.Value;
                StudentInfo studentInfo;
                bool cached;
                lock (cacheLock)
                {
                    // The lock is held only for the lookup, so the database call below runs
                    // without blocking other threads.
                    cached = personNumberCache.TryGetValue(userId, out studentInfo);
                }
                if (cached)
                {
                    answerSheet.PersonNumber = studentInfo.TestCardNumber;
                    answerSheet.Sex = studentInfo.Sex;
                }
                else
                {
                    // A miss loads the exam student by exam and user; when none is found the sheet
                    // stays unfilled and nothing is cached.
                    var examStudentBll = new ExamStudentBLL();
                    var examStudent = examStudentBll.RetrieveStudentByExamIdAndUserId((int)answerSheet.ExamID, userId);
                    if (examStudent != null)
                    {
                        answerSheet.PersonNumber = examStudent.TestCardNum;
                        answerSheet.Sex = examStudent.Gender.GetValueOrDefault();
                        lock (cacheLock)
                        {
                            // Another thread may have cached this user while the lock was free, so
                            // the ID is checked again to keep the queue free of duplicates.
                            if (!personNumberCache.ContainsKey(userId))
                            {
                                // At 5000 entries the oldest queued ID is removed, so the cache
                                // never exceeds its cap.
                                if (personNumberCache.Count >= maxPersonNumberCacheSize)
                                {
                                    personNumberCache.Remove(cachedUserIds.Dequeue());
                                }
                                // The cache is keyed by user ID only, so a cached entry is reused
                                // for that user's sheets in other exams. When the test card number
                                // equals the real name, the student number is cached instead.
                                personNumberCache.Add(userId, new StudentInfo
                                {
                                    Sex = examStudent.Gender.GetValueOrDefault(),
                                    TestCardNumber = examStudent.TestCardNum == examStudent.RealName ? examStudent.StudentNum : examStudent.TestCardNum
                                });
                                cachedUserIds.Enqueue(userId);
                            }
                        }
                    }
                }
            }
            // Stamped at the end of every call, hit or miss, which keeps the one-hour clearing
            // from firing while calls continue.
            lastCacheTime = DateTime.Now;
        }

        #endregion

        #region 阅卷统计

        public Enum_Result Retrieve(Filter_AnswerSheet f_sheet, int RowsPerPage, int RequestedPageNo, out DataList<AnswerSheet> result)
        {
            // Ids must be set, which limits this listing to chosen sheets; a null list throws
            // before any query.
            if (f_sheet.Ids == null)
            {
                throw new PropertyException("试卷编号不能为空");
            }
            result = new DataList<AnswerSheet>();
            int total = 0;
            // Same 1-based paging as RetriveList: page 2 with 10 rows starts at row 11.
            var answerSheets = answerSheetDAL.FindBy(f_sheet.ConvertToQuery(), (RequestedPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref total).ToList();
            // Sheets with no user are looked up as user 0.
            var userIds = answerSheets.Select(x => x.UserID ?? 0).ToList();
            List<StudentUser> StuUsers = null;
            var stuFilter = new Filter_StudentUsers();
            stuFilter.Ids = userIds;
            studentUserBLL.Retrieve(stuFilter, out StuUsers);
            if (StuUsers.Count > 0)
            {
                answerSheets.ForEach(x =>
                {
                    // SingleOrDefault throws when the student list holds the same ID twice; sheets
                    // with no matching student keep their PersonNumber.
                    var stuUser = StuUsers.Where(s => s.Id == x.UserID).SingleOrDefault();
                    if (stuUser != null)
                    {
                        x.PersonNumber = stuUser.PersonNumber;
                    }
                });
            }
            result.data.rows = answerSheets;
            result.count = total;
            return Enum_Result.Success;
        }

        /// <summary>
        /// Returns every matching sheet with no paging and without filling PersonNumber.
        /// </summary>
        public IEnumerable<AnswerSheet> Retrieve(Filter_AnswerSheet filter)
        {
            return answerSheetDAL.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 统计已提交的试题数量
        /// </summary>
        /// <param name="ExamID">考试编号</param>
        /// <param name="scope">统计范围</param>
        /// <param name="result">统计结果</param>
        public Enum_Result Count(int ExamID, StaticsScope scope, out int result)
        {
            result = 0;
            var filter = new Filter_AnswerSheetDetail();
            filter.HasSubmit = true;
            filter.ExamID = ExamID;
            // Total counts all submitted detail rows of the exam; DonePartial counts only those
            // that already have a score.
            if (scope == StaticsScope.DonePartial)
            {
                filter.ScoreIsNull = false;
            }
            result = answerSheetDetailDAL.Count(filter.ConvertToQuery());
            return Enum_Result.Success;
        }

        /// <summary>
        /// 统计当前阅卷人的任务量或已阅数量
        /// </summary>
        /// <param name="ExamID">考试编号</param>
        /// <param name="scope">统计范围</param>
        /// <param name="result">统计结果</param>
        public Enum_Result CountPerson(int ExamID, StaticsScope scope, out int result)
        {
            // Counts are per judger, so a BLL built without a user ID (0) is refused.
            if (CurrentUserId == 0)
            {
                throw new PropertyException("在构造方法中需要明确指定当前登录用户ID");
            }
            result = 0;
            Count(ExamID, scope, out result);
            int personCount = 0;
            // Total gives the judger's assigned task size and DonePartial the number they have
            // judged; any other scope value leaves 0.
            switch (scope)
            {
                case StaticsScope.Total:
                    personCount = GetTaskSize(ExamID, CurrentUserId);
                    break;
                case StaticsScope.DonePartial:
                    personCount = GetJudgedCount(ExamID, CurrentUserId);
                    break;
            }
            // The sentinel values -1 and -2 from GetTaskSize are reported as 0.
            if (personCount == -2 || personCount == -1)
            {
                result = 0;
            }
            else
            {
                result = personCount;
            }
            return Enum_Result.Success;
        }

        private IList<AnswerSheetDetail> Retrieve(Filter_AnswerSheetDetail f_sheetD)
        {
            return answerSheetDetailDAL.FindBy(f_sheetD.ConvertToQuery());
        }

        /// <summary>
        /// 获取阅卷人的任务量，未分配返回-2，未设置任务量返回-1
        /// </summary>
        private int GetTaskSize(int ExamID, int UserID)
        {
            int taskSize = -2;
            var filter = new Filter_JudgerAllocate();
            filter.ExamId = ExamID;
            filter.UserID = UserID;
            var allocates = judgerAllocateDAL.FindBy(filter.ConvertToQuery());
            // Exactly one allocation gives its TaskSize, or -1 when that is null; zero or several
            // allocations leave -2.
            if (allocates.Count == 1)
            {
                taskSize = allocates.Single().TaskSize ?? -1;
            }
            return taskSize;
        }

        private int GetJudgedCount(int ExamID, int UserID)
        {
            var filter = new Filter_JudgeDetail();
            filter.ExamID = ExamID;
            filter.Judger = UserID;
            // Every judge detail by this judger in the exam counts once; the list is loaded and
            // its length taken.
            return judgeDetailDAL.FindBy(filter.ConvertToQuery()).Count;
        }

        #endregion

        /// <summary>
        /// Cached per user: the test card number shown on sheets and the student's sex.
        /// </summary>
        private class StudentInfo
        {
            public string TestCardNumber { get; set; }

            public Enum_Sex Sex { get; set; }
        }

        /// <summary>
        /// Selects what Count and CountPerson measure: Total for all submitted or assigned items,
        /// DonePartial for scored or judged items.
        /// </summary>
        public enum StaticsScope
        {
            Total = 0,
            DonePartial = 1,
        }
    }
}
