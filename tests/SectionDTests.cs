using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// D. Students: the student library, class membership, imports, examinee login, export and the exam roster.
    /// </summary>
    [Collection("started")]
    public class SectionDTests
    {
        private const string Area = "110000";
        private const int AdminId = 1; // the administrator seeded by db/schema.sql

        private static string U() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        private static int NewSchool(out string code)
        {
            code = "S" + U();
            return new SchoolBLL().CreateSchool(Area, code, "学校" + code, 0);
        }

        /// <summary>A grade 初一 in the school and a class of the current academic year in it.</summary>
        private static int NewClass(int schoolId)
        {
            int gradeId = 0, classId;
            try { new GradeBLL(AdminId).Create(new Grade { SchoolID = schoolId, GradeName = "初一" }, out gradeId); }
            catch (Framework.Model.PropertyException) { } // already there: the id of the existing grade came back
            new CClassBLL().Create(new Classe { SchoolID = schoolId, GradeID = gradeId, ClassName = "班" + U() }, out classId);
            return classId;
        }

        private static int NewStudent(int schoolId, int? classId, out string number)
        {
            number = "P" + U();
            int id;
            new StudentUserBLL().Create(new StudentUser { PersonNumber = number, UserName = number, RealName = "学生" + number, Group_ID = schoolId, ClassID_Cur = classId }, out id);
            return id;
        }

        private static int NewBigExam()
        {
            var exam = new Exams
            {
                ExamName = "考试" + U(), PaperType = Enum_PaperType.随机卷, ArrangeMentMode = Enum_ArrangeMentMode.自由编排,
                ExamStartTime = DateTime.Now.AddDays(1), ExamEndTime = DateTime.Now.AddDays(1).AddHours(2), ExamTime = 60
            };
            return new ExamBLL(AdminId).CreateBasicInfo(exam, false);
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "section-d-" + U());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string TextFile(string content)
        {
            string file = Path.Combine(NewDir(), "students.txt");
            File.WriteAllText(file, content, new UTF8Encoding(false));
            return file;
        }

        private static string Workbook(string name, params string[][] rows)
        {
            IWorkbook wb = name.EndsWith(".xlsx") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = wb.CreateSheet("考生");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                    row.CreateCell(j).SetCellValue(rows[i][j]);
            }
            string file = Path.Combine(NewDir(), name);
            using (var f = File.Create(file))
                wb.Write(f);
            return file;
        }

        /// <summary>Runs the body as the centre edition, the edition the centre imports need.</summary>
        private static void AsCentre(Action body)
        {
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try { body(); }
            finally { SystemInfo.SetVersion(SystemInfo.VersionType.School); }
        }

        private static StudentUserBLL.ImportStudentsResult Wait(StudentUserBLL.ImportStudentsResult result)
        {
            for (int i = 0; i < 600 && !result.IsCompleted; i++)
                Thread.Sleep(50);
            Assert.True(result.IsCompleted);
            return result;
        }

        private static StudentUser FindStudent(string number)
        {
            List<StudentUser> found;
            new StudentUserBLL().Retrieve(new Filter_StudentUsers { PersonNumber = number }, out found);
            return found.SingleOrDefault();
        }

        private static List<ExamStudent> Roster(int examId)
        {
            return new ExamStudentBLL().RetrieveStudentsByExamID(examId);
        }

        private static ExamStudent Examinee(int examId, int schoolId, string name, int? centreId = null, int? roomId = null)
        {
            return new ExamStudent
            {
                ExamID = examId, UserID = 0, RealName = name, StudentNum = "N" + U(), TestCardNum = "T" + U(), ExamPassWord = "pw" + U(),
                SchoolID = schoolId, ExamCenterID = centreId, ExamRoomID = roomId
            };
        }

        // ---------------------------------------------------------------- one test a job

        [Fact]
        public void D1_StudentLibrary_CreateRetrieveUpdateListDelete()
        {
            string code;
            int schoolId = NewSchool(out code);
            int classId = NewClass(schoolId);
            string number;
            int id = NewStudent(schoolId, classId, out number);
            var bll = new StudentUserBLL();

            DataAdapter.DataList<StudentUser> page;
            Assert.Equal(Enum_Result.Success, bll.Retrieve(new Filter_StudentUsers { PersonNumber = number }, 10, 1, out page));
            StudentUser found = Assert.Single(page.data.rows);
            Assert.Equal(1, page.count);
            Assert.Equal("初一", found.GradeName);
            Assert.Equal(Enum_DeleteStudentResult.AllowToDeleteByPass, found.ClassRefInfo);
            Assert.Contains(bll.GetStudentsFromSchoolId(schoolId, 1, 10), s => s.Id == id);
            Assert.Contains(bll.GetStudentsFromClassId(classId), s => s.Id == id);

            bll.Update(new StudentUser { Id = id, PersonNumber = number, RealName = "改名" });
            Assert.Equal("改名", FindStudent(number).RealName);

            // bound to one class of this year: the caller may delete it by pass; the library row stays
            Assert.Equal(Enum_DeleteStudentResult.AllowToDeleteByPass, bll.DeleteStudentInfoFromUserSystem(id));
            Assert.NotNull(FindStudent(number));
        }

        [Fact]
        public void D2_ClassMembership_FetchMoveDeleteAndHistory()
        {
            string code;
            int schoolId = NewSchool(out code);
            int classA = NewClass(schoolId), classB = NewClass(schoolId);
            string number;
            int id = NewStudent(schoolId, null, out number);
            var binds = new StudentUserAndClassBindinfoBLL();

            binds.FetchStudentFromStudentInfoLib(classA, id);
            binds.FetchStudentFromStudentInfoLib(classA, id); // already there: no second row
            var history = binds.RetrieveContainHistoryStudent(new Filter_StudentUserAndClassBindinfo_View { ClassID = classA }, 1, 10);
            Assert.Equal(id, Assert.Single(history.data.rows).UserID);

            // a student also bound to another class of this year stays behind, with his row in the class
            string otherNumber;
            int other = NewStudent(schoolId, null, out otherNumber);
            binds.FetchStudentFromStudentInfoLib(classA, other);
            new StudentUserAndClassBindinfoDAL().Add(new StudentUserAndClassBindinfo { UserID = other, ClassID = NewClass(schoolId), ChangeFlag = Enum_ChangeFlag.Normal });
            int moved;
            binds.FetchStudentFromClass(classB, classA, out moved);
            Assert.Equal(1, moved);
            Assert.Equal(classB, FindStudent(number).ClassID_Cur);
            Assert.Equal(other, Assert.Single(binds.RetrieveContainHistoryStudent(new Filter_StudentUserAndClassBindinfo_View { ClassID = classA }, 1, 10).data.rows).UserID);

            binds.DeleteStudentFromClass(classB, id);
            Assert.Equal(0, binds.CountStudentByClassID(classB));
            Assert.Equal(-1, FindStudent(number).ClassID_Cur);
            binds.ChangeStudentStatus(id, (Enum_ChangeFlag)1); // a library student in no exam
            Assert.Equal((Enum_ChangeFlag)1, FindStudent(number).ChangeFlag);
        }

        [Fact]
        public void D3_ImportStudentsFromTextFile()
        {
            string code;
            NewSchool(out code);
            string n1 = "N" + U(), n2 = "N" + U();
            string file = TextFile("姓名,学号\n" + n1 + ",张 三,T" + n1 + ",1班,初一," + code + "\n" + n2 + ",李四,T" + n2 + ",1班,初一," + code + "\n");

            int ok, total; List<string> faults; string faultFile;
            using (var s = File.OpenRead(file))
                Assert.Equal(Enum_Result.Success, new StudentUserBLL().ImportStudent(s, Encoding.UTF8, out ok, out total, out faults, out faultFile));

            Assert.Empty(faults);
            Assert.Equal(2, ok);
            Assert.Equal(2, total);
            // the school edition stores the test-card number as the person number; spaces are dropped
            StudentUser first = FindStudent("T" + n1);
            Assert.Equal("张三", first.RealName);
            Assert.Equal(n1, first.UserName);
            Assert.Equal(2, new StudentUserAndClassBindinfoBLL().CountStudentByClassID(first.ClassID.Value));
            Assert.Equal(2, new StudentUserBLL().GetStudentsFromClassId(first.ClassID.Value).Count);
        }

        [Fact]
        public void D4_ImportStudentsFromCsv_SchoolAndCentreOverloads()
        {
            string code;
            NewSchool(out code);
            string n1 = "N" + U(), n2 = "N" + U();
            string file = TextFile("学号,姓名,准考证号,班级,年级,学校\n" + n1 + ",甲,T" + n1 + ",2班,初一," + code + "\n");
            int ok, total; List<string> faults; string faultFile;
            using (var s = File.OpenRead(file))
                new ImportUserByCsv().ImportStudent(s, Encoding.UTF8, out ok, out total, out faults, out faultFile);
            Assert.Equal(1, ok);
            Assert.Equal("T" + n1, FindStudent("T" + n1).PersonNumber);

            int examId = NewBigExam();
            File.WriteAllText(file, n2 + ",乙,T" + n2 + ",2班,初一," + code + "\n");
            AsCentre(() =>
            {
                using (var s = File.OpenRead(file))
                    new ImportUserByCsv().ImportStudent(s, Encoding.UTF8, examId, out ok, out total, out faults, out faultFile);
            });
            Assert.Equal(1, ok);
            ExamStudent examinee = Assert.Single(Roster(examId));
            Assert.Equal("T" + n2, examinee.TestCardNum);
            Assert.Equal(FindStudent("T" + n2).Id, examinee.UserID);
            Assert.Equal(Enum_ExamState.Created, new ExamBLL().Retrieve(examId).ExamState);
            Assert.Equal(1, new ExamBLL().Retrieve(examId).StudentCount);
        }

        [Fact]
        public void D5_ImportCentreExamineesFromExcel_Async()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            string id1 = "ID" + U(), id2 = "ID" + U();
            string file = Workbook("examinees.xls", new[] { "姓名" }, new[] { id1, "甲", "男", code, "C" + U() }, new[] { id2, "乙", "女", code, "C" + U() });

            StudentUserBLL.ImportStudentsResult result = null;
            AsCentre(() => result = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(file), Enum_SpreadSheetExtension.xls, Encoding.UTF8, examId)));

            Assert.Equal(Enum_Result.Success, result.Result);
            Assert.Empty(result.Errors);
            Assert.Equal(2, result.SuccedCount);
            Assert.Equal(2, result.TotalCount);
            List<ExamStudent> roster = Roster(examId).OrderBy(x => x.Id).ToList();
            Assert.Equal(new[] { id1, id2 }, roster.Select(x => x.StudentNum));
            Assert.Equal(new Enum_Sex?[] { Enum_Sex.Male, Enum_Sex.Female }, roster.Select(x => x.Gender));
            // Proc_UpdateSGCNameOfExamStudent fills the school and class names
            Assert.All(roster, x => Assert.Equal("学校" + code, x.SchoolName));
            Assert.All(roster, x => Assert.Equal("初一1", x.ClassName));
            Assert.Equal(Enum_ExamState.NotStart, new ExamBLL().Retrieve(examId).ExamState);

            // A batch whose school codes match no school is reported and left out.
            int other = NewBigExam();
            string lost = Workbook("lost.xls", new[] { "姓名" }, new[] { "ID" + U(), "丙", "男", "NOSUCH" + U(), "C" + U() });
            AsCentre(() => result = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(lost), Enum_SpreadSheetExtension.xls, Encoding.UTF8, other)));
            Assert.Contains(result.Errors, x => x.Contains("没有在系统中找到对应编码的学校"));
            Assert.Empty(Roster(other));
        }

        [Fact]
        public void D6_ImportOnlineRegistrantsIntoExam()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            string idCard = "ID" + U();
            var registers = new[] { new Register { IDCard = idCard, Name = "报名者", OrgCode = code, Sex = Enum_Sex.Female, Email = "a@b.example" } };

            AsCentre(() => new StudentUserBLL().ImportStudents(registers, examId));
            AsCentre(() => new StudentUserBLL().ImportStudents(registers, examId)); // already imported: skipped

            ExamStudent examinee = Assert.Single(Roster(examId));
            Assert.Equal(idCard, examinee.StudentNum);
            Assert.Equal("报名者", examinee.RealName);
            Assert.Equal("学校" + code, examinee.CompanyName);
            Assert.Equal(schoolId, examinee.SchoolID);
            Assert.Equal(Enum_Sex.Female, examinee.Gender);
        }

        [Fact]
        public void D7_ExamineeLoginAndExamEntryCheck()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            ExamStudent e = Examinee(examId, schoolId, "考生");
            new ExamStudentBLL().CreateByForce(new[] { e });
            var bll = new StudentUserBLL();

            IEnumerable<int> exams;
            Assert.Equal(Enum_Result.Success, bll.Login(e.TestCardNum, e.ExamPassWord, out exams));
            Assert.Equal(new[] { examId }, exams);
            string browser, ip;
            Assert.Equal(Enum_Result.Success, bll.CheckSelectedExam(e.TestCardNum, examId, "10.1.2.3", "browser", out browser, out ip));
        }

        [Fact]
        public void D8_ExportExamineeListsPerCentreAndRoom()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            int centreId;
            new ExamCenterBLL().CreateExamCenter(new ExamCenter { ExamId = examId, SchoolId = schoolId, Name = "考点" + code, Code = "K" + U() }, out centreId);
            new ClassRoomBLL().Create(new ClassRoom { SchoolID = schoolId, RoomName = "101", ComputerCount = 30 });
            new ExamRoomBLL().CreateExamRooms(centreId);
            int roomId = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(centreId).Single().Id.Value;
            new ExamStudentBLL().CreateByForce(new[] { Examinee(examId, schoolId, "考生甲", centreId, roomId), Examinee(examId, schoolId, "考生乙", centreId, roomId) });

            string dir = NewDir();
            List<string> files = new StudentUserBLL().ExportExamStudent(examId, dir).ToList();

            string text = File.ReadAllText(Assert.Single(files));
            Assert.StartsWith(dir, files[0]);
            Assert.Contains("考生甲", text);
            Assert.Contains("考生乙", text);
            Assert.Contains("考点" + code, text);
            Assert.Contains("学校" + code, text);
        }

        [Fact]
        public void D9_ExamRoster_CreateRetrieveCountDelete()
        {
            string code;
            int schoolId = NewSchool(out code);
            int otherSchool = NewSchool(out code);
            int examId = NewBigExam();
            var bll = new ExamStudentBLL();
            ExamStudent a = Examinee(examId, schoolId, "甲"), b = Examinee(examId, schoolId, "乙"), c = Examinee(examId, otherSchool, "丙");
            a.UserID = 101; b.UserID = 102; c.UserID = 103;
            bll.CreateByForce(new[] { a, b, c });

            Assert.Equal(3, bll.RetrieveExamStudentCount(examId));
            Assert.Equal(2, bll.RetrieveExamStudentCount(examId, schoolId));
            Assert.Equal(2, bll.RetrieveExamStudentsCount(examId, schoolId));
            Assert.Equal(2, bll.RetrieveSchoolID(examId).Count);
            int total;
            Assert.Single(bll.RetrieveStudentsByExamIDAndSchoolID(examId, schoolId, 2, 1, out total));
            Assert.Equal(2, total);
            Assert.Equal("乙", bll.Retrieve(examId, 102).RealName);
            Assert.Equal("丙", bll.RetrieveStudentByExamIdAndTestCardName(examId, c.StudentNum).RealName); // school mode: the student number

            bll.DeleteExamStudents(examId, new[] { 101 });
            Assert.Equal(2, new ExamBLL().Retrieve(examId).StudentCount);
            bll.DeleteExamStudents(examId, otherSchool);
            Assert.Equal("乙", Assert.Single(Roster(examId)).RealName);
            Assert.Equal(1, new ExamBLL().Retrieve(examId).StudentCount);
        }
        // ---------------------------------------------------------------- rules, branches and error paths

        [Fact]
        public void StudentLibrary_RefusesMissingFieldsAndDuplicateNumbers()
        {
            string code;
            int schoolId = NewSchool(out code);
            string number;
            int id = NewStudent(schoolId, null, out number);
            string other;
            int otherId = NewStudent(schoolId, null, out other);
            var bll = new StudentUserBLL();
            int newId;

            Assert.Contains("必填", Assert.Throws<ApplicationException>(() => bll.Create(new StudentUser { PersonNumber = "P" + U() }, out newId)).Message);
            Assert.Contains("已经存在", Assert.Throws<ApplicationException>(() => bll.Create(new StudentUser { PersonNumber = number, RealName = "重" }, out newId)).Message);
            Assert.Contains("重复", Assert.Throws<ApplicationException>(() => bll.Update(new StudentUser { Id = otherId, PersonNumber = number })).Message);
            Assert.Throws<ApplicationException>(() => bll.Update(new StudentUser { PersonNumber = number }));
        }

        [Fact]
        public void StudentLibrary_ListsLeaveOutDeletedStudents_AndAStudentWithoutClassIsDeleted()
        {
            string code;
            int schoolId = NewSchool(out code);
            string kept, gone, free;
            int keptId = NewStudent(schoolId, null, out kept);
            int goneId = NewStudent(schoolId, null, out gone);
            int freeId = NewStudent(schoolId, null, out free);
            var bll = new StudentUserBLL();
            bll.Update(new StudentUser { Id = goneId, Active_Flag = Enum_ActiveFlag.Deleted });

            Assert.Equal(new int?[] { keptId, freeId }.OrderBy(x => x), bll.GetStudentsFromSchoolId(schoolId, 1, 10).Select(x => x.Id).OrderBy(x => x));
            Assert.Null(FindStudent(gone));

            Assert.Equal(Enum_DeleteStudentResult.AllowToDelete, bll.DeleteStudentInfoFromUserSystem(freeId));
            Assert.Null(FindStudent(free));
        }

        [Fact]
        public void ClassMembership_RefusesAStudentAlreadyInAnotherClassOfThisYear()
        {
            string code;
            int schoolId = NewSchool(out code);
            int classA = NewClass(schoolId), classB = NewClass(schoolId);
            string number;
            int id = NewStudent(schoolId, classA, out number);

            Assert.Throws<ApplicationException>(() => new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(classB, id));
            Assert.Equal(0, new StudentUserAndClassBindinfoBLL().CountStudentByClassID(classB));
            Assert.Equal(classA, FindStudent(number).ClassID_Cur);
        }

        [Fact]
        public void TextImport_ReportsEmptyCellsBadLinesAndUnknownSchools_AndIsSchoolEditionOnly()
        {
            string code;
            NewSchool(out code);
            string good = "N" + U();
            string file = TextFile("N1,,T1,1班,初一," + code + "\nN2,乙,T2,1班\n" + good + ",丙,T" + good + ",1班,初一," + code + "\nN4,丁,T4,1班,初一,X" + U() + "\n");

            int ok, total; List<string> faults; string faultFile;
            using (var s = File.OpenRead(file))
                new StudentUserBLL().ImportStudent(s, Encoding.UTF8, out ok, out total, out faults, out faultFile);

            Assert.Equal(1, ok);
            Assert.Equal(2, total);
            Assert.Equal(3, faults.Count);
            Assert.Contains("第1行，第1列数据为空", faults);
            Assert.Contains(faults, f => f.StartsWith("第2行记录格式不正确"));
            Assert.Contains(faults, f => f.Contains("没有在系统中找到对应编码的学校"));
            Assert.NotNull(FindStudent("T" + good));

            AsCentre(() =>
            {
                using (var s = File.OpenRead(file))
                    Assert.Throws<ApplicationException>(() => new StudentUserBLL().ImportStudent(s, Encoding.UTF8, out ok, out total, out faults, out faultFile));
            });
        }

        [Fact]
        public void CsvCentreImport_AStudentTwiceInTheExamIsReported_AndIsCentreEditionOnly()
        {
            string code;
            NewSchool(out code);
            int examId = NewBigExam();
            string number = "A" + U();
            string file = TextFile("学号,姓名\n" + number + ",甲,T" + U() + ",3班,初一," + code + "\n" + number + ",甲,T" + U() + ",3班,初一," + code + "\n");
            int ok = 0, total = 0; List<string> faults = null; string faultFile;

            AsCentre(() =>
            {
                using (var s = File.OpenRead(file))
                    new ImportUserByCsv().ImportStudent(s, Encoding.UTF8, examId, out ok, out total, out faults, out faultFile);
            });
            Assert.Equal(1, ok);
            Assert.Equal(2, total);
            Assert.Equal(new[] { "第2行的用户已经存在于当前考试" }, faults);
            Assert.Single(Roster(examId));

            using (var s = File.OpenRead(file))
                Assert.Throws<ApplicationException>(() => new ImportUserByCsv().ImportStudent(s, Encoding.UTF8, examId, out ok, out total, out faults, out faultFile));
        }

        [Fact]
        public void CentreImport_TextFileOfSixFields_AndARepeatIsReported()
        {
            string code;
            NewSchool(out code);
            int examId = NewBigExam();
            string id1 = "ID" + U(), id2 = "ID" + U();
            string file = TextFile("姓名,准考证号\n" + id1 + ",甲,C" + U() + ",1班,初一," + code + "\n" + id2 + ",乙,C" + U() + ",1班,初一," + code + "\n");

            StudentUserBLL.ImportStudentsResult first = null, again = null;
            AsCentre(() =>
            {
                first = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(file), Enum_SpreadSheetExtension.txt, Encoding.UTF8, examId));
                again = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(file), Enum_SpreadSheetExtension.txt, Encoding.UTF8, examId));
            });

            Assert.Equal(Enum_Result.Success, first.Result);
            Assert.Empty(first.Errors);
            Assert.Equal(2, first.SuccedCount);
            Assert.Equal(2, first.TotalCount);
            Assert.Equal(new[] { id1, id2 }, Roster(examId).OrderBy(x => x.Id).Select(x => x.StudentNum));
            Assert.Equal(0, again.SuccedCount);
            Assert.Contains("第1行的用户已经存在于当前考试", again.Errors);
            Assert.Equal(2, new ExamBLL().Retrieve(examId).StudentCount);
        }

        [Fact]
        public void CentreImport_ReportsEmptyCellsAndUnknownSchools_AndIsCentreEditionOnly()
        {
            string code;
            NewSchool(out code);
            int examId = NewBigExam();
            string id = "ID" + U();
            string file = Workbook("examinees.xlsx", new[] { "ID" + U(), "缺" }, new[] { id, "甲", "男", code, "C" + U() }, new[] { "ID" + U(), "乙", "女", "X" + U(), "C" + U() });

            StudentUserBLL.ImportStudentsResult result = null;
            AsCentre(() => result = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(file), Enum_SpreadSheetExtension.xlsx, Encoding.UTF8, examId)));
            Assert.Equal(Enum_Result.Success, result.Result);
            Assert.Equal(1, result.SuccedCount);
            Assert.Contains(result.Errors, e => e.EndsWith("第3列为空"));
            Assert.Contains(result.Errors, e => e.Contains("没有在系统中找到对应编码的学校"));
            Assert.Equal(id, Assert.Single(Roster(examId)).StudentNum);

            result = Wait(new StudentUserBLL().ImportCenterStudentAsync(File.OpenRead(file), Enum_SpreadSheetExtension.xlsx, Encoding.UTF8, examId));
            Assert.Equal(Enum_Result.OtherFaults, result.Result);
            Assert.Contains("该方法仅限中心版使用", result.Errors);
        }

        [Fact]
        public void CentreImportNew_ApplicationForm_LinksTheUnitToTheExamCentre()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            string centreCode = "K" + U(), id = "ID" + U();
            int centreId;
            new ExamCenterBLL().CreateExamCenter(new ExamCenter { ExamId = examId, SchoolId = schoolId, Name = "考点", Code = centreCode }, out centreId);
            string file = Workbook("form.xlsx", new[] { "考生考试申请表" }, new[] { "姓名" },
                new[] { "申请人", id, "女", "某公司", "财务部", "会计", "某路1号", "100000", "13800000000", "x@y.example", "C" + U(), centreCode, code });

            StudentUserBLL.ImportStudentsResult result = null;
            AsCentre(() => result = Wait(new StudentUserBLL().ImportCenterStudentNew(File.OpenRead(file), schoolId, Enum_SpreadSheetExtension.xlsx, Encoding.UTF8, examId)));

            Assert.Equal(Enum_Result.Success, result.Result);
            ExamStudent examinee = Assert.Single(Roster(examId));
            Assert.Equal(new object[] { "申请人", id, "某公司", "财务部", "13800000000", schoolId },
                new object[] { examinee.RealName, examinee.StudentNum, examinee.CompanyName, examinee.DepartName, examinee.Phone, examinee.SchoolParentId });
            for (int i = 0; i < 100 && new SchoolAttachToExamcenterDAL().Count(new Filter_SchoolAttachToExamcenter { ExamId = examId }.ConvertToQuery()) == 0; i++)
                Thread.Sleep(50);
            SchoolAttachToExamcenter link = Assert.Single(new SchoolAttachToExamcenterDAL().FindBy(new Filter_SchoolAttachToExamcenter { ExamId = examId }.ConvertToQuery()));
            Assert.Equal(new int?[] { centreId, schoolId, 1 }, new[] { link.ExamCenterId, link.SchoolId, link.StudentsCount });
        }

        [Fact]
        public void ExamineeLogin_WrongPasswordOrExamIsRefused_AndStudentNumberLogsIn()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            ExamStudent e = Examinee(examId, schoolId, "考生");
            new ExamStudentBLL().CreateByForce(new[] { e });
            var bll = new StudentUserBLL();
            IEnumerable<int> exams;

            Assert.Equal(Enum_Result.FetchNothing, bll.Login(e.TestCardNum, "wrong", out exams));
            Assert.Empty(exams);
            Assert.Equal(Enum_Result.Success, bll.Login(e.StudentNum, out exams));
            Assert.Equal(new[] { examId }, exams);
            Assert.Equal(Enum_Result.FetchNothing, bll.Login("N" + U(), out exams));
            Assert.Throws<ApplicationException>(() => bll.CheckSelectedExam(e.TestCardNum, examId + 1000000));
            Assert.Equal(Enum_Result.Success, bll.CheckSelectedExam(e.TestCardNum, examId));
        }

        [Fact]
        public void Export_BeforePublishingRefusesACentre_ButExportsAll_WithSessionTimesOnRequest()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            int centreId;
            new ExamCenterBLL().CreateExamCenter(new ExamCenter { ExamId = examId, SchoolId = schoolId, Name = "考点" + code, Code = "K" + U() }, out centreId);
            new ExamStudentBLL().CreateByForce(new[] { Examinee(examId, schoolId, "考生丙", centreId, 0) });
            new ExamBLL().SetState(examId, Enum_ExamState.Waiting);
            var bll = new StudentUserBLL();
            string dir = NewDir();

            Assert.Throws<Framework.Model.PropertyException>(() => bll.ExportExamStudent(examId, dir, false, centreId));
            string text = File.ReadAllText(Assert.Single(bll.ExportExamStudent(examId, dir, true)));
            Assert.Contains("考生丙", text);
            Assert.Contains("(第1个考场)", text);
            Assert.Contains("场次结束时间", text);
        }

        [Fact]
        public void Roster_ExamineeCountOfAnArea_CountsTheExamsExamineesInItsSchools()
        {
            string code;
            int schoolId = NewSchool(out code);
            int examId = NewBigExam();
            new ExamStudentBLL().CreateByForce(new[] { Examinee(examId, schoolId, "甲"), Examinee(examId, schoolId, "乙") });

            Assert.Equal(2, new ExamStudentBLL().RetrieveExamineeCount(examId, Area));
            Assert.Equal(2, new ExamStudentBLL().RetrieveExamStudentsCount(examId, Area));
        }
    }
}
