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
using Framework.Model;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Section B: organisation — base codes, the organisation/school tree and its administrators,
    /// import from Excel, schools, rooms, grades, classes, academic years, campus and staff records,
    /// the login IP allow-list, subjects and sub-scores.
    /// </summary>
    [Collection("started")]
    public class SectionBTests
    {
        // Areas and grades seeded in db/schema.sql.
        const string Beijing = "110000", BeijingCity = "110100", Dongcheng = "110101", Xicheng = "110102";
        // The school version keeps every class under this school (CClassBLL.DefaultSchoolIdInSchoolVersion).
        const int OwnSchool = 1;

        static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);

        static int NewOrg(string name, int? parentId = null, string area = Dongcheng)
        {
            int id;
            new ComGroupBLL().Create(new ComGroup<ComOrganization>
            {
                Name = name, Code = "O" + U(), AreaCode = area, GovernAreaCode = BeijingCity, Parent_ID = parentId,
                Group_Flag = Enum_GroupFlags.Organization, Detail = new ComOrganization { ShortName = name }
            }, out id);
            return id;
        }

        static int NewSchool(int parentId, string name = null) =>
            new SchoolBLL().CreateSchool(Dongcheng, "S" + U(), name ?? "学校" + U(), parentId);

        static int NewTeacher()
        {
            var t = new TeacherUser { UserName = "t" + U(), RealName = "教师", PersonNumber = "P" + U(), Type = Enum_UserType.Teacher, Password = "x" };
            Assert.Equal(Enum_Result.Success, new TeacherUserBLL().Create(t));
            return t.Id.Value;
        }

        static int NewGrade(string name, int schoolId = OwnSchool)
        {
            int id;
            var grade = new Grade { GradeName = name, SchoolID = schoolId };
            if (!new GradeBLL(0).IsExisted(name, schoolId, out id))
                new GradeBLL(0).Create(grade, out id);
            return id;
        }

        static Classe ClassById(int id)
        {
            Classe c;
            new CClassBLL().Retrieve(id, out c);
            return c;
        }

        #region B1 base codes and areas

        [Fact]
        public void B1_AreasByLevelAndCodeNames()
        {
            Assert.All(BaseCodeBLL.GetArea(), a => Assert.EndsWith("0000", a.Code));
            Assert.Contains(BaseCodeBLL.GetArea(), a => a.Code == Beijing);
            Assert.Equal(new[] { BeijingCity }, BaseCodeBLL.GetArea(110000).Select(a => a.Code));
            Assert.Equal(new[] { Dongcheng, Xicheng }, BaseCodeBLL.GetArea(110100).Select(a => a.Code).OrderBy(c => c));
            Assert.Equal("东城区", BaseCodeBLL.GetAreaItem(Dongcheng).Name);
            Assert.True(BaseCodeBLL.HasSon(BeijingCity));
            Assert.False(BaseCodeBLL.HasSon(Dongcheng));
            Assert.Equal(new[] { Beijing, BeijingCity, Dongcheng, Xicheng }, BaseCodeBLL.GetSon(Beijing).Select(a => a.Code).OrderBy(c => c));
            Assert.Equal("初一", BaseCodeBLL.GetCodeName(Enum_CodeType.NJ, "7"));
            List<BaseCode> grades;
            Assert.Equal(Enum_Result.Success, new BaseCodeBLL().Retrieve(Enum_CodeType.NJ, out grades));
            Assert.Contains(grades, g => g.Name == "高二" && g.Code == "11");
        }

        [Theory]
        [InlineData("")]
        [InlineData(Beijing)]
        [InlineData(BeijingCity)]
        [InlineData(Dongcheng)]
        public void B1_AreaQueryOnTheDatabaseMatchesTheCachedOne(string code)
        {
            DataList<BaseCode> fromDb;
            Assert.Equal(Enum_Result.Success, new BaseCodeBLL().GetArea(out fromDb, code));
            var cached = BaseCodeBLL.GetArea(code == "" ? 0 : int.Parse(code));
            Assert.Equal(cached.Select(a => a.Code).OrderBy(c => c), fromDb.data.rows.Select(a => a.Code).OrderBy(c => c));
            Assert.Equal(fromDb.data.rows.Count, fromDb.count);
        }

        [Fact]
        public void B1_AreasOnlyThroughGetAreaAndUnknownCodesRefused()
        {
            List<BaseCode> list;
            BaseCode item;
            int total;
            Assert.Throws<PropertyException>(() => BaseCodeBLL.Retrieve(Enum_CodeType.XZQH));
            Assert.Throws<PropertyException>(() => new BaseCodeBLL().Retrieve(Enum_CodeType.XZQH, out list));
            Assert.Throws<PropertyException>(() => new BaseCodeBLL().Retrieve(Enum_CodeType.XZQH, 10, 1, out list, out total));
            Assert.Throws<PropertyException>(() => BaseCodeBLL.GetCodeName(Enum_CodeType.NJ, "99"));
            Assert.Throws<PropertyException>(() => new BaseCodeBLL().GetAreaItem("1101", out item));
            Assert.Equal(Enum_Result.无结果, new BaseCodeBLL().Retrieve(Enum_CodeType.LGYY, out list));
            // An id lookup searches the areas as well as the other codes.
            Assert.Equal("西城区", BaseCodeBLL.Retrieve(BaseCodeBLL.GetAreaItem(Xicheng).Id.Value).Name);
        }

        #endregion

        #region B2 organisation/school tree

        [Fact]
        public void B2_TreeOfOrganisationAndSchool()
        {
            string orgName = "教育局" + U();
            int org = NewOrg(orgName);
            int school;
            var bll = new ComGroupBLL();
            Assert.Equal(Enum_Result.Success, bll.Create(new ComGroup<School>
            {
                Name = "学校" + U(), AreaCode = Xicheng, Parent_ID = org, Group_Flag = Enum_GroupFlags.School,
                Detail = new School { CompenentAuthoritiesCode = org.ToString(), RegionCode = Xicheng, Code = "S" + U() }
            }, out school));

            ComGroup<ComOrganization> read;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(org, out read));
            Assert.Equal(orgName, read.Detail.Name);
            Assert.Equal(">0>" + org + ">", bll.Retrieve(school).Path);

            DataList<ComGroup> under;
            foreach (bool direct in new[] { false, true })
            {
                Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_ComGroup { Id = org }, int.MaxValue, 1, out under, ComGroupBLL.Enum_GetDescendantWay.ParentID, direct, false));
                Assert.Equal(new[] { school }, under.data.rows.Select(g => g.Id.Value));
            }
            var tree = ComGroupBLL.GetTreeviewData().Select(g => g.Id.Value).ToList();
            Assert.True(tree.IndexOf(org) >= 0 && tree.IndexOf(org) < tree.IndexOf(school));
            DataList<ComGroup> inArea;
            bll.RetrieveAllSchoolsByAreaCode(Beijing, out inArea);
            Assert.Contains(school, inArea.data.rows.Select(g => g.Id.Value));

            Assert.Equal(Enum_Result.Success, bll.Update(new ComGroup<ComOrganization> { Id = org, Name = orgName + "新" }));
            Assert.Equal(orgName + "新", bll.Retrieve(org).Name);
            // a detail refused by its check leaves the group row as it was
            Assert.Throws<PropertyException>(() => bll.Update(new ComGroup<ComOrganization> { Id = org, Name = "他名", Detail = new ComOrganization { Name = "另名" } }));
            Assert.Equal(orgName + "新", new ComGroupDAL().FindBy(org).Name);
            ComOrganization detail;
            var orgs = new ComOrganizationBLL();
            orgs.GetOrganization(org, out detail);
            Assert.Equal(orgName + "新", detail.Name);
            Assert.Equal(Enum_Result.Success, orgs.Update(new ComOrganization { Id = org, Name = detail.Name, ShortName = "简" }));
            Assert.Equal(Enum_Result.Fail, orgs.Update(new ComOrganization { Name = "无ID" }));
            orgs.GetOrganization(org, out detail);
            Assert.Equal("简", detail.ShortName);

            Assert.Equal(Enum_Result.Success, bll.Delete(org));
            Assert.Null(bll.Retrieve(org));
            Assert.Null(bll.Retrieve(school));
        }

        public static IEnumerable<object[]> BadGroups()
        {
            var school = new School { CompenentAuthoritiesCode = "1" };
            yield return new object[] { new ComGroup<School> { Group_Flag = Enum_GroupFlags.School, Detail = school }, "区域编码" };
            yield return new object[] { new ComGroup<School> { AreaCode = "999999", Group_Flag = Enum_GroupFlags.School, Detail = school }, "所属区域不存在" };
            yield return new object[] { new ComGroup<School> { AreaCode = Dongcheng, Parent_ID = -5, Group_Flag = Enum_GroupFlags.School, Detail = school }, "从属机构不存在" };
            yield return new object[] { new ComGroup<School> { AreaCode = Dongcheng, Detail = school }, "机构标识" };
            yield return new object[] { new ComGroup<School> { AreaCode = Dongcheng, Group_Flag = Enum_GroupFlags.Organization, Detail = school }, "不匹配" };
            yield return new object[] { new ComGroup<School> { AreaCode = Dongcheng, Group_Flag = Enum_GroupFlags.School, Detail = new School() }, "主管部门" };
            yield return new object[] { new ComGroup<School> { AreaCode = Dongcheng, GovernAreaCode = Dongcheng, Group_Flag = Enum_GroupFlags.School, Detail = school }, "管理区域" };
            yield return new object[] { new ComGroup<School> { Name = "甲", AreaCode = Dongcheng, Group_Flag = Enum_GroupFlags.School, Detail = new School { Name = "乙", CompenentAuthoritiesCode = "1" } }, "名称必须相同" };
        }

        [Theory]
        [MemberData(nameof(BadGroups))]
        public void B2_CreateRefusesGroupsThatBreakTheRules(ComGroup<School> group, string message)
        {
            int before = new ComGroupBLL().RetrieveAll().Count, id;
            var ex = Assert.Throws<PropertyException>(() => new ComGroupBLL().Create(group, out id));
            Assert.Contains(message, ex.Message);
            Assert.Equal(before, new ComGroupBLL().RetrieveAll().Count);
        }

        [Fact]
        public void B2_OrganisationGovernAreaIsCheckedAndDeleteCanKeepASnapshot()
        {
            int id;
            Assert.Throws<PropertyException>(() => new ComGroupBLL().Create(new ComGroup<ComOrganization>
            {
                Name = "局" + U(), AreaCode = Dongcheng, GovernAreaCode = "110199", Group_Flag = Enum_GroupFlags.Organization, Detail = new ComOrganization()
            }, out id));

            string name = "局" + U();
            int org = NewOrg(name);
            int child = NewSchool(org);
            Assert.Equal(Enum_Result.Success, new ComGroupBLL().Delete(org, false));
            var kept = new ComGroupBLL().Retrieve(org);
            Assert.Equal(name + "(快照)", kept.Name);
            Assert.Equal(Enum_State.snapshot, kept.Status);
            Assert.NotNull(new ComGroupBLL().Retrieve(child));
            // Deleting an id that is not there removes nothing.
            Assert.Equal(Enum_Result.Success, new ComGroupBLL().Delete(-1));
            Assert.NotNull(new ComGroupBLL().Retrieve(child));
        }

        #endregion

        #region B3 organisation administrators

        [Fact]
        public void B3_ManagerOfAGroupManagesItsDescendants()
        {
            int org = NewOrg("局" + U());
            int sub = NewOrg("分局" + U(), org);
            int school = NewSchool(sub);
            int user = NewTeacher();
            int other = NewOrg("局" + U()), otherUser = NewTeacher();
            var bll = new ComGroupBLL();

            Assert.Equal(Enum_Result.Success, bll.SetManagerOfGroup(user, new[] { org }));
            Assert.Equal(new[] { org, sub, school }.OrderBy(i => i), bll.GetManagingGroupOfUserID(user).OrderBy(i => i));
            // The same instance then gives another user another group: only that group and what is under it.
            bll.SetManagerOfGroup(otherUser, new[] { other });
            Assert.Equal(new[] { other }, bll.GetManagingGroupOfUserID(otherUser));
            int[] managers;
            Assert.Equal(Enum_Result.Success, bll.GetAllManagerOfGroup(school, out managers));
            Assert.Equal(new[] { user }, managers);

            // The manager sees the groups managed, with the administrator's name on each.
            DataList<ComGroup> seen;
            Assert.Equal(Enum_Result.Success, new ComGroupBLL(user).Retrieve(new Filter_ComGroup(), 100, 1, out seen));
            Assert.Equal(new[] { org, sub, school }.OrderBy(i => i), seen.data.rows.Select(g => g.Id.Value).OrderBy(i => i));
            Assert.All(seen.data.rows, g => Assert.StartsWith("t", g.AdminUserName));
        }

        [Fact]
        public void B3_SettingManagersReplacesTheUsersGroupsAndChecksInput()
        {
            int first = NewOrg("局" + U()), second = NewOrg("局" + U());
            int user = NewTeacher();
            var bll = new ComGroupBLL();
            bll.SetManagerOfGroup(user, new[] { first });

            Assert.Equal(Enum_Result.Success, bll.SetManagerForGroup(second, new[] { user }));
            Assert.Equal(new[] { second }, bll.GetManagingGroupOfUserID(user));
            Assert.Equal(Enum_Result.inputerror, bll.SetManagerForGroup(second, new int[0]));
            Assert.Throws<PropertyException>(() => bll.SetManagerOfGroup(user, new[] { -1 }));
            Assert.Equal(new[] { second }, bll.GetManagingGroupOfUserID(user));
            // No groups at all: the user manages nothing, and a list with permission check is empty.
            bll.SetManagerOfGroup(user, null);
            Assert.Empty(bll.GetManagingGroupOfUserID(user));
            DataList<ComGroup> seen;
            Assert.Equal(Enum_Result.noresult, new ComGroupBLL(user).Retrieve(new Filter_ComGroup(), 100, 1, out seen));
        }

        #endregion

        #region B4 import organisations and schools from Excel

        static string OrgWorkbook(params string[][] rows)
        {
            string file = Path.Combine(Path.GetTempPath(), "orgimport-" + U() + ".xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("机构");
            var all = new[] { new[] { "人行代码", "机构名称" } }.Concat(rows).ToArray();
            for (int r = 0; r < all.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < all[r].Length; c++)
                    if (all[r][c] != null)
                        row.CreateCell(c).SetCellValue(all[r][c]);
            }
            using (var fs = File.Create(file))
                book.Write(fs);
            return file;
        }

        // code, name, contact, phone, mobile, email, qq, -, parent name, school code, school name, address, -, -, -, -, area name
        static string[] OrgRow(string org, string parent, string schoolCode, string school, string area) =>
            new[] { "C" + U(), org, "联系人", "010", "139", "a@b.c", "1", "", parent, schoolCode, school, "地址", "", "", "", "", area };

        [Fact]
        public void B4_ImportCreatesOrganisationsUnderTheirParentAndSchoolsUnderThem()
        {
            string parent = "省局" + U(), org = "市局" + U(), s1 = "一中" + U(), s2 = "二中" + U(), c1 = "K" + U();
            int parentId = NewOrg(parent);
            string file = OrgWorkbook(OrgRow(org, parent, c1, s1, "东城区"), OrgRow(org, parent, "K" + U(), s2, "西城区"));

            Assert.Equal("", new OrgImport().Import(file));

            var all = new ComGroupBLL().RetrieveAll();
            var created = all.Single(g => g.Name == org);
            Assert.Equal(Enum_GroupFlags.Organization, created.Group_Flag);
            Assert.Equal(parentId, created.Parent_ID);
            var schools = all.Where(g => g.Parent_ID == created.Id).ToList();
            Assert.Equal(new[] { s1, s2 }.OrderBy(n => n), schools.Select(g => g.Name).OrderBy(n => n));
            Assert.Equal(Xicheng, schools.Single(g => g.Name == s2).AreaCode);
            Assert.All(schools, g => Assert.Equal("联系人|010|1", g.Contact + "|" + g.Phone + "|" + g.QQ));
            Assert.Equal(s1, new SchoolBLL().RetrieveByCode(c1).Name);
        }

        [Fact]
        public void B4_ImportReportsRowsItCannotPlaceAndSkipsSchoolsAlreadyThere()
        {
            string parent = "省局" + U(), org = "市局" + U(), s1 = "一中" + U(), s2 = "二中" + U(), s3 = "三中" + U();
            NewOrg(parent);
            string file = OrgWorkbook(
                OrgRow(org, parent, "K" + U(), s1, "东城区"),
                OrgRow(org, parent, "K" + U(), s2, "火星区"),
                OrgRow(org, "无此局" + U(), "K" + U(), s3, "东城区"));

            Assert.Equal(new[] { s2 + ":找不到火星区", s3 + ":父级未创建东城区" }, new OrgImport().Import(file).Split('\n'));
            int count = new ComGroupBLL().RetrieveAll().Count;
            // Again: s1 is there now and is skipped; the other two rows are reported again.
            Assert.Equal(2, new OrgImport().Import(file).Split('\n').Length);
            Assert.Equal(count, new ComGroupBLL().RetrieveAll().Count);
        }

        #endregion

        #region B5 schools with their classrooms

        [Fact]
        public void B5_SchoolWithClassroomsCreatedUpdatedDeleted()
        {
            int org = NewOrg("局" + U());
            string name = "学校" + U(), code = "S" + U();
            var bll = new SchoolBLL();
            bll.Create(new School { Name = name, Code = code, RegionCode = Dongcheng, CompenentAuthoritiesCode = org.ToString() },
                new[] { new ClassRoom { RoomName = "机房1", ComputerCount = 30 }, new ClassRoom { RoomName = "机房2", ComputerCount = 40 } }, org);

            var school = bll.RetrieveByCode(code);
            Assert.Equal(name, school.Name);
            Assert.Equal(Enum_GroupFlags.Control, new ComGroupBLL().Retrieve(school.Id.Value).Group_Flag);
            var rooms = new ClassRoomBLL().Retrieve(new Filter_ClassRoom { SchoolID = school.Id }).OrderBy(r => r.RoomName).ToList();
            Assert.Equal(new[] { "机房1", "机房2" }, rooms.Select(r => r.RoomName));

            rooms[0].ComputerCount = 35;
            bll.Update(new School { Id = school.Id, Name = name + "新", Code = code, RegionCode = Dongcheng },
                new[] { rooms[0], new ClassRoom { RoomName = "机房3", ComputerCount = 20 } }, org);
            Assert.Equal(name + "新", bll.Retrieve(school.Id.Value).Name);
            Assert.Equal(name + "新", new ComGroupBLL().Retrieve(school.Id.Value).Name);
            var after = new ClassRoomBLL().Retrieve(new Filter_ClassRoom { SchoolID = school.Id }).OrderBy(r => r.RoomName).ToList();
            Assert.Equal(new[] { "机房1:35", "机房3:20" }, after.Select(r => r.RoomName + ":" + r.ComputerCount));

            DataList<School> page;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_School { Name = name + "新" }, 10, 1, out page));
            Assert.Equal(1, page.count);
            Assert.Equal(Enum_Result.Success, bll.Delete(new[] { school.Id.Value }));
            Assert.Null(bll.Retrieve(school.Id.Value));
        }

        [Fact]
        public void B5_SchoolCodesAndNamesStayUnique()
        {
            int org = NewOrg("局" + U());
            string code = "S" + U(), name = "学校" + U();
            var bll = new SchoolBLL();
            int id = bll.CreateSchool(Dongcheng, code, name, org);
            Assert.Equal(id, bll.RetrieveByCode(code).Id);
            Assert.Throws<PropertyException>(() => bll.CheckSchoolCodeOnCreate(code));
            Assert.Throws<PropertyException>(() => bll.CreateSchool(Xicheng, code, "学校" + U(), org));
            bll.CheckSchoolCodeOnUpdate(id, code);
            Assert.Throws<PropertyException>(() => bll.Create(new School { Name = "x", Code = "S" + U() }, new ClassRoom[0], org));

            // Same name in the same area: nothing is created.
            int groups = new ComGroupBLL().RetrieveAll().Count;
            bll.Create(new School { Name = name, RegionCode = Dongcheng, CompenentAuthoritiesCode = "1" }, new ClassRoom[0], org);
            Assert.Equal(groups, new ComGroupBLL().RetrieveAll().Count);

            int other = bll.CreateSchool(Dongcheng, "S" + U(), "学校" + U(), org);
            Assert.Throws<PropertyException>(() => bll.Update(new School { Id = other, Name = name, RegionCode = Dongcheng }));
            Assert.Throws<PropertyException>(() => bll.Update(new School { Id = other, Name = "学校" + U(), RegionCode = Dongcheng, Code = code }));
            Assert.Equal(Enum_Result.Success, bll.Update(new School { Id = other, Name = "学校" + U(), RegionCode = Xicheng }));
        }

        [Fact]
        public void B5_UpdateWithIdZeroCreatesTheSchool()
        {
            string name = "学校" + U();
            var bll = new SchoolBLL();
            int org = NewOrg("局" + U());
            NewSchool(org);
            Assert.Equal(Enum_Result.Success, bll.Update(new School { Id = 0, Name = name, RegionCode = Dongcheng, Code = "S" + U() }));
            Assert.Single(bll.Retrieve(new Filter_School { Name = name }));
            // A second one of the same name and area is not created.
            Assert.Equal(Enum_Result.Failure, bll.Update(new School { Id = 0, Name = name, RegionCode = Dongcheng }));
            Assert.Single(bll.Retrieve(new Filter_School { Name = name }));
            // A school made through its group after it takes another id.
            NewSchool(org);
        }

        #endregion

        #region B6 computer rooms

        [Fact]
        public void B6_ComputerRoomsCreatedListedUpdatedDeleted()
        {
            int school = NewSchool(NewOrg("局" + U()));
            var bll = new ClassRoomBLL(0);
            var ids = new List<int>();
            foreach (var n in new[] { "A", "B", "C" })
            {
                int id;
                Assert.Equal(Enum_Result.Success, bll.Create(new ClassRoom { SchoolID = school, RoomName = n, ComputerCount = 10, IPRange = "10.0.0.1-10.0.0.10" }, out id));
                ids.Add(id);
            }
            DataList<ClassRoom> page;
            Assert.Equal(Enum_Result.Success, bll.Retrive(new Filter_ClassRoom { SchoolID = school }, 2, 2, out page));
            Assert.Equal(3, page.count);
            Assert.Single(page.data.rows);

            Assert.Equal(Enum_Result.Success, bll.Update(new ClassRoom { Id = ids[1], ComputerCount = 50 }));
            List<ClassRoom> rooms;
            bll.Retrieve(new Filter_ClassRoom { IDs = new List<int> { ids[1] } }, out rooms);
            Assert.Equal("B:50", rooms.Single().RoomName + ":" + rooms.Single().ComputerCount);

            Assert.Equal(Enum_Result.Success, bll.Delete(new[] { ids[0], ids[2] }));
            Assert.Equal(new[] { ids[1] }, bll.Retrieve(new Filter_ClassRoom { SchoolID = school }).Select(r => r.Id.Value));
        }

        #endregion

        #region B7 grades

        [Fact]
        public void B7_GradesCreatedRenamedDeleted()
        {
            int school = NewSchool(NewOrg("局" + U()));
            var bll = new GradeBLL(0);
            int id;
            Assert.Equal(Enum_Result.Success, bll.Create(new Grade { GradeName = "初一", SchoolID = school }, out id));
            int schoolOfGrade;
            Assert.Equal(7, bll.GetGradeCode(id, out schoolOfGrade));
            Assert.Equal(school, schoolOfGrade);
            int found;
            Assert.True(bll.IsExisted("初一", school, out found));
            Assert.Equal(id, found);

            Assert.Equal(Enum_Result.Success, bll.Update(new Grade { Id = id, GradeName = "初二" }));
            // The grade's own name and school do not count as a grade already created.
            Assert.Equal(Enum_Result.Success, bll.Update(new Grade { Id = id, GradeName = "初二", SchoolID = school }));
            DataList<Grade> page;
            Assert.Equal(Enum_Result.Success, bll.Retrive(new Filter_Grade { SchoolID = school }, 10, 1, out page));
            Assert.Equal(new[] { "初二" }, page.data.rows.Select(g => g.GradeName));

            Assert.Equal(Enum_Result.Success, bll.Delete(new[] { id }));
            Assert.False(bll.IsExisted("初二", school, out found));
        }

        [Fact]
        public void B7_GradeNamesMustBePresetAndUniquePerSchool()
        {
            int school = NewSchool(NewOrg("局" + U()));
            var bll = new GradeBLL(0);
            int id, other;
            Assert.Throws<ApplicationException>(() => bll.Create(new Grade { GradeName = "大一", SchoolID = school }, out id));
            Assert.Throws<PropertyException>(() => bll.Create(new Grade { GradeName = "初一" }, out id));
            Assert.Throws<PropertyException>(() => bll.Create(new Grade { GradeName = "初一", SchoolID = -1 }, out id));
            bll.Create(new Grade { GradeName = "初一", SchoolID = school }, out id);
            bll.Create(new Grade { GradeName = "高一", SchoolID = school }, out other);
            Assert.Equal(10, bll.GetGradeCode(other));
            Assert.Throws<PropertyException>(() => bll.Create(new Grade { GradeName = "初一", SchoolID = school }, out other));
            Assert.Throws<PropertyException>(() => bll.Update(new Grade { Id = id, GradeName = "高一" }));
            Assert.Throws<PropertyException>(() => bll.Update(new Grade { Id = id, GradeName = "大一" }));
            Assert.Throws<PropertyException>(() => bll.Update(new Grade { GradeName = "初二" }));
            Assert.Equal(Enum_Result.unknow, bll.Update(new Grade { Id = -1 }));
            // Id 0 creates.
            Assert.Equal(Enum_Result.Success, bll.Update(new Grade { Id = 0, GradeName = "初三", SchoolID = school }));
            Assert.True(bll.IsExisted("初三", school, out other));
        }

        #endregion

        #region B8 classes

        [Fact]
        public void B8_ClassesCreatedListedRenamedDeleted()
        {
            int grade = NewGrade("初二");
            string name = "班" + U();
            var bll = new CClassBLL();
            int id;
            Assert.Equal(Enum_Result.Success, bll.Create(new Classe { ClassName = name, GradeID = grade }, out id));

            List<Classe> list;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_Class { ClassName = name }, out list));
            var c = list.Single();
            Assert.Equal(new object[] { OwnSchool, 8, "初二", new AcademicYearBLL().CurrentAcademicStartYear, 0 },
                new object[] { c.SchoolID, c.GradeCode, c.Gradename, c.AcademicStartYear, c.StudentCount });
            Assert.False(c.CanUpgrated);

            Assert.Equal(Enum_Result.Success, bll.Update(new Classe { Id = id, ClassName = name + "新" }));
            Assert.Equal(name + "新", ClassById(id).ClassName);
            Assert.Equal(Enum_Result.Success, bll.Delete(new[] { id }));
            Assert.Equal(Enum_Result.NoSuchElement, bll.Retrieve(new Filter_Class { ClassName = name + "新" }, out list));
        }

        [Fact]
        public void B8_ClassNamesAreUniqueWithinAGrade()
        {
            int grade = NewGrade("初二"), otherGrade = NewGrade("高二");
            string name = "班" + U(), other = "班" + U();
            var bll = new CClassBLL();
            int id, otherId, sameNameOtherGrade, none;
            bll.Create(new Classe { ClassName = name, GradeID = grade }, out id);
            bll.Create(new Classe { ClassName = other, GradeID = grade }, out otherId);
            bll.Create(new Classe { ClassName = name, GradeID = otherGrade }, out sameNameOtherGrade);

            Assert.Throws<ApplicationException>(() => bll.Create(new Classe { ClassName = name, GradeID = grade }, out none));
            Assert.Throws<PropertyException>(() => bll.Create(new Classe { ClassName = "x" }, out none));
            Assert.Equal(Enum_Result.ClassNameExists, bll.Update(new Classe { Id = otherId, ClassName = name }));
            Assert.Equal(other, ClassById(otherId).ClassName);
            Assert.Throws<PropertyException>(() => bll.Update(new Classe { Id = otherId }));
            // Moving to a grade where the name is taken is refused too; moving where it is free is allowed.
            Assert.Equal(Enum_Result.ClassNameExists, bll.Update(new Classe { Id = id, ClassName = name, GradeID = otherGrade }));
            Assert.Equal(Enum_Result.Success, bll.Update(new Classe { Id = otherId, ClassName = other, GradeID = otherGrade }));
            Assert.Equal(11, ClassById(otherId).GradeCode);
        }

        [Fact]
        public void B8_UpgradeMovesLastYearsClassToTheNextGrade()
        {
            int grade = NewGrade("高一");
            int year = new AcademicYearBLL().CurrentAcademicStartYear;
            string name = "升" + U();
            var bll = new CClassBLL();
            int old = bll.Create(name, "2020/9", 99, OwnSchool, grade, year - 1, 0);

            List<Classe> former;
            bll.Retrieve(new Filter_Class { ClassName = name }, out former, Enum_AcademicYearRange.Former);
            Assert.True(former.Single().CanUpgrated);
            Assert.Equal(Enum_Result.Success, bll.UpgradeClass(old));

            List<Classe> now;
            bll.Retrieve(new Filter_Class { ClassName = name + "班" }, out now);
            var up = now.Single();
            Assert.Equal(new object[] { 11, "高二", year, 99 }, new object[] { up.GradeCode, up.Gradename, up.AcademicStartYear, up.ClassNumber });
            Assert.True(ClassById(old).HasUpgrated);
            Assert.Throws<ApplicationException>(() => bll.UpgradeClass(old));
            Assert.Throws<ApplicationException>(() => bll.UpgradeClass(up.Id.Value));
            int last = bll.Create("毕" + U(), "2020/9", 98, OwnSchool, NewGrade("高三"), year - 1, 0);
            Assert.Throws<ApplicationException>(() => bll.UpgradeClass(last));
        }

        [Fact]
        public void B8_TryCreateReusesTheClassAndItsNumber()
        {
            int grade = NewGrade("初三");
            string name = "试" + U();
            var bll = new CClassBLL();
            int yearId = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            int number, again;
            int id = bll.TryCreate(name, OwnSchool, grade, yearId, out number);
            Assert.True(id > 0);
            Assert.Equal(number, ClassById(id).ClassNumber);
            Assert.Equal(id, bll.TryCreate(name, OwnSchool, grade, yearId, out again));
            Assert.Equal(number, again);
            Assert.True(bll.TryCreate("试" + U(), OwnSchool, grade, yearId, out again) != id);
            Assert.True(again > number);
        }

        #endregion

        #region B9 academic years

        [Fact]
        public void B9_CurrentAcademicYearIsCreatedOnceAndListed()
        {
            var bll = new AcademicYearBLL();
            int start, start2;
            int id = bll.GetOrCreateCurrentAcademicYearID(out start);
            Assert.Equal(bll.CurrentAcademicStartYearTime, start);
            Assert.Equal(id, bll.GetOrCreateCurrentAcademicYearID(out start2));
            var year = bll.GetAcademicYears().Single(y => y.Id == id);
            Assert.Equal(start + "~" + (start + 1) + "学年", year.Name);
            Assert.True(year.IsCurrent);
            Assert.Contains(start, AcademicYearBLL.GetStartYears());
            Assert.Equal(start, AcademicYearBLL.GetStartYearOfAcademicYearByID(id));
            Assert.Equal(id, AcademicYearBLL.GetAcademicYearIDByStartYear(start));
            AcademicYearBLL.AcademicStartYearIsValid(start);
            Assert.Throws<ApplicationException>(() => AcademicYearBLL.AcademicStartYearIsValid(1900));
        }

        [Fact]
        public void B9_ReadingTheCurrentYearPutsStudentsInTheirCurrentYearClass()
        {
            int grade = NewGrade("初一");
            int year = new AcademicYearBLL().CurrentAcademicStartYear;
            var classes = new CClassBLL();
            int current, student;
            classes.Create(new Classe { ClassName = "今" + U(), GradeID = grade }, out current);
            int last = classes.Create("旧" + U(), "2020/9", 97, OwnSchool, grade, year - 1, 0);
            new StudentUserBLL().Create(new StudentUser { RealName = "学生", PersonNumber = "N" + U(), UserName = "s" + U(), Password = "1", ClassID_Cur = current }, out student);
            // A later bind to last year's class, and a current class pointing there.
            new StudentUserAndClassBindinfoDAL().Add(new StudentUserAndClassBindinfo { UserID = student, ClassID = last, ChangeFlag = Enum_ChangeFlag.Normal });
            var users = new StudentUserDAL();
            users.Save(new StudentUser { Id = student, ClassID_Cur = last, GradeID_Cur = 0 });

            Assert.Equal(year, new AcademicYearBLL().CurrentAcademicStartYear);
            var s = users.FindBy(student);
            Assert.Equal(new int?[] { current, grade }, new[] { s.ClassID_Cur, s.GradeID_Cur });
        }

        [Fact]
        public void B9_OnlyTheCurrentYearStaysMarkedCurrent()
        {
            var dal = new AcademicYearDAL();
            int old = dal.Add(new AcademicYear { StartYear = 1990, Name = "1990~1991", IsCurrent = true });
            new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            Assert.False(dal.FindBy(old).IsCurrent);
            dal.Remove(old);
        }

        #endregion

        #region B10 campus information

        [Fact]
        public void B10_CampusRecordsCreatedListedUpdatedDeleted()
        {
            var bll = new ComCampusBaseInfoBLL(0);
            int school = NewSchool(NewOrg("局" + U())), id;
            Assert.Equal(Enum_Result.Success, bll.Create(new ComCampusBaseInfo { SchoolID = school }, out id));
            List<ComCampusBaseInfo> all;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_ComCampusBaseInfo(), out all));
            Assert.Contains(all, c => c.Id == id && c.SchoolID == school);
            Assert.Equal(Enum_Result.Success, bll.Update(new ComCampusBaseInfo { Id = id, SchoolID = OwnSchool }));
            bll.Retrieve(new Filter_ComCampusBaseInfo(), out all);
            Assert.Equal(OwnSchool, all.Single(c => c.Id == id).SchoolID);
            Assert.Equal(Enum_Result.Success, bll.Delete(new[] { id }));
            bll.Retrieve(new Filter_ComCampusBaseInfo(), out all);
            Assert.DoesNotContain(all, c => c.Id == id);

            // Without a school nothing is written.
            Assert.Equal(Enum_Result.Fail, bll.Create(new ComCampusBaseInfo(), out id));
            Assert.Equal(0, id);
            Assert.Equal(Enum_Result.Fail, bll.Update(new ComCampusBaseInfo { SchoolID = school }));
        }

        #endregion

        #region B11 staff records

        [Fact]
        public void B11_StaffRecordsAndTransfers()
        {
            int user = NewTeacher(), id;
            var study = new ComStudyResumeBLL(0);
            Assert.Equal(Enum_Result.Success, study.Create(new ComStudyResume { UserID = user }, out id));
            List<ComStudyResume> studies;
            study.GetStudyResume(user, out studies);
            Assert.Equal(new[] { id }, studies.Select(s => s.Id.Value));
            Assert.Equal(Enum_Result.Success, study.Delete(new[] { id }));
            study.GetStudyResume(user, out studies);
            Assert.Empty(studies);

            var work = new ComWorkResumeBLL(0);
            Assert.Equal(Enum_Result.Success, work.Create(new ComWorkResume { UserID = user }, out id));
            List<ComWorkResume> works;
            work.GetWorkResume(user, out works);
            Assert.Equal(new[] { id }, works.Select(s => s.Id.Value));

            Assert.Equal(Enum_Result.Success, new ComSourceDataBLL(0).Add(new ComSourceData { UserID = user }));
            var bySource = new Query();
            bySource.AddAndCriterion(new Criterion("UserID", CriterionOperator.Equal, user));
            Assert.Single(new ComSourceDataDAL().FindBy(bySource));

            var departure = new ComDepartureDataBLL(0);
            Assert.Equal(Enum_Result.Success, departure.Departure(new ComDepartureData { UserID = user }, out id));
            DataList<ComDepartureData> departures;
            Assert.Equal(Enum_Result.Success, departure.Retrive(new Filter_DepartureData { UserID = user }, 10, 1, out departures));
            Assert.Equal(new[] { id }, departures.data.rows.Select(d => d.Id.Value));

            var dimission = new ComDimissionDataBLL(0);
            Assert.Equal(Enum_Result.Success, dimission.Add(new ComDimissionData { UserID = user }, out id));
            DataList<ComDimissionData> dimissions;
            Assert.Equal(Enum_Result.Success, dimission.Retrive(new Filter_DimissionData { UserID = user }, 10, 1, out dimissions));
            Assert.Equal(1, dimissions.count);

            int from = NewOrg("局" + U()), to = NewOrg("局" + U());
            Assert.Equal(Enum_Result.Success, new ComInterDepartmentalBLL(0).Transfer(new ComInterDepartmental { UserID = user, NGroup_ID = to }));
            Assert.Equal(Enum_Result.Success, new ComPersonnelChangeBLL(0).Transfer(new ComPersonnelChange { UserID = user, Group_ID = from }));
            TeacherUser t;
            new TeacherUserBLL().Retrieve(user, out t);
            Assert.Equal(new int?[] { to, from }, new[] { t.NGroup_ID, t.Group_ID });
        }

        [Fact]
        public void B11_RecordsWithoutAUserAreRefused()
        {
            int id;
            Assert.Equal(Enum_Result.Fail, new ComStudyResumeBLL(0).Create(new ComStudyResume(), out id));
            Assert.Equal(Enum_Result.Fail, new ComStudyResumeBLL(0).Update(new ComStudyResume { UserID = 1 }));
            Assert.Equal(Enum_Result.Fail, new ComWorkResumeBLL(0).Create(new ComWorkResume(), out id));
            Assert.Equal(Enum_Result.Fail, new ComSourceDataBLL(0).Add(new ComSourceData()));
            Assert.Equal(Enum_Result.Fail, new ComSourceDataBLL(0).Update(new ComSourceData { Id = 1 }));
            Assert.Equal(Enum_Result.Fail, new ComDepartureDataBLL(0).Departure(new ComDepartureData(), out id));
            Assert.Equal(Enum_Result.Fail, new ComDimissionDataBLL(0).Add(new ComDimissionData(), out id));
            Assert.Equal(Enum_Result.Fail, new ComInterDepartmentalBLL(0).Transfer(new ComInterDepartmental()));
            Assert.Equal(Enum_Result.Fail, new ComPersonnelChangeBLL(0).Transfer(new ComPersonnelChange()));
        }

        #endregion

        #region B12 login IP allow-list

        [Fact]
        public void B12_AllowListReplacedEditedAndDeleted()
        {
            var bll = new CustomIpBaseBLL();
            try
            {
                Assert.Equal(Enum_Result.Success, bll.UpdateAll(new[] { "192.168.1.1 - 192.168.1.50", null, "10.0.0.8" }));
                string[] ips;
                bll.RetrieveAll(out ips);
                Assert.Equal(new[] { "10.0.0.8", "192.168.1.1-192.168.1.50" }, ips.OrderBy(i => i));

                List<CustomIpBase> rows;
                bll.RetrieveAll(out rows);
                var single = rows.Single(r => r.Ip == "10.0.0.8");
                Assert.Equal(Enum_IpPermision.Enable, single.Permision);
                Assert.Equal(Enum_Result.Success, bll.Update(single.Id.Value, "10.0.0.9"));
                var added = new CustomIpBase { Id = 0, Ip = "172.16.0.1" };
                Assert.Equal(Enum_Result.Success, bll.Update(added));
                Assert.Equal(Enum_Result.Success, bll.Delete(new[] { rows.Single(r => r.Ip.StartsWith("192")).Id.Value }));
                bll.RetrieveAll(out ips);
                Assert.Equal(new[] { "10.0.0.9", "172.16.0.1" }, ips.OrderBy(i => i));
            }
            finally
            {
                bll.UpdateAll(new string[0]);
            }
        }

        [Fact]
        public void B12_BadAddressesAreRefusedAndABadListChangesNothing()
        {
            var bll = new CustomIpBaseBLL();
            try
            {
                int id;
                Assert.Throws<PropertyException>(() => bll.Create("300.1.1.1", out id));
                Assert.Throws<PropertyException>(() => bll.Create("1.1.1.1-1.1.1.9-1.1.1.20", out id));
                bll.UpdateAll(new[] { "10.0.0.8" });
                Assert.Throws<PropertyException>(() => bll.UpdateAll(new[] { "10.1.1.1", "10.1.1.x" }));
                string[] ips;
                bll.RetrieveAll(out ips);
                Assert.Equal(new[] { "10.0.0.8" }, ips);
                Assert.Throws<ApplicationException>(() => bll.Update(new CustomIpBase { Ip = "10.1.1.1" }));
            }
            finally
            {
                bll.UpdateAll(new string[0]);
            }
        }

        #endregion

        #region B13 subjects and sub-scores

        [Fact]
        public void B13_SubjectsAndRecentSubScoresByIdCard()
        {
            int subject = new SubjectDAL().Add(new SubjectInfo());
            Assert.Contains(subject, SubjectInfoBLL.GetAllSubjects().Select(s => s.Id.Value));

            string a = "A" + U(), b = "B" + U();
            var dal = new SubScoreDAL();
            int recent = dal.Add(new SubScore { IdCardNumber = a, Name = "甲", Score = 80, DateTime = DateTime.Now.AddMonths(-3) });
            dal.Add(new SubScore { IdCardNumber = a, Name = "甲", Score = 50, DateTime = DateTime.Now.AddYears(-3) });
            int other = dal.Add(new SubScore { IdCardNumber = b, Name = "乙", Score = 70, DateTime = DateTime.Now });
            dal.Add(new SubScore { IdCardNumber = "C" + U(), Name = "丙", Score = 60, DateTime = DateTime.Now });

            var bll = new SubScoreBLL();
            Assert.Equal(new[] { recent }, bll.RetrieveStudentByIDCards(new[] { a }).Select(s => s.Id.Value));
            Assert.Equal(new[] { recent, other }.OrderBy(i => i), bll.RetrieveStudentByIDCards(new[] { a, b }).Select(s => s.Id.Value).OrderBy(i => i));
        }

        #endregion
    }
}
