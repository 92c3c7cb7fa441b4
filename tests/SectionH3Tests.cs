using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.HSSF.UserModel;
using Xunit;
using static Tests.SectionHTests;

namespace Tests
{
    /// <summary>
    /// Section H, second part: candidate registration (self-registration, Excel import and export),
    /// binding registration units to centres, exam fees, big-exam administrators and the province
    /// dashboard counts.
    /// </summary>
    [Collection("started")]
    public class SectionH3Tests
    {
        static ComGroup Unit(int id) => new ComGroupBLL().Retrieve(id);

        /// <summary>A .jpg of the given size in the folder, named name.jpg.</summary>
        static string Photo(string dir, string name, int width = 150, int height = 210)
        {
            string file = Path.Combine(dir, name + ".jpg");
            using (var bmp = new Bitmap(width, height))
                bmp.Save(file, ImageFormat.Jpeg);
            return file;
        }

        static Register Reg(int exam, string unitCode, string idCard = null) =>
            new Register { ExamId = exam, Name = "考生", IDCard = idCard ?? "I" + U(), OrgCode = unitCode, Sex = Enum_Sex.Female, Email = "r@mail.example" };

        /// <summary>Self-registers and returns the stored row.</summary>
        static Register Registered(int exam, string unitCode, string photo)
        {
            var r = Reg(exam, unitCode);
            new RegisterBLL().Add(r, photo);
            return new RegisterBLL().RetrieveByExamIdAndIDCard(r.IDCard, exam);
        }

        static void Refused(string message, Action action) =>
            Assert.Contains(message, Assert.Throws<ApplicationException>(action).Message);

        /// <summary>An exam with three session times (8:00, 10:00 and 12:00 tomorrow), in order.</summary>
        static (int exam, List<SessionTime> times) ExamWithSessions()
        {
            int user = NewUser(), exam = NewExam(user);
            foreach (int h in new[] { 8, 10, 12 })
                Bll(user).CreateBigExam_SessionTime(new SessionTime { ExamID = exam, StartTime = DateTime.Today.AddDays(1).AddHours(h) }, true);
            return (exam, new SessionTimeBLL().RetrieveSessionTimesByExamID(exam).OrderBy(t => t.Id).ToList());
        }

        /// <summary>A group the unit created to sit its candidates in, with one room of the given seats.</summary>
        static int CentreOf(int unit, int seats)
        {
            int centre = new SchoolBLL().CreateSchool(Dongcheng, "S" + U(), "考点" + U(), unit);
            if (seats > 0)
                new ClassRoomBLL().Create(new ClassRoom { SchoolID = centre, RoomName = "机房", Location = "楼", ComputerCount = seats });
            return centre;
        }

        #region H16 self-registration and review

        [Fact]
        public void H16_CandidateRegistersWithAPhotoIsReviewedAndCleared()
        {
            int exam = NewExam(NewUser()), school = NewSchool();
            var unit = Unit(school);
            string dir = TempDir();
            var bll = new RegisterBLL();
            var r = Registered(exam, unit.Code, Photo(dir, "me"));

            Assert.True(bll.CheckIDCardNumberExist(r.IDCard, exam));
            Assert.Equal(r.Id, bll.RetrieveByNameAndIDCard("考生", r.IDCard, exam).Id);
            Assert.Equal(unit.Parent_ID, r.ParentOrgId);
            Assert.Equal(r.IDCard + ".jpg", r.Image);
            // The photo goes where the hand-over to the exam (StudentUserBLL) takes it from.
            Assert.True(File.Exists(Path.Combine(GlobleVariable.RootPath, "Register", exam.ToString(), r.Image)));

            r.Phone = "010";
            bll.Update(r, Photo(dir, "other"));
            Assert.Equal("010", bll.Retrieve(r.Id.Value).Phone);

            bll.Audit(new[] { r.Id.Value }, true);
            Assert.Equal(1, bll.RetrieveStudentsCount(exam, unit.Code, Enum_StudentAudit.Audited));
            Assert.Equal(r.Id, bll.Retrieve(school, exam, (int)Enum_StudentAudit.Audited).Single().Id);

            bll.Clear(exam);
            Assert.Empty(bll.Retrieve(unit.Code, exam, null));
            Assert.Single(new RegisterBackupDAL().FindBy(new Filter_Register { ExamId = exam, IDCard = r.IDCard }.ConvertToQuery()));
        }

