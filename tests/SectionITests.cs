using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using DataAdapter;
using Xunit;
using BigCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigSchool = BELDARIO.Exam.Model.BizModel.BigExam.ExamSchool;

namespace Tests
{
    /// <summary>
    /// Section I: exam packages — a room's package made at the province, loaded at the centre, the
    /// result package made there and imported back; housekeeping, transfer control and opening a room.
    /// </summary>
    [Collection("started")]
    public class SectionITests
    {
        static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "section-i-" + U());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void Until(Func<bool> done, string what)
        {
            bool ok = done();
            for (int i = 0; i < 150 && !ok; i++)
            {
                Thread.Sleep(100);
                ok = done();
            }
            Assert.True(ok, what);
        }

        static int NewUser()
        {
            int id;
            new TeacherUserBLL().Create(new TeacherUser { UserName = "i" + U(), RealName = "考务", Type = Enum_UserType.Teacher, Password = "x", PersonNumber = "P" + U() }, out id);
            return id;
        }

        /// <summary>A big exam of one centre with one room, its examinees arranged into one session and published on request.</summary>
        class Setup
        {
            public int User, Exam, Room, RoomAdmin;
            public List<int> Students = new List<int>();
        }

        /// <summary>
        /// A big exam (large-room mode, from <paramref name="start"/> for two hours, package windows open now) with one centre of
        /// one room; with examinees it is arranged, and published when asked.
        /// </summary>
        static Setup Make(DateTime start, int students = 0, bool publish = false)
        {
            var p = new Setup { User = NewUser() };
            string tag = U();
            int scheme = 0;
            if (students > 0)
            {
                var types = new ProblemTypeBLL();
                lock (typeof(ProblemTypeBLL))
                    if (types.RetrieveById(0) == null)
                        types.AddProblemType(new ProblemType { Id = 0, Name = "单选题", InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective }, false);
                int kp;
                new KPBLL().Create(new KP { KPName = "知识点" + tag, KPCode = tag, ParentKPID = 0 }, out kp);
                for (int i = 0; i < 2; i++)
                    new ProblemBLL(p.User).Create(new Problem { ProbTypeID = 0, KPIDs = kp.ToString(), ProContentText = "1+" + i + "=? A." + (1 + i) + " B.0 (" + tag + ")", Answer = "A", FiledCount = 1, Difficulty = 0.5, Score = 50 }, Enum_State.Audited);
                new PaperParamBLL(p.User).Create(new PaperParam<PaperParam_Quick>
                {
                    Name = "方案" + tag, ParamType = Enum_PaperParamType.Quick, PaperScore = 100,
                    PaperParamConfigObj = new PaperParam_Quick { KPs = new List<int> { kp }, DifficultyProportion = new DifficultyProportion { General = 100 }, ProblemTypeAndValue = new List<ProblemTypeAndValue> { new ProblemTypeAndValue { ProblemTypeID = 0, ProblemsCount = 2, Value = 50 } } }
                }, out scheme);
            }
            var bll = new ExamBLL(p.User);
            p.Exam = bll.CreateBasicInfo(new Exams
            {
                ExamName = "统考" + tag, PaperType = Enum_PaperType.随机卷, PaperSolution = scheme, ArrangeMentMode = Enum_ArrangeMentMode.大考场编排,
                ExamTime = 60, ExamStartTime = start, ExamEndTime = start.AddHours(2), MinTime = 0, LatestEnterTime = 60
            }, false);
            bll.SetPackageDownloadTime(p.Exam, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
            bll.SetPackageUploadTime(p.Exam, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
            int org, centre, grade, cls;
            new ComGroupBLL().Create(new ComGroup<ComOrganization> { Name = "教育局" + tag, Code = "O" + tag, AreaCode = "110101", GovernAreaCode = "110100", Group_Flag = Enum_GroupFlags.Organization, Detail = new ComOrganization { ShortName = "局" } }, out org);
            int school = new SchoolBLL().CreateSchool("110101", "S" + tag, "学校" + tag, org);
            new ClassRoomBLL().Create(new ClassRoom { SchoolID = school, RoomName = "机房", Location = "楼", ComputerCount = 30 });
            new ExamCenterBLL().CreateExamCenter(new ExamCenter { ExamId = p.Exam, SchoolId = school, Code = "C" + tag }, out centre);
            p.Room = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(centre).Single().Id.Value;
            if (students == 0)
                return p;

            new GradeBLL(0).Create(new Grade { GradeName = "高三", SchoolID = school }, out grade);
            new CClassBLL().Create(new Classe { ClassName = "班" + tag, GradeID = grade, SchoolID = school }, out cls);
            var rows = new List<ExamStudent>();
            for (int i = 0; i < students; i++)
            {
                int user;
                string num = "N" + U();
                new StudentUserBLL().Create(new StudentUser { RealName = "考生" + i, PersonNumber = num, UserName = "s" + U(), Password = "1" }, out user);
                rows.Add(new ExamStudent { ExamID = p.Exam, UserID = user, SchoolID = school, ClassID = cls, RealName = "考生" + i, StudentNum = num, TestCardNum = "T" + U(), ExamPassWord = U() });
            }
            new ExamStudentBLL().CreateByForce(rows);
            p.Students = rows.Select(r => r.UserID.Value).ToList();
            bll.AddExamCenterBind(p.Exam, new BigCenter { ID = centre, ExamSchools = new List<BigSchool> { new BigSchool { SchoolID = school, StudentsCount = students } } });
            var arranging = bll.AutoArrangeStudents(p.Exam);
            Until(() => arranging.IsCompleted, "arranged");
            Assert.Null(arranging.Errors);
            p.RoomAdmin = Row(p.Exam, p.Room).UserID.Value;
            if (publish)
            {
                bll.PublishExam(p.Exam);
                Until(() => new ExamBLL().RetrieveExamById(p.Exam).ExamState == Enum_ExamState.Published, "published");
            }
            return p;
        }

        /// <summary>Exports the room's package once no other export runs (one runs at a time in the process) and waits for it.</summary>
        static Package Export(string dir, Setup p)
        {
            Until(() =>
            {
                try { new PackageMgr(dir).ExportExamPackage(p.Exam, new List<int> { p.Room }, 1); return true; }
                catch (RepeatedCallException) { Thread.Sleep(400); return false; }
            }, "export started");
            Until(() => Row(p.Exam, p.Room).GenerateState == Enum_DataPackageState.Generated, "package made");
            return Row(p.Exam, p.Room);
        }

        /// <summary>Leaves the centre database as its schema made it (school mode) and goes back to the local one in the given mode.</summary>
        static void BackToLocal(SystemInfo.SchoolExamMode mode)
        {
            SystemBiz.SetUsingDB(false, false);
            SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.SchoolMode;
            SystemBiz.SetUsingDB(true);
            SystemInfo.SchoolMode = mode;
        }

        static Package Row(int exam, int? room = null) => new PackageBLL().RetrievePackageByExamIdAndExamRoomID(exam, room);

        [Fact]
        public void I1_I4_PackageRoundTrip()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 2, true);
            string dir = TempDir();
            var packages = new PackageBLL();
            var made = Export(dir, p);
            string file, hash;
            Assert.Equal("ok", packages.CheckUserCanDownLoadPackage(p.Exam, p.Room, p.RoomAdmin, dir, out file, out hash));
            Assert.Equal(made.ExamPackageHashCode, hash);
            Assert.Equal(hash, packages.RetrieveHashCode(file, true));

            var mode = SystemInfo.SchoolMode;
            string resultFile, resultHash;
            try
            {
                // At the centre: load the package, sit, hand in, make the result package.
                new PackageMgr(dir).ImportExamPackage(p.Exam, file + ".beldario", hash);
                Assert.Equal(ConfigurationManager.ConnectionStrings["CenterModeDB"].ConnectionString, ConnectionClass.ConnectionString);
                Assert.Equal(SystemInfo.SchoolExamMode.CenterTestMode, SystemInfo.SchoolMode);
                new CenterExamLogBLL(p.RoomAdmin).WriteExamLog(p.Exam, Enum_CenterExamLogType.开启考试, "开启考试");
                int session = new ExamSessionBLL().RetrieveExamSessionsByExamId(p.Exam).Single().Id.Value;
                foreach (int student in p.Students)
                {
                    Assert.Equal(Enum_Result.Success, new ExamSessionBLL(student).StudentEnterExamSession(session, "10.0.0.1"));
                    var sheets = new AnswerSheetBLL(student);
                    var sheet = sheets.RetrieveByExamSessionId(session);
                    sheets.Submit(sheet.Id.Value, 1, new[] { "A" });
                    sheets.Submit(sheet.Id.Value, 2, new[] { "B" });
                    sheets.HandIn(sheet.Id.Value);
                }
                new ExamSessionBLL().ExamTimeDelay(session, -200);
                new PackageMgr(dir).ExportExamResultPakcageFile(p.Exam);
                Until(() => packages.RetrievePackageByExamIdAndExamRoomID(p.Exam).GenerateState == Enum_DataPackageState.Generated, "result package made");
                resultHash = packages.RetrievePackageByExamIdAndExamRoomID(p.Exam).ExamResultPackageHashCode;
                resultFile = Path.Combine(dir, p.Exam.ToString(), p.Exam + "_result.beldario");
                Assert.True(File.Exists(resultFile));
            }
            finally
            {
                BackToLocal(mode);
            }
            // Back at the province: upload the result package and import it.
            string name;
            long size;
            Assert.Equal("ok", packages.CheckUserCanUpLoadPackage(p.Exam, p.Room, p.RoomAdmin, resultHash, dir, out name, out size));
            File.Copy(resultFile, Path.Combine(dir, p.Exam.ToString(), name + ".beldario"));
            Assert.True(new PackageMgr(dir).ImportExamResultPackage(Path.Combine(dir, p.Exam.ToString(), name + ".beldario"), made.Id.Value));

            foreach (int student in p.Students)
            {
                var sheet = new AnswerSheetBLL().RetrieveByExamIdAndUserId(p.Exam, student);
                DataList<AnswerSheetDetail> details;
                new AnswerSheetBLL(student).RetrieveCurrentStudentPaperProblems(sheet.Id.Value, out details);
                Assert.Equal(new[] { "A", "B" }, details.data.rows.OrderBy(d => d.InnerIndex).Select(d => d.StudentObjectAnswer));
                Assert.Equal(Enum_ExamState.ExamOver, sheet.ExamState);
                Assert.True(sheet.IsManulSubmit);
            }
            Assert.Equal(p.Students.Count, new ExamSessionBLL().RetrieveExamSessionsByExamId(p.Exam).Single().ActualStudentCount);
            Assert.Equal(Enum_DataPackageState.Imported, Row(p.Exam, p.Room).ImportState);
            Assert.Contains(new CenterExamLogDAL().FindBy(new Filter_CenterExamLog { ExamRoomId = p.Room }.ConvertToQuery()), l => l.OperationInfo == "开启考试");
        }

