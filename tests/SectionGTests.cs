using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Framework.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Section G: class exams and sitting them.
    /// </summary>
    [Collection("started")]
    public class SectionGTests
    {
        private const string Ip = "127.0.0.1";

        /// <summary>A class with students, two single-choice problems and one short-answer problem in a paper.</summary>
        private class Setup
        {
            public int AdminId, SchoolId, ClassId, PaperId;
            public List<int> StudentIds = new List<int>();
            public List<int> ProblemIds;
            public string Tag;
        }

        private static Setup MakeClassAndPaper(int students = 2)
        {
            var s = new Setup { Tag = Guid.NewGuid().ToString("N").Substring(0, 8) };
            UserInfo admin;
            string browserId, loginIp;
            new UserBLL().Login("admin", "admin123", out admin, Ip, out browserId, out loginIp);
            s.AdminId = admin.Id.Value;
            s.SchoolId = new SchoolBLL(s.AdminId).CreateSchool("110000", "S" + s.Tag, "学校" + s.Tag, 0);
            int gradeId;
            new GradeBLL(s.AdminId).Create(new Grade { GradeName = "初一", SchoolID = s.SchoolId }, out gradeId);
            new CClassBLL(s.AdminId).Create(new Classe { ClassName = "一班" + s.Tag, GradeID = gradeId, SchoolID = s.SchoolId }, out s.ClassId);
            var studentBLL = new StudentUserBLL(s.AdminId);
            for (int i = 0; i < students; i++)
            {
                int id;
                studentBLL.Create(new StudentUser { RealName = "生" + i + s.Tag, PersonNumber = "P" + i + s.Tag, UserName = "u" + i + s.Tag, Password = "123456" }, out id);
                s.StudentIds.Add(id);
            }
            int fetched;
            new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(s.ClassId, s.StudentIds, out fetched);

            var typeBLL = new ProblemTypeBLL(s.AdminId);
            lock (typeof(SectionGTests))
            {
                if (typeBLL.RetrieveById(0) == null)
                    typeBLL.AddProblemType(new ProblemType { Id = 0, Name = "单选题", InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective }, false);
                if (typeBLL.RetrieveById(5) == null)
                    typeBLL.AddProblemType(new ProblemType { Id = 5, Name = "简答题", InputType = Enum_InputType.Resume, DefaultJudgeType = Enum_JudgeType.Subjective }, false);
            }
            int kpId;
            new KPBLL(s.AdminId).Create(new KP { KPName = "加法" + s.Tag, KPCode = "K" + s.Tag, ParentKPID = 0, State = Enum_State.Used }, out kpId);
            var problemBLL = new ProblemBLL(s.AdminId);
            s.ProblemIds = new[]
            {
                new Problem { ProbTypeID = 0, ProContentText = "1+1=? A.2 B.3 (" + s.Tag + ")", Answer = "A", Difficulty = 0.5, KPIDs = kpId.ToString() },
                new Problem { ProbTypeID = 0, ProContentText = "2+2=? A.3 B.4 (" + s.Tag + ")", Answer = "B", Difficulty = 0.5, KPIDs = kpId.ToString() },
                new Problem { ProbTypeID = 5, ProContentText = "简述加法交换律 (" + s.Tag + ")", Answer = "a+b=b+a", Difficulty = 0.5, KPIDs = kpId.ToString() },
            }.Select(p => problemBLL.Create(p, Enum_State.Audited)).ToList();
            var paperBLL = new PaperBLL(s.AdminId);
            paperBLL.CreatePaper("试卷" + s.Tag, new Dictionary<int, double> { { s.ProblemIds[0], 5 }, { s.ProblemIds[1], 5 }, { s.ProblemIds[2], 10 } }, 0.5, 0);
            DataList<Paper> papers;
            paperBLL.Retrieve(new Filter_Paper { PaperName = "试卷" + s.Tag }, 10, 1, out papers);
            s.PaperId = papers.data.rows.Single().Id.Value;
            return s;
        }

        private static Exams NewExam(Setup s, Enum_ExamMode mode = Enum_ExamMode.Formal)
        {
            var now = DateTime.Now;
            return new Exams
            {
                ExamName = "考试" + s.Tag,
                ExamMode = mode,
                PaperType = Enum_PaperType.Uniform,
                UniPaper = new UniPaper { PapersCollection = s.PaperId.ToString(), IsRandomOrder = false, PapersCount = 1 },
                ExamStartTime = now.AddMinutes(-5),
                ExamEndTime = now.AddHours(2),
                ExamTime = 60,
                MinTime = 0,
                LatestEnterTime = 60
            };
        }

        /// <summary>Waits (at most 60 s) until the background creation has left the Creating state.</summary>
        private static Exams WaitCreated(ExamBLL bll, Exams exam)
        {
            Exams stored = null;
            for (int i = 0; i < 600 && (stored == null || stored.ExamState == Enum_ExamState.Creating); i++)
            {
                Thread.Sleep(100);
                if (exam.Id != null)
                    stored = bll.Retrieve(exam.Id.Value);
            }
            Assert.NotNull(stored);
            return stored;
        }

        /// <summary>Creates a class exam for the setup's class and waits until it is created.</summary>
        private static int CreateExam(Setup s, Exams exam = null)
        {
            exam = exam ?? NewExam(s);
            var bll = new ExamBLL(s.AdminId);
            Assert.Equal(Enum_Result.Succeed, bll.Create(exam, new[] { s.ClassId }, new List<int> { s.ClassId }));
            var stored = WaitCreated(bll, exam);
            Assert.True(Enum_ExamState.Created == stored.ExamState, stored.ErrorLogId == null ? "state " + stored.ExamState
                : new UserLogBLL(s.AdminId).RetrieveLogById(stored.ErrorLogId.Value).LogInfo);
            return exam.Id.Value;
        }

        // ---- G1 create, update, delete --------------------------------------------------------

        [Fact]
        public void G1_CreateMakesTheExamWithSessionSheetsAndProblemsForEachStudent()
        {
            var s = MakeClassAndPaper();
            int examId = CreateExam(s);

            var exam = new ExamBLL(s.AdminId).Retrieve(examId);
            Assert.Equal(2, exam.StudentCount);
            var session = new ExamSessionBLL(s.AdminId).RetrieveExamSessionsByExamId(examId).Single();
            Assert.Equal(s.ClassId.ToString(), session.ExamClassList);
            Assert.Equal(2, session.StudentCount);
            var sheets = new AnswerSheetBLL(s.AdminId).RetrieveByExamId(examId).ToList();
            Assert.Equal(s.StudentIds.OrderBy(x => x), sheets.Select(x => x.UserID.Value).OrderBy(x => x));
            DataList<AnswerSheetDetail> details;
            new AnswerSheetBLL(s.AdminId).RetrieveCurrentStudentPaperProblems(sheets[0].Id.Value, out details);
            Assert.Equal(s.ProblemIds, details.data.rows.Select(d => d.ProbID.Value));
            Assert.Equal(new[] { true, true, false }, details.data.rows.Select(d => d.IsObject.Value));
        }

        [Fact]
        public void G1_CreateRefusesAnExamWithoutClassesAMissingFieldOrATakenName()
        {
            var s = MakeClassAndPaper(1);
            var bll = new ExamBLL(s.AdminId);
            Assert.Throws<PropertyException>(() => bll.Create(NewExam(s), new[] { s.ClassId }, new List<int>()));
            var noTime = NewExam(s);
            noTime.ExamTime = null;
            Assert.Contains("考试时间长度", Assert.Throws<PropertyException>(() => bll.Create(noTime, new[] { s.ClassId }, new List<int> { s.ClassId })).Message);
            CreateExam(s);
            Assert.Contains("已经存在", Assert.Throws<PropertyException>(() => bll.Create(NewExam(s), new[] { s.ClassId }, new List<int> { s.ClassId })).Message);
        }

        [Fact]
        public void G1_AFailedCreationIsMarkedCreateErrWithItsLogAndKeepsNoStudents()
        {
            var s = MakeClassAndPaper(1);
            var exam = NewExam(s);
            exam.UniPaper.PapersCollection = "x";
            var bll = new ExamBLL(s.AdminId);
            bll.Create(exam, new[] { s.ClassId }, new List<int> { s.ClassId });
            var stored = WaitCreated(bll, exam);
            Assert.Equal(Enum_ExamState.CreateErr, stored.ExamState);
            Assert.Contains("出错", new UserLogBLL(s.AdminId).RetrieveLogById(stored.ErrorLogId.Value).LogInfo);
            Assert.Empty(new ExamStudentBLL().RetrieveStudentsByExamID(exam.Id.Value));

            // an exam left in the creating state by an interruption is marked failed
            var other = CreateExam(MakeClassAndPaper(1));
            bll.SetState(other, Enum_ExamState.创建中);
            bll.RefreshFailedExams();
            var failed = bll.Retrieve(other);
            Assert.Equal(Enum_ExamState.创建失败, failed.ExamState);
            Assert.NotNull(failed.ErrorLogId);
        }

        [Fact]
        public void G1_CreateExerciseGeneratesTheConfiguredNumberOfUnassignedPapers()
        {
            var s = MakeClassAndPaper(1);
            int copies = Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey));
            var exam = NewExam(s, Enum_ExamMode.Free);
            var bll = new ExamBLL(s.AdminId);
            Assert.Equal(Enum_Result.Succeed, bll.CreateExercise(exam, new[] { s.ClassId }));
            var stored = WaitCreated(bll, exam);
            Assert.Equal(Enum_ExamState.Created, stored.ExamState);
            Assert.Equal(copies, stored.CreatedPaperCount);
            var sheets = new AnswerSheetBLL(s.AdminId).RetrieveByExamId(exam.Id.Value).ToList();
            Assert.Equal(copies, sheets.Count);
            Assert.All(sheets, x => Assert.Equal(-1, x.UserID));
            // the class's students are enrolled last
            Assert.True(WaitFor(() => new ExamStudentBLL().RetrieveStudentsByExamID(exam.Id.Value).Count == 1));
        }

        [Fact]
        public void G1_UpdateExamSavesInPlaceRebuildsForOtherClassesAndRefusesAStartedExam()
        {
            var s = MakeClassAndPaper(1);
            var bll = new ExamBLL(s.AdminId);
            var exam = NewExam(s);
            exam.ExamStartTime = DateTime.Now.AddHours(1);
            exam.ExamEndTime = DateTime.Now.AddHours(3);
            int examId = CreateExam(s, exam);

            var edit = bll.Retrieve(examId);
            edit.ExamName += "改";
            int newId;
            bll.UpdateExam(edit, new List<int> { s.ClassId }, out newId);
            Assert.Equal(examId, newId);
            Assert.Equal("考试" + s.Tag + "改", bll.Retrieve(examId).ExamName);

            int otherClass;
            new CClassBLL(s.AdminId).Create(new Classe { ClassName = "二班" + s.Tag, GradeID = new CClassBLL(s.AdminId).RetrieveById(s.ClassId).GradeID, SchoolID = s.SchoolId }, out otherClass);
            edit = bll.Retrieve(examId);
            edit.UniPaper = new UniPaper { PapersCollection = s.PaperId.ToString(), IsRandomOrder = false, PapersCount = 1 };
            bll.UpdateExam(edit, new List<int> { s.ClassId, otherClass }, out newId);
            Assert.NotEqual(examId, newId);
            Assert.Null(bll.Retrieve(examId));
            var rebuilt = WaitCreated(bll, new Exams(newId));
            Assert.Equal(Enum_ExamState.Created, rebuilt.ExamState);
            Assert.Equal(s.ClassId + "," + otherClass, new ExamSessionBLL().RetrieveExamSessionsByExamId(newId).Single().ExamClassList);

            // an exam nobody has entered is rebuilt under its own id with the new sessions
            var unused = NewExam(s);
            unused.ExamName += "未用";
            unused.ExamStartTime = DateTime.Now.AddHours(2);
            unused.ExamEndTime = DateTime.Now.AddHours(4);
            int unusedId = CreateExam(s, unused);
            edit = bll.Retrieve(unusedId);
            edit.ActualStudentCount = 0;
            edit.ExamName = "已改考试" + s.Tag;
            edit.ExamTime = 50;
            edit.UniPaper = new UniPaper { PapersCollection = s.PaperId.ToString(), IsRandomOrder = false, PapersCount = 1 };
            Assert.Equal(Enum_Result.Succeed, bll.Update(edit, new[] { s.ClassId },
                new ExamSession { Name = "新场次", StartTime = edit.ExamStartTime, EndTime = edit.ExamEndTime, State = Enum_ExamSessionState.Available, ExamClassList = s.ClassId.ToString() }));
            var updated = WaitCreated(bll, new Exams(unusedId));
            Assert.Equal(Enum_ExamState.Created, updated.ExamState);
            Assert.Equal("已改考试" + s.Tag, updated.ExamName);
            Assert.Equal(50, updated.ExamTime);
            Assert.Equal("新场次", new ExamSessionBLL().RetrieveExamSessionsByExamId(unusedId).Single().Name);
            Assert.Equal(s.StudentIds, new AnswerSheetBLL(s.AdminId).RetrieveByExamId(unusedId).Select(x => x.UserID.Value));

            var started = CreateExam(MakeClassAndPaper(1));
            var startedExam = bll.Retrieve(started);
            Assert.Contains("已经开始", Assert.Throws<PropertyException>(() => bll.UpdateExam(startedExam, new List<int> { s.ClassId }, out newId)).Message);
        }

        [Fact]
        public void G1_DeleteRemovesAnUnusedExamAndOnlyMarksAnEnteredOneThenOldOnesAreRemoved()
        {
            var s = MakeClassAndPaper(1);
            var bll = new ExamBLL(s.AdminId);
            int unused = CreateExam(s);
            bll.Delete(unused);
            Assert.Null(bll.Retrieve(unused));
            Assert.Empty(new ExamSessionBLL(s.StudentIds[0]).GetCurrentStudetsExamSessionIDs());

            var t = MakeClassAndPaper(1);
            int used = OpenedExam(t);
            Enter(t.StudentIds[0], used);
            bll.Delete(used);
            Assert.Equal(Enum_State.Deleted, bll.Retrieve(used).State);

            bll.DeleteOldExams(DateTime.Now);
            Assert.NotNull(bll.Retrieve(used));
            bll.Update(new Exams(used) { ExamEndTime = DateTime.Now.AddDays(-2) });
            bll.DeleteOldExams(DateTime.Now.AddDays(-1));
            Assert.Null(bll.Retrieve(used));
            Assert.Empty(new ExamSessionBLL(t.StudentIds[0]).GetCurrentStudetsExamSessionIDs());
        }

        // ---- G2 browse --------------------------------------------------------------------------

        [Fact]
        public void G2_BrowseFindsTheExamByIdStateManagerAndWithItsPaperNames()
        {
            var s = MakeClassAndPaper(1);
            int examId = CreateExam(s);
            var bll = new ExamBLL(s.AdminId);

            Exams details;
            try
            {
                // the paper names are filled on the centre version
                SystemInfo.SetVersion(SystemInfo.VersionType.Center);
                Assert.Equal(Enum_Result.Success, bll.RetrieveDetails(examId, out details));
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
            Assert.Equal(new[] { "试卷" + s.Tag }, details.UniPaper.PaperNames);
            Exams byId;
            bll.RetrieveExamById(examId, out byId);
            Assert.Equal("考试" + s.Tag, byId.ExamName);
            Assert.Contains(examId, bll.RetrieveExamsByState(Enum_ExamState.Created).Select(e => e.Id.Value));
            Assert.DoesNotContain(examId, bll.RetrieveExamsByState(Enum_ExamState.进行中).Select(e => e.Id.Value));
            Assert.Contains(examId, bll.RetrieveCanManageExamIdsByUserId(s.AdminId));
        }

        [Fact]
        public void G2_RetrieveBriefGivesAStudentThePageAndTheTotal()
        {
            var s = MakeClassAndPaper(1);
            var first = NewExam(s);
            CreateExam(s, first);
            var second = NewExam(s);
            second.ExamName += "二";
            CreateExam(s, second);
            DataList<Exams> page;
            new ExamBLL(s.StudentIds[0]).RetrieveBrief(new Filter_Exam { CreaterID = s.AdminId, IDs = new[] { first.Id.Value, second.Id.Value } }, 1, 2, ExamBLL.SortOrder.OrderByStartTimeAsc, out page);
            Assert.Equal(2, page.count);
            Assert.Single(page.data.rows);
        }

        // ---- G3 open, close, extend ------------------------------------------------------------

        [Fact]
        public void G3_OpenStartsTheExamAndItsSessionsNowAndCloseEndsThem()
        {
            var s = MakeClassAndPaper(1);
            int examId = CreateExam(s);
            var bll = new ExamBLL(s.AdminId);
            Assert.Equal(Enum_Result.success, bll.OpenExam(examId));
            Assert.Equal(Enum_Result.fail, bll.OpenExam(examId));
            var exam = bll.Retrieve(examId);
            Assert.Equal(Enum_ExamState.进行中, exam.ExamState);
            var session = new ExamSessionBLL().RetrieveExamSessionsByExamId(examId).Single();
            Assert.Equal(Enum_ExamSessionState.InProgress, session.State);
            Assert.InRange((session.EndTime.Value - DateTime.Now).TotalMinutes, 58, 60);

            Enter(s.StudentIds[0], examId);
            Assert.Equal(Enum_Result.success, bll.CloseExam(examId));
            Assert.Equal(Enum_Result.fail, bll.CloseExam(examId));
            exam = bll.Retrieve(examId);
            Assert.Equal(Enum_ExamState.已结束, exam.ExamState);
            Assert.Equal(1, exam.ActualStudentCount);
            Assert.Equal(Enum_ExamSessionState.Closed, new ExamSessionBLL().Retrieve(session.Id.Value).State);
            // a student still sitting is stopped with the session
            var sheet = new AnswerSheetBLL(s.StudentIds[0]).RetrieveByExamIdAndUserId(examId, s.StudentIds[0]);
            Assert.Throws<ExamException>(() => new AnswerSheetBLL(s.StudentIds[0]).Submit(sheet.Id.Value, 1, new[] { "A" }));
        }

        [Fact]
        public void G3_ChangeExamStateClosesARunningExam()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            Enum_ExamState state;
            new ExamBLL(s.AdminId).ChangeExamState(examId, out state);
            Assert.Equal(Enum_ExamState.回收中, state);
            Assert.Equal(Enum_ExamState.已结束, new ExamBLL(s.AdminId).Retrieve(examId).ExamState);
        }

        [Fact]
        public void G3_SessionDelayMovesTheSessionAndTheSheetsButNotAnEndedSession()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            var sheet = Enter(s.StudentIds[0], examId);
            var sessionBLL = new ExamSessionBLL(s.AdminId);
            var session = sessionBLL.Retrieve(sheet.ExamSessionID.Value);
            Assert.Equal(Enum_Result.Success, sessionBLL.ExamTimeDelay(session.Id.Value, 10));
            Assert.Equal(session.EndTime.Value.AddMinutes(10), sessionBLL.Retrieve(session.Id.Value).EndTime.Value, TimeSpan.FromSeconds(2));
            Assert.Equal(10, new AnswerSheetBLL(s.AdminId).RetrieveByAnswerSheetID(sheet.Id.Value).TimeDelay);

            sessionBLL.CloseExamSession(session.Id.Value);
            Assert.Equal(Enum_Result.ExamSessionTimeDelayDoNotNeedDelay, sessionBLL.ExamTimeDelay(session.Id.Value, 10));
            sessionBLL.OpenExamSession(session.Id.Value);
            Assert.Equal(Enum_ExamSessionState.InProgress, sessionBLL.Retrieve(session.Id.Value).State);
        }

        // ---- G4 session lookups -----------------------------------------------------------------

        [Fact]
        public void G4_SessionLookupsFindTheExamsSessionAndItsClasses()
        {
            var s = MakeClassAndPaper(1);
            int examId = CreateExam(s);
            var bll = new ExamSessionBLL(s.AdminId);
            List<ExamSession> found;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_ExamSession { ExamId = examId }, out found, true));
            var session = found.Single();
            Assert.Equal(s.ClassId, session.ExamClassObjList.Single().Id);
            Assert.Equal(Enum_Result.DataNotExists, bll.Retrieve(new Filter_ExamSession { ExamId = -5 }, out found));
            Assert.Equal("默认场次", bll.RetrieveExamSession(session.Id.Value).Name);
            Assert.Equal(1, bll.RetrieveExamSessionCount(examId));
            List<Classe> classes;
            bll.RetriveClassesByExamId(examId, out classes);
            Assert.Equal("一班" + s.Tag, classes.Single().ClassName);
            DataList<ExamSession> page;
            new ExamBLL(s.AdminId).RetrieveExamSessionsByExamID(examId, 10, 1, out page);
            Assert.Equal(1, page.count);
            Assert.Equal(session.Id, page.data.rows.Single().Id);
        }

        // ---- G5 entering ------------------------------------------------------------------------

        [Fact]
        public void G5_StudentSeesAndEntersTheOpenedExamsSession()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            int student = s.StudentIds[0];
            var sessionBLL = new ExamSessionBLL(student);
            int sessionId = sessionBLL.GetCurrentStudetsExamSessionIDs().Single(id => new ExamSessionBLL().Retrieve(id).ExamId == examId);
            Assert.Equal(Enum_Result.Success, sessionBLL.StudentEnterExamSession(sessionId, Ip));
            Assert.Equal(1, new ExamBLL(s.AdminId).Retrieve(examId).ActualStudentCount);
            Assert.Equal(1, sessionBLL.Retrieve(sessionId).ActualStudentCount);
            // entering again from the same machine is allowed and not counted twice
            Assert.Equal(Enum_Result.Success, sessionBLL.StudentEnterExamSession(sessionId, Ip));
            Assert.Equal(1, sessionBLL.Retrieve(sessionId).ActualStudentCount);
        }

        [Fact]
        public void G5_EntryIsRefusedOutsideTheTimeFromAnotherMachineAndAfterHandIn()
        {
            var s = MakeClassAndPaper(3);
            var later = NewExam(s);
            later.ExamStartTime = DateTime.Now.AddHours(1);
            int laterId = CreateExam(s, later);
            int laterSession = new ExamSessionBLL().RetrieveExamSessionsByExamId(laterId).Single().Id.Value;
            Assert.Contains("时间范围", Assert.Throws<ExamException>(() => new ExamSessionBLL(s.StudentIds[0]).StudentEnterExamSession(laterSession, Ip)).Message);

            var t = MakeClassAndPaper(2);
            int examId = OpenedExam(t);
            var sheet = Enter(t.StudentIds[0], examId);
            Assert.Throws<ExamException>(() => new ExamSessionBLL(t.StudentIds[0]).StudentEnterExamSession(sheet.ExamSessionID.Value, "10.0.0.9"));
            new AnswerSheetBLL(t.StudentIds[0]).HandIn(sheet.Id.Value);
            Assert.Contains("交卷", Assert.Throws<ExamException>(() => new ExamSessionBLL(t.StudentIds[0]).StudentEnterExamSession(sheet.ExamSessionID.Value, Ip)).Message);

            var late = MakeClassAndPaper(1);
            var lateExam = NewExam(late);
            lateExam.ExamStartTime = DateTime.Now.AddMinutes(-30);
            lateExam.LatestEnterTime = 10;
            int lateId = CreateExam(late, lateExam);
            int lateSession = new ExamSessionBLL().RetrieveExamSessionsByExamId(lateId).Single().Id.Value;
            Assert.Contains("最后进入", Assert.Throws<ExamException>(() => new ExamSessionBLL(late.StudentIds[0]).StudentEnterExamSession(lateSession, Ip)).Message);
        }

        [Fact]
        public void G5_ASheetWithoutStateLetsTheStudentIn()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            int sessionId = new ExamSessionBLL().RetrieveExamSessionsByExamId(examId).Single().Id.Value;
            // a sheet as a package import leaves it: no state yet
            var sheet = new AnswerSheetBLL().RetrieveByExamIdAndUserId(examId, s.StudentIds[0]);
            new BELDARIO.Exam.SQLServerDAL.AnswerSheetDAL().Remove(sheet.Id.Value);
            new BELDARIO.Exam.SQLServerDAL.AnswerSheetDAL().Add(new AnswerSheet { ExamID = examId, ExamSessionID = sessionId, UserID = s.StudentIds[0], DelayTimes = 0 });
            Assert.Equal(Enum_Result.Success, new ExamSessionBLL(s.StudentIds[0]).StudentEnterExamSession(sessionId, Ip));
        }

        // ---- G6 sitting -------------------------------------------------------------------------

        [Fact]
        public void G6_AStudentSitsTheWholeExamAndTheAnswersAreStored()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            int student = s.StudentIds[0];
            var sessionBLL = new ExamSessionBLL(student);
            int sessionId = sessionBLL.GetCurrentStudetsExamSessionIDs().Single(id => sessionBLL.Retrieve(id).ExamId == examId);
            sessionBLL.StudentEnterExamSession(sessionId, Ip);
            var bll = new AnswerSheetBLL(student);
            var sheet = bll.RetrieveByExamSessionId(sessionId);
            Assert.Equal(new[] { 2, 1 }, sheet.ProblemTypeCountList.OrderBy(t => t.ProblemTypeID).Select(t => t.ProblemsCount));
            DataList<AnswerSheetDetail> problems;
            bll.RetrieveCurrentStudentPaperProblems(sheet.Id.Value, out problems);
            Assert.Equal(3, problems.count);
            Assert.Contains(s.Tag, problems.data.rows[0].ProblemInfo.ProContentText);

            bll.Submit(sheet.Id.Value, 1, new[] { "A" });
            bll.Submit(sheet.Id.Value, 2, new[] { "A" });
            var file = System.Text.Encoding.UTF8.GetBytes("a+b=b+a");
            bll.Submit(sheet.Id.Value, 3, file, "text/plain", "答案.txt");
            Enum_ExamState state;
            Enum_StudentState studentState;
            int remaining;
            bll.KeepState(sheet.Id.Value, out state, out studentState, out remaining, Ip);
            Assert.Equal(Enum_ExamState.Ongoing, state);
            Assert.InRange(remaining, 1, 3600);
            bll.HandIn(sheet.Id.Value);
            // a heartbeat that comes after the hand-in leaves the sheet handed in
            bll.KeepState(sheet.Id.Value, out state, out studentState, out remaining, Ip);

            var stored = new AnswerSheetBLL(s.AdminId).RetrieveByAnswerSheetID(sheet.Id.Value);
            Assert.Equal(Enum_ExamState.ExamOver, stored.ExamState);
            Assert.True(stored.IsManulSubmit);
            Assert.Equal(1, new ExamSessionBLL().Retrieve(sessionId).CompleteCount);
            Assert.Equal(1, new ExamBLL(s.AdminId).Retrieve(examId).CompletedCount);
            DataList<AnswerSheetDetail> answers;
            bll.RetrieveCurrentStudentPaperProblems(sheet.Id.Value, out answers);
            Assert.All(answers.data.rows, d => Assert.True(d.HasSubmit));
            Assert.Equal(new[] { "A", "A" }, answers.data.rows.Take(2).Select(d => d.StudentObjectAnswer));
            Assert.Equal(file, answers.data.rows[2].StudentSubjectAnswer);
            Assert.EndsWith(".txt", answers.data.rows[2].StudentSubjectFileName);
        }

        [Fact]
        public void G6_HandInIsRefusedTooEarlyAndTwiceAndAnswersAfterTheEnd()
        {
            var s = MakeClassAndPaper(1);
            var exam = NewExam(s);
            exam.MinTime = 30;
            int examId = CreateExam(s, exam);
            new ExamBLL(s.AdminId).OpenExam(examId);
            var sheet = Enter(s.StudentIds[0], examId);
            var bll = new AnswerSheetBLL(s.StudentIds[0]);
            Assert.Contains("30", Assert.Throws<ApplicationException>(() => bll.HandIn(sheet.Id.Value)).Message);
            bll.HandIn(sheet.Id.Value, false);
            Assert.Throws<ExamException>(() => bll.HandIn(sheet.Id.Value, false));

            // past the sheet's end the heartbeat reports the exam over and answers are refused
            new ExamSessionBLL(s.AdminId).CloseExamSession(sheet.ExamSessionID.Value);
            var t = MakeClassAndPaper(1);
            int other = OpenedExam(t);
            var open = Enter(t.StudentIds[0], other);
            new ExamBLL(t.AdminId).CloseExam(other);
            Thread.Sleep(1100);
            Enum_ExamState state;
            Enum_StudentState studentState;
            int remaining;
            new AnswerSheetBLL(t.StudentIds[0]).KeepState(open.Id.Value, out state, out studentState, out remaining);
            Assert.Equal(Enum_ExamState.ExamOver, state);
            Assert.Throws<ExamException>(() => new AnswerSheetBLL(t.StudentIds[0]).Submit(open.Id.Value, 1, new[] { "A" }));
        }

        // ---- G7 paper distribution --------------------------------------------------------------

        [Fact]
        public void G7_EnteringAnExerciseQueuesTheStudentAndTheQueueHandsOutAPaper()
        {
            var s = MakeClassAndPaper(2);
            var exam = NewExam(s, Enum_ExamMode.Free);
            var bll = new ExamBLL(s.AdminId);
            bll.CreateExercise(exam, new[] { s.ClassId });
            Assert.Equal(Enum_ExamState.Created, WaitCreated(bll, exam).ExamState);
            int sessionId = new ExamSessionBLL().RetrieveExamSessionsByExamId(exam.Id.Value).Single().Id.Value;
            int copies = bll.Retrieve(exam.Id.Value).CreatedPaperCount.Value;
            Assert.True(WaitFor(() => new ExamStudentBLL().RetrieveStudentsByExamID(exam.Id.Value).Count == 2));

            foreach (int student in s.StudentIds)
                Assert.Equal(Enum_Result.Success, new ExamSessionBLL(student).StudentEnterExamSession(sessionId, Ip));
            AnswerSheet[] sheets = null;
            for (int i = 0; i < 300 && (sheets == null || sheets.Any(x => x == null)); i++)
            {
                Thread.Sleep(100);
                sheets = s.StudentIds.Select(u => new AnswerSheetBLL().RetrieveByExamIdAndUserId(exam.Id.Value, u)).ToArray();
            }
            Assert.All(sheets, x => Assert.Equal(Enum_ExamState.Doing, x.ExamState));
            Assert.Equal(s.StudentIds.Select(u => "生" + s.StudentIds.IndexOf(u) + s.Tag), sheets.Select(x => x.StudentName));
            Assert.NotEqual(sheets[0].Id, sheets[1].Id);
            // once every copy is handed out, more are generated
            Assert.True(bll.Retrieve(exam.Id.Value).CreatedPaperCount >= Math.Max(copies, 2));
        }

        // ---- G8 invigilation --------------------------------------------------------------------

        [Fact]
        public void G8_InvigilatorMarksCheatingDelaysReopensAndMovesAStudent()
        {
            var s = MakeClassAndPaper(2);
            int examId = OpenedExam(s);
            var sheet = Enter(s.StudentIds[0], examId);
            var waiting = new AnswerSheetBLL().RetrieveByExamIdAndUserId(examId, s.StudentIds[1]);
            var bll = new AnswerSheetBLL(s.AdminId);

            bll.SetSate(sheet.Id.Value, Enum_StudentState.IsCheat);
            Assert.Equal(Enum_StudentState.IsCheat, bll.RetrieveByAnswerSheetID(sheet.Id.Value).StudentState);
            Assert.Throws<ExamException>(() => bll.SetSate(waiting.Id.Value, Enum_StudentState.IsCheat));
            bll.SetCenterState(sheet.Id.Value, true);
            Assert.Equal(Enum_StudentState.IsCheat, bll.RetrieveByAnswerSheetID(sheet.Id.Value).CenterStudentState);

            bll.ExamTimeDelay(sheet.Id.Value, 5);
            var delayed = bll.RetrieveByAnswerSheetID(sheet.Id.Value);
            Assert.Equal(5, delayed.TimeDelay);
            Assert.Equal(1, delayed.DelayTimes);
            Assert.True(new ExamSessionBLL().Retrieve(sheet.ExamSessionID.Value).EndTime >= delayed.ExamEndTime.Value.AddMinutes(5));
            Assert.Throws<ApplicationException>(() => bll.ExamTimeDelay(sheet.Id.Value, -1));
            Assert.Throws<ExamException>(() => bll.ExamTimeDelay(waiting.Id.Value, 5));

            // a sheet collected by force is reopened; one handed in by the student stays closed
            new AnswerSheetBLL(s.StudentIds[0]).HandIn(sheet.Id.Value, false);
            bll.ReOpenExam(sheet.Id.Value);
            var reopened = bll.RetrieveByAnswerSheetID(sheet.Id.Value);
            Assert.Equal(Enum_ExamState.Ongoing, reopened.ExamState);
            // the five minutes stay in TimeDelay and are not put into the end time a second time
            Assert.Equal(reopened.ExamStartTime.Value.AddMinutes(new ExamBLL().Retrieve(examId).ExamTime.Value), reopened.ExamEndTime);

            bll.ChangeMachine(sheet.Id.Value);
            Assert.Equal("", bll.RetrieveByAnswerSheetID(sheet.Id.Value).IPAddress);
            Assert.Equal(Enum_Result.Success, new ExamSessionBLL(s.StudentIds[0]).StudentEnterExamSession(sheet.ExamSessionID.Value, "10.0.0.9"));
            Assert.Throws<ApplicationException>(() => bll.OpenExam(sheet.ExamSessionID.Value, s.ClassId));
            bll.ClearStudentLoginState(s.StudentIds[0]);
        }

        // ---- G9 exam-centre log -----------------------------------------------------------------

        [Fact]
        public void G9_CentreLogEntriesAreStoredEncryptedForTheExamsPackageKey()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            var sheet = Enter(s.StudentIds[0], examId);
            string priKey, pubKey;
            BELDARIO.Exam.BLL.Security.RSA.GenerateKey(out priKey, out pubKey);
            new PackageBLL().Create(new Package { ExamID = examId, RemotePubKey = pubKey });

            var log = new CenterExamLogBLL(s.StudentIds[0]);
            log.WriteExamLog(examId, Enum_CenterExamLogType.开启考试, "开启考试");
            log.WriteExamSessionLog(sheet.ExamSessionID.Value, Enum_CenterExamLogType.Login, "登录", s.StudentIds[0]);
            log.WriteStudentLog(sheet.Id.Value, Enum_CenterExamLogType.SubmitPaper, "提交第1题");

            var entries = log.RetrieveStudentCenterExamLog(examId, s.StudentIds[0]).ToList();
            Assert.Equal(3, entries.Count);
            Assert.Equal(new[] { (int?)null, sheet.ExamSessionID, sheet.ExamSessionID }, entries.OrderBy(e => e.Id).Select(e => e.ExamSessionId));
            var plain = BELDARIO.Exam.BLL.Security.RSA.RSADecrypt(Convert.FromBase64String(entries.OrderBy(e => e.Id).Last().OperationInfo), priKey);
            var decoded = (CenterExamLog)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new System.IO.MemoryStream(plain));
            Assert.Equal("提交第1题", decoded.OperationInfo);
            Assert.Equal(Enum_CenterExamLogType.SubmitPaper, decoded.OperationType);
        }

        // ---- G10 housekeeping -------------------------------------------------------------------

        [Fact]
        public void G10_UpdateExamStateStartsPublishedExamsAndClosesEndedOnes()
        {
            var s = MakeClassAndPaper(1);
            var bll = new ExamBLL(s.AdminId);
            int published = CreateExam(s);
            bll.SetState(published, Enum_ExamState.已发布);
            int ended = OpenedExam(MakeClassAndPaper(1));
            bll.Update(new Exams(ended) { ExamEndTime = DateTime.Now.AddMinutes(-1) });

            var exams = new List<Exams> { bll.Retrieve(published), bll.Retrieve(ended) };
            bll.UpdateExamState(exams);
            Assert.Equal(new Enum_ExamState?[] { Enum_ExamState.进行中, Enum_ExamState.已截止 }, exams.Select(e => e.ExamState));
            Assert.Equal(Enum_ExamState.进行中, bll.Retrieve(published).ExamState);
            Assert.Equal(Enum_ExamSessionState.进行中, new ExamSessionBLL().RetrieveExamSessionsByExamId(published).Single().State);
            Assert.Equal(Enum_ExamState.已截止, bll.Retrieve(ended).ExamState);
            Assert.Equal(Enum_ExamSessionState.已结束, new ExamSessionBLL().RetrieveExamSessionsByExamId(ended).Single().State);
        }

        [Fact]
        public void G10_RefreshOnlineStateCollectsSheetsPastTheirEnd()
        {
            var s = MakeClassAndPaper(1);
            int examId = OpenedExam(s);
            var sheet = Enter(s.StudentIds[0], examId);
            new ExamSessionBLL(s.AdminId).CloseExamSession(sheet.ExamSessionID.Value);
            Thread.Sleep(50);
            AnswerSheetBLL.RefreshOnlineState();
            var stored = new AnswerSheetBLL().RetrieveByAnswerSheetID(sheet.Id.Value);
            Assert.Equal(Enum_ExamState.ExamOver, stored.ExamState);
            Assert.False(stored.IsManulSubmit);
        }

        // ---- G11 counts ------------------------------------------------------------------------

        [Fact]
        public void G11_CountsOfAbsentHandedInCheatingAndDelayedStudents()
        {
            var s = MakeClassAndPaper(3);
            int examId = OpenedExam(s);
            var first = Enter(s.StudentIds[0], examId);
            var second = Enter(s.StudentIds[1], examId);
            var bll = new AnswerSheetBLL(s.AdminId);
            bll.SetSate(first.Id.Value, Enum_StudentState.IsCheat);
            bll.ExamTimeDelay(second.Id.Value, 5);
            new AnswerSheetBLL(s.StudentIds[0]).HandIn(first.Id.Value);
            new AnswerSheetBLL(s.StudentIds[1]).HandIn(second.Id.Value, false);
            // the counts are taken over the rooms whose package has been imported
            int room = new Random().Next(100000, 900000);
            new ExamSessionBLL().Update(new ExamSession(first.ExamSessionID.Value) { ExamRoomId = room });
            new PackageBLL().Create(new Package { ExamID = examId, ExamRoomID = room, ImportState = Enum_DataPackageState.Imported });

            Assert.Equal(1, bll.RetrieveAbsentCount(examId));
            Assert.Equal(1, bll.RetrieveManualSubmitCount(examId));
            Assert.Equal(1, bll.RetrieveAutoSubmitCount(examId));
            Assert.Equal(1, bll.RetrieveCheatCount(examId));
            Assert.Equal(1, bll.RetrieveTimeDelayCount(examId));

            DataList<AnswerSheet> page;
            bll.RetriveList(new Filter_AnswerSheet { ExamID = examId }, 2, 2, out page);
            Assert.Equal(3, page.count);
            Assert.Single(page.data.rows);
            int total;
            Assert.Equal(3, bll.RetrieveByExamIdAndOrgId(examId, 0, 1, 10, out total, first.SchoolId).Count());
            Assert.Equal(3, total);
        }

        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        private static int OpenedExam(Setup s)
        {
            int examId = CreateExam(s);
            Assert.Equal(Enum_Result.Success, new ExamBLL(s.AdminId).OpenExam(examId));
            return examId;
        }

        /// <summary>The student enters the exam's session and loads the sheet, as the sitting page does.</summary>
        private static AnswerSheet Enter(int studentId, int examId)
        {
            int sessionId = new ExamSessionBLL().RetrieveExamSessionsByExamId(examId).Single().Id.Value;
            Assert.Equal(Enum_Result.Success, new ExamSessionBLL(studentId).StudentEnterExamSession(sessionId, Ip));
            return new AnswerSheetBLL(studentId).RetrieveByExamSessionId(sessionId);
        }
    }
}