        [Fact]
        public void H16_RegisteringIsRefusedForATakenIdCardAnUnknownUnitALargePhotoOrAfterTheDeadline()
        {
            int exam = NewExam(NewUser());
            string code = Unit(NewSchool()).Code, dir = TempDir(), photo = Photo(dir, "p");
            var bll = new RegisterBLL();
            var a = Registered(exam, code, photo);
            var b = Registered(exam, code, photo);

            Refused("已经被注册", () => bll.Add(Reg(exam, code, a.IDCard), photo));
            Refused("对应的单位", () => bll.Add(Reg(exam, "X" + U()), photo));
            var big = Reg(exam, code);
            Refused("图片像素必须为150*210", () => bll.Add(big, Photo(dir, "big", 151, 210)));
            Assert.False(bll.CheckIDCardNumberExist(big.IDCard, exam));

            b.IDCard = a.IDCard;
            Refused("已经被注册", () => bll.Update(b, photo));
            bll.Audit(new[] { a.Id.Value }, false);
            Assert.Equal(Enum_StudentAudit.Error, bll.Retrieve(a.Id.Value).FirstAudit);
            bll.Audit(new[] { a.Id.Value }, true);
            Refused("单位已经审核通过", () => bll.Update(a, photo));

            new ExamBLL().UpdateAllowSubmitTime(exam, DateTime.Now.AddMinutes(-1));
            Refused("已经超过报名截止时间", () => bll.Add(Reg(exam, code), photo));
            Refused("中心已禁止审核操作", () => bll.Audit(new[] { a.Id.Value }, false));
        }

        #endregion

        #region H17 registrations from and to Excel

        static object[] Header => new object[] { "姓名", "身份证号", "性别", "单位", "Email", "QQ", "电话" };

        static object[] Row(string idCard, string sex = "女", object unit = null) =>
            new object[] { "考 生", idCard, sex, unit?.ToString(), "r@mail.example", "12345", "010" };

        [Fact]
        public void H17_RegistrationsImportedFromExcelAndExportedForTheUnit()
        {
            int exam = NewExam(NewUser()), school = NewSchool();
            var unit = Unit(school);
            string photos = TempDir(), a = "A" + U(), b = "B" + U();
            Photo(photos, a);
            Photo(photos, b);
            var bll = new RegisterBLL();
            // b's QQ and phone are number cells
            var rowB = Row(b, "女", school);
            rowB[5] = 12345678;
            rowB[6] = 88886666;
            bll.ImportRegisters(exam, unit.Parent_ID.Value, Xlsx(Header, Row(a, "男", school), rowB), photos);

            var rows = bll.Retrieve(unit.Code, exam, null).OrderBy(r => r.IDCard).ToList();
            Assert.Equal(new[] { a, b }, rows.Select(r => r.IDCard));
            Assert.Equal(new[] { "12345", "12345678" }, rows.Select(r => r.QQ));
            Assert.Equal("88886666", rows[1].Phone);
            Assert.All(rows, r => Assert.Equal("考生", r.Name));
            Assert.Equal(new[] { Enum_Sex.Male, Enum_Sex.Female }, rows.Select(r => r.Sex.Value).ToArray());
            Assert.True(File.Exists(Path.Combine(GlobleVariable.RootPath, "examStudentsPics", exam.ToString(), a + ".jpg")));

            string path = bll.ExportRegisterInfo(unit.Code, exam, null);
            using (var fs = File.OpenRead(GlobleVariable.RootPath + path))
            {
                var sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                Assert.Equal(2, sheet.LastRowNum);
                var read = Enumerable.Range(1, 2).Select(i => sheet.GetRow(i)).OrderBy(r => r.GetCell(2).StringCellValue).ToList();
                Assert.Equal(new[] { "考生|男|" + a + "|" + unit.Name, "考生|女|" + b + "|" + unit.Name },
                    read.Select(r => string.Join("|", Enumerable.Range(0, 4).Select(c => r.GetCell(c).StringCellValue))));
            }
        }

