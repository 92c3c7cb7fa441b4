using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using static Tests.SectionHTests;

namespace Tests
{
    /// <summary>
    /// Section H, second part: attendance lists, exam-affairs bundles and mail, and the
    /// registration chain from the unit's submission over the office to the exam.
    /// </summary>
    [Collection("started")]
    public class SectionH2Tests
    {
        /// <summary>The rows of the first sheet of an .xls file, each as its cells' text.</summary>
        static List<string[]> Rows(string xls)
        {
            using (var fs = File.OpenRead(xls))
            {
                var sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                var rows = new List<string[]>();
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    var row = sheet.GetRow(r);
                    rows.Add(row == null ? new string[0] : Enumerable.Range(0, Math.Max((int)row.LastCellNum, 0)).Select(c => row.GetCell(c)?.ToString()).ToArray());
                }
                return rows;
            }
        }

        /// <summary>The entries of a zip archive by their path inside it, with '/' separators.</summary>
        static Dictionary<string, byte[]> Unzip(string zip)
        {
            using (var archive = new ZipArchive(File.OpenRead(zip)))
                return archive.Entries.Where(e => e.Length > 0 || !e.FullName.EndsWith("/")).ToDictionary(e => e.FullName.Replace('\\', '/'), e =>
                {
                    using (var s = e.Open())
                    using (var m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        return m.ToArray();
                    }
                });
        }

        static List<string[]> Rows(byte[] xls)
        {
            string file = Path.Combine(TempDir(), "x.xls");
            File.WriteAllBytes(file, xls);
            return Rows(file);
        }

        static List<ExamSession> Sessions(int exam) => new ExamSessionBLL().RetrieveExamSessionsByExamId(exam).ToList();

        static string UserName(int id)
        {
            UserInfo user;
            new UserBLL().Retrieve(id, out user);
            return user.UserName;
        }

        static List<AnswerSheet> Sheets(int exam) => new AnswerSheetBLL().RetrieveByExamId(exam).ToList();

        #region H10 attendance lists

        [Fact]
        public void H10_AttendanceListOfACentreAndItsExport()
        {
            int user = NewUser();
            var x = Arranged(user);
            var bll = Bll(user);
            // Everybody sat the exam; one was given five more minutes.
            new AnswerSheetBLL().SetExamSate(new Filter_AnswerSheet { ExamID = x.exam }, Enum_ExamState.进行中);
            var late = Sheets(x.exam).First();
            new AnswerSheetBLL(user).ExamTimeDelay(late.Id.Value, 5);

            var list = bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre);

            string centreName = new ExamCenterBLL().RetrieveExamCenterByID(x.centre).Name;
            Assert.Equal(7, list.count);
            Assert.Equal(x.students.OrderBy(i => i), list.data.rows.Select(r => r.id).OrderBy(i => i));
            Assert.All(list.data.rows, r => Assert.Equal(centreName, r.point));
            var one = list.data.rows.Single(r => r.answerSheetId == late.Id);
            var student = new ExamStudentBLL().Retrieve(x.exam, one.id);
            Assert.Equal(new[] { student.TestCardNum, student.RealName, "延时5分钟" }, new[] { one.kaohao, one.name, one.Remarks });

            // the list of one school names each examinee's centre, room, session and school
            DataAdapter.DataList<ExRoomset> ofSchool;
            Assert.Equal(Enum_Result.Success, bll.RetrieveStudentInfoByBigExamIDAndSchoolID(x.exam, student.SchoolID.Value, 10, 1, out ofSchool));
            var mine = ofSchool.data.rows.Single(r => r.id == student.UserID);
            Assert.Equal(new[] { centreName, new ExamRoomBLL().RetrieveExamRoomById(student.ExamRoomID.Value).RoomName, new ExamSessionBLL().RetrieveExamSession(student.ExamSessionID.Value).Name, new SchoolBLL().Retrieve(student.SchoolID.Value).Name },
                new[] { mine.point, mine.room, mine.round, mine.school });

