using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using DataAdapter;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// K. Scores and statistics: totals, browsing, exports and imports, certificates, statistics with charts,
    /// school summaries, knowledge-point statistics and score analysis, statistics to Word.
    /// </summary>
    [Collection("started")]
    public class SectionKTests
    {
        private const string Area = "110000";
        private const int AdminId = 1; // the administrator seeded by db/schema.sql

        private static string U() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// A marked sitting: a school (under the seeded organisation 1) with a class and one student per row of
        /// <c>scores</c>, a knowledge point, a paper of two single-choice problems (5 points each, difficulty 0.8)
        /// and one short-answer problem (10 points, difficulty 0.2), an exam (pass score 5) in one session, and one
        /// handed-in answer sheet per student with its details marked as given (null: not handed in, absent).
        /// </summary>
        private class Sitting
        {
            public string Tag;
            public int SchoolId, ClassId, KpId, PaperId, ExamId, SessionId, RadioType, ResumeType;
            public int[] Problems;
            public List<int> Students = new List<int>(), Sheets = new List<int>();
        }

        private static readonly double[] FullMarks = { 5, 5, 10 };

        private static Sitting NewSitting(params double[][] scores) { return NewSitting(1, scores); }

        private static Sitting NewSitting(int parent, params double[][] scores)
        {
            var s = new Sitting { Tag = U() };
            s.SchoolId = new SchoolBLL(AdminId).CreateSchool(Area, "S" + s.Tag, "学校" + s.Tag, parent);
            int gradeId;
            new GradeBLL(AdminId).Create(new Grade { GradeName = "初一", SchoolID = s.SchoolId }, out gradeId);
            new CClassBLL(AdminId).Create(new Classe { ClassName = "班" + s.Tag, GradeID = gradeId, SchoolID = s.SchoolId }, out s.ClassId);
            new KPBLL(AdminId).Create(new KP { KPName = "知识点" + s.Tag, KPCode = "K" + s.Tag, ParentKPID = 0 }, out s.KpId);
            var types = new ProblemTypeBLL(AdminId);
            var radio = new ProblemType { Name = "单选" + s.Tag, InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective };
            var resume = new ProblemType { Name = "简答" + s.Tag, InputType = Enum_InputType.Resume, DefaultJudgeType = Enum_JudgeType.Subjective };
            types.AddProblemType(radio);
            types.AddProblemType(resume);
            s.RadioType = radio.Id.Value;
            s.ResumeType = resume.Id.Value;
            int[] typeOf = { s.RadioType, s.RadioType, s.ResumeType };
            double[] difficulty = { 0.8, 0.8, 0.2 };
            var problems = new ProblemBLL(AdminId);
            s.Problems = Enumerable.Range(0, 3).Select(i => problems.Create(new Problem
            {
                ProbTypeID = typeOf[i], ProContentText = "第" + (i + 1) + "题 " + s.Tag, Answer = i < 2 ? "A" : "要点",
                Difficulty = difficulty[i], KPIDs = s.KpId.ToString(), Score = (int)FullMarks[i]
            }, Enum_State.Audited)).ToArray();
            s.PaperId = new PaperDAL().Add(new Paper
            {
                PaperName = "试卷" + s.Tag, PaperScore = 20, State = Enum_State.Audited,
                ProbsCollection = Enumerable.Range(0, 3).Select(i => new PaperDetails
                {
                    ProblemId = s.Problems[i], ProbTypeID = typeOf[i], InnerIndex = i + 1, ProblemScore = FullMarks[i],
                    IsObject = i < 2, Difficulty = difficulty[i], ObjectProbAnswer = i < 2 ? "A" : null
                }).ToList()
            });
            s.ExamId = new ExamDAL().Add(new Exams
            {
                ExamName = "考试" + s.Tag, ExamMode = Enum_ExamMode.考试, PaperType = Enum_PaperType.统一卷, PassScore = 5,
                ExamStartTime = DateTime.Now.AddHours(-2), ExamEndTime = DateTime.Now.AddHours(-1), ExamTime = 60,
                ExamState = Enum_ExamState.已结束, JudgeState = Enum_ExamJudgeState.已完成, State = Enum_State.有效,
                PaperSolution = new UniPaperSolutionDAL().Add(new UniPaper { PapersCollection = s.PaperId.ToString() })
            });
            s.SessionId = new ExamSessionDAL().Add(new ExamSession
            {
                ExamId = s.ExamId, Name = "场次" + s.Tag, StartTime = DateTime.Today.AddHours(8), EndTime = DateTime.Today.AddHours(10),
                ExamClassList = s.ClassId.ToString()
            });
            int n = 0;
            foreach (var row in scores)
            {
                string name = "考生" + s.Tag + "-" + n++;
                int userId;
                new StudentUserBLL(AdminId).Create(new StudentUser { RealName = name, PersonNumber = name, UserName = name, Password = "123456", Group_ID = s.SchoolId, ClassID_Cur = s.ClassId }, out userId);
                s.Students.Add(userId);
                new ExamStudentDAL().Add(new ExamStudent
                {
                    ExamID = s.ExamId, UserID = userId, RealName = name, StudentNum = "ID" + name, TestCardNum = "T" + name,
                    SchoolID = s.SchoolId, ClassID = s.ClassId, ExamSessionID = s.SessionId
                });
                bool absent = row == null;
                int sheetId = new AnswerSheetDAL().Add(new AnswerSheet
                {
                    ExamID = s.ExamId, ExamSessionID = s.SessionId, UserID = userId, PaperId = s.PaperId, SchoolId = s.SchoolId,
                    ClassId = s.ClassId, StudentName = name, PaperScore = 20,
                    ExamState = absent ? Enum_ExamState.未开始 : Enum_ExamState.已结束, IsManulSubmit = !absent,
                    ExamStartTime = absent ? (DateTime?)null : DateTime.Now.AddHours(-2), ExamEndTime = absent ? (DateTime?)null : DateTime.Now.AddHours(-1),
                    LastContact = absent ? (DateTime?)null : DateTime.Now.AddHours(-1)
                });
                s.Sheets.Add(sheetId);
                new AnswerSheetDetailDAL().Add(Enumerable.Range(0, 3).Select(i => new AnswerSheetDetail
                {
                    AnswerSheetID = sheetId, ExamID = s.ExamId, PaperId = s.PaperId, SchoolId = s.SchoolId, ProbID = s.Problems[i],
                    ProblemTypeID = typeOf[i], KPId = s.KpId, KPIDs = s.KpId.ToString(), InnerIndex = i + 1, IsObject = i < 2,
                    ProblemScore = FullMarks[i], Difficulty = difficulty[i], HasSubmit = !absent,
                    StudentObjectAnswer = absent ? null : (i < 2 ? (row[i] > 0 ? "A" : "B") : "作答" + i),
                    Score = absent ? (double?)null : row[i]
                }));
            }
            return s;
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "section-k-" + U()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static AnswerSheet Sheet(int id) { return new AnswerSheetDAL().FindBy(id); }

        // ---------- K1 totals ----------

        /// <summary>
        /// A class exam sat through the business classes as the start's walk does (paper, class exam, opening, one student
        /// answering problem 1 right, 2 wrong and 3 in words, handing in; the other absent), objectively marked.
        /// </summary>
        private static Sitting SatExam()
        {
            var s = NewSitting();
            foreach (var name in new[] { "甲" + s.Tag, "乙" + s.Tag })
            {
                int id;
                new StudentUserBLL(AdminId).Create(new StudentUser { RealName = name, PersonNumber = name, UserName = name, Password = "123456" }, out id);
                s.Students.Add(id);
            }
            int fetched;
            new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(s.ClassId, s.Students, out fetched);
            var papers = new PaperBLL(AdminId);
            papers.CreatePaper("卷" + s.Tag, Enumerable.Range(0, 3).ToDictionary(i => s.Problems[i], i => FullMarks[i]), 0.5, 0);
            DataList<Paper> found;
            papers.Retrieve(new Filter_Paper { PaperName = "卷" + s.Tag }, 10, 1, out found);
            var exams = new ExamBLL(AdminId);
            var exam = new Exams
            {
                ExamName = "班考" + s.Tag, ExamMode = Enum_ExamMode.考试, PaperType = Enum_PaperType.统一卷,
                UniPaper = new UniPaper { PapersCollection = found.data.rows.Single().Id.ToString(), IsRandomOrder = false },
                ExamStartTime = DateTime.Now, ExamEndTime = DateTime.Now.AddHours(2), ExamTime = 60, MinTime = 0, LatestEnterTime = 30
            };
            exams.Create(exam, new[] { s.ClassId }, new List<int> { s.ClassId });
            for (int i = 0; i < 600 && (exam.Id == null || exams.Retrieve(exam.Id.Value).ExamState == Enum_ExamState.创建中); i++)
                System.Threading.Thread.Sleep(100);
            s.ExamId = exam.Id.Value;
            exams.OpenExam(s.ExamId);
            var student = new ExamSessionBLL(s.Students[0]);
            int session = student.GetCurrentStudetsExamSessionIDs().First();
            student.StudentEnterExamSession(session, "127.0.0.1");
            var sheets = new AnswerSheetBLL(s.Students[0]);
            int sheet = sheets.RetrieveByExamSessionId(session).Id.Value;
            DataList<AnswerSheetDetail> details;
            sheets.RetrieveCurrentStudentPaperProblems(sheet, out details);
            foreach (var d in details.data.rows)
                sheets.Submit(sheet, d.InnerIndex.Value, new[] { d.ProbID == s.Problems[0] ? "A" : d.ProbID == s.Problems[1] ? "B" : "要点" });
            sheets.HandIn(sheet);
            new AnswerSheetDetailsBLL(AdminId).JudgeObjectieves(s.ExamId);
            s.Sheets.Add(sheet);
            return s;
        }

        [Fact]
        public void K1_TotalsSumTheMarkedDetails()
        {
            var s = SatExam();
            var bll = new AnswerSheetBLL(AdminId);
            bll.CalculateTotalScore(s.ExamId);
            var sheet = bll.RetrieveByExamIdAndUserId(s.ExamId, s.Students[0]);
            Assert.Equal(new double?[] { 5, 5 }, new[] { sheet.ObjectiveScore, sheet.TotalScore }); // the subjective answer not yet marked
            Assert.Equal(0, bll.RetrieveByExamIdAndUserId(s.ExamId, s.Students[1]).TotalScore);
        }

        [Fact]
        public void K1_TotalsAddMarkedSubjectiveScores()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            var first = Sheet(s.Sheets[0]);
            Assert.Equal(new double?[] { 5, 7, 12 }, new[] { first.ObjectiveScore, first.SubjectiveScore, first.TotalScore });
            Assert.Equal(20, Sheet(s.Sheets[1]).TotalScore);
        }

        [Fact]
        public void K1_CopyScoreTakesEachCandidatesLatestPracticalScore()
        {
            var s = SatExam();
            string card = "甲" + s.Tag; // the roster's student number
            var dal = new SubScoreDAL();
            dal.Add(new SubScore { IdCardNumber = card, Score = 80, PassScore = 60, Passed = true, DateTime = DateTime.Now.AddDays(-1) });
            dal.Add(new SubScore { IdCardNumber = card, Score = 40, PassScore = 60, Passed = false, DateTime = DateTime.Now });
            new AnswerSheetBLL(AdminId).CopyScore(s.ExamId);
            Assert.Equal(40, Sheet(s.Sheets[0]).SubjectiveScore);
            Assert.False(Sheet(s.Sheets[0]).SubPassed);
            Assert.Null(new AnswerSheetBLL(AdminId).RetrieveByExamIdAndUserId(s.ExamId, s.Students[1]).SubPassed); // no practical score: the sheet stays as it was
        }

        // ---------- K2 browse scores and answers ----------

        [Fact]
        public void K2_ScoresAreListedInTheAskedOrderWithRanksDetailsAndAnswers()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, new double[] { 0, 0, 2 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            var bll = new ScoreBLL(AdminId);
            DataList<Exams> exams;
            bll.Retrieve(new Filter_Exam { Id = s.ExamId }, 10, 1, ExamBLL.SortOrder.OrderByCreatedTimeDesc, out exams);
            Assert.Equal(new[] { s.ExamId }, exams.data.rows.Select(e => e.Id.Value)); // ended and marked: its scores can be browsed
            DataList<AnswerSheet> sheets;
            bll.Retrieve(new Filter_AnswerSheet { ExamID = s.ExamId }, 10, 1, ScoreBLL.Enum_Sort.Rank_Desc, out sheets);
            Assert.Equal(new[] { s.Sheets[2], s.Sheets[0], s.Sheets[1] }, sheets.data.rows.Select(a => a.Id.Value));
            Assert.Equal(new int?[] { 3, 2, 1 }, sheets.data.rows.Select(a => a.Ranking));
            Assert.Equal("ID考生" + s.Tag + "-2", sheets.data.rows[0].PersonNumber);
            bll.Retrieve(new Filter_AnswerSheet { ExamID = s.ExamId }, 10, 1, ScoreBLL.Enum_Sort.Rank_Asc, out sheets);
            Assert.Equal(new[] { s.Sheets[1], s.Sheets[0], s.Sheets[2] }, sheets.data.rows.Select(a => a.Id.Value));

            DataList<AnswerSheetDetail> details;
            AnswerSheet sheet;
            bll.RetriveDetails(s.Sheets[0], 10, 1, out details, out sheet, NewDir());
            Assert.Equal(new int?[] { 1, 2, 3 }, details.data.rows.Select(d => d.InnerIndex));
            Assert.Equal(s.Problems[2], details.data.rows[2].ProblemInfo.Id);
            Assert.Equal(Enum_HardDegree.HARD, details.data.rows[2].DifficultyLevel);

            string text, type, name;
            byte[] file;
            Assert.Equal(Enum_Result.得到实体列表, bll.GetStudentAnswer(details.data.rows[1].Id.Value, out text, out file, out type, out name));
            Assert.Equal("B", text);
            List<Classe> classes;
            bll.GetClassesFromExamSession(s.ExamId, out classes);
            Assert.Equal(new[] { s.ClassId }, classes.Select(c => c.Id.Value));
        }

        [Fact]
        public void K2_EqualTotalsShareARankAndTheNextRankSkips()
        {
            var s = NewSitting(new double[] { 5, 5, 3 }, new double[] { 0, 5, 9 }, new double[] { 5, 5, 3 }, new double[] { 0, 0, 0 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            DataList<AnswerSheet> sheets;
            new ScoreBLL(AdminId).Retrieve(new Filter_AnswerSheet { ExamID = s.ExamId }, 10, 1, ScoreBLL.Enum_Sort.Rank_Asc, out sheets);
            // The listed total is the objective (theory) score: 10, 5, 10, 0.
            Assert.Equal(new int?[] { 1, 3, 1, 4 }, s.Sheets.Select(id => sheets.data.rows.Single(a => a.Id == id).Ranking));
        }

        [Theory]
        [InlineData(5, false, 50)]    // 5 and 10 of 5, 10, 0 and an absent 0 reach 5
        [InlineData(6, false, 25)]    // only 10 reaches 6: the pass score given, not the exam's 5
        [InlineData(5, true, 66.67)]  // the absent sheet left out
        public void K2_PassRateCountsObjectiveScoresReachingThePassScore(double passScore, bool exceptAbsent, double rate)
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, new double[] { 0, 0, 2 }, null);
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            Assert.Equal(rate, new ScoreBLL(AdminId).CalculatePassRate(s.ExamId, passScore, exceptAbsent), 2);
        }

        // ---------- K3 export scores ----------

        /// <summary>A centre and a room for the sitting's session, as a centre exam has them.</summary>
        private static void PlaceSession(Sitting s)
        {
            int center = new ExamCentersDAL().Add(new ExamCenter { ExamId = s.ExamId, Name = "考点" + s.Tag, SchoolId = s.SchoolId });
            int room = new ExamRoomDAL().Add(new ExamRoom { ExamId = s.ExamId, ExamCenterId = center, RoomName = "考场" + s.Tag });
            new ExamSessionDAL().Save(new ExamSession { Id = s.SessionId, ExamRoomId = room });
        }

        [Fact]
        public void K3_ScoresAreExportedWithRankLevelAndComments()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, null);
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            PlaceSession(s);
            List<AnswerSheet> sheets;
            string file;
            Assert.Equal(Enum_Result.得到实体列表, new ScoreBLL(AdminId).ExportScores(s.ExamId, new Filter_AnswerSheet { ExamID = s.ExamId }, out sheets, NewDir(), out file));
            string text = File.ReadAllText(file);
            Assert.Contains("考点" + s.Tag, text);
            Assert.Contains("考场" + s.Tag, text);
            Assert.Matches("(?s)ID考生" + s.Tag + "-1</Data>.*?>10</Data>.*?>1</Data>", text);
            Assert.Contains("缺考", text);
            Assert.Equal(new int?[] { 2, 1, 3 }, s.Sheets.Select(id => sheets.Single(a => a.UserID == Sheet(id).UserID).Ranking));
        }

        [Fact]
        public void K3_ExamScoreExportPairsTheoryWithTheLatestPracticalScore()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 0, 0, 10 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            new SubScoreDAL().Add(new SubScore { IdCardNumber = "ID考生" + s.Tag + "-0", Score = 75, PassScore = 60, Passed = true, DateTime = DateTime.Now });
            string name = new ExamBLL(AdminId).ExportExamScore(s.ExamId, null, s.SchoolId);
            IWorkbook book;
            using (var f = File.OpenRead(Path.Combine(GlobleVariable.TempPath, name)))
                book = new HSSFWorkbook(f);
            var rows = Enumerable.Range(1, 2).Select(i => book.GetSheetAt(0).GetRow(i)).OrderBy(r => r.GetCell(1).StringCellValue).ToList();
            Assert.Equal("ID考生" + s.Tag + "-0", rows[0].GetCell(0).StringCellValue);
            Assert.Equal(75, rows[0].GetCell(2).NumericCellValue);
            Assert.Equal(0, rows[1].GetCell(2).NumericCellValue);
        }

        [Fact]
        public void K3_ExportNeedsAnExamAndATarget()
        {
            List<AnswerSheet> sheets;
            string file;
            var bll = new ScoreBLL(AdminId);
            Assert.Throws<Framework.Model.PropertyException>(() => bll.ExportScores(0, new Filter_AnswerSheet(), out sheets, NewDir(), out file));
            Assert.Throws<Framework.Model.PropertyException>(() => bll.ExportScores(1, new Filter_AnswerSheet { ExamID = 1 }, out sheets, "", out file));
            Assert.Equal(Enum_Result.得到空列表, bll.ExportScores(-1, new Filter_AnswerSheet { ExamID = -1 }, out sheets, NewDir(), out file));
        }

        // ---------- K4 import practical and subjective scores ----------

        private static string Workbook(IWorkbook book, string file, params object[][] rows)
        {
            var sheet = book.CreateSheet("sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is double)
                        row.CreateCell(c).SetCellValue((double)rows[r][c]);
                    else if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            string path = Path.Combine(NewDir(), file);
            using (var f = File.Create(path))
                book.Write(f);
            return path;
        }

        [Fact]
        public void K4_PracticalAndTheoryScoresAreImported()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 });
            string card = "C" + s.Tag;
            new ScoreBLL(AdminId).ImportSubScore(s.SchoolId, Workbook(new HSSFWorkbook(), "sub.xls",
                new object[] { "身份证号", "姓名", "实操成绩", "实操合格线" },
                new object[] { card + "1", "甲", 70.0, 60.0 },
                new object[] { card + "2", "乙", 50.0, 60.0 },
                new object[] { card + "3", "丙", 50.0, 0.0 }));
            var imported = new SubScoreBLL().RetrieveStudentByIDCards(new[] { card + "1", card + "2", card + "3" }).OrderBy(x => x.IdCardNumber).ToList();
            Assert.Equal(new bool?[] { true, false, false }, imported.Select(x => x.Passed));
            Assert.Equal(s.SchoolId, imported[0].OrgId);
            // a score written as text stops the import at its row
            Assert.StartsWith("第3行", Assert.Throws<ApplicationException>(() => new ScoreBLL(AdminId).ImportSubScore(s.SchoolId, Workbook(new HSSFWorkbook(), "bad.xls",
                new object[] { "身份证号", "姓名", "实操成绩", "实操合格线" },
                new object[] { card + "4", "丁", 70.0, 60.0 },
                new object[] { card + "5", "戊", "七十", 60.0 }))).Message);

            new ScoreBLL(AdminId).ImportTheoryScore(s.ExamId, Workbook(new XSSFWorkbook(), "theory.xlsx",
                new object[] { "序号", "姓名", "考号", "单位", "实操成绩", "", "结果" },
                new object[] { "1", "考生", "ID考生" + s.Tag + "-1", "单位", 88.0, "", "合格" })); // school mode: 考号 is the student number
            Assert.Equal(88, Sheet(s.Sheets[1]).SubjectiveScore);
            Assert.True(Sheet(s.Sheets[1]).SubPassed);
            Assert.Null(Sheet(s.Sheets[0]).SubPassed);
        }

        [Theory]
        [InlineData("身份证", "姓名", "实操成绩", "实操合格线", "第一列必须是身份证号")]
        [InlineData("身份证号", "姓名", "成绩", "实操合格线", "第三列必须是实操成绩")]
        [InlineData("身份证号", "姓名", "实操成绩", null, "第四列必须是实操合格线")]
        public void K4_PracticalScoreImportChecksTheHeader(string a, string b, string c, string d, string message)
        {
            string file = Workbook(new HSSFWorkbook(), "sub.xls", new object[] { a, b, c, d });
            Assert.Equal(message, Assert.Throws<ApplicationException>(() => new ScoreBLL(AdminId).ImportSubScore(1, file)).Message);
        }

        [Fact]
        public void K4_ImportCountLeavesOutPassedSheets()
        {
            int org = new SchoolBLL(AdminId).CreateSchool(Area, "O" + U(), "机构" + U(), 1);
            var s = NewSitting(org, new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, new double[] { 0, 0, 0 });
            new AnswerSheetDAL().Save(new AnswerSheet(s.Sheets[0]) { SubPassed = true });
            int imported, total;
            new ExamBLL(AdminId).RetrieveSubScoreImport(s.ExamId, org, out imported, out total);
            Assert.Equal(new[] { 2, 3 }, new[] { imported, total });
        }

        // ---------- K5 pass certificates ----------

        [Fact]
        public void K5_CertificatesListPassedCandidatesInAnArchive()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 0, 0, 10 }, new double[] { 5, 5, 0 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            foreach (int id in s.Sheets)
                new AnswerSheetDAL().Save(new AnswerSheet(id) { SubPassed = true });
            new AnswerSheetDAL().Save(new AnswerSheet(s.Sheets[2]) { StudentState = Enum_StudentState.舞弊 });
            string dir = NewDir(), file;
            List<AnswerSheet> sheets;
            Assert.Equal(Enum_Result.得到实体列表, new ScoreBLL(AdminId).ExportCertificate(new Filter_AnswerSheet { ExamID = s.ExamId }, out sheets, dir, out file));
            Assert.True(new FileInfo(file).Length > 0);
            string xls = Path.Combine(dir, "考试" + s.Tag + "合格证", "考试" + s.Tag + "_合格证.xls");
            IWorkbook book;
            using (var f = File.OpenRead(xls))
                book = new HSSFWorkbook(f);
            var sheet = book.GetSheetAt(0);
            Assert.Equal(2, sheet.LastRowNum + 1); // header and the one candidate who passed theory and practice honestly
            Assert.Equal("考生" + s.Tag + "-0", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), sheet.GetRow(1).GetCell(4).StringCellValue);
        }

        // ---------- K6 score statistics with charts ----------

        [Fact]
        public void K6_StatisticsCountTheSittingAndDrawCharts()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 9 }, new double[] { 0, 0, 2 }, null);
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            string pics = NewDir();
            ScoreStatistics st;
            List<float> scores;
            List<string> names;
            var bll = new ScoreStaticsBLL(AdminId);
            Assert.Equal(Enum_Result.CommonSuccess, bll.Retrieve(new Filter_ResultStatistics { examID = s.ExamId }, out st, out scores, out names, NewDir(), pics,
                ScoreStaticsBLL.GeneratePicOptions.Bar | ScoreStaticsBLL.GeneratePicOptions.Pie | ScoreStaticsBLL.GeneratePicOptions.Broken | ScoreStaticsBLL.GeneratePicOptions.StarndardDistribution));
            Assert.Equal(new int?[] { 4, 3 }, new[] { st.ShouldArriveStudents, st.ActualArriveStudents });
            Assert.Equal(new int?[] { 1, 0, 1, 2 }, new[] { st.ExceptionalStudents, st.WellStudents, st.GeneralStudents, st.FailStudents }); // 19, 12 (60%), 2 and the absent 0
            Assert.Equal(new double?[] { 19, 0, 0.25, 8.25 }, new[] { st.MaxScore, st.MinScore, st.RateOfAbsent, st.AverageScore });
            Assert.Equal(new[] { s.Students[3] }, st.AbsentStudentUserID);
            Assert.Equal(s.Problems[2], st.ErrorDetails.First().ProbID); // the subjective problem: every answer below full marks
            foreach (var png in new[] { st.BarGraphFilePath, st.PieGraphFilePath, st.BrokenGraphFilePath, st.StandardDistributionGraphFilePath })
            {
                byte[] head = File.ReadAllBytes(png).Take(24).ToArray();
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, head.Take(4));
                Assert.True(head[18] * 256 + head[19] > 0); // the width in the IHDR chunk
            }
            List<int> absent;
            bll.GetAbsentStudent(s.ExamId, out absent);
            Assert.Equal(new[] { s.Students[3] }, absent);
            Assert.Equal(3, bll.GetInfos(s.ExamId).Count);
        }

        [Fact]
        public void K6_AnExamWithoutSheetsHasNoStatistics()
        {
            var s = NewSitting();
            ScoreStatistics st;
            List<float> scores;
            List<string> names;
            Assert.Equal(Enum_Result.AnswerSheetNoDataError, new ScoreStaticsBLL(AdminId).Retrieve(new Filter_ResultStatistics { examID = s.ExamId }, out st, out scores, out names, NewDir()));
        }

        // ---------- K7 school score summary and ranking ----------

        [Fact]
        public void K7_SchoolsAreSummarisedRankedAndTheirDistributionsAdded()
        {
            var a = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 });
            var b = NewSitting(new double[] { 5, 5, 5 });
            // b's candidate sits a's exam from another school
            var sheet = Sheet(b.Sheets[0]);
            new AnswerSheetDAL().Save(new AnswerSheet(sheet.Id.Value) { ExamID = a.ExamId });
            new AnswerSheetDetailDAL().Save(new AnswerSheetDetail { ExamID = a.ExamId }, Query("AnswerSheetID", sheet.Id.Value));
            var attach = new SchoolAttachToExamcenterDAL();
            attach.Add(new SchoolAttachToExamcenter { ExamId = a.ExamId, SchoolId = a.SchoolId, StudentsCount = 2 });
            attach.Add(new SchoolAttachToExamcenter { ExamId = a.ExamId, SchoolId = b.SchoolId, StudentsCount = 1 });
            attach.Add(new SchoolAttachToExamcenter { ExamId = a.ExamId, SchoolId = b.SchoolId, StudentsCount = 1 });
            new AnswerSheetBLL(AdminId).CalculateTotalScore(a.ExamId);
            var bll = new SchoolExamScoreInfoBLL();
            bll.Init(a.ExamId);
            Assert.Equal(2, bll.RetrieveByExamIdAndSchoolId(a.ExamId, b.SchoolId).StudentsCount);
            ScoreAnalysis.Analysis(a.ExamId);

            var ranked = bll.RetrieveByExamId(a.ExamId, Area).ToList();
            Assert.Equal(new[] { a.SchoolId, b.SchoolId }, ranked.Select(x => x.SchoolId.Value)); // 16 against 15
            Assert.Equal(new double?[] { 16, 15 }, ranked.Select(x => x.Avarage));
            Assert.Equal(new int?[] { 1, 2 }, ranked.Select(x => x.Rank));
            int total;
            Assert.Equal(b.SchoolId, bll.RetrieveByExamId(a.ExamId, Area, 2, 1, out total).Single().SchoolId);
            Assert.Equal(2, total);
            // totals 12 and 20, and 15, in 10-point bands
            Assert.Equal(new[] { 0, 2, 1, 0, 0, 0, 0, 0, 0, 0 }, bll.RetrieveScoreDistribution(a.ExamId));
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, bll.RetrieveScoreDistribution(a.ExamId, b.SchoolId).ScoreDistribution_int);
            Assert.Equal(new[] { a.SchoolId }, bll.RetrieveTopBySchoolAdminUserID(a.ExamId, AdminId, 1).Select(x => x.SchoolId.Value));
        }

        private static Framework.Model.Query Query(string field, object value)
        {
            var q = new Framework.Model.Query();
            q.AddAndCriterion(new Framework.Model.Criterion(field, Framework.Model.CriterionOperator.Equal, value));
            return q;
        }

        // ---------- K8 knowledge-point and subjective statistics, score analysis ----------

        [Fact]
        public void K8_KnowledgePointStatisticsAndSubjectiveScores()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, new double[] { 0, 0, 2 }, null);
            var exams = new ExamBLL(AdminId);
            exams.ExecCalculateSubjectScore(s.ExamId);
            Assert.Equal(new double?[] { 7, 10, 2, 0 }, s.Sheets.Select(id => Sheet(id).SubjectiveScore));
            exams.ExecKpStatistics(s.ExamId);
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            ScoreStatistics st;
            List<float> scores;
            List<string> names;
            new ScoreStaticsBLL(AdminId).Retrieve(new Filter_ResultStatistics { examID = s.ExamId }, out st, out scores, out names, NewDir());
            var kp = st.KnowledgePointOfRate.Single();
            Assert.Equal("知识点" + s.Tag, kp.KPName);
            // four sheets (the absent one at 0) of 20 points: 34 of 80; radio and easy 15 of 40; resume and hard 19 of 40
            Assert.Equal(new double?[] { 20, 0.425, 0.375, 0.475, 0.375, 0.475, 8.5 },
                new[] { kp.ScoreOfKP, kp.RateOfKP, kp.RateOfEasy, kp.RateOfHard, kp.KpRadioScoringAvg, kp.KpResumeScoringAvg, kp.KpTypeScoring });
            Assert.Null(kp.RateOfGenerate);

            // per class (the school version's group)
            st = null;
            new ScoreStaticsBLL(AdminId).Retrieve(new Filter_ResultStatistics { examID = s.ExamId, ClassID = s.ClassId }, out st, out scores, out names, NewDir());
            Assert.Equal(0.425, st.KnowledgePointOfRate.Single().RateOfKP);
        }

        [Fact]
        public void K8_ScoreAnalysisFillsKnowledgePointsAndProblems()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, null);
            new AnswerSheetBLL(AdminId).CalculateTotalScore(s.ExamId);
            new ExamProblemsBLL().UpdateExamProblems(s.ExamId, new[] { s.PaperId });
            ScoreAnalysis.Analysis(s.ExamId);
            var kp = new ExamKPBLL().RetreieveByExamIdAndSchoolId(s.ExamId, s.SchoolId).Single();
            Assert.Equal(new double?[] { 20, 16, 0.8 }, new[] { kp.KPTotoalScore, kp.KPAvarageScore, kp.KPScoreRate });
            Assert.Equal("知识点" + s.Tag, kp.KPName);
            var problems = new ExamProblemsBLL().RetrieveExamProblems(s.ExamId, null, null, 10, ExamProblemsBLL.OrderBy.ActualDifficulty, true).ToList();
            Assert.Equal(new[] { s.Problems[1], s.Problems[2], s.Problems[0] }, problems.Select(p => p.ProblemId.Value));
            Assert.Equal(new double?[] { 0.5, 0.85, 1 }, problems.Select(p => p.ActualDifficulty));
            Assert.Equal(8.5, problems[1].Score);
        }

        // ---------- K9 score statistics to Word ----------

        private static List<string> Cells(string docx)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(docx, false))
                return doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.TableCell>().Select(c => c.InnerText).ToList();
        }

        [Fact]
        public void K9_StatisticsAreWrittenToWord()
        {
            var s = NewSitting(new double[] { 5, 0, 7 }, new double[] { 5, 5, 10 }, new double[] { 5, 0, 9 });
            // the totals as a 100-point paper has them: 45, 65 and 95
            double[] theory = { 40, 50, 90 };
            for (int i = 0; i < 3; i++)
                new AnswerSheetDAL().Save(new AnswerSheet(s.Sheets[i]) { ObjectiveScore = theory[i], SubjectiveScore = 5 + 10 * i });
            new ExamProblemsBLL().UpdateExamProblems(s.ExamId, new[] { s.PaperId });
            ScoreAnalysis.Analysis(s.ExamId);
            string file = Path.Combine(NewDir(), "统计.docx");
            ExportScoreStatics.Export(s.ExamId, file);
            var cells = Cells(file);
            // three candidates, two passed, one excellent
            Assert.Equal(new[] { "3", "2", "0.67", "1", "0.33" }, cells.Skip(5).Take(5));
            Assert.Equal(new[] { "人数", "0", "1", "0", "1", "0", "0", "1" }, cells.Skip(18).Take(8));
            Assert.Equal(6.67, double.Parse(cells[41]), 2); // 单选: the question averages 5 and 1.67 added

            file = Path.Combine(NewDir(), "学校.docx");
            ExportScoreStatics_School.Export(s.ExamId, file);
            cells = Cells(file);
            Assert.Equal(new[] { "3", "2", "0.67", "1", "0.33" }, cells.Skip(5).Take(5));
            Assert.Equal(new[] { "人数", "0", "1", "0", "1", "0", "0", "1" }, cells.Skip(18).Take(8));
            Assert.Equal(new[] { "6.7", "8.7", "15.3" }, cells.Skip(77).Take(3));
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(file, false))
            {
                Assert.Contains("最高的是1题，得分率为100.0%", doc.MainDocumentPart.Document.Body.InnerText);
                Assert.Contains("(2)", doc.MainDocumentPart.Document.Body.InnerText); // the second section's heading
            }
        }
    }
}
