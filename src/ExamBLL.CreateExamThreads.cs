/*
 * Builds exams and exercises on a separate thread. Two starter methods spawn a Thread and return,
 * and the thread body writes the exam row, its sessions, its answer sheets and one problem row per
 * sheet, then stamps the final state. For an exam, sheets are made per session from the session's
 * class list, and papers are handed out round-robin from a list of paper scores and ids. For an
 * exercise, one default session receives a fixed number of pre-generated sheets inside a
 * transaction, made without student ids. Both paths save ExamState as Creating first and end with
 * Created, or with CreateErr plus a log id if a step throws. Later steps read values that earlier
 * steps saved, so the order of calls matters.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 新设计
    /// 如果是网上阅卷，那么试卷类型为统一卷时学生试卷只能共享主观题、试卷生成固定试卷份数
    /// （1）新建考试时创建考试、考试场次、学生准考证
    /// （2）根据试卷类型不同创建试卷和题目（手动选题，自动生成试卷、自动生成多个试卷），
    ///     新建考试时创建多个学生试卷相同的考试；新建班级阅卷时为每个同学都生成一份试卷。
    /// （3）根据试卷生成试卷详细表记录(需要什么样的题放入什么顺序,要根据什么规则进行生成试卷)
    /// （4）根据选择判断客观题
    /// （5）分配近监考教师
    /// （6）为每场考试在考试室分配监考老师(必须在答题前分配监考老师，即为监考老师创建考试，监考老师才能看到那场考试，更不用说有权限执行操作)
    /// </summary>
    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// 按照班级生成答题卡
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examSessionId"></param>
        /// <param name="classIds"></param>
        private List<int> AddAnswerSheetByClassIds(int examId, int examSessionId, List<int> classIds,
            List<PaperScoreAndId> paperScoreAndIds, Enum_ArrangeMentMode arrangeMode)
        {
            // Holds the result of the last session query and is reassigned for each class, so
            // after the last class it lists every sheet stored for the session, including those
            // added for earlier classes. With an empty classIds the loop never runs and an empty
            // list is returned.
            List<int> answerSheetIds = new List<int>();
            // This is the number of papers to cycle through. An empty paperScoreAndIds makes the
            // modulo below throw DivideByZeroException as soon as a class has a student.
            int count = paperScoreAndIds.Count;


            ExamStudentBLL students = new ExamStudentBLL();
            // One query fetches the exam's students for all the given classes, and they are then
            // split by ClassID in memory.
            var stuLists = students.RetrieveByExamIdAndClassIds(examId, classIds);
            foreach (var classId in classIds)
            {

                var s = from stu in stuLists where stu.ClassID == classId select stu;

                // The counter restarts at zero for every class, so each class starts from the
                // first paper. With 3 papers and a class of 5 students, the sheets get papers 0,
                // 1, 2, 0, 1.
                int iCount = 0;//描述当前答题卡使用的第几套试卷
                List<AnswerSheet> answerSheets = new List<AnswerSheet>();

                foreach (var stu in s)
                {
                    answerSheets.Add(GetInitAnswerSheet(examId, examSessionId, classId, stu.UserID.Value, stu.RealName,
                        paperScoreAndIds[iCount++ % count], arrangeMode));
                }
                AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
                // All sheets of the class are inserted in one batch call before the ids are read
                // back.
                answerSheetDAL.Add(answerSheets, true);

                Filter_AnswerSheet filter = new Filter_AnswerSheet();
                filter.ExamSessionID = examSessionId;
                int score = 0;
                // Page 1 with a page size of Int32.MaxValue returns the whole set in one page, and
                // only the id column is requested; the out value is not read afterwards.
                // AddAnswerSheetDetails pairs these ids with papers by position, so their order
                // decides which paper's rows each sheet receives.
                answerSheetIds = answerSheetDAL.FindBy(filter.ConvertToQuery(), 1, Int32.MaxValue, out score, new List<string>() { "id" }).ToList().
                    ConvertAll<int>(item => item.Id.Value);

            }

            return answerSheetIds;
        }

        /// <summary>
        /// 按照学生ID生成答题卡
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examSessionId"></param>
        /// <param name="studentIds"></param>
        private List<int> AddAnswerSheetByStudents(int examId, int examSessionId, List<int> studentIds,
            List<PaperScoreAndId> paperScoreAndIds, Enum_ArrangeMentMode arrangeMode)
        {

            // Each id is looked up separately together with the exam id, and the ExamStudent
            // records keep the input order.
            List<ExamStudent> students = new List<ExamStudent>();
            List<int> answerSheetIds = new List<int>();
            // Unlike the class-based path, this paper counter is never reset, so papers cycle over
            // the whole student list. With 2 papers, students 1 to 5 get papers 0, 1, 0, 1, 0.
            int iSeat = 0;
            StudentUserBLL users = new StudentUserBLL();
            ExamStudentBLL examStudentBLL = new ExamStudentBLL();

            foreach (int student in studentIds)
            {
                ExamStudent examStu = examStudentBLL.Retrieve(examId, student);
                students.Add(examStu);
            }

            int count = paperScoreAndIds.Count;

            foreach (ExamStudent student in students)
            {
                // AddAnswerSheet returns one id per student, so the result matches studentIds in
                // length and order. The ExamStudent's own Id is passed together with its class and
                // school.
                answerSheetIds.Add(AddAnswerSheet(examId, examSessionId, student.ClassID.Value, student.SchoolName,
                    student.Id.Value, student.RealName, paperScoreAndIds[iSeat++ % count], arrangeMode));
            }

            return answerSheetIds;
        }

        /// <summary>
        /// Inserts the sessions in array order and returns their new ids at the same positions, so
        /// the returned id at index i belongs to examSessions[i]. Each session object in the
        /// caller's array gets ExamId set before it is added.
        /// </summary>
        private int[] CreateExamSessions(Model.Entity.Exams exam, Model.Entity.ExamSession[] examSessions)
        {
            int[] ExamSessionIds = new int[examSessions.Length];
            for (int i = 0; i < examSessions.Length; i++)
            {
                examSessions[i].ExamId = exam.Id;
                ExamSessionIds[i] = this.AddExamSession(examSessions[i]);
                // Only in the Center version is the current user registered as invigilator of each
                // new session's room, right after the session is stored. ExamRoomId must be set
                // there, because .Value is read.
                if (SystemInfo.Version == SystemInfo.VersionType.Center)
                {
                    this.AddInviligator(exam.Id.Value, -1 , ExamSessionIds[i], this.CurrentUserId, examSessions[i].ExamRoomId.Value);
                }
            }
            return ExamSessionIds;
        }

        /// <summary>
        /// 根据考试生成试卷详细表记录(需要什么样的题放入什么顺序,要根据什么规则进行生成试卷)
        /// </summary>
        private void AddAnswerSheetDetails(int examId, IEnumerable<int> answerSheetIds,
            IEnumerable<PaperProblem>[] papers, IList<int> originalPaperIds, IList<int> schoolIds = null)
        {
            AnswerSheetDetail answerSheetDetail = new AnswerSheetDetail();
            AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();

            List<AnswerSheetDetail> answerSheetDetails = new List<AnswerSheetDetail>();
            answerSheetDetail.JudgeState = Enum_JudgeState.UnJudge;
            //答题卡
            int? paperId = null;
            // iSeat is the sheet's position in answerSheetIds. It picks the paper, the original
            // paper id and the school id for that sheet.
            int iSeat = 0;//描述当前答题卡使用的第几套试卷
            int countOfPapers = papers.Length;
            int? schoolId = null;

            foreach (int answer in answerSheetIds)
            {
                // With no original paper ids, paperId stays null for every row. Otherwise the ids
                // cycle by sheet position, so with ids [7, 9], sheets 0, 1 and 2 get 7, 9 and 7.
                if (originalPaperIds != null && originalPaperIds.Count > 0)//如果是统一卷试卷
                {
                    paperId = originalPaperIds[iSeat % originalPaperIds.Count];
                }
                //本试卷中的题目
                var paper = papers[iSeat % countOfPapers];
                // Numbering restarts at 1 on every sheet and follows the paper's enumeration
                // order.
                int innerIndex = 1;

                if (schoolIds != null)
                {
                    // schoolIds is indexed without a modulo, so when it is given it needs at least
                    // as many entries as there are sheets, or an out-of-range exception ends the
                    // call.
                    schoolId = schoolIds[iSeat];
                }

                foreach (PaperProblem detail in paper)
                {
                    // A new object is needed for each row, because reusing one instance would add
                    // the same reference many times.
                    answerSheetDetail = new AnswerSheetDetail();
                    answerSheetDetail.AnswerSheetID = answer;
                    answerSheetDetail.JudgeState = Enum_JudgeState.UnJudge;
                    answerSheetDetail.ExamID = examId;
                    answerSheetDetail.KPId = detail.KPId;
                    answerSheetDetail.ProbID = detail.ProblemID;
                    answerSheetDetail.ProblemTypeID = detail.ProblemTypeId;
                    // A problem counts as objective only when its default judge type is Objective,
                    // and every row starts unjudged.
                    answerSheetDetail.IsObject = detail.DefaultJudgeType == Enum_JudgeType.Objective;

                    answerSheetDetail.ProblemScore = detail.Score;
                    answerSheetDetail.InnerIndex = innerIndex++;//抽取的序号和序号样式改变了排序
                    answerSheetDetail.ObjectProbAnswer = detail.ObjectAnswer;
                    answerSheetDetail.Difficulty = detail.Difficulty;
                    answerSheetDetail.PaperId = paperId;
                    answerSheetDetail.SchoolId = schoolId;
                    answerSheetDetails.Add(answerSheetDetail);
                }
                iSeat++;
            }

            // All rows for all sheets are written in one batch at the end, so nothing is stored if
            // the loop throws. An empty answerSheetIds leads to an Add with an empty list.
            answerSheetDetailDAL.Add(answerSheetDetails, true);
        }

        #region 创建考试

        private void CreateExamThread(object createExamStruct)
        {

            // This is called first on the new thread, before any data access below.
            SystemBiz.GetThreadPermission();

            CreateExamStruct createSettings = (CreateExamStruct)createExamStruct;
            Model.Entity.ExamSession[] examSessions = createSettings.examSessions;
            Model.Entity.Exams exam = createSettings.exam;
            int[] examSessionIds;

            List<int> classIds = new List<int>();
            List<int> studentIds = new List<int>();
            IEnumerable<PaperProblem>[] papers;

            UniPaperSolutionBLL uniPaperSolutionBLL = new UniPaperSolutionBLL(CurrentUserId);

            //如果不考虑没有自动监考到的情况的话
            GetDefaultExamProperty(exam, false);
            // number totals the sheets of all sessions and ends up as both the exam's student
            // count and its created paper count.
            int number = 0;
            int[] actualStudentCounts;
            List<PaperScoreAndId> paperScoreAndIds;//1.保护着创建考试过程中需要的数据;2.模拟队列循环添加paper

            // Stays -1 if the exam row is never stored, in which case the error handler saves
            // CreateErr against id -1.
            int examId = -1;

            try
            {
                // The state is set before the first save, so the stored row reads Creating while
                // the thread works.
                exam.ExamState = Enum_ExamState.Creating;
                if (exam.Id != null)
                {
                    examId = exam.Id.Value;
                    // When Save updates no row for the given id, the exam is inserted with Add
                    // instead.
                    if (examDAL.Save(exam) == 0)
                        examDAL.Add(exam, false);
                }
                else
                {
                    exam.Id = examId = examDAL.Add(exam);
                }

                ExamStudentBLL examStudentBLL = new ExamStudentBLL();
                // Students are pulled in from the selected classes before any session exists; the
                // class-based sheet step later reads them back by exam and class.
                examStudentBLL.FetchStudentToExamFromClass(examId, createSettings.examClassIds);
                examSessionIds = CreateExamSessions(exam, examSessions);
                actualStudentCounts = new int[examSessionIds.Length];

                if (exam.PaperType == Enum_PaperType.Uniform)
                {
                    exam.UniPaper.ExamID = exam.Id;
                    int paperSolution;
                    // The new solution id goes onto the in-memory exam and is saved to the row.
                    // GetPaperScoreAndPaperId below reads exam.PaperSolution, so for uniform
                    // papers this must run first.
                    uniPaperSolutionBLL.Create(exam.UniPaper, out paperSolution);
                    exam.PaperSolution = paperSolution;
                    examDAL.Save(new Model.Entity.Exams(exam.Id.Value) { PaperSolution = paperSolution });
                }

                paperScoreAndIds = GetPaperScoreAndPaperId(exam);//1.保护着创建考试过程中需要的数据;2.模拟队列循环添加paper

                for (int i = 0; i < examSessions.Length; i++)
                {
                    // The list is reused across sessions and cleared here, and then receives the
                    // answer sheet ids returned for this session.
                    studentIds.Clear();
                    // A session whose ExamClassList is the empty string gets no sheets. Its count
                    // is 0, and the detail step then has nothing to write.
                    if (examSessions[i].ExamClassList != "")
                    {
                        classIds = ExtendMethod.GetIntList(examSessions[i].ExamClassList);
                        studentIds.AddRange(AddAnswerSheetByClassIds(examId, examSessionIds[i], classIds, paperScoreAndIds,
                            exam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.OrderOfPaper)));
                    }

                    number += studentIds.Count;
                    actualStudentCounts[i] = studentIds.Count;

                    List<int> originalPapers = new List<int>();
                    if (exam.PaperType == Enum_PaperType.Disorder)
                    {
                        // A Disorder exam requests as many papers from its paper solution as the
                        // session has sheets.
                        papers = CreatePapers(exam.PaperSolution.Value, studentIds.Count);
                    }
                    else
                    {
                        papers = CreatePapers(exam.UniPaper, studentIds.Count);
                        // PapersCollection is a comma-separated id list. A non-numeric entry makes
                        // int.Parse throw, which sends the thread to the error handler.
                        originalPapers = exam.UniPaper.PapersCollection.Split(',').ToList().ConvertAll<int>(item => int.Parse(item));
                    }

                    AddAnswerSheetDetails(examId, studentIds, papers, originalPapers);
                }

                // The cast to int drops any fraction of the full score.
                int fullScoreOfMRQ = (int)(new AnswerSheetDetailsBLL(CurrentUserId).GetMRQFullScore(examId, (int)Enum_ProblemType.MultipleObjectAboutCourse));

                // The partial-credit score is the configured rate times the full multiple-response
                // score, truncated. A rate of 0.5 on a full score of 5 gives 2.5, which is stored
                // as 2.
                int multiIncorrectScore = (int)((Convert.ToDouble(
                    SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MCQ_NotExactlyRight_ScoreRateKey))) *
                                                fullScoreOfMRQ);

                // actualStudentCounts holds one count per session, in the same order as
                // examSessionIds.
                CompleteExamSessionInfo(examSessionIds, actualStudentCounts);

                if (exam.PaperType == Enum_PaperType.Disorder)
                {
                    PaperParamBLL paperParamBLL = new PaperParamBLL(CurrentUserId);
                    // Only Disorder exams mark their paper parameter set as used.
                    paperParamBLL.AddUsed(exam.PaperSolution.Value);
                }

                AddCurrentUserAsCurrentExamManager(examId);
                // Created tells the caller the exam is ready, so it is written once everything else is.
                CompleteExamInfo(examId, number, multiIncorrectScore);
                this.WriteLog(Enum_AllOperaion.ExamManagement_CreateBatch, "成功创建考试【" + exam.ExamName + "】");
            }
            catch (Exception err)

            {
                // The steps above run without a transaction, so sessions, sheets and detail rows
                // already written stay in place. Only the exam students are deleted, and the exam
                // row is marked CreateErr with the new log id. If the delete throws, the state is
                // not saved.
                try
                {
                    Model.Entity.Exams ye = new Model.Entity.Exams(examId);
                    ye.ExamState = Enum_ExamState.CreateErr;
                    ye.ErrorLogId =
                        this.WriteLog(Enum_AllOperaion.ExamManagement_CreateBatch,
                            "创建班级考试【" + exam.ExamName + "】出错：" + err.Message);
                    ExamStudentBLL examStudentBLL = new ExamStudentBLL();
                    examStudentBLL.DeleteExamStudents(examId);
                    examDAL.Save(ye);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 创建考试
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="examSessions"></param>
        /// <param name="classIds"></param>
        private void CreateExam(Model.Entity.Exams exam, IEnumerable<int> classIds,
            Model.Entity.ExamSession[] examSessions)
        {

            // The thread is started and the method returns at once with nothing; the outcome is
            // recorded only in the exam's stored ExamState.
            Thread createExam = new Thread(this.CreateExamThread);


            // The three inputs travel in one CreateExamStruct because the thread start method
            // takes a single object argument.
            createExam.Start(new CreateExamStruct() { exam = exam, examSessions = examSessions, examClassIds = classIds });
        }

        /// <summary>
        /// 获取时间版本的学生试卷
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        private List<PaperScoreAndId> GetPaperScoreAndPaperId(Model.Entity.Exams exam)
        {
            List<PaperScoreAndId> paperSocreAndIdList = new List<PaperScoreAndId> { };
            // A Disorder exam yields one entry carrying the paper parameter score and no PaperId,
            // so every sheet gets the same score.
            if (exam.PaperType == Enum_PaperType.Disorder)
            {
                var paperParam = new PaperParamDAL().FindBy(exam.PaperSolution.Value);
                paperSocreAndIdList.Add(new
                    PaperScoreAndId { PaperScore = paperParam.PaperScore.Value });
            }
            else
            {
                // A Uniform exam yields one entry per Paper row found for the ids in
                // PapersCollection, in the order PaperDAL returns them.
                var uniPaperStyle = new UniPaperSolutionDAL().FindBy(exam.PaperSolution.Value);
                Filter_Paper filter = new Filter_Paper();
                filter.Ids = new List<int>();
                foreach (var item in uniPaperStyle.PapersCollection.Split(','))
                {
                    filter.Ids.Add(Convert.ToInt32(item));
                }
                (new PaperDAL().FindBy(filter.ConvertToQuery()) as List<Paper>)
                    .ForEach(paper => paperSocreAndIdList.Add(new
                                PaperScoreAndId
                            {
                                PaperScore = paper.PaperScore.Value,
                                PaperId = paper.Id
                            }));
            }
            // The sheet builders index this list with a modulo, so it must hold at least one
            // entry.
            return paperSocreAndIdList;
        }

        #endregion

        #region 创建练习

        private void CreateExerciseThread(object examObj)
        {

            SystemBiz.GetThreadPermission();

            CreateExamStruct examStruct = (CreateExamStruct)examObj;
            Model.Entity.Exams exam = examStruct.exam;
            IEnumerable<int> classIds = examStruct.examClassIds;

            // Exercise defaults are set on the passed exam object. The Created state set here is
            // replaced by Creating before the first save.
            exam.CreatedTime = DateTime.Now;
            exam.CreaterID = CurrentUserId;
            exam.UseExistRoom = false;

            exam.State = Enum_State.NotStarted;
            exam.JudgedSheetCount = 0;
            exam.JudgeState = Enum_ExamJudgeState.All;
            exam.ExamState = Enum_ExamState.Created;
            exam.ActualStudentCount = 0;
            exam.CompletedCount = 0;

            // An exercise gets a single default session, built from the class ids.
            exam.ExamSessionCount = 1;
            ExamSession[] examSessions = new ExamSession[] { GetDefaultExamSession(exam, classIds) };

            // The number of sheets to pre-generate comes from a system setting. This conversion
            // runs before the try block, so a value that cannot be converted does not mark the
            // exam CreateErr.
            int preGeneratePapersCount = Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey));
            int examId = 0;
            try
            {
                exam.ExamState = Enum_ExamState.Creating;
                // CreatedPaperCount is first stored as the setting count. PreCreatePapers then
                // adds papersCount to the stored value, and CompleteExerciseInfo writes the
                // setting count again, so with a setting of 5 the value goes 5, 10, 5.
                exam.CreatedPaperCount = preGeneratePapersCount;

                if (exam.Id != null)
                {
                    examDAL.Save(exam);
                    examId = exam.Id.Value;
                }
                else
                {
                    exam.Id = examId = examDAL.Add(exam);
                }

                var examSessionIds = CreateExamSessions(exam, examSessions);
                int[] actualStudentCounts = new int[examSessionIds.Length];
                if (exam.PaperType == Enum_PaperType.Uniform)
                {
                    exam.UniPaper.ExamID = exam.Id;
                    UniPaperSolutionBLL paperSolutionBLL = new UniPaperSolutionBLL(CurrentUserId);
                    int paperSolution;
                    paperSolutionBLL.Create(exam.UniPaper, out paperSolution);
                    // The solution id must be saved here, because PreCreatePapers reloads the exam
                    // from the database and reads PaperSolution from there.
                    examDAL.Save(new Model.Entity.Exams(exam.Id.Value) { PaperSolution = exam.PaperSolution = paperSolution });
                }

                // All pre-generated sheets go into the single session.
                PreCreatePapers(examSessionIds[0], preGeneratePapersCount);

                int fullScoreOfMRQ = (int)(new AnswerSheetDetailsBLL(CurrentUserId).GetMRQFullScore(examId, (int)Enum_ProblemType.MultipleObjectAboutCourse));

                int multiIncorrectScore = (int)((Convert.ToDouble(
                          SystemSettingsBLL.GetVolatileValue(
                              SystemSettingsBLL.Enum_Key.MCQ_NotExactlyRight_ScoreRateKey))) *
                                                fullScoreOfMRQ);

                // Unlike CompleteExamInfo, no student count is written.
                CompleteExerciseInfo(examId, preGeneratePapersCount, multiIncorrectScore);

                AddCurrentUserAsCurrentExamManager(examId);
                ExamStudentBLL examStudentBLL1 = new ExamStudentBLL();
                // Students are attached only after the exercise is marked Created, and the
                // pre-generated sheets were made without student ids.
                examStudentBLL1.FetchStudentToExamFromClass(examId, classIds);

                this.WriteLog(Enum_AllOperaion.ExamManagement_CreateBatch, "成功创建练习【" + exam.ExamName + "】");

                GC.Collect();

            }
            catch (Exception err)
            {
                // If the exam row was never added, examId is still 0 here. As for exams, a failure
                // while recording the error must not throw from the background thread.
                try
                {
                    Model.Entity.Exams ye = new Model.Entity.Exams(examId);
                    ye.ExamState = Enum_ExamState.CreateErr;
                    ye.ErrorLogId = this.WriteLog(Enum_AllOperaion.ExamManagement_CreateBatch,
                        "创建练习【" + exam.ExamName + "】出错：" + err.Message);
                    examDAL.Save(ye);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 创建练习
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="classIds"></param>
        private void createExercise(Model.Entity.Exams exam, IEnumerable<int> classIds)
        {

            // This follows the same pattern as CreateExam: it starts the thread and returns. No
            // session array is passed, because the thread builds its own.
            Thread createExercise = new Thread(this.CreateExerciseThread);

            createExercise.Start(new CreateExamStruct() { exam = exam, examClassIds = classIds });
        }

        /// <summary>
        /// Writes the sum of the previous and new counts, so 20 already created plus 5 stores 25.
        /// Only CreatedPaperCount is set on the saved object.
        /// </summary>
        private void UpdatePreCreatedPapersCount(int examId, int originalPapersCount, int papersCount)
        {
            Model.Entity.Exams _examInfo = new Model.Entity.Exams(examId);
            _examInfo.CreatedPaperCount = originalPapersCount + papersCount;
            examDAL.Save(_examInfo);
        }
        #endregion

        /// <summary>
        /// 为指定的准考证预生成私有试卷
        /// </summary>
        /// <param name="examSessionId"></param>
        internal void PreCreatePapers(int examSessionId, int papersCount)
        {

            // Uses its own DAL instances rather than the examDAL member.
            ExamSessionDAL examSessionDAL = new ExamSessionDAL();
            ExamDAL examDAL = new ExamDAL();


            IEnumerable<PaperProblem>[] papers;

            List<int> answerSheetIds = new List<int>();


            // ReadCommitted with Required joins an ambient transaction if one exists and otherwise
            // starts one, so the writes below fall within a single scope.
            TransactionOptions options = new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted };
            TransactionScope tc = new TransactionScope(TransactionScopeOption.Required, options);

            try
            {
                // The exam is loaded through the stored session, so the session and its exam's
                // PaperSolution must already be saved.
                ExamSession session = examSessionDAL.FindBy(examSessionId);
                var exam = examDAL.FindBy(session.ExamId.Value);

                List<PaperScoreAndId> paperScoreAndIds =
                    GetPaperScoreAndPaperId(exam).ToList();
                // Creates papersCount sheets for the session, cycling through the paper entries,
                // and keeps their ids.
                answerSheetIds.AddRange(AddAnswerSheet(exam.Id.Value, examSessionId, papersCount, paperScoreAndIds));

                List<int> originalPapers = new List<int>();
                if (exam.PaperType == Enum_PaperType.Disorder)
                {
                    papers = CreatePapers(exam.PaperSolution.Value, papersCount);
                }
                else
                {
                    UniPaperSolutionBLL uniPaperSolutionBLL = new UniPaperSolutionBLL(CurrentUserId);
                    Model.Entity.UniPaper uniPaper;
                    uniPaperSolutionBLL.RetrieveDetails(exam.PaperSolution.Value, out uniPaper);
                    // For uniform exams, the paper set is built from the stored solution details
                    // without a count, and AddAnswerSheetDetails cycles it over the sheets.
                    papers = CreatePapers(uniPaper);
                    originalPapers = uniPaper.PapersCollection.Split(',').ToList().ConvertAll<int>(item => int.Parse(item));
                }

                AddAnswerSheetDetails(exam.Id.Value, answerSheetIds, papers, originalPapers);
                // CreatedPaperCount must be non-null on the stored exam, because .Value is read.
                UpdatePreCreatedPapersCount(exam.Id.Value, exam.CreatedPaperCount.Value, papersCount);
                // Without Complete, disposing the scope rolls back the enlisted work, so a failure
                // leaves no partial batch of sheets in it.
                tc.Complete();
            }
            finally
            {
                if (tc != null)
                    tc.Dispose();
            }
        }

        /// <summary>
        /// 为所创建的考试，标记为创建进度完成
        /// </summary>
        private void CompleteExamSessionInfo(int[] examSessionIds, int[] studentsCountInExamSession)
        {
            Model.Entity.ExamSession _examSession;

            ExamSessionBLL examSessionBLL = new ExamSessionBLL(CurrentUserId);
            int iSeat = 0;
            foreach (int examSessionId in examSessionIds)
            {
                // Each session is updated through a new object that carries only its id and
                // StudentCount. Counts pair with ids by position, so both arrays must have the
                // same length.
                _examSession = new Model.Entity.ExamSession(examSessionId);
                _examSession.StudentCount = studentsCountInExamSession[iSeat++];
                examSessionBLL.Update(_examSession);
            }
        }

        /// <summary>
        ///  为所创建的考试，标记为创建进度完成
        /// </summary>
        /// <param name="examId"></param>
        private void CompleteExamInfo(int examId, int studentsCount, int multiIncorrectScore, int? examSessionCount = null)
        {
            Model.Entity.Exams _examInfo = new Model.Entity.Exams(examId);
            _examInfo.StudentCount = studentsCount;
            // StudentCount and CreatedPaperCount both take the sheet total, since the exam path
            // makes one sheet per student.
            _examInfo.CreatedPaperCount = studentsCount;
            _examInfo.MultiNotAllRightScore = multiIncorrectScore;
            _examInfo.ExamState = Enum_ExamState.Created;
            // ExamSessionCount is written only when it is passed, and CreateExamThread does not
            // pass it.
            if (examSessionCount.HasValue)
            {
                _examInfo.ExamSessionCount = examSessionCount;
            }
            examDAL.Save(_examInfo);
        }

        /// <summary>
        /// 为创建的练习进行态修改
        /// </summary>
        /// <param name="examId"></param>
        private void CompleteExerciseInfo(int examId, int papersCount, int multiIncorrectScore)
        {
            Model.Entity.Exams _examInfo = new Model.Entity.Exams(examId);
            _examInfo.CreatedPaperCount = papersCount;
            _examInfo.MultiNotAllRightScore = multiIncorrectScore;
            _examInfo.ExamState = Enum_ExamState.Created;            
            examDAL.Save(_examInfo);
        }

    }



}
