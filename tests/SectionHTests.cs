using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using DataAdapter;
using Framework.Model;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using BigCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigSchool = BELDARIO.Exam.Model.BizModel.BigExam.ExamSchool;

namespace Tests
{
    /// <summary>
    /// Section H: big exams at exam centres — set-up, session times, centres and rooms, binding,
    /// arrangement, publishing, the centre console, exam-affairs exports and mail, and the
    /// registration chain (config, unit and office audit, self-registration, fees, admins).
    /// </summary>
    [Collection("started")]
    public class SectionHTests
    {
        internal const string Dongcheng = "110101";

        internal static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);

        internal static int NewUser()
        {
            int id;
            new TeacherUserBLL().Create(new TeacherUser { UserName = "h" + U(), RealName = "考务", Type = Enum_UserType.Teacher, Password = "x", PersonNumber = "P" + U() }, out id);
            return id;
        }

        internal static int NewOrg()
        {
            int id;
            new ComGroupBLL().Create(new ComGroup<ComOrganization>
            {
                Name = "教育局" + U(), Code = "O" + U(), AreaCode = Dongcheng, GovernAreaCode = "110100",
                Group_Flag = Enum_GroupFlags.Organization, Detail = new ComOrganization { ShortName = "局" }
            }, out id);
            return id;
        }

        /// <summary>A school under a new organisation, with one computer room per given size.</summary>
        internal static int NewSchool(params int[] computers)
        {
            int school = new SchoolBLL().CreateSchool(Dongcheng, "S" + U(), "学校" + U(), NewOrg());
            int n = 1;
            foreach (int c in computers)
                new ClassRoomBLL().Create(new ClassRoom { SchoolID = school, RoomName = "机房" + n++, Location = "楼", ComputerCount = c });
            return school;
        }

        internal static ExamBLL Bll(int user) => new ExamBLL(user);

        /// <summary>A big exam from 8:00 to 18:00 tomorrow, 60 minutes a session.</summary>
        internal static int NewExam(int user, Enum_ArrangeMentMode mode = Enum_ArrangeMentMode.自由编排, bool registerOpen = true)
        {
            DateTime day = DateTime.Today.AddDays(1);
            return Bll(user).CreateBasicInfo(new Exams
            {
                ExamName = "统考" + U(), PaperType = Enum_PaperType.随机卷, ArrangeMentMode = mode, ExamTime = 60,
                ExamStartTime = day.AddHours(8), ExamEndTime = day.AddHours(18), MinTime = 10, LatestEnterTime = 15
            }, registerOpen);
        }

        internal static int NewCenter(int exam, int school, string code = null)
        {
            int id;
            Assert.Equal(Enum_Result.Success, new ExamCenterBLL().CreateExamCenter(new ExamCenter { ExamId = exam, SchoolId = school, Code = code ?? "C" + U() }, out id));
            return id;
        }


        static int classId;

        /// <summary>One class (the school version keeps classes under school 1) for every examinee.</summary>
        static int TheClass()
        {
            if (classId == 0)
            {
                int grade, id;
                if (!new GradeBLL(0).IsExisted("高三", 1, out grade))
                    new GradeBLL(0).Create(new Grade { GradeName = "高三", SchoolID = 1 }, out grade);
                new CClassBLL().Create(new Classe { ClassName = "统考班" + U(), GradeID = grade }, out id);
                classId = id;
            }
            return classId;
        }

        /// <summary>n examinees of the school in the exam, each a student user of its own.</summary>
        internal static List<int> AddStudents(int exam, int school, int n)
        {
            var rows = new List<ExamStudent>();
            for (int i = 0; i < n; i++)
            {
                int user;
                string num = "N" + U();
                new StudentUserBLL().Create(new StudentUser { RealName = "考生" + i, PersonNumber = num, UserName = "s" + U(), Password = "1" }, out user);
                rows.Add(new ExamStudent { ExamID = exam, UserID = user, SchoolID = school, ClassID = TheClass(), RealName = "考生" + i, StudentNum = num, TestCardNum = "T" + U(), ExamPassWord = U(), Email = num + "@school.example", Gender = Enum_Sex.Female });
            }
            new ExamStudentBLL().CreateByForce(rows);
            return rows.Select(r => r.UserID.Value).ToList();
        }

        internal static BigCenter Bind(int centre, params (int school, int count)[] schools) =>
            new BigCenter { ID = centre, ExamSchools = schools.Select(x => new BigSchool { SchoolID = x.school, StudentsCount = x.count }).ToList() };


