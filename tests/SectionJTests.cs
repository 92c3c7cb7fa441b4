using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Section J: marking. Each test marks real sittings of a class exam (made as the start's walk makes them).
    /// </summary>
    [Collection("started")]
    public class SectionJTests
    {
        private const string Ip = "127.0.0.1";
        private const string S = "S", M = "M", Q = "Q";

        /// <summary>A class exam that its students sat and handed in.</summary>
        private class Sitting
        {
            public int AdminId, ExamId;
            public string Tag;
            public List<int> ProblemIds, KpIds, StudentIds = new List<int>(), SheetIds = new List<int>();
            /// <summary>Answer-detail ids: [student][problem].</summary>
            public int[][] Details;

            public AnswerSheetDetail Detail(int student, int problem)
            {
                AnswerSheetDetail d;
                new AnswerSheetDetailsBLL(AdminId).Retrive(Details[student][problem], out d);
                return d;
            }

            public AnswerSheet Sheet(int student)
            {
                return new AnswerSheetBLL(AdminId).RetrieveByExamIdAndUserId(ExamId, StudentIds[student]);
            }
        }

        private static int AdminId()
        {
            UserInfo admin;
            string browserId, loginIp;
            new UserBLL().Login("admin", "admin123", out admin, Ip, out browserId, out loginIp);
            return admin.Id.Value;
        }

        private static int ProblemType(int adminId, string kind)
        {
            var typeBLL = new ProblemTypeBLL(adminId);
            lock (typeof(SectionJTests))
            {
                var type = kind == S ? new ProblemType { Id = 0, Name = "单选题", InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective }
                    : kind == M ? new ProblemType { Name = "多选题", InputType = Enum_InputType.Mrq, DefaultJudgeType = Enum_JudgeType.Objective }
                    : new ProblemType { Name = "简答题", InputType = Enum_InputType.Resume, DefaultJudgeType = Enum_JudgeType.Subjective };
                var stored = typeBLL.RetrieveAll().FirstOrDefault(t => kind == S ? t.Id == 0 : t.Name == type.Name && t.InputType == type.InputType);
                if (stored != null)
                    return stored.Id.Value;
                typeBLL.AddProblemType(type, kind != S);
                // the marking rule reads the problem types once per process, as a restarted host would read them again
                ProblemTypeDic.probTypes = typeBLL.RetrieveAll().ToList();
                ProblemTypeDic.ProblemTypeDIC = null;
                return type.Id.Value;
            }
        }

        /// <summary>
        /// A class of students sits one exam: problems are "kind:answer:score" (S single choice, M multiple choice,
        /// Q short answer, each in its own knowledge point); answers[student][problem] is what the student submits (null: nothing).
        /// </summary>
        private static Sitting Sit(string[] problems, params string[][] answers)
        {
            var s = new Sitting { Tag = Guid.NewGuid().ToString("N").Substring(0, 8), AdminId = AdminId() };
            int schoolId = new SchoolBLL(s.AdminId).CreateSchool("110000", "S" + s.Tag, "学校" + s.Tag, 0);
            int gradeId, classId;
            new GradeBLL(s.AdminId).Create(new Grade { GradeName = "初一", SchoolID = schoolId }, out gradeId);
            new CClassBLL(s.AdminId).Create(new Classe { ClassName = "一班" + s.Tag, GradeID = gradeId, SchoolID = schoolId }, out classId);
            for (int i = 0; i < answers.Length; i++)
            {
                int id;
                new StudentUserBLL(s.AdminId).Create(new StudentUser { RealName = "生" + i + s.Tag, PersonNumber = "P" + i + s.Tag, UserName = "u" + i + s.Tag, Password = "123456" }, out id);
                s.StudentIds.Add(id);
            }
            int fetched;
            new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(classId, s.StudentIds, out fetched);

            var problemBLL = new ProblemBLL(s.AdminId);
            s.KpIds = new List<int>();
            s.ProblemIds = new List<int>();
            var scores = new Dictionary<int, double>();
            for (int i = 0; i < problems.Length; i++)
            {
                var p = problems[i].Split(':');
                int kpId;
                new KPBLL(s.AdminId).Create(new KP { KPName = "知识点" + i + s.Tag, KPCode = "K" + i + s.Tag, ParentKPID = 0, State = Enum_State.Used }, out kpId);
                s.KpIds.Add(kpId);
                int problemId = problemBLL.Create(new Problem { ProbTypeID = ProblemType(s.AdminId, p[0]), ProContentText = "第" + i + "题 (" + s.Tag + ")", Answer = p[1], Difficulty = 0.5, KPIDs = kpId.ToString() }, Enum_State.Audited);
                s.ProblemIds.Add(problemId);
                scores.Add(problemId, double.Parse(p[2]));
            }
            var paperBLL = new PaperBLL(s.AdminId);
            paperBLL.CreatePaper("试卷" + s.Tag, scores, 0.5, 0);
            DataList<Paper> papers;
            paperBLL.Retrieve(new Filter_Paper { PaperName = "试卷" + s.Tag }, 10, 1, out papers);

            var examBLL = new ExamBLL(s.AdminId);
            var exam = new Exams
            {
                ExamName = "考试" + s.Tag, ExamMode = Enum_ExamMode.考试, PaperType = Enum_PaperType.统一卷,
                UniPaper = new UniPaper { PapersCollection = papers.data.rows.Single().Id.ToString(), IsRandomOrder = false },
                ExamStartTime = DateTime.Now.AddMinutes(-5), ExamEndTime = DateTime.Now.AddHours(2), ExamTime = 60, MinTime = 0, LatestEnterTime = 60
            };
            examBLL.Create(exam, new[] { classId }, new List<int> { classId });
            Exams stored = null;
            for (int i = 0; i < 600 && (stored == null || stored.ExamState == Enum_ExamState.创建中); i++)
            {
                Thread.Sleep(100);
                stored = exam.Id == null ? null : examBLL.Retrieve(exam.Id.Value);
            }
            Assert.Equal(Enum_ExamState.Created, stored.ExamState);
            s.ExamId = stored.Id.Value;
            examBLL.OpenExam(s.ExamId);

            s.Details = new int[answers.Length][];
            for (int i = 0; i < answers.Length; i++)
            {
                var sessionBLL = new ExamSessionBLL(s.StudentIds[i]);
                int sessionId = sessionBLL.GetCurrentStudetsExamSessionIDs().First();
                sessionBLL.StudentEnterExamSession(sessionId, Ip);
                var sheetBLL = new AnswerSheetBLL(s.StudentIds[i]);
                int sheetId = sheetBLL.RetrieveByExamSessionId(sessionId).Id.Value;
                s.SheetIds.Add(sheetId);
                DataList<AnswerSheetDetail> details;
                sheetBLL.RetrieveCurrentStudentPaperProblems(sheetId, out details);
                s.Details[i] = s.ProblemIds.Select(p => details.data.rows.Single(d => d.ProbID == p).Id.Value).ToArray();
                foreach (var d in details.data.rows)
                {
                    string answer = answers[i][s.ProblemIds.IndexOf(d.ProbID.Value)];
                    if (answer != null)
                        sheetBLL.Submit(sheetId, d.InnerIndex.Value, new[] { answer });
                }
                sheetBLL.HandIn(sheetId);
            }
            return s;
        }

        /// <summary>A teacher account that can mark.</summary>
        private static int Teacher(string tag)
        {
            int id;
            Assert.Equal(Enum_Result.Success, new UserBLL().Create(new UserInfo { UserName = "t" + Guid.NewGuid().ToString("N").Substring(0, 10), RealName = "阅卷" + tag, Type = Enum_UserType.TeacherUser }, out id));
            return id;
        }

        private static string Dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sectionj");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Two teachers marking the exam in simple mode, with the quotas given; an expert when asked for.</summary>
        private static int[] SimpleMarkers(Sitting s, int quotaA, int quotaB, bool expert = false)
        {
            var bll = new JudgeExamBLL(s.AdminId);
            bll.StartJudge(new[] { s.ExamId });
            var ids = new List<int> { Teacher("A" + s.Tag), Teacher("B" + s.Tag) };
            bll.AddJudger(s.ExamId, ids[0], quotaA);
            bll.AddJudger(s.ExamId, ids[1], quotaB);
            if (expert)
            {
                ids.Add(Teacher("E" + s.Tag));
                bll.SetJudger(s.ExamId, new[] { ids[2] }, Enum_JudgerType.ExpertGroup);
            }
            // the host loads the hand-out repository when marking starts
            Distributor.Init(JudgeExamBLL.InitAnswerDetailList(), JudgeExamBLL.InitAnswerSheetDetailJudgeDetail());
            return ids.ToArray();
        }

        private static List<AnswerDetail> TakeTasks(Sitting s, int marker, int rows = 10)
        {
            List<AnswerDetail> tasks;
            new JudgeExamBLL(marker).GetWillJudgeAnswerSheetDetailID(s.ExamId, rows, out tasks);
            return tasks;
        }

        private static void Mark(int marker, int detailId, double score, JudgeTimes_enum times)
        {
            new AnswerSheetDetailsBLL(marker).JudgeOnProfessional_New0830(new JudgeDetail { AnswerSheetDetailID = detailId, Score = score, JudgeTimes = (Enum_JudgeTimes)times });
        }

        /// <summary>A marking group over the exam's short-answer problems: two teachers and a leader.</summary>
        private static int[] Group(Sitting s, out int groupId, params int[] problems)
        {
            var ids = new[] { Teacher("T1" + s.Tag), Teacher("T2" + s.Tag), Teacher("L" + s.Tag) };
            var bll = new JudgeManageBLL(s.AdminId);
            groupId = bll.Create(new JudgeGroup
            {
                ExamID = s.ExamId, Name = bll.GetDefaultJGroupNameOnCreate(s.ExamId), GroupLeaderUserID = ids[2],
                KpIDs = problems.Select(p => s.KpIds[p]).ToList(), UserIDs = new List<int> { ids[0], ids[1] }
            });
            return ids;
        }

        /// <summary>A group teacher takes the next answer and scores it.</summary>
        private static JGroupMemberJudingASD GroupMark(Sitting s, int teacher, double score)
        {
            var bll = new JudgeManageBLL(teacher);
            var task = bll.GetJudgingASDByJudger(teacher, s.ExamId);
            bll.JudgeScoreByJudger(s.ExamId, teacher, task.ASDID, task.JudgeDetailID.Value, score, task.TotalTimesOfJudgeOnRound1.Value);
            return task;
        }

        // ---- J1 objective auto-marking --------------------------------------------------------

        [Fact]
        public void J1_ObjectiveMarkingScoresEachObjectiveAnswerAndTheSheetTotals()
        {
            var s = Sit(new[] { "S:A:5", "S:B:5", "Q:x:10" }, new[] { "A", "A", "答" }, new[] { null, "B", "答" });
            var bll = new AnswerSheetDetailsBLL(s.AdminId);
            Assert.Null(s.Detail(0, 0).Score);
            bll.JudgeObjectieves(s.ExamId);

            Assert.Equal(new double?[] { 5, 0, null }, Enumerable.Range(0, 3).Select(p => s.Detail(0, p).Score));
            Assert.Equal(new double?[] { null, 5, null }, Enumerable.Range(0, 3).Select(p => s.Detail(1, p).Score));
            Assert.Equal(5, s.Sheet(0).ObjectiveScore);
            Assert.Equal(5, s.Sheet(1).ObjectiveScore);
        }

        [Fact]
        public void J1_MultipleChoiceScoresFullForTheExactAnswerAndThePartialScoreForASubsetByBothRules()
        {
            var s = Sit(new[] { "M:AB:4", "S:A:2" }, new[] { "AB", "A" }, new[] { "A", "A" }, new[] { "AC", "B" });
            var bll = new AnswerSheetDetailsBLL(s.AdminId);
            bll.Update(new Exams { Id = s.ExamId, MultiNotAllRightScore = 1 });
            bll.JudgeObjectieves(s.ExamId);
            Assert.Equal(new double?[] { 4, 1, 0 }, Enumerable.Range(0, 3).Select(i => s.Detail(i, 0).Score));
            Assert.Equal(new double?[] { 6, 3, 0 }, Enumerable.Range(0, 3).Select(i => s.Sheet(i).ObjectiveScore));

            // the business rule, marking whole sheets in one batch
            Assert.Equal(198 / 2, BulkJudgeObject.GetBulkSize(s.ExamId));
            bll.Judge(new JudgeDetail { AnswerSheetDetailID = s.Details[0][0], Score = 0 });
            Assert.Equal(2, s.Sheet(0).ObjectiveScore);
            DataList<AnswerSheetDetail> details;
            bll.Retrive(new Filter_AnswerSheetDetail { ExamID = s.ExamId, IsObject = true }, 100, 1, out details);
            Assert.Equal(6, details.data.rows.Count);
            BulkJudgeObject.PartialJudgeObject(details.data.rows, 1);
            Assert.Equal(new double?[] { 4, 1, 0 }, Enumerable.Range(0, 3).Select(i => s.Detail(i, 0).Score));
            Assert.Equal(new double?[] { 6, 3, 0 }, Enumerable.Range(0, 3).Select(i => s.Sheet(i).ObjectiveScore));
        }

        [Fact]
        public void J1_ReJudgeRestoresAHandChangedObjectiveScoreAndTheSheetTotal()
        {
            var s = Sit(new[] { "S:A:5", "S:B:5" }, new[] { "A", "B" });
            var bll = new AnswerSheetDetailsBLL(s.AdminId);
            bll.JudgeObjectieves(s.ExamId);
            bll.Judge(new JudgeDetail { AnswerSheetDetailID = s.Details[0][1], Score = 1 });
            Assert.Equal(6, s.Sheet(0).ObjectiveScore);

            bll.ReJudgeObject(s.ExamId);
            Assert.Equal(5, s.Detail(0, 1).Score);
            Assert.Equal(10, s.Sheet(0).ObjectiveScore);
        }

        // ---- J2 subjective marking, double marking with expert ---------------------------------

        [Fact]
        public void J2_WholePaperMarkingScoresTheAnswerAndTheSheetAndReMarkingReplacesTheScore()
        {
            var s = Sit(new[] { "S:A:5", "Q:x:10" }, new[] { "A", "答案" });
            int marker = Teacher(s.Tag);
            var bll = new AnswerSheetDetailsBLL(marker);
            bll.JudgeObjectieves(s.ExamId);
            DataList<AnswerSheetDetail> toMark;
            bll.Retrive(s.SheetIds[0], Enum_JudgeMode.WholePaper, out toMark, Dir());
            var detail = toMark.data.rows.Single();
            Assert.Equal(s.Details[0][1], detail.Id);
            Assert.Equal(s.ProblemIds[1], detail.ProblemInfo.Id);

            bll.Judge(new JudgeDetail { AnswerSheetDetailID = detail.Id, Score = 7 });
            Assert.Equal(7, s.Detail(0, 1).Score);
            Assert.Equal(Enum_JudgeState.FirstJudged, s.Detail(0, 1).JudgeState);
            Assert.Equal(7, s.Sheet(0).SubjectiveScore);
            Assert.Equal(5, s.Sheet(0).ObjectiveScore);

            bll.Judge(new JudgeDetail { AnswerSheetDetailID = detail.Id, Score = 8 });
            Assert.Equal(8, s.Sheet(0).SubjectiveScore);
            var record = new JudgeExamBLL(s.AdminId).GetJudgedAndJudgingDetail(s.ExamId).Single();
            Assert.Equal(8, record.Score);
            Assert.Equal(marker, record.Judger);
        }

        [Fact]
        public void J2_DoubleMarkingAveragesCloseScoresAndSendsFarApartOnesToTheExpertWhoseScoreIsFinal()
        {
            var s = Sit(new[] { "Q:x:10", "Q:y:10" }, new[] { "甲", "乙" });
            var m = SimpleMarkers(s, 2, 2, expert: true);
            var first = TakeTasks(s, m[0]);
            Assert.Equal(2, first.Count(t => t.JudgeTimes == JudgeTimes_enum.First));
            Mark(m[0], s.Details[0][0], 6, JudgeTimes_enum.First);
            Mark(m[0], s.Details[0][1], 2, JudgeTimes_enum.First);
            Assert.Null(s.Detail(0, 0).Score);

            var second = TakeTasks(s, m[1]);
            Assert.Equal(2, second.Count(t => t.JudgeTimes == JudgeTimes_enum.Second));
            Mark(m[1], s.Details[0][0], 7, JudgeTimes_enum.Second);
            Mark(m[1], s.Details[0][1], 9, JudgeTimes_enum.Second);
            Assert.Equal(6.5, s.Detail(0, 0).Score);
            Assert.Null(s.Detail(0, 1).Score);
            Assert.Equal(6.5, s.Sheet(0).SubjectiveScore);

            var expert = TakeTasks(s, m[2]);
            Assert.Equal(s.Details[0][1], expert.Single().ID);
            Assert.Equal(JudgeTimes_enum.Third, expert.Single().JudgeTimes);
            Mark(m[2], s.Details[0][1], 8, JudgeTimes_enum.Third);
            Assert.Equal(8, s.Detail(0, 1).Score);
            Assert.Equal(14.5, s.Sheet(0).SubjectiveScore);
            new AnswerSheetBLL(s.AdminId).CalculateTotalScore(s.ExamId);
            Assert.Equal(14.5, s.Sheet(0).TotalScore);
        }

        [Fact]
        public void J2_MarkingRequiresTheAnswerTheScoreAndTheRound()
        {
            var bll = new AnswerSheetDetailsBLL(AdminId());
            Assert.Throws<Framework.Model.PropertyException>(() => bll.JudgeOnProfessional_New0830(new JudgeDetail { AnswerSheetDetailID = 1, Score = 1 }));
            DataList<AnswerSheetDetail> none;
            Assert.Throws<Framework.Model.PropertyException>(() => bll.Retrive(0, Enum_JudgeMode.WholePaper, out none, Dir()));
        }

        // ---- J3 answer-detail queries and marker workload --------------------------------------

        [Fact]
        public void J3_DetailQueriesPageCountAndTellWhenMarkingIsComplete()
        {
            var s = Sit(new[] { "S:A:5", "S:B:5", "Q:x:10" }, new[] { "A", "A", "答" }, new[] { "A", null, "答" });
            var bll = new AnswerSheetDetailsBLL(s.AdminId);
            bll.JudgeObjectieves(s.ExamId);
            DataList<AnswerSheetDetail> page;
            bll.Retrive(new Filter_AnswerSheetDetail { ExamID = s.ExamId }, 5, 1, out page);
            Assert.Equal(6, page.count);
            Assert.Equal(5, page.data.rows.Count);

            var stats = bll.Retrieve(s.ExamId);
            Assert.Equal(3, stats[AnswerSheetDetailsBLL.staticsScope.auto_total]);
            Assert.Equal(3, stats[AnswerSheetDetailsBLL.staticsScope.auto_done]);
            Assert.Equal(2, stats[AnswerSheetDetailsBLL.staticsScope.manual_total]);
            Assert.Equal(0, stats[AnswerSheetDetailsBLL.staticsScope.manual_done]);
            var submitted = bll.RetrieveSubmittedInfo(s.SheetIds[1]).SubmittedProblemsInProblemType.ToList();
            Assert.Equal(new[] { 1 }, submitted.Single(t => t.TotalProblemCountInProblemType == 2).SubmittedProblemIndexes);
            Assert.False(bll.TheExamJudgeCompleted(s.ExamId));

            bll.Judge(new JudgeDetail { AnswerSheetDetailID = s.Details[0][2], Score = 3 });
            bll.Judge(new JudgeDetail { AnswerSheetDetailID = s.Details[1][2], Score = 4 });
            Assert.True(bll.TheExamJudgeCompleted(s.ExamId));
            int total, done;
            new AnswerSheetBLL(s.AdminId).Count(s.ExamId, AnswerSheetBLL.StaticsScope.Total, out total);
            new AnswerSheetBLL(s.AdminId).Count(s.ExamId, AnswerSheetBLL.StaticsScope.DonePartial, out done);
            Assert.Equal(5, total);
            Assert.Equal(5, done);
        }

        [Fact]
        public void J3_AMarkersWorkloadIsTheQuotaAndTheRecordsTakenAndNoneWithoutAnAllocation()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var m = SimpleMarkers(s, 2, 1);
            TakeTasks(s, m[0], 1);
            int quota, taken, other;
            new AnswerSheetBLL(m[0]).CountPerson(s.ExamId, AnswerSheetBLL.StaticsScope.Total, out quota);
            new AnswerSheetBLL(m[0]).CountPerson(s.ExamId, AnswerSheetBLL.StaticsScope.DonePartial, out taken);
            new AnswerSheetBLL(Teacher(s.Tag)).CountPerson(s.ExamId, AnswerSheetBLL.StaticsScope.Total, out other);
            Assert.Equal(new[] { 2, 1, 0 }, new[] { quota, taken, other });
            Assert.Throws<Framework.Model.PropertyException>(() => new AnswerSheetBLL(0).CountPerson(s.ExamId, AnswerSheetBLL.StaticsScope.Total, out other));

            // A marker set without a quota has nothing to mark yet.
            int unset = Teacher(s.Tag);
            new JudgeExamBLL(s.AdminId).SetJudger(s.ExamId, new[] { unset }, Enum_JudgerType.NormalGroup);
            Assert.Equal(0, new JudgeExamBLL(unset).RetrieveMyShouldJudgeCount(s.ExamId));
        }

        // ---- J4 exams to mark -----------------------------------------------------------------

        [Fact]
        public void J4_AMarkerHasTheExamsAllocatedToHimByMarkerType()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "答" });
            int marker = Teacher(s.Tag), expert = Teacher(s.Tag);
            var bll = new JudgeExamBLL(s.AdminId);
            bll.SetJudger(s.ExamId, new[] { marker }, Enum_JudgerType.NormalGroup);
            bll.SetJudger(s.ExamId, new[] { expert }, Enum_JudgerType.ExpertGroup);

            List<int> ids;
            Assert.True(new JudgeExamBLL(marker).CurrentuserHasShouldJudgeExam(out ids));
            Assert.Equal(new[] { s.ExamId }, ids);
            List<JudgerAllocate> allocations;
            Assert.True(new JudgeExamBLL(expert).CurrentuserHasShouldJudgeExam(out allocations));
            Assert.Equal(Enum_JudgerType.ExpertGroup, allocations.Single().JudgerType);
            Assert.Equal(new[] { s.ExamId }, bll.GetExamIDByUserIDAndJudgerType(marker, Enum_JudgerType.NormalGroup, Enum_JudgerType.ExpertGroup));
            Assert.Empty(bll.GetExamIDByUserIDAndJudgerType(marker, Enum_JudgerType.ExpertGroup));
            Assert.False(new JudgeExamBLL(Teacher(s.Tag)).CurrentuserHasShouldJudgeExam(out ids));
            Assert.Equal(s.ExamId, bll.Retrieve(s.ExamId).Id);

            // In school mode the class exam is listed to mark to its administrator once it has ended.
            DataList<Exams> toMark;
            bll.Retrieve(new Filter_Exam { Id = s.ExamId }, 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark);
            Assert.Empty(toMark.data.rows);
            new ExamBLL(s.AdminId).CloseExam(s.ExamId);
            bll.Retrieve(new Filter_Exam { Id = s.ExamId }, 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark);
            Assert.Equal(new[] { s.ExamId }, toMark.data.rows.Select(e => e.Id.Value));
            // Searched by a student's person number: his exams, and none for a number no student has.
            bll.Retrieve(new Filter_Exam(), 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark, "P0" + s.Tag);
            Assert.Equal(new[] { s.ExamId }, toMark.data.rows.Select(e => e.Id.Value));
            Assert.Equal(Enum_Result.Succeed, bll.Retrieve(new Filter_Exam(), 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark, "无" + s.Tag));
            Assert.Empty(toMark.data.rows);

            // A school visiting the centre lists a big exam to mark to its centre's administrator once it has ended.
            int user = SectionHTests.NewUser();
            var big = SectionHTests.Arranged(user, n1: 1, n2: 1);
            int centreAdmin = new BigExamAdminBLL().RetrieveAdminsByExamId(big.exam, Enum_AdminType.CenterAdmin).Single().UserID.Value;
            StartFixture.Visiting(() =>
            {
                new JudgeExamBLL(centreAdmin).Retrieve(new Filter_Exam(), 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark);
                Assert.Empty(toMark.data.rows);
                SectionHTests.Bll(user).UpdateBasicInfo(new Exams { Id = big.exam, ArrangeMentMode = Enum_ArrangeMentMode.自由编排, ExamStartTime = DateTime.Now.AddDays(-1), ExamEndTime = DateTime.Now.AddDays(-1).AddHours(2) }, true);
                new JudgeExamBLL(centreAdmin).Retrieve(new Filter_Exam(), 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out toMark);
                Assert.Equal(new[] { big.exam }, toMark.data.rows.Select(e => e.Id.Value));
            });
        }

        // ---- J5 simple-mode setup ---------------------------------------------------------------

        [Fact]
        public void J5_SetupOpensMarkingSetsModeMarkersAndQuotasAndResetClearsThem()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var bll = new JudgeExamBLL(s.AdminId);
            bll.StartJudge(new[] { s.ExamId });
            bll.SetJudgeMode(s.ExamId, Enum_JudgeMode.CurrentProb);
            Assert.Equal(Enum_ExamJudgeState.JudgeStarted, bll.Retrieve(s.ExamId).JudgeState);
            Assert.Equal(Enum_JudgeMode.CurrentProb, bll.Retrieve(s.ExamId).JudgeMode);

            int a = Teacher(s.Tag), b = Teacher(s.Tag), c = Teacher(s.Tag);
            Assert.Equal(Enum_Result.TheSeletedExamNotExists, bll.AutoAllocate(s.ExamId));
            bll.SetJudger(s.ExamId, new[] { a, b }, Enum_JudgerType.NormalGroup);
            Assert.False(bll.Allocated(s.ExamId));
            bll.AutoAllocate(s.ExamId);
            Assert.True(bll.Allocated(s.ExamId));
            Assert.Equal(0, bll.GetUnAllocatedSize(s.ExamId));
            bll.DecreaseSize(s.ExamId, b, 2);
            bll.IncreaseSize(s.ExamId, a, 1);
            bll.AddJudger(s.ExamId, c, 1);
            List<JudgerAllocate> allocates;
            int total;
            bll.RetrieveAllocate(s.ExamId, out allocates, out total);
            Assert.Equal(new[] { 3, 0, 1 }, new[] { a, b, c }.Select(u => allocates.Single(x => x.UserID == u).TaskSize.Value));
            Assert.Equal(0, bll.GetUnAllocatedSize(s.ExamId));

            TakeTasks(s, a, 1);
            bll.SetRejudge(s.ExamId);
            Assert.False(bll.JudgerHasSeted(s.ExamId));
            Assert.Empty(bll.GetJudgedAndJudgingDetail(s.ExamId));
            Assert.Equal(Enum_ExamJudgeState.JudgeNotStarted, bll.Retrieve(s.ExamId).JudgeState);
        }

        [Fact]
        public void J5_QuotasCannotExceedTheUnallocatedOrCurrentSizeAndAMarkerIsAddedOnce()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" });
            var bll = new JudgeExamBLL(s.AdminId);
            int a = Teacher(s.Tag);
            bll.AddJudger(s.ExamId, a, 1);
            Assert.Throws<ApplicationException>(() => bll.AddJudger(s.ExamId, a, 1));
            Assert.Throws<ApplicationException>(() => bll.AddJudger(s.ExamId, -5, 1));
            Assert.Throws<ApplicationException>(() => bll.AddJudger(s.ExamId, Teacher(s.Tag), 2));
            Assert.Throws<ApplicationException>(() => bll.IncreaseSize(s.ExamId, a, 2));
            Assert.Throws<ApplicationException>(() => bll.DecreaseSize(s.ExamId, a, 2));
        }

        // ---- J6 simple-mode progress -------------------------------------------------------------

        [Fact]
        public void J6_ProgressShowsEachMarkersQuotaDoneAndInProgressCounts()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var m = SimpleMarkers(s, 2, 2);
            var tasks = TakeTasks(s, m[0]);
            Mark(m[0], tasks[0].ID, 5, JudgeTimes_enum.First);

            var bll = new JudgeExamBLL(s.AdminId);
            var judgers = bll.GetManualJudgingJudger(s.ExamId);
            var a = judgers.Single(x => x.ID == m[0]);
            Assert.Equal(new int?[] { 2, 1, 1 }, new[] { a.AllocatedSize, a.DoneSize, a.JudgingSize });
            Assert.Equal("阅卷A" + s.Tag, a.RealName);
            var b = judgers.Single(x => x.ID == m[1]);
            Assert.Equal(new int?[] { 2, 0, 0 }, new[] { b.AllocatedSize, b.DoneSize, b.JudgingSize });
            var done = bll.GetDoneSizes(s.ExamId).Single(x => x.ID == m[0]);
            Assert.Equal(new int?[] { 2, 1, 1 }, new[] { done.AllocatedSize, done.DoneSize, done.JudgingSize });

            List<JudgerAllocate> percent;
            int total;
            bll.RetrieveJudgePercentForEveryJudger(s.ExamId, out percent, out total, 1, 1);
            Assert.Equal(2, total);
            Assert.Single(percent);
            Assert.Equal(2, bll.GetTotalManualJudgeTask(s.ExamId) - bll.GetManualJudgedTask(s.ExamId) - bll.GetManualJudgingTask(s.ExamId));
            Assert.DoesNotContain(m[0], bll.GetOnlineJudger());
        }

        // ---- J7 hand out answers to mark --------------------------------------------------------

        [Fact]
        public void J7_AnswersGoOutUpToTheQuotaOnceEachAndTheSecondMarkingToAnotherMarker()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var m = SimpleMarkers(s, 3, 1);
            List<int> mine;
            int sheetId;
            Assert.Equal(Enum_Result.Succeed, new JudgeExamBLL(m[0]).StartJudgeExamOnNormal(s.ExamId, out mine, out sheetId));
            Assert.Empty(mine);

            var first = TakeTasks(s, m[0]);
            Assert.Equal(new[] { s.Details[0][0], s.Details[1][0] }, first.Select(t => t.ID).OrderBy(x => x));
            Assert.All(first, t => Assert.Equal(JudgeTimes_enum.First, t.JudgeTimes));
            Assert.Contains(TakeTasks(s, m[0]).Single().ID, first.Select(t => t.ID));
            foreach (var t in first)
                Mark(m[0], t.ID, 5, JudgeTimes_enum.First);

            Assert.DoesNotContain(TakeTasks(s, m[0]), t => t.JudgeTimes == JudgeTimes_enum.Second);
            var second = TakeTasks(s, m[1]);
            Assert.Equal(JudgeTimes_enum.Second, second.Single().JudgeTimes);
            Assert.Equal(Enum_Result.NotHaveEnoughTask, new JudgeExamBLL(m[1]).GetWillJudgeAnswerSheetDetailID(s.ExamId, 10, out second));
            Assert.Equal(Enum_Result.MutiUserConfict, new JudgeExamBLL(Teacher(s.Tag)).GetWillJudgeAnswerSheetDetailID(s.ExamId, 10, out second));
            Assert.Throws<Framework.Model.PropertyException>(() => new JudgeExamBLL(m[0]).StartJudgeExamOnNormal(-1, out mine, out sheetId));
        }

        [Fact]
        public void J7_WithoutTheHostsRepositoryAnAnswerMarkedOnceGoesToAnotherMarkerWithinHisQuota()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var m = SimpleMarkers(s, 3, 1);
            foreach (var t in TakeTasks(s, m[0]))
                Mark(m[0], t.ID, 5, t.JudgeTimes);
            // the host's repository was loaded before this exam ended: the hand-out falls back to the unscored answers
            Distributor.Init(new List<AnswerDetail> { new AnswerDetail { ExamID = -1 } }, new List<AnswerSheetDetailJudgeDetail>());

            Assert.Empty(TakeTasks(s, m[0]));
            var second = TakeTasks(s, m[1]);
            Assert.Contains(second.Single().ID, new[] { s.Details[0][0], s.Details[1][0] });
            Assert.Equal(JudgeTimes_enum.Second, second.Single().JudgeTimes);
            // a quota cut below what the marker has done hands out nothing more
            new JudgeExamBLL(s.AdminId).DecreaseSize(s.ExamId, m[0], 2);
            Assert.Equal(Enum_Result.NotHaveEnoughTask, new JudgeExamBLL(m[0]).GetWillJudgeAnswerSheetDetailID(s.ExamId, 10, out second));
        }

        [Fact]
        public void J7_TaskListsReloadedByTheHostHandOutEachAnswerOnceAndKeepOneExpertQueue()
        {
            // the host loaded its lists after an earlier hand-in, before this one; the hand-out reloads the task list, then the host
            Sit(new[] { "Q:x:10" }, new[] { "甲" });
            JudgeExamBLL.Init_GlobalTask();
            JudgeExamBLL.Init_RecordStatus();
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            var m = SimpleMarkers(s, 2, 2, expert: true);
            Enum_JudgeTimes times;
            List<int> ids;
            int probId;
            for (int i = 0; i < 2; i++, JudgeExamBLL.Init_GlobalTask())
            {
                Assert.Equal(Enum_Result.Succeed, new JudgeExamBLL(m[0]).GetWillJudgeAnswerSheetDetailID(s.ExamId, 10, out times, out ids, out probId));
                Assert.Equal(new object[] { Enum_JudgeTimes.First, s.ProblemIds[0] }, new object[] { times, probId });
                Assert.Equal(new[] { s.Details[0][0], s.Details[1][0] }, ids.OrderBy(x => x));
            }
            // the hand-out records what the marker holds under its exam and problem
            Assert.Contains(ProfessionalTaskData.RecordStatus, r => r.Judger == m[0] && r.ExamID == s.ExamId && r.ProbID == s.ProblemIds[0]);

            // a far-apart double marking queues the answer for the experts; the host then reloads the expert list
            foreach (var marker in m.Take(2))
                foreach (var t in TakeTasks(s, marker))
                    Mark(marker, t.ID, marker == m[0] ? 1 : 9, t.JudgeTimes);
            JudgeExamBLL.Init_ExpertTask();
            var expert = TakeTasks(s, m[2]);
            Assert.Equal(new[] { s.Details[0][0], s.Details[1][0] }, expert.Select(t => t.ID).OrderBy(x => x));
        }

        // ---- J8 group-mode setup -----------------------------------------------------------------

        [Fact]
        public void J8_AGroupGetsItsProblemsTeachersAndTasksAndTasksMoveBetweenTeachers()
        {
            var s = Sit(new[] { "Q:x:10", "Q:y:10" }, new[] { "甲", "乙" }, new[] { "丙", "丁" });
            var bll = new JudgeManageBLL(s.AdminId);
            Assert.Equal("第一组", bll.GetDefaultJGroupNameOnCreate(s.ExamId));
            int groupId;
            var t = Group(s, out groupId, 0);
            var group = bll.Retrieve(new Filter_JudgeGroup { ExamID = s.ExamId }).Single();
            Assert.Equal("第一组", group.Name);
            Assert.Equal(2, group.KpInfos.Single().Total);
            Assert.Equal(new[] { 2, 2 }, group.UserInfos.Select(u => u.Total));
            Assert.Equal(new[] { s.KpIds[1] }, bll.GetUnAllocatedKP(s.ExamId).Select(k => k.ID));
            Assert.Equal("第二组", bll.GetDefaultJGroupNameOnCreate(s.ExamId));
            // Groups are ordered by the whole numeral of their names.
            Assert.Equal(new[] { 3, 11, 20 }, new[] { "第三组", "第十一组", "第二十组" }.Select(JudgeManageBLL.GetEnumValueByName));
            Assert.Throws<ApplicationException>(() => bll.Create(new JudgeGroup { ExamID = s.ExamId, Name = "第一组", GroupLeaderUserID = t[2], KpIDs = new List<int> { s.KpIds[1] }, UserIDs = new List<int> { t[0] } }));

            var bindings = bll.Retrieve(groupId).Select(x => x.Id).OrderBy(x => x).ToList();
            bll.ReduceTaskSize(s.ExamId, groupId, t[1], 1);
            Assert.Equal(1, bll.GetUnAllocatedTaskSize(s.ExamId));
            var members = bll.Retrieve(groupId);
            Assert.Equal(bindings, members.Select(x => x.Id).OrderBy(x => x));
            Assert.Equal(new[] { 2, 1 }, t.Take(2).Select(u => members.Single(x => x.UserID == u).AllocatedTotalASD.Value));
            Assert.Equal(0, bll.IncreaseTaskSize(s.ExamId, groupId, t[0], 1));

            bll.AddProficient(new List<int> { t[2] }, s.ExamId);
            bll.AddProficient(new List<int> { t[2] }, s.ExamId);
            var proficient = bll.RetrieveProficientByExamID(s.ExamId).Single();
            Assert.Equal("阅卷L" + s.Tag, proficient.Realname);
            bll.DeleteProficient(proficient.Id.Value);
            Assert.False(bll.HasSettedProficient(s.ExamId));
            bll.Delete(groupId);
            Assert.Empty(bll.Retrieve(new Filter_JudgeGroup { ExamID = s.ExamId }));
            Assert.Empty(bll.Retrieve(groupId));
            // the group's tasks go with it
            Assert.Equal(0, bll.GetUnAllocatedTaskSize(s.ExamId));
        }

        // ---- J9 group-mode marking ---------------------------------------------------------------

        [Fact]
        public void J9_TwoTeachersMarkAnAnswerAndAgreeingScoresGiveItsFinalScore()
        {
            var s = Sit(new[] { "S:A:5", "Q:x:10" }, new[] { "A", "甲" });
            new AnswerSheetDetailsBLL(s.AdminId).JudgeObjectieves(s.ExamId);
            int groupId;
            var t = Group(s, out groupId, 1);
            var bll = new JudgeManageBLL(t[0]);
            var exams = bll.RetrieveExamsByJudger(t[0], 10, 1);
            Assert.Equal(new int?[] { 1, 0 }, new[] { exams.Single().DetailNeedJudgeCount, exams.Single().DetailJudgedCount });

            var task = bll.GetJudgingASDByJudger(t[0], s.ExamId);
            Assert.Equal(s.Details[0][1], task.ASDID);
            Assert.False(task.GotOnLast);
            Assert.True(bll.GetJudgingASDByJudger(t[0], s.ExamId).GotOnLast);
            bll.JudgeScoreByJudger(s.ExamId, t[0], task.ASDID, task.JudgeDetailID.Value, 8, task.TotalTimesOfJudgeOnRound1.Value);
            Assert.Null(bll.GetJudgingASDByJudger(t[0], s.ExamId));
            Assert.Equal(1, bll.RetrieveExamsByJudger(t[0], 10, 1).Single().DetailJudgedCount);
            Assert.Null(s.Detail(0, 1).Score);

            GroupMark(s, t[1], 9);
            Assert.Equal(8.5, s.Detail(0, 1).Score);
            new AnswerSheetBLL(s.AdminId).CalculateTotalScore(s.ExamId);
            Assert.Equal(13.5, s.Sheet(0).TotalScore);
        }

        [Fact]
        public void J9_TheTeachersExamListPagesAndFarApartScoresLeaveTheAnswerDisputed()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" });
            var other = Sit(new[] { "Q:x:10" }, new[] { "乙" });
            int groupId, otherGroup;
            var t = Group(s, out groupId, 0);
            new JudgeManageBLL(other.AdminId).Create(new JudgeGroup { ExamID = other.ExamId, Name = "第一组", GroupLeaderUserID = t[2], KpIDs = new List<int> { other.KpIds[0] }, UserIDs = new List<int> { t[0] } });
            var bll = new JudgeManageBLL(t[0]);
            Assert.Equal(new[] { s.ExamId, other.ExamId }, new[] { 1, 2 }.Select(p => bll.RetrieveExamsByJudger(t[0], 1, p).Single().Id.Value).OrderBy(x => x));
            Assert.Equal(new[] { s.ExamId, other.ExamId }, new[] { 1, 2 }.Select(p => bll.RetrieveExamsByJGroupLeader(t[2], 1, p).Single().Id.Value).OrderBy(x => x));

            GroupMark(s, t[0], 1);
            GroupMark(s, t[1], 9);
            Assert.Null(s.Detail(0, 0).Score);
            int total;
            var disputed = new AmbiguousDetailBLL().RetrieveAmbiguousDetail(s.ExamId, 1, 10, out total).Single();
            Assert.Null(disputed.NoAmbiguous);
            Assert.Equal(new double?[] { 1, 9 }, new[] { disputed.Score_1, disputed.Score_2 });
        }

        // ---- J10 arbitration by group leader and expert -----------------------------------------

        [Theory]
        [InlineData(true, 8.5, 8.75, false)]
        [InlineData(true, 5, null, true)]
        [InlineData(false, 5, 5.0, false)]
        public void J10_TheLeadersScoreSettlesTheDisputeOrSendsItToTheExperts(bool expertsArbitrate, double leaderScore, double? final, bool toExperts)
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" });
            new AnswerSheetDetailsBLL(s.AdminId).Update(new Exams { Id = s.ExamId, ProficientIsArbiter = expertsArbitrate });
            int groupId;
            var t = Group(s, out groupId, 0);
            GroupMark(s, t[0], 2);
            GroupMark(s, t[1], 9);

            var leader = new JudgeManageBLL(t[2]);
            var task = leader.GetJudingASDByJGroupLeader(t[2], s.ExamId);
            Assert.Equal(s.Details[0][0], task.ASDID);
            Assert.Equal(!expertsArbitrate, task.IamArbiter);
            Assert.True(leader.GetJudingASDByJGroupLeader(t[2], s.ExamId).GotOnLast);
            leader.JudgeScoreByJGroupLeader(s.ExamId, t[2], task.ASDID.Value, task.AmbiguousDetailsID.Value, leaderScore, task.IamArbiter.Value);
            Assert.Equal(final, s.Detail(0, 0).Score);
            Assert.Equal(toExperts ? 1 : 0, new AmbiguousDetailBLL().CountTotalForProficient(s.ExamId));
            Assert.Null(leader.GetJudingASDByJGroupLeader(t[2], s.ExamId));
        }

        [Fact]
        public void J10_ALeaderTakesOnlyTheDisputesOfHisOwnGroup()
        {
            var s = Sit(new[] { "Q:x:10", "Q:y:10" }, new[] { "甲", "乙" });
            new AnswerSheetDetailsBLL(s.AdminId).Update(new Exams { Id = s.ExamId, ProficientIsArbiter = false });
            int first, second;
            var a = Group(s, out first, 0);
            var b = Group(s, out second, 1);
            GroupMark(s, a[0], 2);
            GroupMark(s, a[1], 9);
            GroupMark(s, b[0], 2);
            GroupMark(s, b[1], 9);
            Assert.Equal(s.Details[0][1], new JudgeManageBLL(b[2]).GetJudingASDByJGroupLeader(b[2], s.ExamId).ASDID);
        }

        [Fact]
        public void J10_TheExpertTakesADisputeTheLeaderCouldNotSettleAndHisScoreIsFinal()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" });
            new AnswerSheetDetailsBLL(s.AdminId).Update(new Exams { Id = s.ExamId, ProficientIsArbiter = true });
            int groupId;
            var t = Group(s, out groupId, 0);
            GroupMark(s, t[0], 2);
            GroupMark(s, t[1], 9);
            var leader = new JudgeManageBLL(t[2]);
            var dispute = leader.GetJudingASDByJGroupLeader(t[2], s.ExamId);
            leader.JudgeScoreByJGroupLeader(s.ExamId, t[2], dispute.ASDID.Value, dispute.AmbiguousDetailsID.Value, 5, false);

            int expertId = Teacher(s.Tag);
            var bll = new JudgeManageBLL(expertId);
            bll.AddProficient(new List<int> { expertId }, s.ExamId);
            Assert.Equal(1, bll.RetrieveExamsByProficietn(expertId, 10, 1).Single().DetailNeedJudgeCount);
            var other = Sit(new[] { "Q:x:10" }, new[] { "乙" });
            bll.AddProficient(new List<int> { expertId }, other.ExamId);
            Assert.Equal(new[] { s.ExamId, other.ExamId }, new[] { 1, 2 }.Select(p => bll.RetrieveExamsByProficietn(expertId, 1, p).Single().Id.Value).OrderBy(x => x));
            var task = bll.GetJudingASDByProficient(expertId, s.ExamId);
            Assert.Equal(s.Details[0][0], task.ASDID);
            Assert.True(bll.GetJudingASDByProficient(expertId, s.ExamId).GotOnLast);
            bll.JudgeScoreByProficient(s.ExamId, expertId, task.AmbiguousDetailsID.Value, task.ASDID.Value, 6);
            Assert.Equal(6, s.Detail(0, 0).Score);
            var record = new AmbiguousDetailBLL().Retrieve(task.AmbiguousDetailsID.Value);
            Assert.Equal(6, record.FinalScore);
            Assert.Equal(Enum_AdoptedFinalscoreCause.组长判卷后_专家力排众议, record.AdoptedFinalscoreCause);
            Assert.Null(bll.GetJudingASDByProficient(expertId, s.ExamId));
        }

        // ---- J11 group-mode progress -------------------------------------------------------------

        [Fact]
        public void J11_ProgressCountsTheGroupsDoneDisputedAndRemainingAnswers()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" }, new[] { "丙" });
            int groupId;
            var t = Group(s, out groupId, 0);
            GroupMark(s, t[0], 8);
            GroupMark(s, t[1], 8);
            GroupMark(s, t[0], 1);
            GroupMark(s, t[1], 9);
            GroupMark(s, t[0], 5);

            var bll = new JudgeManageBLL(s.AdminId);
            var progress = bll.RetrieveProgressSumary(s.ExamId, groupId);
            Assert.Equal(3, progress.TotalASDByTeacher);
            Assert.Equal(1, progress.CoundOfJudged_NomalJGroup);
            Assert.Equal(1, progress.CountOfAmbiguous_FirstTrial);
            Assert.Equal(1, progress.CoundOfJudging_NomalJGroup);
            Assert.Equal(0, progress.Remainder);
            Assert.Equal("阅卷L" + s.Tag, progress.RealNames.Single());
            Assert.Equal(2, bll.GetDoneForExam(s.ExamId));
            Assert.Equal(2, new AmbiguousDetailBLL().CountJudgedForGroups(s.ExamId, groupId));
            var members = bll.Retrieve(groupId);
            Assert.Equal(new[] { 100, 67 }, t.Take(2).Select(u => members.Single(x => x.UserID == u).DonePercent.Value));
        }

        // ---- J12 disputed items and final score --------------------------------------------------

        [Fact]
        public void J12_DisputedItemsAreListedWithTheirMarkersAndCounted()
        {
            var s = Sit(new[] { "Q:x:10" }, new[] { "甲" }, new[] { "乙" });
            int groupId;
            var t = Group(s, out groupId, 0);
            GroupMark(s, t[0], 1);
            GroupMark(s, t[1], 9);
            GroupMark(s, t[0], 6);
            GroupMark(s, t[1], 6);

            var bll = new AmbiguousDetailBLL();
            int total;
            var all = bll.RetrieveAmbiguousDetail(s.ExamId, 1, 10, out total);
            Assert.Equal(2, total);
            var disputed = bll.RetrieveAmbiguousDetail(s.ExamId, 1, 10, out total, new Filter_AmbiguousDetails { NoAmbiguousIsNull = true }).Single();
            var record = bll.Retrieve(disputed.Id.Value);
            Assert.Equal("(阅卷T1" + s.Tag + ")", record.UserName_1.Substring(record.UserName_1.IndexOf('(')));
            Assert.Equal(1, bll.CountJudgedButHasAmbiguousForGroups(s.ExamId, groupId));
            Assert.Equal(1, bll.CountJudgedAndHasnotAmbiguousOfRound1(s.ExamId, groupId));
            Assert.Equal(1, bll.CountRemainderForGroupLeaders(s.ExamId, groupId));
            Assert.Null(bll.Retrieve(-1));
        }

        [Theory]
        [InlineData(new[] { 8.0, 9.0 }, null, 8.5)]
        [InlineData(new[] { 2.0, 9.0 }, null, AmbiguousDetailBLL.DefaultFinalScoreFlag)]
        [InlineData(new[] { 5.0, 6.0, 9.0 }, null, 5.5)]
        [InlineData(new[] { 4.0, 6.0, 5.0 }, null, 5.5)]
        [InlineData(new[] { 2.0, 9.0 }, 8.5, 8.75)]
        [InlineData(new[] { 2.0, 9.0, 4.0 }, 6.0, AmbiguousDetailBLL.DefaultFinalScoreFlag)]
        public void J12_TheFinalScoreIsTheAverageOfTheClosestAgreeingPair(double[] scores, double? firstReview, double final)
        {
            var record = new AmbiguousDetails();
            bool settled = new AmbiguousDetailBLL().TryGetFinalScore(scores, 1, ref record, firstReview);
            Assert.Equal(final != AmbiguousDetailBLL.DefaultFinalScoreFlag, settled);
            Assert.Equal(final, record.FinalScore);
        }

        [Fact]
        public void J12_OnlyTwoOrThreeScoresCanBeCompared()
        {
            var record = new AmbiguousDetails();
            Assert.Throws<Framework.Model.PropertyException>(() => new AmbiguousDetailBLL().TryGetFinalScore(new[] { 1.0 }, 1, ref record));
            Assert.Throws<Framework.Model.PropertyException>(() => new AmbiguousDetailBLL().TryGetFinalScore(new[] { 1.0, 2, 3, 4 }, 1, ref record));
        }
    }
}