        [Fact]
        public void H17_ImportingAgainSkipsTheCandidatesAlreadyThereAndAUnitImportsItsOwn()
        {
            int exam = NewExam(NewUser()), school = NewSchool();
            var unit = Unit(school);
            string photos = TempDir(), a = "A" + U(), b = "B" + U();
            Photo(photos, a);
            Photo(photos, b);
            var bll = new RegisterBLL();
            string file = Xlsx(Header, Row(a, unit: school), Row(a, unit: school));
            bll.ImportRegisters(exam, unit.Parent_ID.Value, file, photos);
            bll.ImportRegisters(exam, unit.Parent_ID.Value, file, photos);
            Assert.Single(bll.Retrieve(unit.Code, exam, null));
            // The same candidates are registered for another exam of the unit.
            int next = NewExam(NewUser());
            bll.ImportRegisters(next, unit.Parent_ID.Value, file, photos);
            Assert.Single(bll.Retrieve(unit.Code, next, null));

            // A unit's own sheet has no unit column: every row is the unit's; a is there already.
            var own = Xlsx(Header, new object[] { "考生", b, "男", "r@mail.example" }, new object[] { "考生", a, "男", "r@mail.example" });
            bll.CompanyImportRegisters(exam, school, own, photos);
            bll.CompanyImportRegisters(exam, school, own, photos);
            Assert.Equal(new[] { a, b }, bll.Retrieve(school, exam, null).Select(r => r.IDCard).OrderBy(s => s));
        }

        [Theory]
        [InlineData(null, "P", "女", "单位", "第1行姓名不能为空")]
        [InlineData("考生", "nophoto", "女", "单位", "第1行未找到 nophoto.jpg 文件")]
        [InlineData("考生", "P", "未知", "单位", "第1行性别格式有误")]
        [InlineData("考生", "P", "女", "abc", "第1行单位编码格式有误")]
        [InlineData("考生", "P", "女", "other", "第1行所对应单位不在本人行管辖范围内")]
        public void H17_ABadRowStopsTheWholeImport(string name, string idCard, string sex, string unitCell, string message)
        {
            int exam = NewExam(NewUser()), school = NewSchool();
            var unit = Unit(school);
            string photos = TempDir(), good = "G" + U();
            Photo(photos, good);
            Photo(photos, "P");
            object cell = unitCell == "单位" ? school.ToString() : unitCell == "other" ? NewSchool().ToString() : unitCell;
            var bad = Row(idCard, sex, cell);
            bad[0] = name;
            string file = Xlsx(Header, bad, Row(good, unit: school));
            Refused(message, () => new RegisterBLL().ImportRegisters(exam, unit.Parent_ID.Value, file, photos));
            Assert.Empty(new RegisterBLL().Retrieve(unit.Code, exam, null));
        }

        #endregion

        #region H18 bind registration units to centres

        [Fact]
        public void H18_UnitsBoundToCentresWithCountsAndSessions()
        {
            var (exam, times) = ExamWithSessions();
            int school = NewSchool(), centre = CentreOf(school, 5);
            var bll = new RegisterExamCenterBindBLL();
            bll.Bind(exam, centre, school, 7, times[0].Id.Value);
            // Binding the same unit and centre again overwrites the one bind.
            bll.Bind(exam, centre, school, 9, times[1].Id.Value);
            var bind = bll.Retrieve(exam, school).Single();
            Assert.Equal((9, times[1].Id), (bind.StudentsCount, bind.SessionTimeId));
            Assert.Equal(bind.Id, bll.RetrieveByExamCenterId(exam, centre).Single().Id);
            // No registrations passed: the bind is 9 over.
            Assert.Equal(-9, bll.GetUnbindStudentsCount(exam, school));

            bll.UpdateSessionTime(exam, centre, times[2].Id.Value);
            Assert.Equal(times[2].Id, bll.Retrieve(bind.Id.Value).SessionTimeId);
            bll.DeleteBindInfo(bind.Id.Value);
            Assert.Empty(bll.Retrieve(exam, school));

            bll.Bind(exam, centre, school, 3, 0);
            bll.Clear(exam);
            Assert.Empty(bll.RetrieveByExamCenterId(centre));
        }