        /// <summary>A quick paper scheme of 100 points (two middling 单选题 of a knowledge point of its own), as the exam's paper solution.</summary>
        internal static int NewScheme(int user)
        {
            int id, kp;
            var types = new ProblemTypeBLL();
            lock (typeof(ProblemTypeBLL))
                if (types.RetrieveById(0) == null)
                    types.AddProblemType(new ProblemType { Id = 0, Name = "单选题", InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective }, false);
            new KPBLL().Create(new KP { KPName = "知识点" + U(), KPCode = U(), ParentKPID = 0 }, out kp);
            for (int i = 0; i < 2; i++)
                new ProblemBLL(user).Create(new Problem { ProbTypeID = 0, KPIDs = kp.ToString(), ProContentText = i + "+1=? A.0 B." + (i + 1) + " (" + kp + ")", Answer = "B", Difficulty = 0.5 }, Enum_State.Audited);
            new PaperParamBLL(user).Create(new PaperParam<PaperParam_Quick>
            {
                Name = "方案" + U(),
                PaperParamConfigObj = new PaperParam_Quick { KPs = new List<int> { kp }, DifficultyProportion = new DifficultyProportion { Easy = 0, General = 100, Hard = 0 }, ProblemTypeAndValue = new List<ProblemTypeAndValue> { new ProblemTypeAndValue { ProblemTypeID = 0, ProblemsCount = 2, Value = 50 } } }
            }, out id);
            return id;
        }

        /// <summary>
        /// A big exam with one centre (rooms of the given sizes) bound to a school of n1 and one of n2
        /// examinees, with the session times the arrangement needs.
        /// </summary>
        static (int exam, int centre, List<int> students) Ready(int user, Enum_ArrangeMentMode mode, int[] rooms, int n1, int n2)
        {
            DateTime day = DateTime.Today.AddDays(1);
            var bll = Bll(user);
            int exam = bll.CreateBasicInfo(new Exams
            {
                ExamName = "统考" + U(), PaperType = Enum_PaperType.随机卷, PaperSolution = NewScheme(user), ArrangeMentMode = mode, ExamTime = 60,
                ExamStartTime = day.AddHours(8), ExamEndTime = day.AddHours(18), ExamNote = "带身份证\n提前入场"
            }, true);
            int a = NewSchool(rooms), b = NewSchool();
            var students = AddStudents(exam, a, n1).Concat(AddStudents(exam, b, n2)).ToList();
            int centre = NewCenter(exam, a);
            bll.AddExamCenterBind(exam, Bind(centre, (a, n1), (b, n2)));
            if (mode != Enum_ArrangeMentMode.大考场编排)
                bll.AutoCrateSessionTime(exam, day.AddHours(8), 30);
            return (exam, centre, students);
        }

        internal static void Wait(AsyncResult result)
        {
            for (int i = 0; i < 600 && !result.IsCompleted; i++)
                Thread.Sleep(100);
            Assert.True(result.IsCompleted, "the arrangement did not finish");
            Assert.Null(result.Errors);
        }

        internal static (int exam, int centre, List<int> students) Arranged(int user, Enum_ArrangeMentMode mode = Enum_ArrangeMentMode.自由编排, int[] rooms = null, int n1 = 4, int n2 = 3)
        {
            var x = Ready(user, mode, rooms ?? new[] { 3, 2 }, n1, n2);
            Wait(Bll(user).AutoArrangeStudents(x.exam));
            return x;
        }

        internal static Exams ExamRow(int exam) => new ExamBLL().RetrieveExamById(exam);

        #region H1 basic setup

        [Fact]
        public void H1_CreateSetAndReadABigExam()
        {
            int user = NewUser();
            int exam = NewExam(user);
            var bll = Bll(user);
            DateTime t = DateTime.Today.AddDays(2);
            Assert.Equal(Enum_Result.success, bll.SetPackageDownloadTime(exam, t, t.AddHours(1)));
            Assert.Equal(Enum_Result.success, bll.SetPackageUploadTime(exam, t.AddHours(2), t.AddHours(3)));
            bll.SetPassScore(exam, 60);

            BigExam big;
            Assert.Equal(Enum_Result.Success, bll.RetrieveBigExamDetail(exam, out big));
            Assert.Equal(Enum_ExamState.EnrollState, big.ExamState);
            Assert.Equal(Enum_ExamMode.断网考试, big.ExamMode);
            Assert.Equal(user, big.CreaterID);
            Assert.Empty(big.ExamCenters);
            var row = ExamRow(exam);
            Assert.Equal(t.AddHours(1), row.PackageDownloadCloseTime);
            Assert.Equal(t.AddHours(2), row.PackageUploadOpenTime);
            Assert.Equal(60, row.PassScore);
            Assert.True(new ExamRegisterConfigBLL().Retrieve(exam).RegisterIsOpen.Value);
            Assert.True(new ExamIdentityUserBindInfosBLL().IsManagerOfExam(exam, user, Enum_ExamIdentityType.考试管理员));
        }

        #endregion

        #region H2 session time slots

