/*
 * Imports students from comma-separated text: rows are parsed and checked, school codes are
 * resolved to school ids, missing grades and classes are created, and each student is found or
 * created in the base user table. Two public ImportStudent overloads drive this, each guarded by
 * the running system version; the center one also enrolls each user in a given exam and then
 * refreshes that exam's student count. Both run the writes inside one TransactionScope, collect
 * problems as messages in a faults list instead of throwing, and write them to a spreadsheet when
 * more than twenty exist and a directory is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Framework.Model;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using Framework.SQL;
using System.Transactions;
using BELDARIO.Exam.Model.Filter;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using BELDARIO.Exam.Enum;
using System.Security.Cryptography;


namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// Keeps no per-import state: each ImportStudent call builds its own lists, so one instance can
    /// run several imports.
    /// </summary>
    public class ImportUserByCsv
    {
        #region DAL
        /// <summary>
        /// These data-access objects are static and shared by every instance; the business objects
        /// below are created per instance in the constructor.
        /// </summary>
        private static ClasseDAL cclassDAL = new ClasseDAL();
        private static StudentUserDAL studentUserDAL = new StudentUserDAL();
        private static ExamDAL examDAL = new ExamDAL();
        private static ExamCentersDAL examCentersDAL = new ExamCentersDAL();
        private static ClassRoomDAL classRoomDAL = new ClassRoomDAL();
        private static SchoolDAL schoolDAl = new SchoolDAL();
        private static ExamStudentDAL examStudentDAL = new ExamStudentDAL();
        #endregion

        #region BLLs
        private StudentUserBLL studentUserBLL;
        private ExamRoomBLL examRoomBLL;
        private RoleBLL rollBLL;
        private ClassRoomBLL classRoomBLL;
        private SchoolBLL schooBLL;
        private ExamSessionBLL examSessionBLL;
        private ExamStudentBLL examStudentBLL;
        private ExamBLL examBLL;
        private GradeBLL gradeBLL;
        private CClassBLL classBLL;
        #endregion

        /// <summary>
        /// Header prefix: a row that starts with it after spaces are stripped is skipped rather
        /// than parsed, so a header line produces no fault.
        /// </summary>
        private const string THead_StartWith = "学号,姓名";


        public ImportUserByCsv()
        {
            this.examRoomBLL = new ExamRoomBLL();
            this.classRoomBLL = new ClassRoomBLL();
            this.schooBLL = new SchoolBLL();
            this.examSessionBLL = new ExamSessionBLL();
            this.examStudentBLL = new ExamStudentBLL();
            this.examBLL = new ExamBLL();
            this.gradeBLL = new GradeBLL();
            this.classBLL = new CClassBLL();
            this.studentUserBLL = new StudentUserBLL();
        }

        /// <summary>
        /// 向Excel中写一行
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="Cells"></param>
        private void WriteRow(ExportExcel excel, string[] Cells)
        {
            excel.WriteStartRow();
            foreach (string c in Cells)
            {
                excel.WriteStartCell(c, ExportExcel.CellType.String);
                excel.WriteEndCell();
            }
            excel.WriteEndRow();
        }
        /// <summary>
        /// 获得所有的学校编码 key 是 id value 是编码
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> GetSchoolCodes()
        {
            Dictionary<int, string> SchoolCodes = new Dictionary<int, string>();
            new SchoolDAL().FindAll(null, false)
                  .ToList().ForEach(x => { if (!x.Code.IsNullOrEmpty()) SchoolCodes.Add(x.Id.Value, x.Code); });
            return SchoolCodes;
        }

        /// <summary>
        /// Writes the fault messages into a new workbook in Dir and hands back, through
        /// fullFilepath, the path that WriteStartWorkbook produces.
        /// </summary>
        private void FaultsToFile(List<string> faults, string Dir, out string fullFilepath, ExportExcel.FileExtensionName FileExtensionName)
        {
            fullFilepath = "";
            if (!Directory.Exists(Dir))
            {
                // Errors while creating the directory are caught and ignored, so the method goes
                // on to write the workbook regardless.
                try
                {
                    Directory.CreateDirectory(Dir);//应该非常少见吧。
                }
                catch
                { }

            }
            ExportExcel excel = new ExportExcel();
            // The braced GUID makes each workbook name unique, so repeated imports into the same
            // directory get separate files.
            excel.WriteStartWorkbook("导入考生时产生的错误-" + Guid.NewGuid().ToString("B"), Dir, out fullFilepath, FileExtensionName);
            // The declared row count is faults.Count + 1 to include the header row; for 3 faults
            // it is 4.
            excel.WriteStartWorksheet("错误信息", "10", (faults.Count + 1).ToString());//写入工作表
            string[] head = { "序号", "错误描述" };
            WriteRow(excel, head);
            // i runs from 1 to faults.Count so it serves as the 1-based serial while faults[i - 1]
            // picks the message; for 3 faults the rows are numbered 1, 2 and 3.
            for (int i = 1; i < faults.Count + 1; i++)
            {
                string[] theRowInfo = { i.ToString(), faults[i - 1] };
                WriteRow(excel, theRowInfo);
            }
            excel.WriteEndWorksheet();
            excel.WriteEndWorkbook();
        }

        /// <summary>
        /// 更新「考试」中的“用户数量”
        /// </summary>
        /// <param name="ExamID"></param>
        private void UpdateTheExamStudentCount(int ExamID)
        {
            ///更新「考试」中的考试人数
            var filter_ExamStudent = new Filter_ExamStudent() { ExamID = ExamID };
            var examStudents = examStudentDAL.FindBy(filter_ExamStudent.ConvertToQuery());
            var exam = new Exams() { Id = ExamID, StudentCount = examStudents.Count };
            examDAL.Save(exam);
        }

        /// <summary>
        /// 检查一行数据中是否有空的单元格
        /// </summary>
        /// <param name="user"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        private void CheckCellsIsEmptyOrNull(string[] user, int line, out List<string> faults)
        {
            faults = new List<string>();
            for (int i = 0; i < user.Length; i++)
            {
                if (user[i].IsNullOrEmpty())
                {
                    faults.Add("第" + line + "行，第" + i + "列数据为空");
                }
            }
        }

        /// <summary>
        /// 将流转换为学生导入数据，并检查每一行的格式
        /// 格式：学籍号,姓名,准考证号,班级名称,年级名称,学校编码
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        /// <param name="students"></param>
        /// <param name="faults"></param>
        private void ConvertStreamToClass0827(Stream stream, Encoding encoding, out List<ImportStudent_Center0827> students, ref List<string> faults)
        {
            students = new List<ImportStudent_Center0827>();
            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                // line counts every physical line, header included, so messages carry the row's
                // line number in the file.
                int line = 0;
                // Peek returns -1 at the end of the stream, which ends the loop.
                while (reader.Peek() > 0)
                {
                    line++;
                    string theRow = reader.ReadLine();
                    // All spaces are removed, including those inside names, before the header
                    // check and the split, so "a, b" and "a,b" parse the same.
                    theRow = theRow.Replace(" ", "");
                    if (!theRow.StartsWith(THead_StartWith))
                    {
                        string[] cells = theRow.Split(',');
                        List<string> cellFaults;
                        // Emptiness is checked on the cells as read, before any default code is
                        // appended; an empty line splits into one empty cell and is reported as
                        // column 0 being empty.
                        CheckCellsIsEmptyOrNull(cells, line, out cellFaults);
                        // Only the school version accepts five-cell rows: a fixed default code is
                        // appended as the sixth cell, so "S1,Ann,T1,C1,G1" becomes six cells. In
                        // the center version a five-cell row falls to the format fault below.
                        if (cells.Count() == 5 && SystemInfo.Version == SystemInfo.VersionType.School)
                        {
                            //学校版没有学校编码列，补上默认编码
                            List<string> cellsWithCode = new List<string>();
                            cellsWithCode.AddRange(cells);
                            cellsWithCode.Add("1001");
                            cells = cellsWithCode.ToArray();
                        }
                        // Empty cells are reported first, and only a row without any is then
                        // checked for exactly six cells; a trailing comma gives an extra empty
                        // cell and so an emptiness fault.
                        if (cellFaults.Count > 0)
                        {
                            faults.AddRange(cellFaults);
                        }
                        else if (cells.Count() != 6)
                        {
                            faults.Add("第" + line + "行记录格式不正确，或不符号学校版考试系统规定的格式。请确保该行记录符合“学籍号，姓名，准考证号，班级名称，年级名称，学校编码”的格式。");
                        }
                        else
                        {
                            ImportStudent_Center0827 student = new ImportStudent_Center0827();
                            student.StudentNum = cells[0];
                            student.Realname = cells[1];
                            student.TestCardNum = cells[2];
                            student.ClassName = cells[3];
                            student.GradeName = cells[4];
                            student.SchoolCode = cells[5];
                            // In the school version SchoolID is set to 1 here; in the center
                            // version it is left for CreateClassAndGrade to set from the school
                            // code.
                            if (SystemInfo.VersionType.School == SystemInfo.Version)
                            {
                                student.SchoolID = 1;
                            }
                            students.Add(student);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据学校编码找到学校，并创建导入数据中的年级和班级
        /// </summary>
        /// <param name="students"></param>
        /// <param name="faults"></param>
        private void CreateClassAndGrade(ref List<ImportStudent_Center0827> students, ref List<string> faults)
        {
            var schoolCodes = students.Select(x => x.SchoolCode).Distinct();
            // Retrieve gets the distinct codes and returns a map whose values are codes and whose
            // keys are the school ids used below.
            Dictionary<int, string> schools = schooBLL.Retrieve(schoolCodes.ToList(), false);
            for (int j = 0; j < students.Count; j++)
            {
                ImportStudent_Center0827 theStu = students[j];
                // In the school version, if no school matched at all, the check is skipped and
                // SchoolID keeps its value from parsing.
                if (schools.Count > 0 || SystemInfo.Version == SystemInfo.VersionType.Center)
                {
                    if (schools.Values.Contains(theStu.SchoolCode))
                    {
                        // Single requires exactly one school to carry the code; two schools with
                        // the same code make it throw.
                        theStu.SchoolID = schools.Where(x => x.Value == theStu.SchoolCode).Single().Key;
                    }
                    else
                    {
                        // j + 1 is the student's position in the list after earlier removals, not
                        // its line in the file.
                        faults.Add("第" + (j + 1) + "行，没有在系统中找到对应编码的学校");
                        students.Remove(theStu);
                        // Removing shifts the later students down by one, so j is decremented to
                        // keep the next student from being skipped.
                        j--;
                    }
                }
            }
            // allStudents is the same list object as students, not a copy.
            List<ImportStudent_Center0827> allStudents = students;
            var gradeNames = students.Select(x => x.GradeName).Distinct();
            // distinctGrades and distinctClasses are deferred queries over the live list: each
            // enumeration below reruns Distinct with its comparer and yields the same student
            // objects, so setting GradeID or ClassID on one of these representatives changes that
            // student in the list.
            var distinctGrades = allStudents.Distinct(new GradeNameEqualityComparer());
            var classNames = students.Select(x => x.ClassName).Distinct();
            var distinctClasses = allStudents.Distinct(new ClassNameEqualityComparer());

            //创建年级
            foreach (string gradeName in gradeNames)
            {
                // The grade's school comes from its representative student; Single expects the
                // filtered sequence to hold exactly one student with this grade name.
                int schoolID = distinctGrades.Where(x => x.GradeName == gradeName).Single().SchoolID;
                Grade grade = new Grade() { SchoolID = schoolID, GradeName = gradeName };
                int gradeID = 0;
                try
                {
                    // Only class representatives whose grade name matches receive the new id; the
                    // other students get it later through their class.
                    gradeBLL.Create(grade, out gradeID);
                    if (gradeID != 0)
                    {
                        foreach (var stu in distinctClasses)
                        {
                            if (stu.GradeName == gradeName)
                            {
                                stu.GradeID = gradeID;
                            }
                        }
                    }
                    else
                    {
                        faults.Add("创建“" + gradeName + "”这个年级时失败");
                    }
                }
                catch (PropertyException ex)
                {
                    // gradeID is passed by out reference, so an id written by Create before it
                    // threw is still visible here and is spread as on success.
                    if (gradeID != 0)
                    {
                        foreach (var stu in distinctClasses)
                        {
                            if (stu.GradeName == gradeName)
                            {
                                stu.GradeID = gradeID;
                            }
                        }
                    }
                    faults.Add(ex.Message);
                }
            }

            //创建班级
            foreach (string className in classNames)
            {
                // Each class name is created once, with the school of its representative and the
                // GradeID that the grade loop set on it. Example: rows naming "Class1" with
                // "Grade1" and then "Class1" with "Grade2" produce one Class1 under Grade1's id.
                int schoolID = distinctClasses.Where(x => x.ClassName == className).Single().SchoolID;
                int gradeID = distinctClasses.Where(x => x.ClassName == className).First().GradeID;
                Classe classe = new Classe() { SchoolID = schoolID, GradeID = gradeID, ClassName = className };
                try
                {
                    // classID is declared inside the try, so after a PropertyException only the
                    // message is recorded.
                    int classID = 0;
                    classBLL.Create(classe, out classID);
                    if (classID != 0)
                    {
                        foreach (var stu in distinctClasses)
                        {
                            if (stu.ClassName == className)
                            {
                                stu.ClassID = classID;
                            }
                        }
                    }
                    else
                    {
                        faults.Add("创建“" + className + "”这个班级时失败");
                    }
                }
                catch (PropertyException ex)
                {
                    faults.Add(ex.Message);
                }
            }

            //把班级、年级的Id同步到每个学生
            foreach (var student in students)
            {
                var theClass = distinctClasses.Where(x => x.ClassName == student.ClassName).First();
                if (theClass != null && theClass.ClassID != 0)
                {
                    student.ClassID = theClass.ClassID;
                }
                if (distinctGrades.Where(x => x.GradeName == student.GradeName).First() != null && theClass.GradeID != 0)
                {
                    student.GradeID = theClass.GradeID;
                }
            }
        }

        #region 中心版网页导入
        /// <summary>
        /// 检查该用户是否存在于基础信息「用户-all」表中
        /// </summary>
        /// <param name="p"></param>
        /// <param name="UserID"></param>
        /// <param name="SchoolID"></param>
        /// <returns></returns>
        private bool CheckStudentNumIsExisted(string p, out int UserID, out int? SchoolID)
        {
            UserID = 0;
            SchoolID = 0;
            Filter_StudentUsers filter = new Filter_StudentUsers();
            filter.UserName = p;
            var result = studentUserDAL.FindBy(filter.ConvertToQuery());
            if (result.Count > 0)
            {
                UserID = result.First().Id.Value;
                SchoolID = result.First().Group_ID;
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// 将一个用户添加到「考试学生」表中。该方法会检查该用户是否已经参加了这场考试，如果是则忽略。
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="TestCardNum"></param>
        /// <param name="classId"></param>
        /// <param name="schoolID"></param>
        /// <param name="ExamID"></param>
        /// <param name="Inserted"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        private void AddExamStudentUserTo_examStudent(int UserId, string TestCardNum, int classId, int schoolID, int ExamID, out bool Inserted, int line, ref List<string> faults)
        {
            Inserted = false;
            if (!CheckStudentIsExistedInExamStudent(UserId, TestCardNum, ExamID, line, ref faults))
            {
                ExamStudent e = new ExamStudent();
                e.UserID = UserId;
                e.TestCardNum = TestCardNum;
                e.ExamID = ExamID;
                e.SchoolID = schoolID;
                e.ClassID = classId;
                examStudentDAL.Add(e, true);
                Inserted = true;
            }
        }

        /// <summary>
        /// 检查学生是否已经存在于「考试学生」（检查的依据是：一个用户无法补录两次或者更多）（检查的依据也有准考证号是否相等）（这个里面不会有班级，但是有学校）
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="TestCardNum"></param>
        /// <param name="ExamID"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        /// <returns></returns>
        private bool CheckStudentIsExistedInExamStudent(int UserId, string TestCardNum, int ExamID, int line, ref List<string> faults)
        {
            var filter = new Filter_ExamStudent();
            filter.ExamID = ExamID;
            filter.TestCardNum = TestCardNum;
            var result = examStudentDAL.FindBy(filter.ConvertToQuery()).ToList().Count;
            if (result > 0)
            {
                faults.Add("第" + line + "行准考证号已经被用于另一场考试");
                return true;
            }
            filter = new Filter_ExamStudent();
            filter.ExamID = ExamID;
            filter.UserID = UserId;
            result = examStudentDAL.FindBy(filter.ConvertToQuery()).ToList().Count;
            if (result > 0)
            {
                faults.Add("第" + line + "行的用户已经存在于当前考试");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将-b-user数据同步或是添加进「用户-all」中
        /// 该方法只能用于具有以下格式的一行数据：学籍号,姓名,准考证号,班级名称,年级名称,学校编码
        /// </summary>
        /// <param name="student"></param>
        private void AddExamStudentUserTo_b_user(ImportStudent_Center0827 student, int SchoolID, int line, out int UserId, out List<string> add_faults)
        {
            add_faults = new List<string>();
            UserId = 0;//默认应该是0，它是用户的Id。
            StudentUser studentUserEntity = new StudentUser();
            int? SchoolID_fromUser_All = 0;
            if (CheckStudentNumIsExisted(student.StudentNum, out UserId, out SchoolID_fromUser_All))//如果「用户-all」中已经存在该用户
            {
                if (SchoolID_fromUser_All.HasValue)
                {
                    if (SchoolID_fromUser_All != SchoolID)
                    {
                        add_faults.Add("第" + line + "行," + "学籍号为" + student.StudentNum + "的用户已经存在于基础信息用户表，但是原来所在的学校与你指定的学校不一致，因此该行数据未添加成功");
                    }
                }
                // A user with no school is claimed by saving an entity carrying only Id and the
                // new Group_ID; the existing user's name, class and grade are not set on it.
                if (!SchoolID_fromUser_All.HasValue)//如果他原来是无主状态
                {

                    studentUserEntity = new StudentUser();
                    studentUserEntity.Id = UserId;
                    studentUserEntity.Group_ID = SchoolID;
                    studentUserDAL.Save(studentUserEntity);
                }
            }
            else//如果「用户-all」中 不存在该用户
            {

                //更新或是添加「用户-all」数据。
                studentUserEntity.UserName = student.StudentNum;
                studentUserEntity.RealName = student.Realname;
                studentUserEntity.PersonNumber = student.TestCardNum;
                studentUserEntity.ClassID = student.ClassID;
                studentUserEntity.GradeID = student.GradeID;
                studentUserEntity.Type = Enum_UserType.Student;
                studentUserEntity.Group_ID = SchoolID;
                // Create hands back the new id through UserId; 0 means no user was created and is
                // reported as a fault.
                studentUserBLL.Create(studentUserEntity, out UserId);
                if (UserId == 0)
                {
                    add_faults.Add("第" + line + "行," + "用户基本信息数据添加失败");
                }
            }
        }
        #endregion


        /// <summary>
        /// 通过流的方式导入学生
        /// </summary>
        /// <returns></returns>
        public Enum_Result ImportStudent(System.IO.Stream stream, Encoding encoding,
            int ExamID, out int SuccedCount, out int TotalCount, out List<string> faults, out String fullFilepath, string Dir = "",
ExportExcel.FileExtensionName FileExtensionName = ExportExcel.FileExtensionName._xml)
        {
            fullFilepath = "";
            // Throws instead of returning a result when run outside the center version.
            if (SystemInfo.Version != SystemInfo.VersionType.Center)
            {
                throw new ApplicationException("该方法仅限中心版使用");
            }
            faults = new List<string>();
            TotalCount = 0;
            SuccedCount = 0;
            int _SuccedCount = 0;//中间变量
            // Work that enlists in this ambient transaction commits only if Complete is reached
            // before the scope is disposed; an exception before that leaves it uncommitted.
            using (TransactionScope ts = new TransactionScope())
            {
                List<ImportStudent_Center0827> students = new List<ImportStudent_Center0827>();
                #region 1.转换为 class_center_0827 并检查格式是否正确。
                ConvertStreamToClass0827(stream, encoding, out students, ref faults);
                #endregion
                TotalCount = students.Count;
                #region 2.创建班级、年级
                CreateClassAndGrade(ref students, ref faults);
                #endregion

                ///插入考试学生表
                int num = 0;
                foreach (var student in students)
                {
                    int UserId = 0;
                    List<string> add_faults = new List<string>();
                    // The line passed is the student's position in the filtered list, found by
                    // IndexOf, not its line in the file.
                    AddExamStudentUserTo_b_user(student, student.SchoolID, students.IndexOf(student) + 1, out UserId, out add_faults);
                    // A user-table fault skips the exam step for this student only; the loop
                    // continues with the next one.
                    if (add_faults.Count > 0)
                    {
                        faults.AddRange(add_faults);//此时该循环本来就应当结束
                    }
                    else
                    {
                        bool Inserted = false;
                        AddExamStudentUserTo_examStudent(UserId, student.TestCardNum, student.ClassID, student.SchoolID,
                            ExamID, out Inserted, students.IndexOf(student) + 1, ref faults);
                        if (Inserted) num++;
                        // Runs on each pass that reaches the exam step while exactly one row has
                        // been inserted, from the first successful insert until the second; a
                        // failed SetState becomes a fault and the import goes on.
                        if (num == 1)//如果有一条有用数据被传入
                        {
                            #region 更新考试状态为“已创建”
                            try
                            {
                                examBLL.SetState(ExamID, Enum_ExamState.Created);
                            }
                            catch (Exception ex)
                            {
                                faults.Add("尝试更新考试状态时产生错误，详细信息：" + ex.Message);
                            }
                            #endregion
                        }
                    }
                }
                _SuccedCount = num;
                ts.Complete();
                SuccedCount = _SuccedCount;
            }

            // Runs after the transaction scope has been disposed, so it counts committed exam
            // students and is outside the import's transaction.
            UpdateTheExamStudentCount(ExamID);
            //以文件的形式输出错误信息
            if (!Dir.IsNullOrEmpty() && faults.Count > 20)
            {
                FaultsToFile(faults, Dir, out fullFilepath, FileExtensionName);
            }
            return Enum_Result.Succ;
        }
        #region 新版本的中心版导入（2013-8-27）

        /// <summary>
        /// 将一个用户添加到基础信息表；已存在且没有学校的用户，将其学校设为SchoolID
        /// </summary>
        /// <param name="student"></param>
        private void AddStudentUser_import_center0827(ImportStudent_Center0827 student, int line, out int UserId, out List<string> add_faults)
        {
            add_faults = new List<string>();
            UserId = 0;//默认应该是0，它是用户的Id。
            StudentUser studentUserEntity = new StudentUser();
            int? SchoolID_fromUser_All = 0;
            if (CheckStudentNumIsExisted(student.StudentNum, out UserId, out SchoolID_fromUser_All))//如果「用户-all」中已经存在该用户
            {
                if (SchoolID_fromUser_All.HasValue)
                {
                    if (SchoolID_fromUser_All != student.SchoolID)
                    {
                        add_faults.Add("第" + line + "行," + "学籍号为" + student.StudentNum + "的用户已经存在于基础信息用户表，但是原来所在的学校与你指定的学校不一致，因此该行数据未添加成功");
                    }
                }
                if (!SchoolID_fromUser_All.HasValue)//如果他原来是无主状态
                {
                    studentUserEntity = new StudentUser();
                    studentUserEntity.Id = UserId;
                    studentUserEntity.Group_ID = student.SchoolID;
                    studentUserDAL.Save(studentUserEntity);
                }
            }
            else//如果「用户-all」中 不存在该用户
            {
                //更新或是添加「用户-all」数据。
                studentUserEntity.UserName = student.StudentNum;
                studentUserEntity.RealName = student.Realname;
                studentUserEntity.PersonNumber = student.TestCardNum;
                studentUserEntity.ClassID = student.ClassID;
                studentUserEntity.GradeID = student.GradeID;
                studentUserEntity.Type = Enum_UserType.Student;
                studentUserEntity.Group_ID = student.SchoolID;
                studentUserBLL.Create(studentUserEntity, out UserId);
                if (UserId == 0)
                {
                    add_faults.Add("第" + line + "行," + "用户基本信息数据添加失败");
                }
            }
        }


        /// <summary>
        /// 学校版学生导入（事务）
        /// </summary>
        /// <returns></returns>
        public Enum_Result ImportStudent(System.IO.Stream stream, Encoding encoding, out int SuccedCount, 
            out int TotalCount, out List<string> faults, out String fullFilepath, string Dir = "",
        ExportExcel.FileExtensionName FileExtensionName = ExportExcel.FileExtensionName._xml)
        {
            fullFilepath = "";
            // Throws instead of returning a result when run outside the school version.
            if (SystemInfo.Version != SystemInfo.VersionType.School)
            {
                throw new ApplicationException("该方法仅限学校版使用");
            }
            faults = new List<string>();
            TotalCount = 0;
            SuccedCount = 0;
            int _SuccedCount = 0;//中间变量
            using (TransactionScope ts = new TransactionScope())
            {
                List<ImportStudent_Center0827> students = new List<ImportStudent_Center0827>();
                #region 1.转换为 class_center_0827 并检查格式是否正确。
                ConvertStreamToClass0827(stream, encoding, out students, ref faults);
                #endregion
                TotalCount = students.Count;
                #region 2.创建班级、年级
                CreateClassAndGrade(ref students, ref faults);
                #endregion

                #region 3.添加或者更新「用户-all」
                int num = 0;
                foreach (var student in students)
                {
                    int UserId = 0;
                    List<string> add_faults = new List<string>();
                    // As in the center import, the line passed is the position in the filtered
                    // list.
                    AddStudentUser_import_center0827(student, students.IndexOf(student) + 1, out UserId, out add_faults);
                    if (add_faults.Count > 0)
                    {
                        faults.AddRange(add_faults);//此时该循环本来就应当结束
                    }
                    else
                    {
                        //成功次数+1
                        num++;
                    }
                }
                _SuccedCount = num;
                #endregion

                // SuccedCount is assigned after Complete but inside the scope; the commit itself
                // happens when the scope is disposed.
                ts.Complete();//提交事务
                SuccedCount = _SuccedCount;
            }


            //控制输出数量
            if (!Dir.IsNullOrEmpty() && faults.Count > 20)
            {
                FaultsToFile(faults, Dir, out fullFilepath, FileExtensionName);
            }
            return Enum_Result.Succ;
        }
        #endregion
    }
}