        [Fact]
        public void H18_BindingNeedsRoomsEnoughSessionsAndOwnCentreForABookingAndIsClosedAfterTheDeadline()
        {
            var (exam, times) = ExamWithSessions();
            int school = NewSchool(), own = CentreOf(school, 5), other = CentreOf(NewSchool(), 5);
            var bll = new RegisterExamCenterBindBLL();
            Refused("使用非本单位创建的考点时，不能预约考试时间", () => bll.Bind(exam, other, school, 1, times[0].Id.Value));
            Refused("考点未设置任何考场", () => bll.Bind(exam, CentreOf(school, 0), school, 1, 0));
            Refused("中心还未设置任何考试场次", () => bll.Bind(NewExam(NewUser()), own, school, 1, 0));
            // Five seats a session: 6 candidates need two sessions, only the last one is left.
            Refused("考试剩余场次不能满足分配的考生考试", () => bll.Bind(exam, own, school, 6, times.Last().Id.Value));
            bll.Bind(exam, own, school, 5, times.Last().Id.Value);
            bll.Bind(exam, other, school, 4, 0);
            Assert.Equal(2, bll.Retrieve(exam, school).Count());

            new ExamBLL().UpdateAllowSubmitTime(exam, DateTime.Now.AddMinutes(-1));
            Refused("中心已禁止绑定操作", () => bll.Bind(exam, own, school, 5, 0));
            Refused("中心已禁止变更绑定操作", () => bll.DeleteBindInfo(bll.Retrieve(exam, school).First().Id.Value));
        }

        [Fact]
        public void H18_OnceTheUnitHandsUpItsCandidatesRegisteringReviewAndBindingAreFrozen()
        {
            var (exam, times) = ExamWithSessions();
            int school = NewSchool(), centre = CentreOf(school, 5);
            var unit = Unit(school);
            int org = unit.Parent_ID.Value;
            string photo = Photo(TempDir(), "p");
            var reg = new RegisterBLL();
            var ids = new[] { Registered(exam, unit.Code, photo).Id.Value, Registered(exam, unit.Code, photo).Id.Value };
            reg.Audit(ids, true);
            var bll = new RegisterExamCenterBindBLL();
            bll.Bind(exam, centre, school, 2, times[0].Id.Value);
            Assert.Equal(0, bll.GetUnbindStudentsCount(exam, school));
            new OrgStudentsAuditBLL().SubmitAudit(school, exam);

            Refused("报名信息已经被冻结", () => reg.Add(Reg(exam, unit.Code), photo));
            Refused("正在等待上级审核", () => reg.Audit(ids, false));
            Refused("报名信息提交至上级审核", () => bll.Bind(exam, centre, school, 2, 0));
            int bind = bll.Retrieve(exam, school).Single().Id.Value;
            Refused("报名信息提交至上级审核", () => bll.DeleteBindInfo(bind));

            new OrgStudentsAuditBLL().Audit(exam, new[] { school }, org, true);
            Refused("单位审核考生已经结束", () => reg.Add(Reg(exam, unit.Code), photo));
            Refused("上级已经审核通过", () => bll.Bind(exam, centre, school, 2, 0));
            Assert.Equal(ids.OrderBy(i => i), reg.RetrieveByExamId(exam, org, Enum_StudentAudit.Audited).Select(r => r.Id.Value).OrderBy(i => i));
            Assert.Equal(bind, bll.RetrieveByExamId(exam, org, Enum_StudentAudit.Audited).Single().Id);
            Assert.Equal(2, bll.GetBindedStudentsCount(exam, org, centre, Enum_StudentAudit.Audited));
            // Moving the centre's session: two passed candidates on five seats fit in the last one.
            bll.UpdateSessionTime(exam, centre, times.Last().Id.Value);
            Assert.Equal(times.Last().Id, bll.Retrieve(bind).SessionTimeId);
        }