        [Fact]
        public void H2_SessionTimesAddedUpdatedAndRemoved()
        {
            int user = NewUser();
            int exam = NewExam(user);
            var bll = Bll(user);
            DateTime day = DateTime.Today.AddDays(1);
            bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(8) }, true);
            bll.CreateBigExam_SessionTime(new List<SessionTime> { new SessionTime { ExamID = exam, StartTime = day.AddHours(10) } });

            DataList<SessionTime> times;
            Assert.Equal(Enum_Result.success, bll.RetrieveSessionTime(exam, out times));
            var rows = times.data.rows.OrderBy(t => t.StartTime).ToList();
            Assert.Equal(new[] { day.AddHours(9), day.AddHours(11) }, rows.Select(t => t.EndTime.Value));
            rows[0].StartTime = day.AddHours(12);
            rows[0].EndTime = day.AddHours(13);
            bll.UpdateSessionTime(rows[0]);
            bll.RemoveSessionTime(rows[1].Id.Value);

            Assert.Equal(day.AddHours(12), new SessionTimeBLL().RetrieveSessionTimesByExamID(exam).Single().StartTime);
            Assert.Equal(Enum_ExamState.EnrollState, ExamRow(exam).ExamState);
        }

        [Fact]
        public void H2_OverlapsAndTimesOutsideTheExamAreRefused()
        {
            int user = NewUser();
            int exam = NewExam(user);
            var bll = Bll(user);
            DateTime day = DateTime.Today.AddDays(1);
            bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(8) }, true);

            Assert.Equal("设置的时间有重合", Assert.Throws<PropertyException>(() => bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(8.5) }, true)).Message);
            // Back to back is no overlap.
            bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(9) }, true);
            Assert.Equal("设置的时间有重合", Assert.Throws<PropertyException>(() => bll.CreateBigExam_SessionTime(new List<SessionTime> { new SessionTime { ExamID = exam, StartTime = day.AddHours(9.5) } })).Message);
            Assert.StartsWith("场次时间开始时间必须大于考试开始时间", Assert.Throws<PropertyException>(() => bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(7) }, true)).Message);
            Assert.StartsWith("场次时间结束时间必须小于考试结束时间", Assert.Throws<PropertyException>(() => bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(17.5) }, true)).Message);
            Assert.Equal(2, new SessionTimeBLL().RetrieveSessionTimeCount(exam));
        }

        [Fact]
        public void H2_TheLargeRoomModeKeepsTheOneSessionOfTheExamWindow()
        {
            int user = NewUser();
            int exam = NewExam(user, Enum_ArrangeMentMode.大考场编排);
            var bll = Bll(user);
            DateTime day = DateTime.Today.AddDays(1);
            var only = new SessionTimeBLL().RetrieveSessionTimesByExamID(exam).Single();
            Assert.Equal(day.AddHours(8), only.StartTime);
            Assert.Equal(day.AddHours(18), only.EndTime);
            Assert.Equal(1, bll.RetrieveMinSessionCount(exam));

            Assert.Throws<ApplicationException>(() => bll.CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = day.AddHours(9) }, true));
            Assert.Throws<ApplicationException>(() => bll.UpdateSessionTime(only));
            Assert.Throws<ApplicationException>(() => bll.RemoveSessionTime(only.Id.Value));
            // A new exam window moves the session with it.
            bll.UpdateBasicInfo(new Exams { Id = exam, ExamName = "统考" + U(), ArrangeMentMode = Enum_ArrangeMentMode.大考场编排, PaperType = Enum_PaperType.随机卷, ExamStartTime = day.AddHours(9), ExamEndTime = day.AddHours(12) }, false);
            Assert.Equal(day.AddHours(12), new SessionTimeBLL().RetrieveSessionTimesByExamID(exam).Single().EndTime);
            Assert.False(new ExamRegisterConfigBLL().Retrieve(exam).RegisterIsOpen.Value);
        }

        #endregion

        #region H3 exam centres

        [Fact]
        public void H3_CentreFromASchoolWithItsRooms()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int school = NewSchool(30, 20);
            var centres = new ExamCenterBLL();
            int centre;
            Assert.Equal(Enum_Result.Success, centres.CreateExamCenter(new ExamCenter { ExamId = exam, SchoolId = school }, out centre));

            var row = centres.RetrieveExamCenterByID(centre);
            var detail = new ComGroupBLL().Retrieve(school);
            Assert.Equal(detail.Name, row.Name);
            Assert.Equal(new[] { row.Code + "001", row.Code + "002" }, new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(centre).Select(r => r.Code).OrderBy(c => c));
            Assert.Equal(Enum_ExamState.NotBegin, ExamRow(exam).ExamState);
            Assert.Equal(centre, centres.RetrieveExamCenterBySchooIdAndExamId(exam, school).Id);
            Assert.Equal(1, centres.RetrieveExamCenterCount(exam));

            row.Name = "考点" + U();
            centres.Update(row);
            Assert.Equal(row.Name, centres.RetrieveExamCentersByExamID(exam).Single().Name);
            centres.DeleteExamCenter(centre);
            Assert.Empty(centres.RetrieveExamCentersByExamID(exam));
        }

        [Fact]
        public void H3_CodesAndSchoolsAreUniqueWithinAnExam()
        {
            int user = NewUser();
            int exam = NewExam(user);
            string code = "C" + U();
            int school = NewSchool(10);
            int first = NewCenter(exam, school, code);
            int other = NewSchool(10);
            var centres = new ExamCenterBLL();
            int id;
            Assert.Throws<PropertyException>(() => centres.CreateExamCenter(new ExamCenter { ExamId = exam, SchoolId = other, Code = code }, out id));
            Assert.Equal(Enum_Result.Exceed_QuesNumMax, centres.CreateExamCenter(new ExamCenter { ExamId = exam, SchoolId = school, Code = "C" + U() }, out id));
            Assert.Throws<PropertyException>(() => centres.CreateExamCenter(new ExamCenter { ExamId = exam, Code = "C" + U() }, out id));
            // A centre keeps its own code on update; another centre cannot take it.
            centres.Update(new ExamCenter { Id = first, Code = code });
            int second = NewCenter(exam, other);
            Assert.Throws<PropertyException>(() => centres.Update(new ExamCenter { Id = second, Code = code }));
            // The same school and code may serve another exam.
            NewCenter(NewExam(user), school, code);
        }

        #endregion

        #region H4 exam rooms

        [Fact]
        public void H4_RoomsOfACentreAndOfTheExam()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int a = NewCenter(exam, NewSchool(30, 20));
            int b = NewCenter(exam, NewSchool(40));
            var rooms = new ExamRoomBLL();

            DataList<ExamRoom> ofA;
            rooms.RetrieveExamRoomsByExamCenterId(a, out ofA);
            Assert.Equal(new[] { 20, 30 }, ofA.data.rows.Select(r => r.ComputersForExamingCount.Value).OrderBy(c => c));
            Assert.Equal(3, rooms.RetrieveExamRoomCount(exam));
            Assert.Equal(3, rooms.RetrieveExamRoomsByExamId(exam).Count());
            var one = rooms.RetrieveExamRoomsByExamCenterId(b).Single();
            Assert.Equal(b, rooms.RetrieveExamRoomById(one.Id.Value).ExamCenterId);
            DataList<ExamRoom> byIds;
            rooms.RetrieveExamRoomByIds(new List<int> { one.Id.Value }, out byIds);
            Assert.Equal(1, byIds.count);
        }

        #endregion

        #region H5 import centres and rooms from Excel

        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "section-h-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>An .xlsx sheet of the given rows (numbers stay numeric cells, null leaves a cell out).</summary>
        internal static string Xlsx(params object[][] rows)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is int n) row.CreateCell(c).SetCellValue(n);
                    else if (rows[r][c] != null) row.CreateCell(c).SetCellValue(rows[r][c].ToString());
                }
            }
            string file = Path.Combine(TempDir(), "import.xlsx");
            using (var fs = File.Create(file)) book.Write(fs);
            return file;
        }

        [Fact]
        public void H5_ImportMakesASchoolCentreAndOneRoomPerGroup()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int org = NewOrg();
            string name = "一中" + U();
            string file = Xlsx(
                new object[] { "考点信息" },
                new object[] { "考点名称", "考点编号", "", "", "", "", "机器数", "管理员", "电话", "QQ", "邮箱" },
                new object[] { name, "07", "", "", "", "", 30, "张三", "1380", "123", "a@x.example", 25, "李四", "1390", "456", "b@x.example" });

            new ExamRoomBLL().ImportExamCentersAndRooms(exam, Dongcheng, org, file);

            var school = new SchoolBLL().RetrieveByCode(exam + "07");
            var centre = new ExamCenterBLL().RetrieveExamCentersByExamID(exam).Single();
            Assert.Equal(school.Id, centre.SchoolId);
            Assert.Equal(name, centre.Name);
            Assert.Equal("07", centre.Code);
            var rooms = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(centre.Id.Value).OrderBy(r => r.Code).ToList();
            Assert.Equal(new[] { "071", "072" }, rooms.Select(r => r.Code));
            Assert.Equal(new[] { 30, 25 }, rooms.Select(r => r.ComputersForExamingCount.Value));
            Assert.Equal(new[] { "张三", "李四" }, rooms.Select(r => r.AdminName));
            Assert.Equal("b@x.example", rooms[1].Email);
            Assert.Equal(new[] { 25, 30 }, new ClassRoomBLL().Retrieve(new Filter_ClassRoom { SchoolID = school.Id }).Select(r => r.ComputerCount.Value).OrderBy(c => c));
        }

        [Fact]
        public void H5_ReimportingACentreCodeIsRefused()
        {
            int exam = NewExam(NewUser());
            string file = Xlsx(new object[] { "考点名称", "考点编号" }, new object[] { "二中", "01", "", "", "", "", 10 });
            new ExamRoomBLL().ImportExamCentersAndRooms(exam, Dongcheng, NewOrg(), file);
            Assert.Equal("考点编码01已被使用", Assert.Throws<PropertyException>(() => new ExamRoomBLL().ImportExamCentersAndRooms(exam, Dongcheng, NewOrg(), file)).Message);
            Assert.Single(new ExamRoomBLL().RetrieveExamRoomsByExamId(exam));
        }

        #endregion

        #region H6 bind schools to centres

        [Fact]
        public void H6_SchoolsBoundToACentreWithTheirCounts()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int a = NewSchool(10, 10), b = NewSchool();
            AddStudents(exam, a, 3);
            AddStudents(exam, b, 2);
            var bll = Bll(user);
            // Before the exam has a centre every examinee is unbound.
            Assert.Equal(5, bll.RetrieveSchoolUnBindStudentsCount(exam));
            int centre = NewCenter(exam, a);
            Assert.Equal(5, bll.RetrieveSchoolUnBindStudentsCount(exam));

            Assert.Equal(Enum_Result.success, bll.AddExamCenterBind(exam, Bind(centre, (a, 3), (b, 2))));

            Assert.Equal(0, bll.RetrieveSchoolUnBindStudentsCount(exam));
            Assert.Equal(5, bll.RetrieveSchoolBindedStudentsCount(exam));
            Assert.Equal(5, bll.RetrieveExamCenterBindedStudentsCount(centre));
            Assert.Equal(Enum_ExamState.NotCreatedYet, ExamRow(exam).ExamState);
            var big = bll.GetExamCenters(exam).Single();
            Assert.Equal(5, big.TotalStudents);
            Assert.Equal(2, big.ExamRooms.Count);
            Assert.Equal(new ComGroupBLL().Retrieve(b).Name, big.ExamSchools.Single(x => x.SchoolID == b).SchoolName);
            DataList<ExSchool> listed;
            Assert.Equal(Enum_Result.Success, bll.RetrieveExamCenters(exam, 10, 1, out listed));
            Assert.Equal(new[] { centre, 5, 2, 2 }, new[] { listed.data.rows.Single().id, listed.data.rows[0].studentsAttachCount, listed.data.rows[0].compayAttachCount, listed.data.rows[0].rooms });

            // Rebinding replaces the centre's schools.
            bll.UpdateExamCenterBind(exam, Bind(centre, (b, 2)));
            DataList<ExBindInfo> info;
            Assert.Equal(Enum_Result.Success, bll.RetrieveSchoolBindInfo(exam, out info));
            Assert.Equal(3, info.data.rows.Single(x => x.schoolId == a).count);
            Assert.Equal(0, info.data.rows.Single(x => x.schoolId == b).count);
        }

        [Fact]
        public void H6_AutoBindTiesEachCentreToItsOwnSchoolOnly()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int a = NewSchool(10), b = NewSchool(10), c = NewSchool();
            AddStudents(exam, a, 2);
            AddStudents(exam, c, 1);
            int ca = NewCenter(exam, a), cb = NewCenter(exam, b);
            var bll = Bll(user);
            bll.AddExamCenterBind(exam, Bind(cb, (c, 1)));

            Assert.Equal(Enum_Result.Success, bll.AutoBind(exam));

            var centres = bll.GetExamCenters(exam);
            Assert.Equal(new[] { a }, centres.Single(x => x.ID == ca).ExamSchools.Select(x => x.SchoolID));
            // A centre whose school has no examinees loses its earlier binding.
            Assert.Empty(centres.Single(x => x.ID == cb).ExamSchools);
            Assert.Equal(1, bll.RetrieveSchoolUnBindStudentsCount(exam, c));
            // No centres at all: nothing is bound and nothing counts as unbound.
            Assert.Equal(0, bll.RetrieveSchoolUnBindStudentsCount(NewExam(user)));
        }

        [Fact]
        public void H6_CentresOfAnAreaAndOfOneCentre()
        {
            int user = NewUser();
            int exam = NewExam(user);
            int a = NewSchool(10), b = NewSchool(10);
            int ca = NewCenter(exam, a), cb = NewCenter(exam, b);
            var bll = Bll(user);
            Assert.Equal(new[] { cb }, bll.GetExamCenters(exam, null, cb).Select(x => x.ID));
            // Exam centres of an area are the groups flagged as exam centres; plain schools are not.
            Assert.Empty(bll.GetExamCenters(exam, Dongcheng));
            DataList<ExSchool> listed;
            Assert.Equal(Enum_Result.Failure, bll.RetrieveExamCenters(exam, 10, 1, out listed, Dongcheng));
            Assert.Equal(2, bll.GetExamCenters(exam).Count);
        }

        #endregion

        #region H7 auto-arrange

        /// <summary>Every examinee has a seat: a session of the exam in a room of the centre, no room over its computers.</summary>
        static List<ExamSession> CheckSeats(int exam, int centre, List<int> students)
        {
            var rooms = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(centre).ToDictionary(r => r.Id.Value);
            DataList<ExamSession> sessions;
            new ExamBLL().RetrieveExamSessionsByExamID(exam, out sessions);
            var byId = sessions.data.rows.ToDictionary(s => s.Id.Value);
            var rows = new ExamStudentBLL().RetrieveStudentsByExamID(exam);
            Assert.Equal(students.OrderBy(i => i), rows.Select(r => r.UserID.Value).OrderBy(i => i));
            foreach (var r in rows)
            {
                Assert.Equal(centre, r.ExamCenterID);
                Assert.Equal(byId[r.ExamSessionID.Value].ExamRoomId, r.ExamRoomID);
                Assert.True(rooms.ContainsKey(r.ExamRoomID.Value));
            }
            foreach (var g in rows.GroupBy(r => r.ExamSessionID.Value))
            {
                Assert.True(g.Count() <= rooms[byId[g.Key].ExamRoomId.Value].ComputersForExamingCount);
                Assert.Equal(g.Count(), byId[g.Key].StudentCount);
            }
            var sheets = new AnswerSheetDAL().FindBy(new Filter_AnswerSheet { ExamID = exam }.ConvertToQuery());
            Assert.Equal(students.OrderBy(i => i), sheets.Select(s => s.UserID.Value).OrderBy(i => i));
            Assert.All(sheets, s => Assert.Equal(rows.Single(r => r.UserID == s.UserID).ExamSessionID, s.ExamSessionID));
            Assert.Equal(Enum_ExamState.Arranged, ExamRow(exam).ExamState);
            Assert.Equal(students.Count, ExamRow(exam).StudentCount);
            return sessions.data.rows;
        }

        [Fact]
        public void H7_RandomArrangementSeatsEveryExamineeRoomByRoom()
        {
            int user = NewUser();
            var x = Arranged(user);
            var sessions = CheckSeats(x.exam, x.centre, x.students);
            // 7 examinees in rooms of 3 and 2: two sessions in the first slot, one in the second.
            Assert.Equal(new[] { 3, 2, 2 }, sessions.OrderBy(s => s.StartTime).ThenBy(s => s.Id).Select(s => s.StudentCount.Value));
            Assert.Equal(2, sessions.Select(s => s.StartTime).Distinct().Count());
            Assert.Equal(3, ExamRow(x.exam).ExamSessionCount);
            Assert.Equal(new[] { 3, 2, 1 }, new[] { Enum_AdminType.Invignlator, Enum_AdminType.ExamRoomAdmin, Enum_AdminType.ExamCenterAdmin }.Select(t => new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, t).Count));
        }

        [Theory]
        [InlineData(Enum_ArrangeMentMode.按班级编排)]
        [InlineData(Enum_ArrangeMentMode.大考场编排)]
        public void H7_ClassAndLargeRoomModesSeatEveryExaminee(Enum_ArrangeMentMode mode)
        {
            int user = NewUser();
            var x = Arranged(user, mode, new[] { 4, 4 }, 4, 3);
            var sessions = CheckSeats(x.exam, x.centre, x.students);
            // One class: split over both rooms in one slot.
            Assert.Equal(2, sessions.Count);
            Assert.Single(sessions.Select(s => s.StartTime).Distinct());
        }

        [Fact]
        public void H7_ClassModeLeavesNoRoomWithANegativeCount()
        {
            int user = NewUser();
            // Two examinees over four rooms of one: the rounded-up shares use up the class before the last room.
            var x = Arranged(user, Enum_ArrangeMentMode.按班级编排, new[] { 1, 1, 1, 1 }, 1, 1);
            var sessions = CheckSeats(x.exam, x.centre, x.students);
            Assert.Equal(new[] { 0, 0, 1, 1 }, sessions.Select(s => s.StudentCount.Value).OrderBy(n => n));
        }

        [Fact]
        public void H7_ArrangingAgainReplacesTheEarlierArrangement()
        {
            int user = NewUser();
            var x = Arranged(user);
            Bll(user).SetState(x.exam, Enum_ExamState.创建中);
            Wait(Bll(user).AutoArrangeStudents(x.exam));
            CheckSeats(x.exam, x.centre, x.students);
            Assert.Equal(3, new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, Enum_AdminType.Invignlator).Count);
        }

        [Fact]
        public void H7_ArrangementIsRefusedUntilTheExamIsReady()
        {
            int user = NewUser();
            var bll = Bll(user);
            var x = Ready(user, Enum_ArrangeMentMode.自由编排, new[] { 3, 2 }, 4, 3);
            string Refusal(int exam) => Assert.Throws<PropertyException>(() => bll.AutoArrangeStudents(exam)).Message;

            Assert.Equal("只有创建中的考试才能进行考试编排", Refusal(NewExam(user)));
            int noCentre = NewExam(user);
            AddStudents(noCentre, NewSchool(), 1);
            bll.SetState(noCentre, Enum_ExamState.创建中);
            Assert.Equal("当前考试未添加考点", Refusal(noCentre));
            // One session time too few.
            var first = new SessionTimeBLL().RetrieveSessionTimesByExamID(x.exam).OrderBy(t => t.StartTime).Last();
            bll.RemoveSessionTime(first.Id.Value);
            bll.SetState(x.exam, Enum_ExamState.创建中);
            Assert.Equal("当前考试场次时间至少需要2场，目前只配置了1场", Refusal(x.exam));
            int more = NewSchool();
            AddStudents(x.exam, more, 1);
            bll.CreateBigExam_SessionTime(first, true);
            bll.SetState(x.exam, Enum_ExamState.创建中);
            Assert.Equal("还有未绑定的学生，请绑定后再试", Refusal(x.exam));
        }

        [Fact]
        public void H7_LargeRoomModeFillsNoRoomPastItsComputersWhateverTheClasses()
        {
            int user = NewUser();
            var x = Ready(user, Enum_ArrangeMentMode.大考场编排, new[] { 2, 2 }, 3, 1);
            // Each examinee in a class of its own: every class's share rounds up to one seat in the first room.
            int grade, cls;
            new GradeBLL(0).IsExisted("高三", 1, out grade);
            foreach (var r in new ExamStudentBLL().RetrieveStudentsByExamID(x.exam))
            {
                new CClassBLL().Create(new Classe { ClassName = "统考班" + U(), GradeID = grade }, out cls);
                new ExamStudentDAL().Save(new ExamStudent { Id = r.Id, ClassID = cls });
            }
            Wait(Bll(user).AutoArrangeStudents(x.exam));
            CheckSeats(x.exam, x.centre, x.students);
        }

        [Theory]
        [InlineData(Enum_ArrangeMentMode.按班级编排)]
        [InlineData(Enum_ArrangeMentMode.大考场编排)]
        public void H7_AClassLargerThanTheCentreFailsAndLeavesNothingArranged(Enum_ArrangeMentMode mode)
        {
            int user = NewUser();
            var x = Ready(user, mode, new[] { 2, 2 }, 4, 1);
            var result = Bll(user).AutoArrangeStudents(x.exam);
            for (int i = 0; i < 600 && !result.IsCompleted; i++)
                Thread.Sleep(100);
            Assert.Contains("机位数不够，至少需要5个机位", result.Errors.Single());
            Assert.Equal(Enum_ExamState.NotCreatedYet, ExamRow(x.exam).ExamState);
            Assert.Empty(new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, Enum_AdminType.ExamRoomAdmin));
            Assert.All(new ExamStudentBLL().RetrieveStudentsByExamID(x.exam), r => Assert.Null(r.ExamSessionID));
        }

        #endregion

        #region H8 publish and test cards

        /// <summary>Serves a small test-card page at CurrentUrl (127.0.0.1:8089) and records the queries asked.</summary>
        internal sealed class CardPage : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Queries = new List<string>();

            public CardPage()
            {
                listener.Prefixes.Add(ConfigurationManager.AppSettings["CurrentUrl"] + "/");
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            var ctx = listener.GetContext();
                            lock (Queries) Queries.Add(Uri.UnescapeDataString(ctx.Request.Url.Query));
                            var body = Encoding.UTF8.GetBytes("<html><body><h1>准考证</h1></body></html>");
                            ctx.Response.ContentType = "text/html; charset=utf-8";
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Close();
        }

        static string CardDir(int exam) => Path.Combine(GlobleVariable.RootPath, "testcards", exam.ToString());

        [Fact]
        public void H8_PublishBuildsATestCardPerExaminee()
        {
            int user = NewUser();
            var x = Arranged(user, n1: 2, n2: 1);
            using (var page = new CardPage())
            {
                Assert.Equal(Enum_Result.Success, Bll(user).PublishExam(x.exam));
                var nums = new ExamStudentBLL().RetrieveStudentsByExamID(x.exam).Select(r => r.StudentNum).ToList();
                for (int i = 0; i < 1200 && !nums.All(n => File.Exists(Path.Combine(CardDir(x.exam), n + ".pdf"))); i++)
                    Thread.Sleep(100);
                Assert.All(nums, n => Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(CardDir(x.exam), n + ".pdf")).Substring(0, 4)));
                Assert.Equal(Enum_ExamState.Published, ExamRow(x.exam).ExamState);
                Assert.Equal(nums.Select(n => 2), new AnswerSheetDAL().FindBy(new Filter_AnswerSheet { ExamID = x.exam }.ConvertToQuery()).Select(a => new AnswerSheetDetailDAL().Count(new Filter_AnswerSheetDetail { AnswerSheetId = a.Id }.ConvertToQuery())));
                var one = new ExamStudentBLL().RetrieveStudentsByExamID(x.exam).First();
                string q;
                lock (page.Queries) q = page.Queries.Single(s => s.Contains("testcardNumber=" + one.TestCardNum));
                Assert.Contains("&sex=女&", q);
                Assert.Contains("&note=带身份证<br />提前入场", q);
                Assert.Contains("&company=" + new ComGroupBLL().Retrieve(one.SchoolID.Value).Name + "&", q);
            }
        }

        [Fact]
        public void H8_PublishingNeedsAnArrangedExam()
        {
            int user = NewUser();
            int exam = NewExam(user);
            Assert.Equal("发布考试前必须先完成考生编排", Assert.Throws<ApplicationException>(() => Bll(user).PublishExam(exam)).Message);
            Enum_ExamState state;
            Bll(user).ChangeExamState(exam, out state);
            Assert.Equal(Enum_ExamState.准备中, state);
        }

        #endregion

        #region H9 packages and the centre console

        [Fact]
        public void H9_PackagesPerCentreAndRoomAndTheRoomAdminsConsole()
        {
            int user = NewUser();
            var x = Arranged(user);
            var bll = Bll(user);
            int school = new ExamCenterBLL().RetrieveExamCenterByID(x.centre).SchoolId.Value;

            DataList<ExamPackageList> perCentre, perRoom;
            // The package screens are the centre version's: only it reads the sessions of a centre or room.
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try
            {
                DataList<ExamPackageList> secondPage;
                Assert.Equal(Enum_Result.success, bll.RetrieveExamPackInfoWithExamCenters(x.exam, 1, 2, out secondPage));
                Assert.Empty(secondPage.data.rows);
                Assert.Equal(1, secondPage.count);
                Assert.Equal(Enum_Result.success, bll.RetrieveExamPackInfoWithExamCenters(x.exam, 10, 1, out perCentre));
                Assert.Equal(Enum_Result.success, bll.RetrieveExamPackInfoWithRooms(x.exam, 10, 1, out perRoom, TempDir(), null, school));
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
            Assert.Equal(new[] { 3 }, perCentre.data.rows.Select(p => p.sessionsCount));
            Assert.Equal("东城区", perCentre.data.rows[0].district);
            Assert.Equal(new[] { "机房1", "机房2" }, perRoom.data.rows.Select(p => p.roomName).OrderBy(n => n));
            Assert.Equal(new[] { 1, 2 }, perRoom.data.rows.Select(p => p.sessionsCount).OrderBy(n => n));
            Assert.True(File.Exists(Path.Combine(GlobleVariable.TempPath, perRoom.data.rows[0].QRCode)));
            Assert.Equal(2, perRoom.count);

            var roomAdmin = new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, Enum_AdminType.ExamRoomAdmin).First();
            SchoolviewExamcenter console;
            Assert.Equal(Enum_Result.noRecord, bll.RetrieveExamCenterInfoByUserID(x.exam, user, out console));
            bll.RetrieveExamCenterInfoByUserID(x.exam, roomAdmin.UserID.Value, out console);
            Assert.Equal(new ExamCenterBLL().RetrieveExamCenterByID(x.centre).Name, console.examCenterName);
            Assert.False(console.isAdmin);

            // Once published the exam is listed to its room admin (a school visiting the centre).
            bll.SetState(x.exam, Enum_ExamState.Published);
            DataList<Exams> visible = null;
            StartFixture.Visiting(() => Assert.Equal(Enum_Result.success, Bll(roomAdmin.UserID.Value).RetrieveUserVisibleExamInfo(roomAdmin.UserID.Value, 10, 1, out visible)));
            Assert.Equal(new[] { x.exam }, visible.data.rows.Select(e => e.Id.Value));
        }

        [Fact]
        public void H9_OpeningAtTheCentreNeedsALockedExam()
        {
            int user = NewUser();
            var x = Arranged(user, n1: 2, n2: 1);
            var bll = Bll(user);
            Assert.Equal("考试未被锁定", Assert.Throws<ApplicationException>(() => bll.OpenBigExam(x.exam, "pw")).Message);
            bll.SetState(x.exam, Enum_ExamState.正在编排);
            // the packages carry the key their export gave them (I1); the opening is logged with it
            string key;
            BELDARIO.Exam.BLL.Security.RSA.GenerateKey(out _, out key);
            new PackageDAL().Save(new Package { RemotePubKey = key }, new Filter_Package { ExamID = x.exam }.ConvertToQuery());
            bll.OpenBigExam(x.exam, "pw");
            Assert.Equal(Enum_ExamState.未开始, ExamRow(x.exam).ExamState);
            Assert.Equal("pw", ExamRow(x.exam).ExamPassword);
            Assert.All(new PackageDAL().FindBy(new Filter_Package { ExamID = x.exam }.ConvertToQuery()), p => Assert.Equal(MachineCode.GetMachineCode(), p.ExamPackageHashCode));
        }

        #endregion
    }
}