            string dir = TempDir();
            string file = bll.ExportStudentExamInfoByExamCenterID(x.exam, dir, x.centre);
            Assert.Equal(ExamRow(x.exam).ExamName + ".xls", file);
            var rows = Rows(Path.Combine(dir, file));
            Assert.Equal(new[] { "准考证号", "姓名", "身份证号", "考点", "考场", "场次", "备注" }, rows[0]);
            Assert.Equal(8, rows.Count);
            Assert.Contains(rows, r => r[0] == student.TestCardNum && r[2] == student.StudentNum && r[3] == centreName && r[6] == "延时5分钟");
        }

        [Fact]
        public void H10_FiltersPagesAndRoomsWithoutAnImportedPackage()
        {
            int user = NewUser();
            var x = Arranged(user);
            var bll = Bll(user);
            // Before anyone sits, every examinee is absent.
            Assert.Equal(0, bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre).count);
            Assert.Equal(7, bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre, onlyAbsent: true).count);

            var sheets = new AnswerSheetBLL(user);
            sheets.SetExamSate(new Filter_AnswerSheet { ExamID = x.exam }, Enum_ExamState.进行中);
            var cheat = Sheets(x.exam).First();
            sheets.SetSate(cheat.Id.Value, Enum_StudentState.Cheat);
            var page2 = bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 5, 2, x.centre);
            Assert.Equal(new[] { 2, 7 }, new[] { page2.data.rows.Count, page2.count });
            DataAdapter.DataList<ExRoomset> listed;
            Assert.Equal(Enum_Result.Success, bll.RetrieveStudentInfoByExamCenterID(x.exam, x.centre, 5, 2, out listed));
            Assert.Equal(new[] { 2, 7 }, new[] { listed.data.rows.Count, listed.count });
            Assert.Equal(new[] { cheat.UserID.Value }, bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre, onlyCheat: true).data.rows.Select(r => r.id));
            Assert.Equal("舞弊", bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre, onlyCheat: true).data.rows[0].Remarks);
            Assert.Single(bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1, x.centre, "考生3").data.rows);

            // A room whose result package is not imported drops out of the list.
            var room = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(x.centre).OrderBy(r => r.Id).First();
            var package = new PackageBLL().RetrievePackageByExamIdAndExamRoomID(x.exam, room.Id);
            new PackageBLL().Update(new Package(package.Id.Value) { ImportState = Enum_DataPackageState.Importing });
            var left = bll.RetrieveStudentExamInfoByExamCenterID(x.exam, 10, 1);
            Assert.Equal(7 - Sessions(x.exam).Where(s => s.ExamRoomId == room.Id).Sum(s => s.StudentCount.Value), left.count);
            Assert.DoesNotContain(left.data.rows, r => r.room == room.RoomName);
        }

        [Fact]
        public void H10_ExportNamesTheFiltersAndWritesNothingWithoutSessions()
        {
            int user = NewUser();
            var x = Arranged(user, n1: 2, n2: 1);
            var bll = Bll(user);
            string dir = TempDir();
            string file = bll.ExportStudentExamInfoByExamCenterID(x.exam, dir, null, "", true, true, null, true);
            Assert.Equal(ExamRow(x.exam).ExamName + "_缺考_作弊_延时.xls", file);
            // Only absent examinees who cheated and were given more time: none.
            Assert.Single(Rows(Path.Combine(dir, file)));
            Assert.Equal(4, Rows(Path.Combine(dir, bll.ExportStudentExamInfoByExamCenterID(x.exam, dir, onlyAbsent: true))).Count);

            Assert.Equal("", bll.ExportStudentExamInfoByExamCenterID(NewExam(user), dir));
            Assert.Equal(3, Directory.GetFiles(dir).Length + 1);
        }

        #endregion

        #region H11 exam-affairs bundles

        [Fact]
        public void H11_TheBundleOfAllCentresHoldsSeatingStudentsAndAccounts()
        {
            int user = NewUser();
            var x = Arranged(user);
            var centre = new ExamCenterBLL().RetrieveExamCenterByID(x.centre);

            string zip = Bll(user).ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(x.exam, TempDir(), true);

            var files = Unzip(zip);
            var seating = Rows(files.Single(f => f.Key.EndsWith(centre.Name + "(" + centre.Code + ")考务信息.xls")).Value);
            Assert.Equal(new[] { "场次序号", "场次名称", "开始时间", "结束时间", "考生人数", "考场" }, seating[0]);
            Assert.Equal(new[] { 2, 2, 3 }, seating.Skip(1).Select(r => int.Parse(r[4])).OrderBy(n => n));
            Assert.Equal(2, files.Keys.Count(k => k.Contains("考生安排")));
            var admin = new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, Enum_AdminType.ExamRoomAdmin).First();
            Assert.Contains(files.Where(f => f.Key.Contains("考场管理员及监考账号")), f => Encoding.UTF8.GetString(f.Value).Contains(UserName(admin.UserID.Value)));
        }

        [Fact]
        public void H11_StartPasswordsPerRoomAndInOneSheet()
        {
            int user = NewUser();
            var x = Arranged(user);
            // The packages' keys, as generating them sets.
            foreach (var p in new PackageBLL().RetrievePackageByExamId(x.exam))
                new PackageBLL().Update(new Package(p.Id.Value) { DESKey = "K" + U() });

            string zip = Bll(user).ExportAllExamStartPassword(x.exam, TempDir(), true, true);

            var files = Unzip(zip);
            var packages = new PackageBLL().RetrievePackageByExamId(x.exam).ToList();
            var summary = Rows(files.Single(f => f.Key.EndsWith("_开考密码(总表).xls")).Value);
            Assert.Equal(new[] { "序号", "考点", "考场", "开考密码" }, summary[0]);
            Assert.Equal(packages.Select(p => p.DESKey).OrderBy(k => k), summary.Skip(1).Select(r => r[3]).OrderBy(k => k));
            var room = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(x.centre).First();
            var text = files.Single(f => f.Key.EndsWith("/" + room.RoomName + "/" + room.RoomName + "的考试开启密码.txt")).Value;
            Assert.Equal(packages.Single(p => p.ExamRoomID == room.Id).DESKey, Encoding.UTF8.GetString(text).TrimStart('\uFEFF'));
        }

        [Fact]
        public void H11_OneRoomsAccountsAndSessionsAndACentreWithoutAccounts()
        {
            int user = NewUser();
            var x = Arranged(user);
            var room = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(x.centre).OrderBy(r => r.Id).First();
            string dir = TempDir();

            string accounts = Bll(user).ExportExamRoomAdminInfo(room.Id.Value, dir).Single();
            Assert.Equal(dir + "/" + room.RoomName + "(" + room.Id + ")考场管理员及监考账号.xls", accounts);
            var admin = new BigExamAdminBLL().RetrieveAdminsByExamId(x.exam, Enum_AdminType.ExamRoomAdmin).Single(a => a.ExamRoomID == room.Id);
            Assert.Contains(UserName(admin.UserID.Value), File.ReadAllText(accounts));
            Assert.Empty(Bll(user).ExportExamRoomAdminInfo(-1, dir));

            string sessions = new ExamSessionBLL().ExportExamSessionInfosToExcelByExamRoomId(room.Id.Value, dir);
            Assert.Equal(room.RoomName + "(" + room.Code + ")考务信息.xls", sessions);
            Assert.Equal(Sessions(x.exam).Count(s => s.ExamRoomId == room.Id) + 1, Rows(Path.Combine(dir, sessions)).Count);

            // Without passwords the centre's folder has no account files.
            string folder = Bll(user).ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(x.centre, TempDir(), false, false);
            var names = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
            Assert.Contains(names, n => n.Contains("考生安排"));
            Assert.DoesNotContain(names, n => n.Contains("账号"));
        }

        [Fact]
        public void H11_UnknownExamsCentresAndNamesOutsideTheFolderAreRefused()
        {
            int user = NewUser();
            var bll = Bll(user);
            Assert.Equal("不存在编号为-1的考试", Assert.Throws<ApplicationException>(() => bll.ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(-1, TempDir(), true)).Message);
            Assert.Equal("不存在编号为-1的考试", Assert.Throws<ApplicationException>(() => bll.ExportAllExamStartPassword(-1, TempDir(), true)).Message);
            Assert.Equal("不存在编号为-1的考点", Assert.Throws<ApplicationException>(() => bll.ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(-1, TempDir(), true)).Message);

            var x = Arranged(user, n1: 1, n2: 1);
            new ExamCenterBLL().Update(new ExamCenter { Id = x.centre, Name = "../../逃出" });
            Assert.Equal("名称“../../逃出”指向导出目录以外的位置", Assert.Throws<ApplicationException>(() => bll.ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(x.centre, TempDir(), true)).Message);
        }

        [Fact]
        public void H11_AnOfficeGetsOnlyTheCentresOfItsUnits()
        {
            int user = NewUser();
            var x = MailReady(user);
            var bll = Bll(user);
            string name = new ExamCenterBLL().RetrieveExamCenterByID(x.centre).Name;

            string mine = bll.ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(x.exam, TempDir(), false, true, x.office);
            Assert.Single(Directory.GetDirectories(mine, name, SearchOption.AllDirectories));
            string other = bll.ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(x.exam, TempDir(), false, true, NewOrg());
            Assert.Empty(Directory.GetFiles(other, "*", SearchOption.AllDirectories));
        }

        #endregion

        #region H12 mail

        /// <summary>
        /// An arranged big exam whose one centre and its two rooms (3 and 2 computers, with mail
        /// addresses) came from the centres sheet, with 5 examinees of the centre's school.
        /// </summary>
        static (int exam, int centre, int office) MailReady(int user)
        {
            DateTime day = DateTime.Today.AddDays(1);
            var bll = Bll(user);
            int exam = bll.CreateBasicInfo(new Exams
            {
                ExamName = "统考" + U(), PaperType = Enum_PaperType.随机卷, PaperSolution = NewScheme(user), ArrangeMentMode = Enum_ArrangeMentMode.自由编排, ExamTime = 60,
                ExamStartTime = day.AddHours(8), ExamEndTime = day.AddHours(18)
            }, true);
            int office = NewOrg();
            new ExamRoomBLL().ImportExamCentersAndRooms(exam, Dongcheng, office, Xlsx(
                new object[] { "考点名称", "考点编号" },
                new object[] { "考点" + U(), "07", "", "", "", "", 3, "张三", "1380", "123", "a@room.example", 2, "李四", "1390", "456", "b@room.example" }));
            var centre = new ExamCenterBLL().RetrieveExamCentersByExamID(exam).Single();
            AddStudents(exam, centre.SchoolId.Value, 5);
            bll.AddExamCenterBind(exam, Bind(centre.Id.Value, (centre.SchoolId.Value, 5)));
            bll.AutoCrateSessionTime(exam, day.AddHours(8), 30);
            Wait(bll.AutoArrangeStudents(exam));
            return (exam, centre.Id.Value, office);
        }

        static string Attachment(string message)
        {
            var file = System.Text.RegularExpressions.Regex.Match(message, "filename=([^\n]*)\n\n([^\n]*(\n[^\n-][^\n]*)*)\n");
            return file.Groups[2].Value.Replace("\n", "");
        }

        [Fact]
        public void H12_EachRoomGetsTheExamAffairsBundleByMail()
        {
            int user = NewUser();
            var x = MailReady(user);
            var listener = new SectionATests.SmtpListener(2);

            Bll(user).SendExamRoomAdminInfos(x.exam, TempDir());

            listener.Wait();
            Assert.Equal("<b@room.example>", listener.RcptTo);
            string zip = Path.Combine(TempDir(), "m.zip");
            File.WriteAllBytes(zip, Convert.FromBase64String(Attachment(listener.Messages[1])));
            var files = Unzip(zip);
            // Each room's mail carries its own room's folder.
            var room = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(x.centre).Single(r => r.Email == "b@room.example");
            Assert.All(files.Keys, k => Assert.StartsWith(room.RoomName + "/", k));
            string students = Encoding.UTF8.GetString(files.Single(f => f.Key.EndsWith("考生安排.xls")).Value);
            var seated = new ExamStudentBLL().RetrieveStudentsByExamID(x.exam).Where(r => r.ExamRoomID == room.Id).ToList();
            Assert.Equal(2, seated.Count);
            Assert.All(seated, r => Assert.Contains(r.StudentNum, students));
        }

        [Fact]
        public void H12_EachCentreGetsItsBundleAndTheMailsAreListed()
        {
            int user = NewUser();
            var x = MailReady(user);
            var centre = new ExamCenterBLL().RetrieveExamCenterByID(x.centre);
            string to = "centre" + U() + "@school.example";
            new ComGroupBLL().Update(new ComGroup<School> { Id = centre.SchoolId, Email = to });
            var listener = new SectionATests.SmtpListener();

            Bll(user).SendExamCenterInfos(x.exam, TempDir());

            listener.Wait();
            Assert.Equal("<" + to + ">", listener.RcptTo);
            string zip = Path.Combine(TempDir(), "m.zip");
            File.WriteAllBytes(zip, Convert.FromBase64String(Attachment(listener.Data)));
            Assert.Contains(centre.Name + "(" + centre.Code + ")考务信息.xls", Unzip(zip).Keys);
            var list = Rows(Path.Combine(GlobleVariable.RootPath, "packageMailAttachment", ExamRow(x.exam).ExamName, "邮件信息.xls"));
            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { "1", to, to, "考务信息", "详见附件" }, list[1].Take(5));
        }

        [Fact]
        public void H12_EachExamineeGetsATestCardByMail()
        {
            int user = NewUser();
            var x = Arranged(user, n1: 1, n2: 1);
            var students = new ExamStudentBLL().RetrieveStudentsByExamID(x.exam);
            var listener = new SectionATests.SmtpListener(2);
            // Test cards are for published exams only.
            Bll(user).SetState(x.exam, Enum_ExamState.Released);
            // A centre's big exam: in school mode the number a card is asked for by would be a student number (D9).
            using (new CardPage())
                StartFixture.Visiting(() =>
                {
                    Bll(user).SendStudentExamInfos(x.exam, System.Configuration.ConfigurationManager.AppSettings["CurrentUrl"]);
                    listener.Wait(120);
                });
            Assert.All(listener.Messages, m => Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Convert.FromBase64String(Attachment(m))).Substring(0, 4)));
            Assert.Equal(students.Select(r => r.Email).OrderBy(e => e), listener.Messages.Select(m => System.Text.RegularExpressions.Regex.Match(m, "^To: .*<(.*)>", System.Text.RegularExpressions.RegexOptions.Multiline).Groups[1].Value).OrderBy(e => e));
        }

        [Fact]
        public void H12_MailForAnUnknownExamIsRefused()
        {
            var bll = Bll(NewUser());
            Assert.Equal("不存在编号为-1的考试", Assert.Throws<ApplicationException>(() => bll.SendExamRoomAdminInfos(-1, TempDir())).Message);
            Assert.Equal("不存在编号为-1的考试", Assert.Throws<ApplicationException>(() => bll.SendExamCenterInfos(-1, TempDir())).Message);
        }

        #endregion

        #region H13-H15 the registration chain

        /// <summary>A 150×210 photo, as the registration form takes it.</summary>
        static string Photo()
        {
            string file = Path.Combine(TempDir(), "photo.jpg");
            using (var bmp = new Bitmap(150, 210))
                bmp.Save(file, ImageFormat.Jpeg);
            return file;
        }

        /// <summary>A unit (with its office) whose n registrations passed the unit's audit.</summary>
        static int RegisteredUnit(int exam, int office, int n)
        {
            string code = "U" + U();
            int unit = new SchoolBLL().CreateSchool(Dongcheng, code, "单位" + U(), office);
            var reg = new RegisterBLL();
            string photo = Photo();
            for (int i = 0; i < n; i++)
                reg.Add(new Register { ExamId = exam, IDCard = "ID" + U(), Name = "报名" + i, OrgCode = code, Sex = Enum_Sex.Male, Email = "r" + U() + "@unit.example" }, photo);
            reg.Audit(reg.Retrieve(unit, exam, null).Select(r => r.Id.Value).ToList(), true);
            return unit;
        }

        /// <summary>
        /// An exam with its session times, an office, one of its units with n registrations passed by
        /// the unit and bound to an exam centre (a school with one room of the given computers).
        /// </summary>
        static (int user, int exam, int office, int unit, int centre) Registered(int n, int computers = 10)
        {
            int user = NewUser();
            int exam = NewExam(user);
            foreach (int hour in new[] { 8, 10, 12 })
                Bll(user).CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = DateTime.Today.AddDays(1).AddHours(hour) }, true);
            int office = NewOrg();
            int unit = RegisteredUnit(exam, office, n);
            int centre = NewSchool(computers);
            new RegisterExamCenterBindBLL().Bind(exam, centre, unit, n, 0);
            return (user, exam, office, unit, centre);
        }

        /// <summary>The unit submitted and its office passed it.</summary>
        static (int user, int exam, int office, int unit, int centre) Audited(int n)
        {
            var r = Registered(n);
            new OrgStudentsAuditBLL().SubmitAudit(r.unit, r.exam);
            new OrgStudentsAuditBLL().Audit(r.exam, new[] { r.unit }, r.office, true);
            return r;
        }

        /// <summary>The hand-over to the exam is the centre version's (it imports the examinees).</summary>
        static void CentreVersion(Action action)
        {
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try
            {
                action();
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
        }

        [Fact]
        public void H13_HandOverMakesTheCentreTheExamineesAndTheirBinding()
        {
            var r = Audited(3);
            var config = new ExamRegisterConfigBLL();
            config.Update(r.exam, "统考报名", false);
            Assert.False(config.Retrieve(r.exam).RegisterIsOpen.Value);
            Assert.Equal("统考报名", config.Retrieve(new Filter_ExamRegisterConfig { ExamId = r.exam }).Single().ExamName);

            CentreVersion(() => Bll(r.user).SubmitToExamSystem(r.exam, r.office));

            var centre = new ExamCenterBLL().RetrieveExamCenterBySchooIdAndExamId(r.exam, r.centre);
            Assert.Equal(new ComGroupBLL().Retrieve(r.centre).Name, centre.Name);
            var registered = new RegisterBLL().Retrieve(r.unit, r.exam, null).ToList();
            var examinees = new ExamStudentBLL().RetrieveStudentsByExamID(r.exam);
            Assert.Equal(registered.Select(x => x.IDCard).OrderBy(x => x), examinees.Select(x => x.StudentNum).OrderBy(x => x));
            Assert.All(examinees, x => Assert.Equal(r.unit, x.SchoolID));
            Assert.Equal(new[] { (r.unit, 3) }, Bll(r.user).GetExamCenters(r.exam).Single().ExamSchools.Select(x => (x.SchoolID, x.StudentsCount)));
            Assert.True(File.Exists(Path.Combine(GlobleVariable.RootPath, "examStudentsPics", r.exam.ToString(), registered[0].IDCard + ".jpg")));
        }

        [Fact]
        public void H14_AUnitSubmitsItsOfficeAuditsAndExportsTheUnits()
        {
            var r = Registered(2);
            var audits = new OrgStudentsAuditBLL();

            audits.SubmitAudit(r.unit, r.exam);
            Assert.Equal(Enum_StudentAudit.Unaudited, audits.Retrieve(r.exam, r.unit).AuditState);
            Assert.Equal(new[] { r.unit }, audits.Retrieve(r.exam, r.office, Enum_StudentAudit.Unaudited).Select(a => a.SchoolId.Value));
            audits.Audit(r.exam, new[] { r.unit }, r.office, true);
            Assert.Equal(Enum_StudentAudit.Audited, audits.Retrieve(r.exam, r.unit).AuditState);
            new OrgSumitInfoBLL().OrgSubmit(r.exam, r.office, Enum_SubmitState.submit);

            string file = audits.Export(r.exam);

            var office = new ComGroupBLL().Retrieve(r.office);
            var unit = new ComGroupBLL().Retrieve(r.unit);
            var rows = Rows(Path.Combine(GlobleVariable.TempPath, file));
            Assert.Equal(new[] { "人行名称", "人行编码", "单位名称", "单位编码", "考生人数", "缴费标志" }, rows[0]);
            Assert.Equal(new[] { office.Name, office.Code, unit.Name, unit.Code, "2" }, rows[1]);
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public void H15_TheCentrePassesAnOfficesSubmissionAndHandsItOver()
        {
            var r = Audited(2);
            var submits = new OrgSumitInfoBLL();
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit);
            var info = submits.Retrieve(r.exam, r.office);
            Assert.Equal(Enum_SubmitState.submit, info.SubmitState);

            CentreVersion(() =>
            {
                submits.CenterAuditOrgSubmit(info.Id.Value, true);
                for (int i = 0; i < 100 && submits.Retrieve(r.exam, r.office).CenterAudit != Enum_SubmitState.pass; i++)
                    Thread.Sleep(100);
            });
            // A passed submission is neither submitted again nor withdrawn.
            Assert.Throws<ApplicationException>(() => submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit));
            Assert.Throws<ApplicationException>(() => submits.ReBack(r.exam, r.office));
            Assert.Equal(Enum_SubmitState.pass, submits.Retrieve(r.exam, r.office).CenterAudit);
            Assert.Equal(2, new ExamStudentBLL().RetrieveStudentsByExamID(r.exam).Count);
            Assert.Equal(new[] { info.Id.Value }, submits.Retrieve(r.exam, centerAudit: Enum_SubmitState.pass).Select(x => x.Id.Value));
            submits.Clear(r.exam);
            Assert.Null(submits.Retrieve(r.exam, r.office));
        }

        [Fact]
        public void H13_HandOverIsRefusedForUnauditedUnitsAndAcceptedOffices()
        {
            var r = Registered(2);
            var bll = Bll(r.user);
            new OrgStudentsAuditBLL().SubmitAudit(r.unit, r.exam);
            Assert.Equal("还有未审核单位报名信息，请审核后再试", Assert.Throws<ApplicationException>(() => bll.SubmitToExamSystem(r.exam, r.office)).Message);

            new OrgStudentsAuditBLL().Audit(r.exam, new[] { r.unit }, r.office, true);
            // Handed over twice: no second centre and no examinee twice.
            CentreVersion(() => { bll.SubmitToExamSystem(r.exam, r.office); bll.SubmitToExamSystem(r.exam, r.office); });
            Assert.Single(new ExamCenterBLL().RetrieveExamCentersByExamID(r.exam));
            Assert.Equal(2, new ExamStudentBLL().RetrieveStudentsByExamID(r.exam).Count);

            var submits = new OrgSumitInfoBLL();
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit);
            CentreVersion(() =>
            {
                submits.CenterAuditOrgSubmit(new[] { submits.Retrieve(r.exam, r.office).Id.Value }, true);
                for (int i = 0; i < 100 && submits.Retrieve(r.exam, r.office).CenterAudit != Enum_SubmitState.pass; i++)
                    Thread.Sleep(100);
            });
            Assert.Equal("该人行已经通过审核", Assert.Throws<ApplicationException>(() => bll.SubmitToExamSystem(r.exam, r.office)).Message);
        }

        [Fact]
        public void H14_AUnitCannotSubmitUntilEveryRegistrationIsAuditedAndBound()
        {
            int user = NewUser();
            int exam = NewExam(user);
            Bll(user).CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = DateTime.Today.AddDays(1).AddHours(8) }, true);
            int office = NewOrg();
            var audits = new OrgStudentsAuditBLL();
            string Refusal(int unit) => Assert.Throws<ApplicationException>(() => audits.SubmitAudit(unit, exam)).Message;

            Assert.Equal("不能提交，没有任何考生报名信息", Refusal(new SchoolBLL().CreateSchool(Dongcheng, "U" + U(), "单位" + U(), office)));
            int unit = RegisteredUnit(exam, office, 3);
            // A new registration waits for the unit's audit.
            string code = new ComGroupBLL().Retrieve(unit).Code;
            new RegisterBLL().Add(new Register { ExamId = exam, IDCard = "ID" + U(), Name = "后报", OrgCode = code, Sex = Enum_Sex.Female }, Photo());
            Assert.Equal("还有未审核的考生，请审核后再提交", Refusal(unit));
            new RegisterBLL().Audit(new RegisterBLL().Retrieve(unit, exam, (int)Enum_StudentAudit.Unaudited).Select(x => x.Id.Value), true);
            Assert.Equal("还有未绑定考点的考生，请绑定后再提交", Refusal(unit));
            var binds = new RegisterExamCenterBindBLL();
            binds.Bind(exam, NewSchool(10), unit, 5, 0);
            Assert.Equal("多绑定了1人，请修改绑定后再提交", Refusal(unit));
            binds.Bind(exam, binds.Retrieve(exam, unit).Single().ExamCenterId.Value, unit, 4, 0);
            new OrgSumitInfoBLL().OrgSubmit(exam, office, Enum_SubmitState.submit);
            Assert.Equal("人行已经提交信息至中心，不能提交", Refusal(unit));
            new OrgSumitInfoBLL().ReBack(exam, office);
            Bll(user).UpdateAllowSubmitTime(exam, DateTime.Now.AddMinutes(-1));
            Assert.Equal("中心已禁止提交操作", Refusal(unit));
            Assert.Null(audits.Retrieve(exam, unit));
        }

        [Fact]
        public void H14_WithdrawalRefusalAndTheOfficesFreeze()
        {
            var r = Registered(2);
            var audits = new OrgStudentsAuditBLL();
            audits.SubmitAudit(r.unit, r.exam);
            audits.RebackAudit(r.unit, r.exam);
            Assert.Null(audits.Retrieve(r.exam, r.unit));

            audits.SubmitAudit(r.unit, r.exam);
            audits.Audit(r.exam, new[] { r.unit }, r.office, false);
            Assert.Equal(Enum_StudentAudit.AuditedNoPass, audits.Retrieve(r.exam, r.unit).AuditState);
            Assert.Equal("人行已经审核完成，不能撤回", Assert.Throws<ApplicationException>(() => audits.RebackAudit(r.unit, r.exam)).Message);
            // A refused unit submits again.
            audits.SubmitAudit(r.unit, r.exam);
            Assert.Equal(Enum_StudentAudit.Unaudited, audits.RetrieveByState(r.exam, null).Single().AuditState);

            // Once the centre passed the office, its audits are frozen.
            var submits = new OrgSumitInfoBLL();
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.pass);
            Assert.Equal("报名信息已经提交至考务系统，不能再修改", Assert.Throws<ApplicationException>(() => audits.Audit(r.exam, new[] { r.unit }, r.office, true)).Message);
            audits.Clear(r.exam);
            Assert.Empty(audits.RetrieveByState(r.exam, null));
        }

        [Fact]
        public void H14_AnAuditNeedsSessionsEnoughForTheCentre()
        {
            // One computer and three sessions: three examinees fit, a fourth does not.
            var r = Registered(3, computers: 1);
            var audits = new OrgStudentsAuditBLL();
            audits.SubmitAudit(r.unit, r.exam);
            audits.Audit(r.exam, new[] { r.unit }, r.office, true);
            int other = RegisteredUnit(r.exam, r.office, 1);
            new RegisterExamCenterBindBLL().Bind(r.exam, r.centre, other, 1, 0);
            audits.SubmitAudit(other, r.exam);
            string name = new ComGroupBLL().Retrieve(r.centre).Name;
            Assert.Equal(name + "剩余场次不能满足分配的考生考试，请选择更早的场次时间", Assert.Throws<ApplicationException>(() => audits.Audit(r.exam, new[] { other }, r.office, true)).Message);
            Assert.Equal(Enum_StudentAudit.Unaudited, audits.Retrieve(r.exam, other).AuditState);
        }

        [Fact]
        public void H15_RefusalResubmissionWithdrawalAndNoSecondSubmitAfterPassing()
        {
            var r = Audited(1);
            var submits = new OrgSumitInfoBLL();
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit);
            int id = submits.Retrieve(r.exam, r.office).Id.Value;

            submits.CenterAuditOrgSubmit(id, false);
            var refused = submits.Retrieve(r.exam, r.office);
            Assert.Equal(new Enum_SubmitState?[] { Enum_SubmitState.refuse, Enum_SubmitState.refuse }, new[] { refused.SubmitState, refused.CenterAudit });
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit);
            var again = submits.Retrieve(r.exam, r.office);
            Assert.Equal(new Enum_SubmitState?[] { Enum_SubmitState.submit, Enum_SubmitState.submit }, new[] { again.SubmitState, again.CenterAudit });
            Assert.Equal(id, again.Id);
            Assert.Equal(new[] { id }, submits.Retrieve(r.exam, new[] { r.office }, Enum_SubmitState.submit).Select(x => x.Id.Value));

            submits.ReBack(r.exam, r.office);
            Assert.Equal("报名信息未提交或者已经通过中心审核，无法撤回", Assert.Throws<ApplicationException>(() => submits.ReBack(r.exam, r.office)).Message);
            submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.pass);
            Assert.Equal("报名信息已经提交成功，不能重复提交", Assert.Throws<ApplicationException>(() => submits.OrgSubmit(r.exam, r.office, Enum_SubmitState.submit)).Message);
        }

        #endregion
    }
}
