using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using Framework.SQL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The database: the generic data-access rules the jobs rest on, the views, the procedures called by name
    /// and the seed rows, all on PostgreSQL through the real data-access classes.
    /// </summary>
    [Collection("started")]
    public class SchemaTests
    {
        private static readonly Random Rnd = new Random();

        private static int NewExam()
        {
            return new ExamDAL().Add(new Exams { JudgeState = Enum_ExamJudgeState.JudgeStarted });
        }

        private static string Unique()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        private static Query NameStartsWith(string prefix)
        {
            var q = new Query(false, true);
            q.AddAndCriterion(new Criterion("GradeName", CriterionOperator.Like, prefix + "%"));
            return q;
        }

        // ---- generic DAL rules ------------------------------------------------------------

        [Fact]
        public void AddReturnsTheNewIdAndKeepsAnExplicitIdAndSaveWritesOnlyTheSetProperties()
        {
            var dal = new GradeDAL();
            string name = "g" + Unique();
            int id = dal.Add(new Grade { GradeName = name, GradeCode = 7, SchoolID = 1 });
            Assert.Equal(name, dal.FindBy(id).GradeName);

            int explicitId = id + 1000 + Rnd.Next(1000);
            Assert.Equal(explicitId, dal.Add(new Grade { Id = explicitId, GradeName = name + "x", GradeCode = 7, SchoolID = 1 }, false));
            Assert.True(dal.Add(new Grade { GradeName = name + "y", GradeCode = 7, SchoolID = 1 }) > explicitId);

            dal.Save(new Grade { Id = id, GradeCode = 8 });
            Grade saved = dal.FindBy(id);
            Assert.Equal(8, saved.GradeCode);
            Assert.Equal(name, saved.GradeName);
            Assert.Equal(1, saved.SchoolID);
        }

        [Fact]
        public void PagingStartsAtRowOneAndGivesTheTotalAndSaveByQueryWritesEveryMatch()
        {
            var dal = new GradeDAL();
            string prefix = "p" + Unique();
            var ids = Enumerable.Range(0, 5).Select(i => dal.Add(new Grade { GradeName = prefix + i, GradeCode = 7, SchoolID = 1 })).ToList();

            int total = 0;
            List<Grade> page = dal.FindBy(NameStartsWith(prefix), 3, 2, ref total);
            Assert.Equal(5, total);
            Assert.Equal(ids.Skip(2).Take(2), page.Select(g => g.Id.Value));

            Assert.Equal(5, dal.Save(new Grade { GradeCode = 9 }, NameStartsWith(prefix)));
            Assert.All(dal.FindBy(NameStartsWith(prefix)), g => Assert.Equal(9, g.GradeCode));
        }

        [Fact]
        public void AWriteInADefaultTransactionScopeWaitsForAConcurrentCommitInsteadOfFailing()
        {
            var dal = new GradeDAL();
            int id = dal.Add(new Grade { GradeName = "c" + Unique(), GradeCode = 7, SchoolID = 1 });
            using (var scope = new System.Transactions.TransactionScope())
            {
                dal.FindBy(id);
                System.Threading.Tasks.Task.Run(() =>
                {
                    using (var other = new System.Transactions.TransactionScope())
                    {
                        dal.Save(new Grade { Id = id, GradeCode = 8 });
                        other.Complete();
                    }
                }).Wait();
                dal.Save(new Grade { Id = id, GradeCode = 9 });
                scope.Complete();
            }
            Assert.Equal(9, dal.FindBy(id).GradeCode);
        }

        // ---- views ------------------------------------------------------------------------

        [Fact]
        public void ViewsAnswerTheFiltersTheirCallersUse()
        {
            int examId = NewExam();
            int userId = new StudentUserDAL().Add(new StudentUser { UserName = "s" + Unique(), RealName = "学生", Type = Enum_UserType.Student, PersonNumber = "n1", Gender = Enum_Sex.Male });
            int classId = new ClasseDAL().Add(new Classe { ClassName = "1班", SchoolID = 1, GradeCode = 7 });
            new StudentUserAndClassBindinfoDAL().Add(new StudentUserAndClassBindinfo { UserID = userId, ClassID = classId, ChangeFlag = Enum_ChangeFlag.Normal });
            int sheetId = new AnswerSheetDAL().Add(new AnswerSheet { ExamID = examId, UserID = userId, ClassId = classId, SchoolId = 1, ExamState = Enum_ExamState.IsFinish, ObjectiveScore = 3, SubjectiveScore = 4, PaperScore = 10 });
            int detailId = new AnswerSheetDetailDAL().Add(new AnswerSheetDetail { AnswerSheetID = sheetId, ExamID = examId, ProbID = 77, KPId = 5, IsObject = false, HasSubmit = true, ProblemScore = 10, JudgeState = Enum_JudgeState.ModifiedCompetedSecond });

            var sheet = new AnswerSheetWithUserInfoDAL().FindBy(new Filter_AnswerSheetWithUserInfo { ExamID = examId, ClassID = classId, GroupID = 1 }.ConvertToQuery()).Single();
            Assert.Equal(userId, sheet.StudentId);
            Assert.Equal(7, sheet.ObjScore + sheet.SubScore);
            Assert.Equal(10, sheet.PaperScore);

            var detail = new AnswerSheetDetailWithSheetAndExamInfoDAL().FindBy(new Filter_AnswerSheetDetailWithSheetAndExamInfo
            {
                ExamIDs = new List<int> { examId }, IsObject = false, HasSubmit = true, ExamState_GE = Enum_ExamState.IsFinish,
                ScoreIsNull = true, DetailJudgeState = Enum_JudgeState.ModifiedCompetedSecond, ExamJudgeState_NE = Enum_ExamJudgeState.JudgeStoped
            }.ConvertToQuery());
            Assert.Equal(new[] { detailId }, detail.Select(d => d.Id.Value));
            Assert.Equal(sheetId, detail[0].SheetId);

            var kp = new AnswerSheetDetailWithKpIdDAL().GetASDWithKPID(examId).Single();
            Assert.Equal(77, kp.ProID);
            Assert.Equal(5, kp.KpId);

            var members = new StudentUserAndClassBindinfoBLL().RetrieveContainHistoryStudent(
                new Filter_StudentUserAndClassBindinfo_View { ClassIDs = new List<int> { classId }, ChangeFlag = Enum_ChangeFlag.StillStudent }, 1, 10);
            Assert.Equal(1, members.count);
            Assert.Equal(1, members.data.rows[0].SchoolID);
            Assert.Equal("n1", members.data.rows[0].PersonNumber);

            Assert.Empty(new ExamStudentDetailInfoDAL().FindBy(new Filter_ExamStudent { ExamID = examId, ExamCenterID = 1, ExamRoomID = 1 }.ConvertToQuery()));
            Assert.Empty(new PaperProblemDAL().FindBy(new Filter_PaperProblem { ItemType = -1, KPIds = new List<int> { 1 }, ID_NotIn = new List<int> { 1 }, Difficulty = new Range<double> { Min = 0, Max = 1 } }.ConvertToQuery()));
            Assert.Empty(new Prob_KPDAL().FindBy(new Filter_Prob_KP { ID = -1, KPIds = new[] { 1 }, ProblemTypeId = 1, State = Enum_State.Audited }.ConvertToQuery()));
        }

        // ---- procedures called by name ----------------------------------------------------

        [Fact]
        public void CalculateTotalScoreSumsTheDetailsAndKeepsAKindWithoutDetails()
        {
            int examId = NewExam();
            var sheets = new AnswerSheetDAL();
            var details = new AnswerSheetDetailDAL();
            int both = sheets.Add(new AnswerSheet { ExamID = examId, ObjectiveScore = 0, SubjectiveScore = 0 });
            int objOnly = sheets.Add(new AnswerSheet { ExamID = examId, ObjectiveScore = 0, SubjectiveScore = 7 });
            foreach (var d in new[] { (both, true, 2.0), (both, true, 3.0), (both, false, 4.0), (objOnly, true, 1.5) })
                details.Add(new AnswerSheetDetail { AnswerSheetID = d.Item1, ExamID = examId, IsObject = d.Item2, Score = d.Item3 });
            details.Add(new AnswerSheetDetail { AnswerSheetID = both, ExamID = examId, IsObject = false });

            new AnswerSheetBLL().CalculateTotalScore(examId);

            AnswerSheet a = sheets.FindBy(both), b = sheets.FindBy(objOnly);
            Assert.Equal(new double?[] { 5, 4, 9 }, new[] { a.ObjectiveScore, a.SubjectiveScore, a.TotalScore });
            Assert.Equal(new double?[] { 1.5, 7, 8.5 }, new[] { b.ObjectiveScore, b.SubjectiveScore, b.TotalScore });
        }

        [Fact]
        public void CopyScoreTakesTheLatestPracticalScoreOfEachIdCard()
        {
            int examId = NewExam();
            string card = "id" + Unique();
            var subs = new SubScoreDAL();
            subs.Add(new SubScore { IdCardNumber = card, Score = 50, Passed = false, DateTime = DateTime.Now.AddDays(-1) });
            subs.Add(new SubScore { IdCardNumber = card, Score = 80, Passed = true, DateTime = DateTime.Now });
            var sheets = new AnswerSheetDAL();
            int sheet = sheets.Add(new AnswerSheet { ExamID = examId, IDCardNumber = card, SubjectiveScore = 0, SubPassed = false });
            int other = sheets.Add(new AnswerSheet { ExamID = NewExam(), IDCardNumber = card, SubjectiveScore = 0 });

            new AnswerSheetBLL().CopyScore(examId);

            Assert.Equal(80, sheets.FindBy(sheet).SubjectiveScore);
            Assert.True(sheets.FindBy(sheet).SubPassed);
            Assert.Equal(0, sheets.FindBy(other).SubjectiveScore);
        }

        [Fact]
        public void UpdateSGCNameFillsSchoolAndGradeAndClassNamesOfTheExamsStudents()
        {
            int examId = Rnd.Next(100000, 900000);
            string grade = "初" + Unique();
            int gradeId = new GradeDAL().Add(new Grade { GradeName = grade, GradeCode = 7, SchoolID = 1 });
            int classId = new ClasseDAL().Add(new Classe { ClassName = "2班", GradeID = gradeId, SchoolID = 1 });
            var students = new ExamStudentDAL();
            int student = students.Add(new ExamStudent { ExamID = examId, SchoolID = 1, ClassID = classId });
            int other = students.Add(new ExamStudent { ExamID = examId + 1, SchoolID = 1, ClassID = classId });

            // as ExamStudentBLL.UpdateExamStudentSGCName calls it
            SqlHelper.ExecuteNonQuery(ConnectionClass.ConnectionString, CommandType.StoredProcedure, "Proc_UpdateSGCNameOfExamStudent",
                new[] { new SqlParameter("@examid", SqlDbType.Int) { SqlValue = examId } }, false);

            ExamStudent s = students.FindBy(student);
            Assert.Equal("本校", s.SchoolName);
            Assert.Equal(grade + "2班", s.ClassName);
            Assert.Null(students.FindBy(other).ClassName);
        }

        [Fact]
        public void ReviseStudentCurrentClassMovesStudentsToTheirClassOfTheCurrentYear()
        {
            int yearId = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            var classes = new ClasseDAL();
            int oldClass = classes.Add(new Classe { ClassName = "旧" + Unique(), SchoolID = 1, GradeID = 1, AcademicYearID = -1 });
            int newClass = classes.Add(new Classe { ClassName = "新" + Unique(), SchoolID = 1, GradeID = 42, AcademicYearID = yearId });
            var users = new StudentUserDAL();
            int moved = users.Add(new StudentUser { UserName = "m" + Unique(), Type = Enum_UserType.Student, ClassID_Cur = oldClass });
            int stays = users.Add(new StudentUser { UserName = "s" + Unique(), Type = Enum_UserType.Student, ClassID_Cur = oldClass });
            var binds = new StudentUserAndClassBindinfoDAL();
            binds.Add(new StudentUserAndClassBindinfo { UserID = moved, ClassID = oldClass });
            binds.Add(new StudentUserAndClassBindinfo { UserID = moved, ClassID = newClass });
            binds.Add(new StudentUserAndClassBindinfo { UserID = stays, ClassID = oldClass });

            new AcademicYearBLL().ReviseStudentCurrentClassByCurrentAcademicYear();

            Assert.Equal(newClass, users.FindBy(moved).ClassID_Cur);
            Assert.Equal(42, users.FindBy(moved).GradeID_Cur);
            Assert.Equal(oldClass, users.FindBy(stays).ClassID_Cur);
        }

        // ---- seed rows --------------------------------------------------------------------

        [Fact]
        public void TheSeededAdministratorLogsInAndTheSeededAreaAndOperationsAreThere()
        {
            UserInfo user;
            string browser, ip;
            Assert.Equal(Enum_Result.Success, new UserBLL().Login("admin", "admin123", out user, "10.1.1.1", out browser, out ip));
            Assert.Equal(Enum_UserType.Teacher, user.Type);
            new UserBLL().DeleteStatuByUserID(user.Id.Value);

            Assert.NotNull(BaseCodeBLL.GetAreaItem("110101"));
            Assert.Equal(System.Enum.GetValues(typeof(Enum_Operations)).Cast<int>().Distinct().OrderBy(i => i), OperationsBLL.Operations.Select(o => o.Id.Value).OrderBy(i => i));
        }
    }
}