        #endregion

        #region H19 exam fees

        /// <summary>A fee sheet (.xls): office code in column 1, unit code in column 3, paid (1/0) in column 5.</summary>
        static string FeeSheet(params (string org, string unit, int paid)[] rows)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("缴费");
            var head = sheet.CreateRow(0);
            foreach (var (c, t) in new[] { (0, "人行"), (1, "人行编码"), (2, "单位"), (3, "单位编码"), (4, "金额"), (5, "已缴费") })
                head.CreateCell(c).SetCellValue(t);
            for (int i = 0; i < rows.Length; i++)
            {
                var row = sheet.CreateRow(i + 1);
                row.CreateCell(1).SetCellValue(rows[i].org);
                row.CreateCell(3).SetCellValue(rows[i].unit);
                row.CreateCell(4).SetCellValue(100);
                row.CreateCell(5).SetCellValue(rows[i].paid);
            }
            string file = Path.Combine(TempDir(), "fees.xls");
            using (var fs = File.Create(file)) book.Write(fs);
            return file;
        }

        [Fact]
        public void H19_FeesImportedPerUnitAndReimportUpdatesThem()
        {
            int exam = NewExam(NewUser()), org = NewOrg();
            int a = new SchoolBLL().CreateSchool(Dongcheng, "S" + U(), "单位" + U(), org);
            int b = new SchoolBLL().CreateSchool(Dongcheng, "S" + U(), "单位" + U(), org);
            string o = Unit(org).Code, ca = Unit(a).Code, cb = Unit(b).Code;
            var bll = new ExamFeesBLL();
            bll.Import(exam, FeeSheet((o, ca, 1), (o, cb, 0)));
            Assert.True(bll.Retrieve(exam, a).Payed);
            Assert.False(bll.Retrieve(exam, b).Payed);
            Assert.Equal(new[] { a }, bll.RetrieveByOrg(exam, org, true).Select(f => f.CompanyId.Value));
            Assert.Equal(2, bll.RetrieveByOrg(exam, org).Count());

            bll.Import(exam, FeeSheet((o, cb, 1)));
            Assert.True(bll.Retrieve(exam, b).Payed);
            Assert.Equal(2, bll.RetrieveByOrg(exam, org, true).Count());
            Assert.Empty(bll.RetrieveByOrg(NewExam(NewUser()), org));
        }

        #endregion

        #region H20 big-exam administrators

        [Fact]
        public void H20_AdministratorsOfAnArrangedExamByRoomSessionAndUser()
        {
            var x = Arranged(NewUser());
            var admins = BigExamAdminBLL.GetInstance;
            Assert.Same(admins, BigExamAdminBLL.GetInstance);
            var rooms = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(x.centre).ToList();
            var roomAdmins = admins.RetrieveAdminsByExamId(x.exam, Enum_AdminType.Room);
            Assert.Equal(rooms.Select(r => r.Id.Value).OrderBy(i => i), roomAdmins.Select(a => a.ExamRoomID.Value).OrderBy(i => i));
            foreach (var room in rooms)
            {
                var admin = admins.RetrieveRoomAdminByExamIdAndRoomID(x.exam, room.Id.Value);
                Assert.Equal(room.Id, admins.RetrieveByAdminId(admin.UserID.Value, Enum_AdminType.Room).Single().ExamRoomID);
            }
            Assert.Subset(new HashSet<int?>(admins.RetrieveRoomAdmin().Select(a => a.Id)), new HashSet<int?>(roomAdmins.Select(a => a.Id)));

            DataAdapter.DataList<ExamSession> sessions;
            new ExamBLL().RetrieveExamSessionsByExamID(x.exam, out sessions);
            foreach (var s in sessions.data.rows)
                Assert.Equal(s.ExamRoomId, admins.RetrieveAdminByExamSessionID(s.Id.Value).ExamRoomID);
            var centreAdmin = admins.RetrieveAdminsByExamId(x.exam, Enum_AdminType.CenterAdmin).Single();
            Assert.Equal(Enum_AdminType.CenterAdmin, admins.RetrieveByAdminId(centreAdmin.UserID.Value).Single().AdminType);

            admins.Delete(new Filter_BigAdmin { ExamID = x.exam, AdminType = Enum_AdminType.Invignlator });
            Assert.Null(admins.RetrieveAdminByExamSessionID(sessions.data.rows[0].Id.Value));
            Assert.Equal(roomAdmins.Count, admins.RetrieveAdminsByExamId(x.exam, Enum_AdminType.Room).Count);
        }

