using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.BLL.Security;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Framework.Model;
using NPOI.SS.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Section C: users and permissions, from the started system.
    /// </summary>
    [Collection("started")]
    public class SectionCTests
    {
        #region helpers

        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>A staff account made through UserBLL.Create.</summary>
        private static int NewTeacher(string userName, string password = "pw1", string personNumber = null)
        {
            int id;
            Assert.Equal(Enum_Result.Success, new UserBLL().Create(new UserInfo
            {
                UserName = userName,
                Password = password,
                RealName = "教师" + userName,
                PersonNumber = personNumber,
                Type = Enum_UserType.TeacherUser
            }, out id));
            return id;
        }

        private static Enum_Result Login(string userName, string password, string ip, out UserInfo user)
        {
            string browser, outIp;
            return new UserBLL().Login(userName, password, out user, ip, out browser, out outIp);
        }

        /// <summary>The first region code the base codes hold.</summary>
        private static string AreaCode()
        {
            return BaseCodeBLL.GetAllAreas().First(x => x.Code != null && x.Code.Length == 6).Code;
        }

        private static int NewSchool(string code, int parentId = 0)
        {
            return new SchoolBLL().CreateSchool(AreaCode(), code, "学校" + code, parentId);
        }

        /// <summary>An organisation that governs the first region.</summary>
        private static int NewOrganisation()
        {
            string area = AreaCode();
            int org;
            new ComGroupBLL().Create(new ComGroup<ComOrganization>
            {
                Detail = new ComOrganization(),
                Group_Flag = Enum_GroupFlags.Organization,
                Name = Unique("单位"),
                Code = Unique("O"),
                AreaCode = area,
                GovernAreaCode = area,
                Parent_ID = 0
            }, out org);
            return org;
        }

        /// <summary>Runs the action with a setting changed, then puts the stored value back.</summary>
        private static void WithSetting(SystemSettingsBLL.Enum_Key key, string value, Action action)
        {
            string old = SystemSettingsBLL.GetVolatileValue(key, false);
            SystemSettingsBLL.SetValue(key, value);
            SystemSettingsBLL.GetVolatileValue(key, false);
            try
            {
                action();
            }
            finally
            {
                SystemSettingsBLL.SetValue(key, old);
                SystemSettingsBLL.GetVolatileValue(key, false);
            }
        }

        /// <summary>Runs the action as the centre version (a centre licence), then back to the school version.</summary>
        private static void AsCentre(Action action)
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

        private static int NewRole(params int[] operationIds)
        {
            return new RoleInfosBLL().Create(new RoleInfos { RoleName = Unique("角色"), OperationIDs = operationIds.ToList() });
        }

        #endregion

        #region C1 login

        [Fact]
        public void C1_StaffLogsInIsListedOnlineAndIsLoggedOut()
        {
            string name = Unique("t");
            int id = NewTeacher(name, "secret");

            UserInfo user;
            Assert.Equal(Enum_Result.Success, Login(name, "secret", "198.51.100.11", out user));
            Assert.Equal(id, user.Id);

            List<OnlineUser> online;
            new UserBLL().RetrieveAllOnlineStatus(out online);
            Assert.Equal(name, online.Single(x => x.UserID == id).UserName);

            // A user deleted while online leaves the list of the others readable.
            string gone = Unique("t");
            int goneId = NewTeacher(gone, "secret");
            Assert.Equal(Enum_Result.Success, Login(gone, "secret", "198.51.100.15", out user));
            new UserBLL().DeleteUserLogical(goneId);
            Assert.Equal(Enum_Result.Success, new UserBLL().RetrieveAllOnlineStatus(out online));
            Assert.Equal(name, online.Single(x => x.UserID == id).UserName);
            new UserBLL().DeleteStatuByUserID(goneId);

            Assert.Equal(Enum_Result.Success, new UserBLL().DeleteStatuByUserID(id));
            Assert.Equal(Enum_Result.NoFindRow, new UserBLL().DeleteStatuByUserID(id));
        }

        [Fact]
        public void C1_LoginCountsLoginsAndAcceptsThePasswordInPlainOrMd5()
        {
            string name = Unique("t");
            int id = NewTeacher(name, MD5.Encrypt("plain"));
            UserInfo user;
            Assert.Equal(Enum_Result.Success, Login(name, "plain", "198.51.100.12", out user));
            new UserBLL().DeleteStatuByUserID(id);
            Assert.Equal(Enum_Result.Success, Login(name, MD5.Encrypt("plain"), "198.51.100.12", out user));
            new UserBLL().DeleteStatuByUserID(id);

            UserInfo stored;
            new UserBLL().Retrieve(id, out stored);
            Assert.Equal(2, stored.LoginNum);
            Assert.NotNull(stored.CurrentLoginDate);
        }

        [Fact]
        public void C1_SeededAdministratorLogsIn()
        {
            UserInfo user;
            Assert.Equal(Enum_Result.Success, Login("admin", "admin123", "198.51.100.13", out user));
            new UserBLL().DeleteStatuByUserID(user.Id.Value);
        }

        [Fact]
        public void C1_RefusedLogins()
        {
            string name = Unique("t");
            int id = NewTeacher(name, "secret");
            UserInfo user;
            Assert.Equal(Enum_Result.PasswordError, Login(name, "wrong", "198.51.100.14", out user));
            Assert.Equal(Enum_Result.UserNoFind, Login(Unique("nobody"), "secret", "198.51.100.14", out user));

            new UserBLL().Update(new UserInfo { Id = id, Active_Flag = Enum_ActiveFlag.Forbidden });
            Assert.Equal(Enum_Result.UserHadForbitude, Login(name, "secret", "198.51.100.14", out user));

            new UserBLL().DeleteUserLogical(id);
            Assert.Equal(Enum_Result.UserNoFind, Login(name, "secret", "198.51.100.14", out user));
        }

        [Fact]
        public void C1_AnOrganisationLogsInWithItsCodeButHasNoAccountToSwitchToSchoolMode()
        {
            string area = AreaCode(), code = Unique("O");
            int org;
            new ComGroupBLL().Create(new ComGroup<ComOrganization>
            {
                Detail = new ComOrganization(), Group_Flag = Enum_GroupFlags.Organization, Name = Unique("单位"), Code = code,
                AreaCode = area, GovernAreaCode = area, Parent_ID = 0
            }, out org);
            // A new group's password is the default one, as the login page sends it: hashed.
            string password = MD5.Encrypt("123456");
            UserInfo user;
            Assert.Equal(Enum_Result.PasswordError, Login(code, "wrong", "198.51.100.16", out user));
            Assert.Equal(Enum_Result.Success, Login(code, password, "198.51.100.16", out user));
            Assert.Equal(org, user.Group_ID);
            string browser, outIp;
            var refused = Assert.Throws<ApplicationException>(() => new UserBLL().Login(code, password, out user, "198.51.100.16", out browser, out outIp, switchToSchoolMode: true));
            Assert.Equal("没有切换模式的权限", refused.Message);
        }

        [Fact]
        public void C1_IpOutsideTheAllowListIsRefusedUntilAdded()
        {
            string name = Unique("t");
            NewTeacher(name, "secret");
            string ip = "203.0.113.77";
            WithSetting(SystemSettingsBLL.Enum_Key.IfLimitIPOnLoginKey, "1", () =>
            {
                UserInfo user;
                Assert.Equal(Enum_Result.IpIllegal, Login(name, "secret", ip, out user));
                Assert.Equal(Enum_Result.IpIllegal, Login(name, "secret", "2001:db8::77", out user));

                // The range runs across the end of the third part of the address.
                int ipId;
                new CustomIpBaseBLL().Create("203.0.113.70-203.0.114.10", out ipId);
                try
                {
                    Assert.Equal(Enum_Result.Success, Login(name, "secret", ip, out user));
                    new UserBLL().DeleteStatuByUserID(user.Id.Value);
                }
                finally
                {
                    new CustomIpBaseBLL().Delete(new[] { ipId });
                }
            });
        }

        [Fact]
        public void C1_SecondLoginIsRefusedOnlyWhenSingleLoginIsOn()
        {
            TimeSpan interval = ReLoginManager.CheckOnlineIntervalTime;
            ReLoginManager.CheckOnlineIntervalTime = TimeSpan.FromMinutes(10);
            string a = Unique("t"), b = Unique("t");
            int idA = NewTeacher(a, "secret"), idB = NewTeacher(b, "secret");
            UserInfo user;
            try
            {
                Assert.Equal(Enum_Result.Success, Login(a, "secret", "198.51.100.21", out user));
                Assert.Equal(Enum_Result.Success, Login(a, "secret", "198.51.100.22", out user));
                WithSetting(SystemSettingsBLL.Enum_Key.IfLimitIPInExamSessionKey, "1", () =>
                {
                    Assert.Equal(Enum_Result.UserHasLoginAtOtherMachine, Login(a, "secret", "198.51.100.22", out user));
                    Assert.Equal(Enum_Result.Success, Login(a, "secret", "198.51.100.21", out user));
                    Assert.Equal(Enum_Result.MachineHasLoginUser, Login(b, "secret", "198.51.100.21", out user));
                });
            }
            finally
            {
                new UserBLL().DeleteStatuByUserID(idA);
                new UserBLL().DeleteStatuByUserID(idB);
                ReLoginManager.CheckOnlineIntervalTime = interval;
            }
        }

        #endregion

        #region C2 user accounts

        [Fact]
        public void C2_CreateRetrieveUpdateDeleteUser()
        {
            string name = Unique("u");
            int id = NewTeacher(name);
            var bll = new UserBLL();
            Assert.True(bll.UserNameIsExisted(name));

            Assert.Equal(Enum_Result.Success, bll.Update(new UserInfo { Id = id, UserName = name, RealName = "新名字" }));
            UserInfo stored;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(id, out stored));
            Assert.Equal("新名字", stored.RealName);
            Assert.Equal(Enum_ActiveFlag.Enabled, stored.Active_Flag);

            List<UserInfo> listed;
            bll.Retrieve(new Filter_UserInfo { Ids = new List<int> { id } }, out listed);
            Assert.Single(listed);
            bll.DeleteUserLogical(id);
            bll.Retrieve(new Filter_UserInfo { Ids = new List<int> { id } }, out listed);
            Assert.Empty(listed);

            Assert.Equal(Enum_Result.Success, bll.Delete(id));
            Assert.Equal(Enum_Result.NoFindRow, bll.Retrieve(id, out stored));
        }

        [Fact]
        public void C2_NamesAndPersonNumbersStayUnique()
        {
            string taken = Unique("u"), other = Unique("u"), number = Unique("P");
            NewTeacher(taken, personNumber: number);
            int otherId = NewTeacher(other);
            var bll = new UserBLL();
            int id;
            Assert.Equal(Enum_Result.UserNameIsExisted, bll.Create(new UserInfo { UserName = taken, Type = Enum_UserType.TeacherUser }, out id));
            Assert.Equal(Enum_Result.RyIDIsExisted, bll.Create(new UserInfo { UserName = Unique("u"), PersonNumber = number, Type = Enum_UserType.TeacherUser }, out id));
            Assert.Equal(Enum_Result.UserNameIsExisted, bll.Update(new UserInfo { Id = otherId, UserName = taken }));
            Assert.Equal(Enum_Result.RyIDIsExisted, bll.Update(new UserInfo { Id = otherId, PersonNumber = number, Type = Enum_UserType.TeacherUser }));

            Assert.Throws<PropertyException>(() => bll.Create(new UserInfo { UserName = Unique("u") }, out id));
            Assert.Throws<PropertyException>(() => bll.Create(new UserInfo { Type = Enum_UserType.TeacherUser }, out id));
        }

        [Fact]
        public void C2_StudentWithoutUserNameTakesPersonNumberAndManagerCannotBeDeleted()
        {
            string number = Unique("S");
            int id;
            Assert.Equal(Enum_Result.Success, new UserBLL().Create(new UserInfo { PersonNumber = number, RealName = "学生", Type = Enum_UserType.StudentUser }, out id));
            UserInfo stored;
            new UserBLL().Retrieve(id, out stored);
            Assert.Equal(number, stored.UserName);

            int manager = NewTeacher(Unique("m"));
            int school = NewSchool(Unique("X"));
            new ComGroupBLL().SetManagerOfGroup(manager, new[] { school });
            Assert.Throws<RowHasQuotedException>(() => new UserBLL().Delete(manager));
            Assert.Equal(Enum_Result.Success, new UserBLL().Retrieve(manager, out stored));
        }

        #endregion

        #region C3 passwords

        [Fact]
        public void C3_ChangePasswordNeedsTheOldOne()
        {
            string name = Unique("t");
            int id = NewTeacher(name, "old");
            var bll = new UserBLL(id);
            Assert.Throws<PropertyException>(() => bll.ChangePassword("bad", "new"));
            bll.ChangePassword("old", "new");
            Assert.True(new UserBLL(id).CheckPassword("new"));
            UserInfo user;
            Assert.Equal(Enum_Result.PasswordError, Login(name, "old", "198.51.100.31", out user));
            Assert.Equal(Enum_Result.Success, Login(name, "new", "198.51.100.31", out user));
            new UserBLL().DeleteStatuByUserID(id);

            Assert.Throws<PropertyException>(() => new UserBLL().ChangePassword("old", "new"));
        }

        [Fact]
        public void C3_OrganisationAdministratorPasswordChangeAndReset()
        {
            string code = Unique("X");
            int school = NewSchool(code);
            string initial = MD5.Encrypt("123456");
            UserInfo user;
            Assert.Equal(Enum_Result.Success, Login(code, initial, "198.51.100.32", out user));
            Assert.Equal(Enum_UserType.SchoolLeader, user.Type);
            Assert.Equal(school, user.Group_ID);

            Assert.Throws<PropertyException>(() => new UserBLL(school).ChangeOrgAdminPassword("bad", "n1"));
            new UserBLL(school).ChangeOrgAdminPassword(initial, "n1");
            Assert.Equal(Enum_Result.PasswordError, Login(code, initial, "198.51.100.32", out user));
            Assert.Equal(Enum_Result.Success, Login(code, "n1", "198.51.100.32", out user));

            new UserBLL(school).ResetPassword(school, "n2");
            Assert.Equal(Enum_Result.Success, Login(code, "n2", "198.51.100.32", out user));
        }

        #endregion

        #region C4 managed organisations and areas

        [Fact]
        public void C4_ManagedOrganisationsAndTheirAreas()
        {
            int manager = NewTeacher(Unique("m"));
            int org = NewOrganisation();
            int school = NewSchool(Unique("X"), org);
            new ComGroupBLL().SetManagerOfGroup(manager, new[] { org });

            var bll = new UserBLL();
            List<ComGroup> groups;
            Assert.Equal(Enum_Result.Success, bll.GetControldAreas(manager, out groups));
            Assert.Equal(new[] { org, school }.OrderBy(x => x), groups.Select(x => x.Id.Value).OrderBy(x => x));
            bll.GetControldAreas(manager, out groups, Enum_GroupFlags.School);
            Assert.Equal(school, groups.Single().Id);

            List<BaseCode> areas;
            Assert.Equal(Enum_Result.Success, bll.GetControldAreas(manager, out areas));
            Assert.Equal(AreaCode(), areas.Single().Code);

            Assert.Equal(Enum_Result.NoFindRow, bll.GetControldAreas(NewTeacher(Unique("m")), out groups));
            Assert.Equal(Enum_Result.NoFindRow, bll.GetControldAreas(-1, out areas));
        }

        #endregion

        #region C5 teachers

        private static TeacherUser NewTeacherUser(int? groupId = null)
        {
            var teacher = new TeacherUser
            {
                UserName = Unique("tt"),
                Password = "pw",
                RealName = "老师",
                PersonNumber = Unique("N"),
                Group_ID = groupId,
                Type = Enum_UserType.教师用户
            };
            Assert.Equal(Enum_Result.成功, new TeacherUserBLL().Create(teacher));
            return teacher;
        }

        [Fact]
        public void C5_TeachersAreCreatedListedAndUpdated()
        {
            int org = NewOrganisation();
            int group = NewSchool(Unique("X"), org);
            TeacherUser t = NewTeacherUser(group);
            var bll = new TeacherUserBLL();

            // A group's teachers are those of the groups under it.
            DataList<TeacherUser> page;
            bll.Retrieve(new Filter_TeacherUsers { Group_ID = org }, 10, 1, out page);
            Assert.Equal(t.UserName, page.data.rows.Single().UserName);
            Assert.Equal(1, page.count);
            Assert.Equal(t.UserName, bll.RetrieveTeacherByGroupID(group).Single().UserName);
            Assert.Contains(bll.GetAllTeacher(), x => x.Id == t.Id);

            string renamed = Unique("tt");
            Assert.Equal(Enum_Result.成功, bll.Update(new TeacherUser { Id = t.Id, UserName = renamed, RealName = "改名" }));
            TeacherUser stored;
            bll.Retrieve(t.Id.Value, out stored);
            Assert.Equal(renamed, stored.UserName);
            Assert.Equal("改名", stored.RealName);

            // An update with id 0 creates the teacher.
            string added = Unique("tt");
            Assert.Equal(Enum_Result.成功并生成新的ID, bll.Update(new TeacherUser { Id = 0, UserName = added, PersonNumber = Unique("N"), Type = Enum_UserType.教师用户 }));
            Assert.True(bll.UserNameIsExisted(added));
        }

        [Fact]
        public void C5_TeacherNamesStayUnique()
        {
            TeacherUser a = NewTeacherUser(), b = NewTeacherUser();
            var bll = new TeacherUserBLL();
            Assert.Equal(Enum_Result.操作失败, bll.Create(new TeacherUser { UserName = a.UserName, Type = Enum_UserType.教师用户 }));
            Assert.Equal(Enum_Result.操作失败, bll.Create(new TeacherUser { UserName = Unique("tt"), PersonNumber = a.PersonNumber, Type = Enum_UserType.教师用户 }));
            Assert.Equal(Enum_Result.用户名已经存在, bll.Update(new TeacherUser { Id = b.Id, UserName = a.UserName }));
            Assert.Equal(Enum_Result.成功, bll.Update(new TeacherUser { Id = b.Id, UserName = b.UserName, RealName = "同名" }));
            Assert.Equal(Enum_Result.成功, bll.Update(new TeacherUser { Id = b.Id, RealName = "不改用户名" }));
            TeacherUser stored;
            bll.Retrieve(b.Id.Value, out stored);
            Assert.Equal(b.UserName, stored.UserName);
            Assert.Equal("不改用户名", stored.RealName);
        }

        [Fact]
        public void C5_TeacherListCarriesRoleNames()
        {
            int org = NewOrganisation();
            TeacherUser t = NewTeacherUser(NewSchool(Unique("X"), org));
            int role = NewRole(1);
            new UserRoleRangeBindInfosBLL().Save(t.Id.Value, new List<int> { role });
            DataList<TeacherUser> page;
            new TeacherUserBLL().Retrieve(new Filter_TeacherUsers { Group_ID = org }, 10, 1, out page, NeedRoleInfo: true);
            Assert.Equal(role.ToString(), page.data.rows.Single().RoleIDs);
            Assert.Equal(new RoleInfosBLL().Retrieve(role).RoleName, page.data.rows.Single().RoleNames);
        }

        #endregion

        #region C6 import teachers from Excel

        /// <summary>A workbook file in a temp folder, one row a string array.</summary>
        private static string WriteWorkbook(bool xlsx, params string[][] rows)
        {
            IWorkbook book = xlsx ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            ISheet sheet = book.CreateSheet("教师");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            string dir = Path.Combine(Path.GetTempPath(), "section-c", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, xlsx ? "teachers.xlsx" : "teachers.xls");
            using (var fs = File.Create(file))
                book.Write(fs);
            return file;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void C6_TeachersAreImportedFromAWorkbook(bool xlsx)
        {
            string code = Unique("X");
            int school = NewSchool(code);
            string taken = Unique("t");
            NewTeacher(taken);
            string a = Unique("i"), b = Unique("i"), twice = Unique("i"), badCode = Unique("i");
            string file = WriteWorkbook(xlsx,
                new[] { "用户名", "密码", "姓名", "学校编码" },
                new[] { a, null, "张三", code },
                new[] { b, "pwB", "李四", code },
                new[] { twice, "x", "重复一", code },
                new[] { twice, "x", "重复二", code },
                new[] { taken, "x", "王五", code },
                new[] { badCode, "x", "赵六", "NOSUCHCODE" },
                new[] { Unique("i"), "x" });

            ImportAsyncRsult result;
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            {
                result = new TeacherUserBLL().ImportTeacherUsersAsync(stream, xlsx ? Enum_SpreadSheetExtension.XLSX : Enum_SpreadSheetExtension.XLS, System.Text.Encoding.UTF8);
                for (int i = 0; i < 300 && !result.IsCompleted; i++)
                    Thread.Sleep(100);
            }
            Assert.True(result.IsCompleted);
            Assert.Equal(100, result.DonePercent);
            Assert.Contains(result.Errors, x => x.Contains("第8行数据无效"));
            Assert.Contains(result.Errors, x => x.Contains("“" + twice + "”的用户名重复"));
            Assert.Contains(result.Errors, x => x.Contains(taken + "的用户名与系统中现有的用户名冲突"));
            Assert.Contains(result.Errors, x => x.Contains("第6行学校编码错误"));

            var imported = new TeacherUserBLL().RetrieveTeacherByGroupID(school);
            Assert.Equal(new[] { a, b }.OrderBy(x => x), imported.Select(x => x.UserName).OrderBy(x => x));
            Assert.Equal("李四", imported.Single(x => x.UserName == b).RealName);
            Assert.Equal(MD5.Encrypt("pwB"), imported.Single(x => x.UserName == b).Password);
            Assert.False(new UserBLL().UserNameIsExisted(twice) || new UserBLL().UserNameIsExisted(badCode));

            UserInfo user;
            Assert.Equal(Enum_Result.Success, Login(a, "123456", "198.51.100.41", out user));
            new UserBLL().DeleteStatuByUserID(user.Id.Value);
        }

        [Fact]
        public void C6_CsvIsRefusedAndAnUnreadableWorkbookEndsTheImportWithItsError()
        {
            Assert.Throws<ApplicationException>(() => new TeacherUserBLL().ImportTeacherUsersAsync(new MemoryStream(), Enum_SpreadSheetExtension.CSV, System.Text.Encoding.UTF8));

            var result = new TeacherUserBLL().ImportTeacherUsersAsync(new MemoryStream(new byte[] { 1, 2, 3 }), Enum_SpreadSheetExtension.XLSX, System.Text.Encoding.UTF8);
            for (int i = 0; i < 100 && !result.IsCompleted; i++)
                Thread.Sleep(100);
            Assert.True(result.IsCompleted);
            Assert.Equal(Enum_Result.OtherFaults, result.Result);
            Assert.NotEmpty(result.Errors);
        }

        #endregion

        #region C7 export invigilator and room-admin accounts

        [Fact]
        public void C7_AdministratorAccountsAreExportedPerExamAndPerCentre()
        {
            int creator = NewTeacher(Unique("e"));
            int exam = NewExam(creator);
            int school = NewSchool(Unique("X"));
            int centre;
            Assert.Equal(Enum_Result.Success, ExamCenterBLL.GetInstance.CreateExamCenter(new ExamCenter { ExamId = exam, SchoolId = school, Name = "第一考点", Code = Unique("K") }, out centre));
            // The accounts are made by the arrangement (AutoArrangeBase); here the same rows are written directly.
            string roomAdmin = Unique("kc"), invigilator = Unique("jk");
            var admins = new BELDARIO.Exam.SQLServerDAL.BigExamAdminDAL();
            admins.Add(new BigExamAdmin { ExamID = exam, ExamCenterID = centre, UserID = NewTeacher(roomAdmin, "pwRoom"), AdminType = Enum_AdminType.ExamRoomAdmin });
            admins.Add(new BigExamAdmin { ExamID = exam, ExamCenterID = centre, UserID = NewTeacher(invigilator, "pwWatch"), AdminType = Enum_AdminType.监考老师 });

            string dir = Path.Combine(Path.GetTempPath(), "section-c", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var bll = new TeacherUserBLL(creator);
            List<string> files;
            Assert.Equal(Enum_Result.成功, bll.ExportInvigilationAndAdminTeacher(new Filter_BigAdmin { ExamID = exam }, dir, out files, ExportExcel.FileExtensionName._xls));
            string all = File.ReadAllText(files.Single());
            Assert.Contains(roomAdmin, all);
            Assert.Contains("pwRoom", all);
            Assert.Contains("pwWatch", all);
            Assert.Contains("第一考点", all);

            Assert.Equal(Enum_Result.成功, bll.ExportInvigilationAndAdminTeacher(new Filter_BigAdmin { ExamID = exam, AdminType = Enum_AdminType.监考老师 }, dir, out files));
            string perCentre = File.ReadAllText(files.Single());
            Assert.StartsWith("第一考点", Path.GetFileName(files.Single()));
            Assert.Contains(invigilator, perCentre);
            Assert.DoesNotContain(roomAdmin, perCentre);

            Assert.Equal(Enum_Result.请刷新后重试, bll.ExportInvigilationAndAdminTeacher(new Filter_BigAdmin { ExamID = -1 }, dir, out files));
            Assert.Throws<PropertyException>(() => bll.ExportInvigilationAndAdminTeacher(new Filter_BigAdmin(), dir, out files));
        }

        #endregion

        #region C8 roles, C9 operations

        [Fact]
        public void C8_RoleIsCreatedListedUpdatedAndDeleted()
        {
            var bll = new RoleInfosBLL();
            int id = NewRole(1, 1, 5);
            RoleInfos role = bll.GetList().Single(x => x.Id == id);
            Assert.Equal(new[] { 1, 5 }, role.OperationIDs.OrderBy(x => x));
            Assert.Equal(new[] { "查看所有考试", "管理考场及考场分配" }, role.OperationNames.OrderBy(x => x));
            Assert.Equal(Enum_RoleType.Custom, role.RoleType);
            Assert.Contains(id, bll.GetRoleIDsByRoleType(Enum_RoleType.Custom));
            Assert.False(role.IsPartial);

            string name = Unique("角色");
            bll.Update(new RoleInfos { Id = id, RoleName = name, OperationIDs = new List<int> { 4 } });
            role = bll.Retrieve(new Filter_RoleInfos { RoleIDs = new List<int> { id } }, 10, 1).data.rows.Single();
            Assert.Equal(name, role.RoleName);
            Assert.Equal(new[] { 4 }, role.OperationIDs);
            Assert.True(role.IsPartial);

            bll.Delete(new[] { id });
            Assert.Null(bll.Retrieve(id));
        }

        [Fact]
        public void C8_RoleRules()
        {
            var bll = new RoleInfosBLL();
            int id = NewRole(2);
            string taken = bll.Retrieve(id).RoleName;
            Assert.Throws<ApplicationException>(() => bll.Create(new RoleInfos { RoleName = "", OperationIDs = new List<int> { 1 } }));
            Assert.Throws<ApplicationException>(() => bll.Create(new RoleInfos { RoleName = Unique("角色"), OperationIDs = new List<int>() }));
            Assert.Throws<ApplicationException>(() => bll.Create(new RoleInfos { RoleName = taken, OperationIDs = new List<int> { 1 } }));
            Assert.Throws<ApplicationException>(() => bll.Create(new RoleInfos { RoleName = Unique("角色"), OperationIDs = new List<int> { 7 } }));

            int other = NewRole(3);
            Assert.Throws<ApplicationException>(() => bll.Update(new RoleInfos { Id = other, RoleName = taken, OperationIDs = new List<int> { 3 } }));
            bll.Update(new RoleInfos { Id = id, RoleName = taken, OperationIDs = new List<int> { 2, 3 } });
            Assert.Equal(new[] { 2, 3 }, RoleOperationBindInfosBLL.Retrieve(id).OrderBy(x => x));
        }

        [Fact]
        public void C9_OperationsAndTheirBindings()
        {
            Assert.Equal(7, OperationsBLL.AllOperations.Count);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, OperationsBLL.Operations.Select(x => x.Id.Value).OrderBy(x => x));
            Assert.True(OperationsBLL.ContainsPartialOperation(new List<int> { 1, 4 }));
            Assert.False(OperationsBLL.ContainsPartialOperation(new List<int> { 1, 7 }));
            Assert.False(OperationsBLL.AllOperationsIsLeaf(new List<int> { 1, 7 }));
            Assert.True(OperationsBLL.AllOperationsIsLeaf(new List<int> { 1, 2 }));

            int a = NewRole(1, 2), b = NewRole(2, 3);
            Assert.Equal(new[] { 1, 2, 3 }, RoleOperationBindInfosBLL.Retrieve(new List<int> { a, b }).OrderBy(x => x));
            RoleOperationBindInfosBLL.Create(new RoleOperationBindInfos { RoleID = a, OperationID = 6 });
            Assert.Equal(new[] { 1, 2, 6 }, RoleOperationBindInfosBLL.Retrieve(a).OrderBy(x => x));
            Assert.Throws<ApplicationException>(() => RoleOperationBindInfosBLL.Create(new RoleOperationBindInfos { RoleID = a, OperationID = 6 }));
            Assert.Throws<ApplicationException>(() => RoleOperationBindInfosBLL.Create(new RoleOperationBindInfos { RoleID = a, OperationID = 7 }));
            Assert.Throws<ApplicationException>(() => RoleOperationBindInfosBLL.Create(new RoleOperationBindInfos { RoleID = -1, OperationID = 1 }));
            RoleOperationBindInfosBLL.Delete(new Filter_RoleOperationBindInfos { RoleID = a, OperationID = 6 });
            Assert.Equal(new[] { 1, 2 }, RoleOperationBindInfosBLL.Retrieve(a).OrderBy(x => x));
        }

        #endregion

        #region C10 user roles and permission codes, C11 operation check

        [Fact]
        public void C10_UserRolesGivePermissionCodes()
        {
            int user = NewTeacher(Unique("r"));
            int role = NewRole(5);
            var bll = new UserRoleRangeBindInfosBLL();
            bll.Save(user, new List<int> { role, NewRole(1) });
            Assert.Equal(2, UserRoleRangeBindInfosBLL.GetRoleIDs(user).Count);
            bll.Save(user, new List<int> { role });
            Assert.Equal(new[] { role }, UserRoleRangeBindInfosBLL.GetRoleIDs(user));

            // A school visiting the centre gives every staff member every permission: one character per operation
            // (db/schema.sql has 7), then the marking flag when it is asked for.
            StartFixture.Visiting(() => Assert.Equal(new string('1', 7), new UserRoleRangeBindInfosBLL(user).GetPermisionCode()));
            StartFixture.Visiting(() => Assert.Equal(new string('1', 8), new UserRoleRangeBindInfosBLL(user).GetPermisionCode(user, 0, true)));
            AsCentre(() =>
            {
                Assert.Equal("0000101", bll.GetPermisionCode(user));
                Assert.True(bll.CheckSpecialPermisionOfUser(user, Enum_Operations.管理考场及考场分配));
                Assert.False(bll.CheckSpecialPermisionOfUser(user, Enum_Operations.查看所有考试));
                Assert.Throws<UnauthorizedException>(() => bll.CheckSpecialPermisionOfUser(user, Enum_Operations.查看所有考试, true));
                var both = new[] { Enum_Operations.查看所有考试, Enum_Operations.管理考场及考场分配 };
                Assert.True(bll.CheckSpecialPermisionOfUser(user, both));
                Assert.False(bll.CheckSpecialPermisionOfUser(user, both, false));
                Assert.Equal("", bll.GetPermisionCode(NewTeacher(Unique("r"))));
            });
        }

        [Fact]
        public void C10_SaveRejectsUnknownRolesUsersAndRanges()
        {
            int user = NewTeacher(Unique("r"));
            int role = NewRole(1);
            var bll = new UserRoleRangeBindInfosBLL();
            Assert.Throws<ApplicationException>(() => bll.Save(user, new List<int> { role, -5 }));
            Assert.Throws<ApplicationException>(() => bll.Save(-1, new List<int> { role }));
            Assert.Throws<ApplicationException>(() => bll.Save(user, new List<int> { role }, 3));
            Assert.Empty(UserRoleRangeBindInfosBLL.GetRoleIDs(user));
        }

        [Fact]
        public void C11_OperationIsAllowedByTheUsersRoles()
        {
            int allowed = NewTeacher(Unique("a")), refused = NewTeacher(Unique("a"));
            new UserRoleRangeBindInfosBLL().Save(allowed, new List<int> { NewRole(5) });
            new UserRoleRangeBindInfosBLL().Save(refused, new List<int> { NewRole(6) });
            AsCentre(() =>
            {
                Assert.True(AuthorizationBLL.Authenticate(Enum_AllOperaion.查看考场分配界面, allowed));
                Assert.False(AuthorizationBLL.Authenticate(Enum_AllOperaion.查看考场分配界面, refused));
                Assert.True(AuthorizationBLL.Authenticate(Enum_AllOperaion.考试监控_场次详情, refused));
            });
            List<Operation> operations;
            Assert.Equal(Enum_Result.Success, new AuthorizationBLL().Retrieve(out operations));
        }

        #endregion

        #region C12 exam identities

        /// <summary>A big exam's basic information, made by the given user (who becomes its exam administrator).</summary>
        private static int NewExam(int creatorId)
        {
            return new ExamBLL(creatorId).CreateBasicInfo(new Exams
            {
                ExamName = Unique("考试"),
                PaperType = Enum_PaperType.随机卷,
                ArrangeMentMode = Enum_ArrangeMentMode.自由编排,
                ExamStartTime = DateTime.Now.AddDays(1),
                ExamEndTime = DateTime.Now.AddDays(1).AddHours(2)
            }, false);
        }

        [Fact]
        public void C12_UsersAreBoundToExamsInIdentities()
        {
            int creator = NewTeacher(Unique("e")), marker = NewTeacher(Unique("e")), other = NewTeacher(Unique("e"));
            int exam = NewExam(creator);
            var bll = new ExamIdentityUserBindInfosBLL();
            Assert.Contains(Enum_ExamIdentityType.考试管理员, bll.GetIdentityType(exam, creator));

            int bind = bll.Create(new ExamIdentityUserBindInfos { ExamID = exam, UserID = marker, IdentityType = Enum_ExamIdentityType.阅卷管理员 });
            Assert.True(bll.IsManagerOfExam(exam, marker, Enum_ExamIdentityType.阅卷管理员));
            Assert.False(bll.IsManagerOfExam(exam, marker, Enum_ExamIdentityType.考试管理员));
            Assert.True(new ExamIdentityUserBindInfosBLL(marker).IsManagerOfExam(exam, Enum_ExamIdentityType.阅卷管理员));

            bll.Reset(new[] { other }, exam, Enum_ExamIdentityType.阅卷管理员);
            Assert.False(bll.IsManagerOfExam(exam, marker, Enum_ExamIdentityType.阅卷管理员));
            Assert.True(bll.IsManagerOfExam(exam, other, Enum_ExamIdentityType.阅卷管理员));
            Assert.False(bll.Delete(bind));

            int id = bll.Retrieve(new Filter_ExamIdentityUserBindInfos { ExamID = exam, UserID = other }).Single().Id.Value;
            Assert.True(bll.Delete(id));
            Assert.False(bll.Delete(new Filter_ExamIdentityUserBindInfos { ExamID = exam, UserID = other }));
            Assert.True(bll.Delete(new Filter_ExamIdentityUserBindInfos { ExamID = exam, UserID = creator }));
            Assert.Empty(bll.Retrieve(new Filter_ExamIdentityUserBindInfos { ExamID = exam }));
        }

        [Fact]
        public void C12_BindingRulesAndBatchRollBack()
        {
            int user = NewTeacher(Unique("e"));
            int exam = NewExam(user);
            var bll = new ExamIdentityUserBindInfosBLL();
            var type = Enum_ExamIdentityType.阅卷管理员;
            Assert.Throws<ApplicationException>(() => bll.Create(new ExamIdentityUserBindInfos { Id = 1, ExamID = exam, UserID = user, IdentityType = type }));
            Assert.Throws<ApplicationException>(() => bll.Create(new ExamIdentityUserBindInfos { ExamID = exam, UserID = user }));
            Assert.Throws<ApplicationException>(() => bll.Create(new ExamIdentityUserBindInfos { ExamID = -1, UserID = user, IdentityType = type }));
            Assert.Throws<ApplicationException>(() => bll.Create(new ExamIdentityUserBindInfos { ExamID = exam, UserID = -1, IdentityType = type }));

            Assert.Throws<ApplicationException>(() => bll.Create(new List<int> { user, user }, exam, type));
            Assert.Empty(bll.Retrieve(new Filter_ExamIdentityUserBindInfos { ExamID = exam, IdentityType = type }));
            Assert.True(bll.Create(new List<int> { user }, exam, type));
            Assert.Equal(new[] { exam }, bll.GetExamIDByPermision(user, type));
        }

        [Fact]
        public void C12_ManagePermissionMakesAnExamManagerAndAMarker()
        {
            int admin = NewTeacher(Unique("e")), plain = NewTeacher(Unique("e"));
            int exam = NewExam(NewTeacher(Unique("e")));
            new UserRoleRangeBindInfosBLL().Save(admin, new List<int> { NewRole(4) });
            var bll = new ExamIdentityUserBindInfosBLL();
            AsCentre(() =>
            {
                Assert.Equal(Enum_ExamIdentityType.管理指定考试的管理员, Assert.Single(bll.GetIdentityType(exam, admin)));
                Assert.Empty(bll.GetIdentityType(exam, plain));
                Assert.True(bll.HasJudgeOfPermision(admin));
                Assert.False(bll.HasJudgeOfPermision(plain));
            });
        }

        #endregion

        #region C13 notices

        [Fact]
        public void C13_NoticesAreSavedPagedToppedAndDeleted()
        {
            var first = new Notice();
            var second = new Notice();
            NoticeBLL.Save(first);
            NoticeBLL.Save(second);
            Assert.Equal(second.Id, NoticeBLL.GetLatestNotice().Id);
            Assert.NotNull(NoticeBLL.GetNotice(first.Id.Value).CreateTime);

            NoticeBLL.Top(new[] { first.Id.Value });
            Assert.NotNull(NoticeBLL.GetNotice(first.Id.Value).DisplayIndex);
            int total = 0;
            var ids = NoticeBLL.GetNotice(1, 1000, ref total).Select(x => x.Id.Value).ToList();
            Assert.True(ids.IndexOf(first.Id.Value) < ids.IndexOf(second.Id.Value));
            Assert.Equal(ids.Count, total);

            NoticeBLL.Delete(new[] { first.Id.Value, second.Id.Value });
            Assert.Null(NoticeBLL.GetNotice(first.Id.Value));
        }

        #endregion
    }
}