        [Fact]
        public void I1_I3_I4_RefusedBeforePublishingOrBeforeTheSessionsEnd()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 1);
            var mgr = new PackageMgr(TempDir());
            // A refused export leaves no export running: the next call is refused for the same reason.
            Exception refused = null;
            Until(() => !((refused = Record.Exception(() => mgr.ExportExamPackage(p.Exam, new List<int> { p.Room }, 1))) is RepeatedCallException), "no other export");
            Assert.Equal("考试必须先发布才能生成考务数据包", refused.Message);
            Assert.Equal(refused.Message, Record.Exception(() => mgr.ExportExamPackage(p.Exam, new List<int> { p.Room }, 1)).Message);
            Assert.Throws<ApplicationException>(() => mgr.ImportExamResultPackage(p.Exam, p.Room));
            Assert.StartsWith("不能导出！所有考试结束5分后", Assert.Throws<ApplicationException>(() => mgr.ExportExamResultPakcageFile(p.Exam)).Message);
            Assert.Equal(0, PackageMgr.GetGenerateProgress(p.Exam));
        }

        [Fact]
        public void I1_APackageHoldsTheRoomsSessionsProblemsWithoutAnswersAndTheKeys()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 2, true);
            byte[] iv;
            string password, priKey, pubKey;
            var package = new PackageMgr(TempDir()).GetExamPackage(p.Exam, p.Room, out iv, out password, out priKey, out pubKey);

            Assert.Equal(BELDARIO.Exam.BLL.Security.MD5.Encrypt(password), package.ExamInfo.Exam.ExamPassword);
            Assert.Equal(Enum_ExamState.Began, package.ExamInfo.Exam.ExamState);
            var sheets = package.ExamInfo.ExamSessions.Single().AnswerSheetInfos;
            Assert.Equal(p.Students.OrderBy(x => x), sheets.Select(a => a.AnswerSheet.UserID.Value).OrderBy(x => x));
            Assert.Equal(sheets.SelectMany(a => a.AnswerSheetDetail).Select(d => d.ProbID).Distinct().OrderBy(x => x), package.ProblemsInfo.Select(x => x.Id).OrderBy(x => x));
            Assert.All(package.ProblemsInfo, x => Assert.Null(x.Answer));
            Assert.Equal(p.Room, package.Package.ExamRoomID);
            Assert.Equal(pubKey, package.Package.RemotePubKey);
            Assert.Equal(p.RoomAdmin, package.Admins.Single(a => a.AdminType == Enum_AdminType.ExamRoomAdmin).UserID);
            Assert.All(package.TeachersInfo, t => Assert.Equal(32, t.Password.Length));
        }

        [Fact]
        public void I2_ReloadingTheSameRoomKeepsTheCentreLogAndAFailedLoadGoesBackToTheLocalDatabase()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 1, true);
            string dir = TempDir();
            var made = Export(dir, p);
            string local = ConnectionClass.ConnectionString;
            var mode = SystemInfo.SchoolMode;
            // A package that unpacks but does not load.
            byte[] broken = SevenZip.SevenZipCompressor.CompressBytes(new ExamPackage().Serialize());
            File.WriteAllBytes(Path.Combine(dir, p.Exam.ToString(), "broken.beldario"), broken);
            try
            {
                var mgr = new PackageMgr(dir);
                Assert.Equal("文件被损坏，请重新下载", Assert.Throws<ApplicationException>(() => mgr.ImportExamPackage(p.Exam, made.ExamPackageName + ".beldario", "x")).Message);
                Assert.Equal(local, ConnectionClass.ConnectionString);

                mgr.ImportExamPackage(p.Exam, made.ExamPackageName + ".beldario", made.ExamPackageHashCode);
                new CenterExamLogBLL(p.RoomAdmin).WriteExamLog(p.Exam, Enum_CenterExamLogType.开启考试, "开启考试");
                mgr.ImportExamPackage(p.Exam, made.ExamPackageName + ".beldario", made.ExamPackageHashCode);
                Assert.Single(new CenterExamLogBLL().RetrieveStudentCenterExamLog(p.Exam, p.RoomAdmin));
                Assert.Single(new ExamSessionBLL().RetrieveExamSessionsByExamId(p.Exam));

                Assert.ThrowsAny<Exception>(() => mgr.ImportExamPackage(p.Exam, "broken.beldario", BELDARIO.Exam.BLL.Security.MD5.Encrypt(broken)));
                Assert.Equal(local, ConnectionClass.ConnectionString);
                Assert.Equal(SystemInfo.SchoolExamMode.CenterVisitMode, SystemInfo.SchoolMode);
                Assert.Equal("true", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.IsDBUsingKey, false));
            }
            finally
            {
                BackToLocal(mode);
            }
        }

        [Fact]
        public void I3_I4_AResultPackageMadeForTheExamIsImportedForEachPendingRoomAndEndsTheExam()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 1, true);
            string dir = TempDir();
            var mgr = new PackageMgr(dir);
            new ExamSessionBLL().ExamTimeDelay(new ExamSessionBLL().RetrieveExamSessionsByExamId(p.Exam).Single().Id.Value, -200);
            mgr.ExportExamResultPakcageFile(p.Exam);
            Until(() => Row(p.Exam).GenerateState == Enum_DataPackageState.Generated, "result package made");
            var row = Row(p.Exam);
            Assert.Equal(p.Exam + "_result", row.ExamResultPackageName);
            Assert.Equal(BELDARIO.Exam.BLL.Security.MD5.EncryptFile(Path.Combine(dir, p.Exam.ToString(), row.ExamResultPackageName + ".beldario")), row.ExamResultPackageHashCode);

            // A package already marked imported is passed over.
            mgr.ImportExamResultPackage(p.Exam, p.Room);
            Thread.Sleep(1000);
            Assert.Equal(Enum_DataPackageState.Imported, Row(p.Exam).ImportState);
            mgr.SetState(row.Id.Value, Enum_DataPackageState.NotImport, false);
            mgr.ImportExamResultPackage(p.Exam, p.Room);
            Until(() => Row(p.Exam).ImportState == Enum_DataPackageState.Imported, "result imported");
            Until(() => new ExamBLL().RetrieveExamById(p.Exam).ExamEndTime < DateTime.Now.AddMinutes(1), "exam ended");
        }

        [Fact]
        public void I3_TheAnswersAreWrittenWhenTheFirstSheetHoldsNone()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 2, true);
            int first = new AnswerSheetDAL().FindBy(new Filter_AnswerSheet { ExamID = p.Exam }.ConvertToQuery()).Min(x => x.Id.Value);
            new AnswerSheetDetailDAL().Remove(new Filter_AnswerSheetDetail { AnswerSheetId = first }.ConvertToQuery());
            string dir = TempDir();
            var export = System.Threading.Tasks.Task.Run(() => new PackageMgr(dir).ExportExamResultBasicPackage(p.Exam, dir));
            Assert.True(export.Wait(TimeSpan.FromSeconds(60)), "export ended");
            Assert.Equal(2, Directory.GetFiles(dir, "*.detail").Length);
        }

        [Fact]
        public void I5_DeleteRemovesThePackageFileAndResetsItsState()
        {
            var p = Make(DateTime.Now);
            int exam = p.Exam, room = p.Room;
            string dir = TempDir(), name = "包" + U();
            int id = new PackageBLL().Create(new Package { ExamID = exam, ExamRoomID = room, ExamPackageName = name, GenerateState = Enum_DataPackageState.Generated });
            string file = Path.Combine(dir, exam.ToString(), name + ".beldario");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[] { 1 });

            Assert.Equal(Enum_Result.Success, new PackageMgr(dir).Delete(id));

            Assert.False(File.Exists(file));
            Assert.Equal("", Row(exam, room).ExamPackageName);
            Assert.Equal(Enum_DataPackageState.NoPackage, Row(exam, room).GenerateState);
        }

        [Fact]
        public void I5_StatesSetByRoomAndStuckTransfersRefreshed()
        {
            var one = Make(DateTime.Now);
            var two = Make(DateTime.Now);
            int e1 = one.Exam, r1 = one.Room, e2 = two.Exam, r2 = two.Room;
            var bll = new PackageBLL();
            int p1 = bll.Create(new Package { ExamID = e1, ExamRoomID = r1, UploadState = Enum_TransState.Uploading, DownloadState = Enum_TransState.Paused });
            int p2 = bll.Create(new Package { ExamID = e2, ExamRoomID = r2, UploadState = Enum_TransState.Import_Completed, DownloadState = Enum_TransState.TransferCompleted });
            var mgr = new PackageMgr(TempDir());
            mgr.SetState(new List<int> { r1, r2 }, Enum_DataPackageState.GeneratingUnEncrypt, true);
            mgr.SetState(p2, Enum_DataPackageState.Generated, true);
            mgr.SetState(p2, Enum_DataPackageState.Importing, false);

            mgr.RefreshFailedGenerateInfo();

            var a = Row(e1, r1);
            var b = Row(e2, r2);
            Assert.Equal(new object[] { Enum_DataPackageState.Error, Enum_TransState.BeginUpload, Enum_TransState.BeginDownload }, new object[] { a.GenerateState, a.UploadState, a.DownloadState });
            Assert.Equal(new object[] { Enum_DataPackageState.Generated, Enum_DataPackageState.Importing, Enum_TransState.Import_Completed, Enum_TransState.TransferCompleted }, new object[] { b.GenerateState, b.ImportState, b.UploadState, b.DownloadState });
        }

        [Fact]
        public void I6_OnlyTheRoomAdminTransfersAndOnlyInsideTheWindows()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 1);
            var bll = new PackageBLL();
            string dir = TempDir(), file, hash, name;
            long size;
            int other = NewUser();
            Assert.Equal("没有权限", bll.CheckUserCanDownLoadPackage(p.Exam, p.Room, other, dir, out file, out hash));
            Assert.Equal("没有权限", bll.CheckUserCanUpLoadPackage(p.Exam, p.Room, other, "h", dir, out name, out size));
            bll.MarkTransfer(p.Exam, p.Room, other, true, Enum_TransState.TransferCompleted);
            Assert.Null(Row(p.Exam, p.Room).DownLoadTime);
            // The room admin may ask, but no package file has been made yet.
            Assert.Equal("中心未能找到所请求下载的数据包，请稍候再试", bll.CheckUserCanDownLoadPackage(p.Exam, p.Room, p.RoomAdmin, dir, out file, out hash));
            Assert.Equal(Enum_TransState.Transfering, Row(p.Exam, p.Room).DownloadState);

            var exams = new ExamBLL(p.User);
            exams.SetPackageDownloadTime(p.Exam, DateTime.Now.AddHours(-2), DateTime.Now.AddHours(-1));
            exams.SetPackageUploadTime(p.Exam, DateTime.Now.AddHours(1), DateTime.Now.AddHours(2));
            Assert.Equal("当前不在允许下载的时间范围内", bll.CheckUserCanDownLoadPackage(p.Exam, p.Room, p.RoomAdmin, dir, out file, out hash));
            Assert.Equal("当前不在允许上传的时间范围内", bll.CheckUserCanUpLoadPackage(p.Exam, p.Room, p.RoomAdmin, "h", dir, out name, out size));
        }

        [Fact]
        public void I6_UploadResumesAKnownPartFileAndTheRegistryCountsTransfers()
        {
            var p = Make(DateTime.Now.AddMinutes(-10), 1);
            var bll = new PackageBLL();
            string dir = TempDir(), first, second;
            long size;
            Assert.Equal("ok", bll.CheckUserCanUpLoadPackage(p.Exam, p.Room, p.RoomAdmin, "h1", dir, out first, out size));
            Assert.Equal(32, first.Length);
            Assert.Equal(Enum_TransState.Uploading, Row(p.Exam, p.Room).UploadState);
            Directory.CreateDirectory(Path.Combine(dir, p.Exam.ToString()));
            File.WriteAllBytes(Path.Combine(dir, p.Exam.ToString(), first + ".beldario"), new byte[3]);
            Assert.Equal("ok", bll.CheckUserCanUpLoadPackage(p.Exam, p.Room, p.RoomAdmin, "h1", dir, out second, out size));
            Assert.Equal(new object[] { first, 3L }, new object[] { second, size });
            // Another package (a new hash) starts again under a new name.
            bll.CheckUserCanUpLoadPackage(p.Exam, p.Room, p.RoomAdmin, "h2", dir, out second, out size);
            Assert.NotEqual(first, second);
            Assert.Equal(0, size);
            Assert.Equal("h2", bll.RetrieveHashCode(second, false));
            Assert.Equal("", bll.RetrieveHashCode(first, false));

            bll.MarkTransfer(p.Exam, p.Room, p.RoomAdmin, true, Enum_TransState.TransferCompleted);
            bll.MarkTransfer(p.Exam, p.Room, p.RoomAdmin, false, Enum_TransState.Import_Completed);
            var row = Row(p.Exam, p.Room);
            Assert.NotNull(row.DownLoadTime);
            Assert.NotNull(row.UpLoadTime);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { bll.RetrieveGeneratedCount(p.Exam), bll.RetrieveDownloadedCount(p.Exam), bll.RetrieveUploadedCount(p.Exam) });
            new PackageMgr(dir).SetState(row.Id.Value, Enum_DataPackageState.Generated, true);
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { bll.RetrieveGeneratedCount(p.Exam), bll.RetrieveDownloadedCount(p.Exam), bll.RetrieveUploadedCount(p.Exam), bll.RetrieveImportedCount(p.Exam) });
            Assert.Equal(Enum_TransState.Import_Completed, bll.CheckUploadResultPackage(p.Exam));
            // A generated result package counts only while its file is there.
            Assert.Equal(Enum_DataPackageState.NotImport, bll.CheckResultPackage(p.Exam, dir));
            File.WriteAllBytes(Path.Combine(dir, p.Exam.ToString(), second + ".beldario"), new byte[1]);
            Assert.Equal(Enum_DataPackageState.Generated, bll.CheckResultPackage(p.Exam, dir));
        }

        [Fact]
        public void I7_ARoomOpensOnceAndReopensOnTheSameMachineUnlessChanged()
        {
            var p = Make(DateTime.Now.AddMinutes(20));
            int user = p.User, exam = p.Exam, room = p.Room;
            new PackageBLL().Create(new Package { ExamID = exam, ExamRoomID = room, UserID = user });
            var bll = new PackageBLL();

            bll.CheckCanOpenExam(room, user, "M1");
            Assert.True(bll.EnsureOpenExam(room, user, "M1"));

            Assert.True(Row(exam, room).IsOpen);
            Assert.Contains("不能重复开启", Assert.Throws<ApplicationException>(() => bll.CheckCanOpenExam(room, user, "M1")).Message);
            var mgr = new PackageMgr(TempDir());
            mgr.ReopenExamRoom(room, false);
            Assert.Contains("不能更换服务器", Assert.Throws<ApplicationException>(() => bll.CheckCanOpenExam(room, user, "M2")).Message);
            bll.CheckCanOpenExam(room, user, "M1");
            mgr.ReopenExamRoom(room, true);
            bll.CheckCanOpenExam(room, user, "M2");
        }

        [Fact]
        public void I7_OpeningIsRefusedForAnotherUserAndEarlierThanHalfAnHourBeforeTheStart()
        {
            var p = Make(DateTime.Now.AddMinutes(40));
            int user = p.User, exam = p.Exam, room = p.Room;
            new PackageBLL().Create(new Package { ExamID = exam, ExamRoomID = room, UserID = user });
            var bll = new PackageBLL();
            Assert.Contains("未找到", Assert.Throws<ApplicationException>(() => bll.CheckCanOpenExam(room, NewUser(), "M1")).Message);
            Assert.Contains("半小时", Assert.Throws<ApplicationException>(() => bll.CheckCanOpenExam(room, user, "M1")).Message);
        }
    }
}