        #endregion

        #region H21 province dashboard counts

        [Fact]
        public void H21_CandidatesAndOpenedRoomsOfTheCentresCity()
        {
            int user = NewUser();
            var x = Arranged(user);
            var bll = Bll(user);
            Assert.Equal(new[] { ("北京", 7) }, bll.GetAllCityStudents(x.exam).Select(c => (c.CityName, c.Count)));
            Assert.Equal(new[] { ("北京", 0) }, bll.GetExamCenterOpenStatus(x.exam).Select(c => (c.CityName, c.OpenCount)));

            var admin = BigExamAdminBLL.GetInstance.RetrieveAdminsByExamId(x.exam, Enum_AdminType.Room).First();
            Assert.True(new PackageBLL().EnsureOpenExam(admin.ExamRoomID.Value, admin.UserID.Value, "M1"));
            Assert.Equal(new[] { ("北京", 1) }, bll.GetExamCenterOpenStatus(x.exam).Select(c => (c.CityName, c.OpenCount)));
        }

        /// <summary>A centre of its own school in the area, with one room seating its n bound examinees.</summary>
        static int CentreIn(int user, int exam, string area, int n)
        {
            int school = new SchoolBLL().CreateSchool(area, "S" + U(), "学校" + U(), NewOrg());
            new ClassRoomBLL().Create(new ClassRoom { SchoolID = school, RoomName = "机房", Location = "楼", ComputerCount = n });
            AddStudents(exam, school, n);
            int centre = NewCenter(exam, school);
            Bll(user).AddExamCenterBind(exam, Bind(centre, (school, n)));
            return centre;
        }

        [Fact]
        public void H21_CentresOfOneMunicipalityShareItsNameAndItsOpenCount()
        {
            int user = NewUser();
            var bll = Bll(user);
            DateTime day = DateTime.Today.AddDays(1);
            int exam = bll.CreateBasicInfo(new Exams
            {
                ExamName = "统考" + U(), PaperType = Enum_PaperType.随机卷, PaperSolution = NewScheme(user), ArrangeMentMode = Enum_ArrangeMentMode.自由编排,
                ExamTime = 60, ExamStartTime = day.AddHours(8), ExamEndTime = day.AddHours(18)
            }, true);
            var centres = new[] { CentreIn(user, exam, Dongcheng, 2), CentreIn(user, exam, "110102", 3), CentreIn(user, exam, "120101", 4) };
            bll.AutoCrateSessionTime(exam, day.AddHours(8), 30);
            Wait(bll.AutoArrangeStudents(exam));

            // One row a centre for the candidates, one row a city for the opened rooms.
            Assert.Equal(new[] { ("北京", 2), ("北京", 3), ("天津", 4) }, bll.GetAllCityStudents(exam).Select(c => (c.CityName, c.Count)).OrderBy(c => c.Count));
            foreach (var admin in BigExamAdminBLL.GetInstance.RetrieveAdminsByExamId(exam, Enum_AdminType.Room))
                new PackageBLL().EnsureOpenExam(admin.ExamRoomID.Value, admin.UserID.Value, "M1");
            Assert.Equal(new[] { ("北京", 2), ("天津", 1) }, bll.GetExamCenterOpenStatus(exam).Select(c => (c.CityName, c.OpenCount)).OrderBy(c => c.Item1, StringComparer.Ordinal));
        }

        #endregion
    }
}
