/*
 * Manages student users and exam candidates. It queries students and fills in class and grade
 * names, creates, updates and deletes student user records, and imports students from
 * comma-separated text or Excel sheets. Imported rows become ImportStudent_Center0827 objects.
 * CreateClassAndGrade then resolves school codes and creates grades and classes, and each row
 * creates or reuses a StudentUser; in the center version it also adds an ExamStudent to an exam.
 * The asynchronous imports run on a background thread in batches of MaxLinePerImport rows and
 * report through an ImportStudentsResult the caller keeps. Candidate login, re-login checks and
 * Excel export of candidates share the same static DAL instances and static caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using Framework.Model;
using DataAdapter;
using BELDARIO.Exam.Model;
using System.Transactions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;
using System.IO;

using System.Threading;
using BELDARIO.Exam.SQLServerDAL;

using BELDARIO.Exam.BLL.OtherComponents;
namespace BELDARIO.Exam.BLL
{
    public class StudentUserBLL : UserBLL
    {
        /// <summary>
        /// Adds no members. The async import methods return this object at once, and their
        /// background thread later fills Errors, SuccedCount, DonePercent, TotalCount,
        /// ImportedLine, Result and IsCompleted on the same reference the caller holds.
        /// </summary>
        public class ImportStudentsResult : ImportAsyncRsult
        {

        }
        /// <summary>
        /// These DAL instances are static, so every StudentUserBLL instance shares them, including
        /// the background import threads.
        /// </summary>
        static GradeDAL gradeDAL = new GradeDAL();
        static ClasseDAL cclassDAL = new ClasseDAL();
        static _StudentInfoDAL stuInfoDAL = new _StudentInfoDAL();
        /// <summary>
        /// Protected static DALs are shared with derived classes as well as with all instances.
        /// </summary>
        protected static ExamDAL examDAL = new ExamDAL();
        protected static ExamCentersDAL examCentersDAL = new ExamCentersDAL();
        protected static ClassRoomDAL classRoomDAL = new ClassRoomDAL();
        protected static SchoolDAL schoolDAl = new SchoolDAL();
        /// <summary>
        /// Filled only when createAcademicYearInEarly finds the center version or school mode;
        /// otherwise it stays 0.
        /// </summary>
        private int CurrentAcademicYear;
        ClassRoomBLL classRoomBLL;
        SchoolBLL schooBLL;
        ExamSessionBLL examSessionBLL;
        ExamStudentBLL examStudentBLL;
        ExamBLL examBLL;
        GradeBLL gradeBLL;
        CClassBLL classBLL;
        /// <summary>
        /// Batch size for the async imports. A 3200-line file is passed to PartialImport as batches
        /// of 1500, 1500 and 200 rows.
        /// </summary>
        const int MaxLinePerImport = 1500;
        private Dictionary<int, string> SourceCodes;
        /// <summary>
        /// Text lines and first cells that begin with this header word (the name column title) are
        /// treated as header rows and skipped during parsing.
        /// </summary>
        const string THead_StartWith = "姓名";
        /// <summary>
        /// Chains to this(0), which already calls createAcademicYearInEarly, so the parameterless
        /// constructor runs it a second time.
        /// </summary>
        public StudentUserBLL()
            : this(0)
        {
            createAcademicYearInEarly();
        }
        /// <summary>
        /// Static caches shared by every instance. Each constructor call sets both back to null,
        /// and the text import clears them again when it finishes.
        /// </summary>
        private static List<StudentUser> AllStudentNum = null;
        private static List<ExamStudent> AllExamStudent = null;
        public StudentUserBLL(int CurrentUserID)
            : base(CurrentUserID)
        {

            // Runs before the helper BLLs are built. GetOrCreateCurrentAcademicYearID may create
            // the current academic year record as a side effect.
            createAcademicYearInEarly();
            this.CurrentUserId = CurrentUserID;
            // The helper BLLs are created after CurrentUserId is assigned so they receive the same
            // user ID; ExamStudentBLL is created without one.
            this.classRoomBLL = new Exam.BLL.ClassRoomBLL(this.CurrentUserId);
            this.schooBLL = new Exam.BLL.SchoolBLL(this.CurrentUserId);
            this.examSessionBLL = new ExamSessionBLL(this.CurrentUserId);
            this.examStudentBLL = new ExamStudentBLL();
            this.examBLL = new ExamBLL(this.CurrentUserId);
            gradeBLL = new GradeBLL(this.CurrentUserId);
            classBLL = new CClassBLL(this.CurrentUserId);
            AllExamStudent = null;
            AllStudentNum = null;
        }
        private void createAcademicYearInEarly()
        {
            // The current academic year is loaded or created only for the center version or school
            // mode. Other configurations leave CurrentAcademicYear at 0.
            if (SystemInfo.Version == SystemInfo.VersionType.Center || SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.SchoolMode)
            {

                new AcademicYearBLL().GetOrCreateCurrentAcademicYearID(out this.CurrentAcademicYear);
            }
        }
        /// <summary>
        /// 获取学生考试类型的用户的班级，年级名称
        /// 使用用户当前所属班级ID来查询而非所属学校的班级，是为了
        /// 降低按照学校班级名称相同而导致班级名称查询错误的概率。
        /// </summary>
        /// <param name="studentUsers"></param>
        private void GetNameOfClassAndGrade(ref List<BELDARIO.Exam.Model.Entity.StudentUser> studentUsers)
        {
            // Uses two batched queries, one for classes by ID and one for grades by ID, instead of
            // one lookup per student. An empty list runs no query at all.
            if (studentUsers.Count > 0)
            {
                Filter_Class filter_Class = new Filter_Class();
                var classids = new List<int>();
                foreach (var su in studentUsers)
                {
                    if (su.ClassID != null)
                        classids.Add(su.ClassID.Value);
                }
                // Distinct keeps the ID list small. For example, 40 students spread over 2 classes
                // produce a 2-element ID filter.
                classids = classids.Distinct().ToList();
                filter_Class.IDs = classids;
                var query_class = new Framework.Model.Query();
                query_class.AddAndCriterion(filter_Class.GetCriterions());
                var cls = cclassDAL.FindBy(query_class).ToList<Model.Entity.Classe>();




                List<int> gradids = new List<int>();
                Filter_Grade filter_g = new Filter_Grade();

                foreach (var su in studentUsers)
                {
                    if (su.GradeID != null)
                        gradids.Add(su.GradeID.Value);
                }
                gradids = gradids.Distinct().ToList();
                filter_g.ID = gradids;
                var queryg = new Framework.Model.Query();
                queryg.AddAndCriterion(filter_g.GetCriterions());
                var grades = gradeDAL.FindBy(queryg).ToList();




                // Students with a null ClassID or GradeID keep whatever names they already had.
                foreach (var item in studentUsers)
                {
                    if (item.ClassID != null)
                    {
                        var classesinthisschool = cls.Where(Cl => item.ClassID == Cl.Id);
                        // A name is assigned only when exactly one fetched class matches. If the
                        // ID is not among the results, ClassName stays unchanged.
                        if (classesinthisschool.Count() == 1)
                        {
                            item.ClassName = classesinthisschool.Single().ClassName;
                        }
                    }
                    if (item.GradeID != null)
                    {
                        var gradesinthisschool = grades.Where(Gr => item.GradeID == Gr.Id);
                        // Same rule for grades: a name is set only when exactly one grade matches.
                        if (gradesinthisschool.Count() == 1)
                        {

                            item.GradeName = gradesinthisschool.Single().GradeName;
                        }
                    }
                }
            }


        }
        /// <summary>
        /// 通过当前所在的班级来获取班级和年级所属名称
        /// </summary>
        /// <param name="stuUsers"></param>
        private void GetClassAndGradeNameByCurrentClassID(ref List<StudentUser> stuUsers)
        {
            //班级名称
            var classidss = stuUsers.Where(x => x.ClassID_Cur != null && x.ClassID_Cur != 0).Select(x => x.ClassID_Cur.Value).Distinct();
            // Works from ClassID_Cur, the current class, and skips null and 0 IDs. Classes are
            // then fetched in one call.
            var classes_cur = new CClassBLL().GetClassesByIDs(classidss.ToList());//all current classes


            //年级名称
            List<Grade> grades;
            // Loads the grades of all current classes at once. This reads GradeID.Value on every
            // class, so each fetched class is expected to have a grade ID.
            new GradeBLL().Retrieve(new Filter_Grade()
            {
                ID = classes_cur.Select(x => x.GradeID.Value).ToList()
            }, out grades);

            // The join sets Gradename on each class and keeps only classes whose grade was found.
            // A class with no matching grade drops out of classes_cur, and its students get no
            // class name below.
            classes_cur = classes_cur.Join(grades, c => c.GradeID.Value, g => g.Id.Value, (c, k) =>
            {
                c.Gradename = k.GradeName;
                return c;
            }).ToList();

            // Assigns Gradename again by grade ID. Any class whose grade is absent throws inside
            // First, and the empty catch leaves that class as it is.
            foreach (var item in classes_cur)
            {
                try
                {
                    item.Gradename = grades.First(x => x.Id.Value == item.GradeID.Value).GradeName;
                }
                catch
                { }
            }

            if (classes_cur.Count > 0)
            {
                // For each student, copies the name, current grade ID and grade name from their
                // current class. A student whose ClassID_Cur is null or not among the fetched
                // classes throws in First or Value and keeps their previous values.
                foreach (var stu in stuUsers)
                {
                    try
                    {
                        Classe classInThisSchool = classes_cur.First(c => c.Id.Value == stu.ClassID_Cur.Value);
                        stu.ClassName = classInThisSchool.ClassName;
                        stu.GradeID_Cur = classInThisSchool.GradeID;
                        stu.GradeName = classInThisSchool.Gradename;
                    }
                    catch
                    {
                    }
                }
            }

            // Runs for every student, including those with no class. Each call makes its own
            // CountClassNumAllStudentIn call, so a page of 20 students means 20 such calls. Every
            // student must have an Id.
            stuUsers.ForEach(x => x.ClassRefInfo = GetStudentClassRefInfo(x.Id.Value));
        }
        /// <summary>
        /// 检查当前学校代码是否存在在本次导入的批处理中
        /// </summary>
        /// <param name="source"></param>
        /// <param name="code"></param>
        /// <param name="SchoolID"></param>
        private void CheckSchoolCode(Dictionary<int, string> source, string code, out int SchoolID)
        {
            // Reverse lookup from code to school ID. A code that is not present yields 0, and a
            // code shared by two schools makes SingleOrDefault throw.
            var codesOfSchool = from s in source where s.Value == code select s.Key;
            SchoolID = codesOfSchool.SingleOrDefault();
        }
        /// <summary>
        /// 获取学校的代码
        /// </summary>
        private Dictionary<int, string> GetSchoolCodes()
        {
            Dictionary<int, string> SchoolCodes = new Dictionary<int, string>();
            // Schools with a null or empty code are left out of the map. Keys are school IDs, so
            // Add does not collide.
            new SchoolDAL().FindAll().ToList().ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x.Code))
                {
                    SchoolCodes.Add((int)x.Id, x.Code);
                }
            });
            return SchoolCodes;
        }

        /// <summary>
        /// 获取考试名称
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        private string GetExamname(int ExamID, out Exams exam)
        {
            // If no exam has that ID, the method returns an empty name and sets exam to null.
            exam = examDAL.FindBy(ExamID);
            if (exam == null)
            {
                return "";
            }
            return exam.ExamName;
        }
        private string GetExamname(int ExamID)
        {
            Exams exam;

            // Convenience overload that discards the exam entity.
            return GetExamname(ExamID, out exam);
        }
        /// <summary>
        /// 获取考场名称
        /// </summary>
        /// <param name="RoomIDs"></param>
        /// <returns></returns>
        private List<ClassRoom> GetRoomName(List<int> RoomIDs)
        {
            Filter_ClassRoom filter_ClassRoom = new Filter_ClassRoom();
            // Looks up classroom entities by a list of IDs through ClassRoomBLL; the caller reads
            // the names from them.
            filter_ClassRoom.IDs = RoomIDs;
            List<ClassRoom> classRoom = null;
            this.classRoomBLL.Retrieve(filter_ClassRoom, out classRoom);

            return classRoom;
        }
        /// <summary>
        /// 获取考点名称
        /// </summary>
        /// <param name="ExamCenterIDs"></param>
        /// <returns></returns>
        private List<ExamCenter> GetExamCenters(List<int> ExamCenterIDs)
        {
            Filter_ExamCenter filter_ExamCenter = new Filter_ExamCenter();
            filter_ExamCenter.IDs = ExamCenterIDs;
            // Reads exam centers directly through the DAL, without going through a BLL.
            return examCentersDAL.FindBy(filter_ExamCenter.ConvertToQuery()).ToList();
        }
        private List<School> GetSchools(List<int> SchoolIDs)
        {
            Filter_School filter_school = new Filter_School();
            filter_school.Ids = SchoolIDs;
            List<School> schools;
            this.schooBLL.Retrieve(filter_school, out schools);
            return schools;
        }
        private List<BELDARIO.Exam.Model.Entity.ExamSession> GetExamSession(List<int> ExamSessionID)
        {
            List<ExamSession> examSession = null;
            Filter_ExamSession filter_ExamSession = new Filter_ExamSession();
            filter_ExamSession.Ids = ExamSessionID;
            // Filters exam sessions by ID through ExamSessionBLL.
            examSessionBLL.Retrieve(filter_ExamSession, out examSession, false);
            return examSession;
        }
        /// <summary>
        /// 新建考生
        /// </summary>
        /// <param name="studentUser"></param>
        /// <param name="UserID"></param>
        public void Create(StudentUser studentUser, out int UserID)
        {
            // A null Type defaults to Student, so the duplicate check below runs against the
            // student type.
            if (studentUser.Type == null)
            {
                studentUser.Type = Enum_UserType.Student;
            }
            UserID = 0;
            // PersonNumber and RealName are both required. Validation throws before any database
            // work, and UserID stays 0 in that case.
            if (studentUser.PersonNumber.IsNullOrEmpty() || studentUser.RealName.IsNullOrEmpty())
            {
                throw new ApplicationException("姓名、学号为必填字段");
            }
            // RyhIsExisted checks PersonNumber for the given user type. A second user with the
            // same number is rejected with an exception.
            if (RyhIsExisted(studentUser.PersonNumber, studentUser.Type))//身份证信息重复
            {
                throw new ApplicationException("学号已经存在");
            }
            // A user with no ChangeFlag is marked New.
            if (studentUser.ChangeFlag == null)
            {
                studentUser.ChangeFlag = Enum_ChangeFlag.New;
            }
            // The user insert and the class binding commit together. If
            // FetchStudentFromStudentInfoLib throws, Complete is never reached and the insert
            // rolls back. Inside an outer TransactionScope, this scope joins it.
            using (TransactionScope scope = new TransactionScope())
            {

                UserID = studentUserDAL_view.Add(studentUser, false);

                // A student is bound to a class only when a current class ID is supplied.
                if (studentUser.ClassID_Cur != null)
                {
                    StudentUserAndClassBindinfoBLL studentClassBind = new StudentUserAndClassBindinfoBLL();
                    studentClassBind.FetchStudentFromStudentInfoLib(studentUser.ClassID_Cur.Value, UserID);
                }






                scope.Complete();
            }
        }
        /// <summary>
        /// 查看该学号是否已经存在
        /// </summary>
        /// <param name="studentNumber"></param>
        /// <returns></returns>
        private bool IsExistedStudentNumber(string studentNumber)
        {
            // Matches on UserName, whereas IsExistedStudentExamNumber below matches on
            // PersonNumber.
            Filter_StudentUsers filter_SruidentUsers = new Filter_StudentUsers();
            filter_SruidentUsers.UserName = studentNumber;
            int existCount = GetEnableStudentInCurrentAcademicYear(filter_SruidentUsers);

            //无论什么值，只要大于0即可。
            if (existCount <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查看该准考证号是否已经存在
        /// </summary>
        /// <param name="ExamNumber"></param>
        /// <returns></returns>
        private bool IsExistedStudentExamNumber(string ExamNumber)
        {
            Filter_StudentUsers filter_SruidentUsers = new Filter_StudentUsers();
            // Matches on PersonNumber.
            filter_SruidentUsers.PersonNumber = ExamNumber.ToString();

            int existCount = GetEnableStudentInCurrentAcademicYear(filter_SruidentUsers);
            if (existCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获得当前年度可用的考生数
        /// </summary>
        /// <param name="filter_StudentUsers"></param>
        /// <returns></returns>
        private int GetEnableStudentInCurrentAcademicYear(Filter_StudentUsers filter_StudentUsers)
        {
            // Overwrites the caller's filter so that only non-deleted Student users are counted.
            filter_StudentUsers.Active_Flag_NE = Enum_ActiveFlag.Deleted;
            filter_StudentUsers.Type = Enum_UserType.Student;
            int AcademicYear = 0;
            new AcademicYearBLL().GetOrCreateCurrentAcademicYearID(out AcademicYear);
            // Restricts the count to users whose CreateYear is at most the current academic year
            // ID returned by GetOrCreateCurrentAcademicYearID.
            filter_StudentUsers.CreateYear_LE = AcademicYear;
            var query = filter_StudentUsers.ConvertToQuery();
            return studentUserDAL_view.Count(query);
        }
        /// <summary>
        /// 高级查询考生
        /// </summary>
        /// <param name="filter_and">过滤器</param>
        /// <param name="RowsPerPage"></param>
        /// <param name="CurrentPageNo"></param>
        /// <param name="result"></param>
        /// <param name="filter_or">或条件过滤器</param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_StudentUsers filter_and, int RowsPerPage, int CurrentPageNo, out DataList<StudentUser> result, Filter_StudentUsers filter_or = null, int AcademicYear = 0)
        {
            // An AcademicYear of 0 falls back to the current academic start year; any other value
            // is passed to AcademicStartYearIsValid.
            if (AcademicYear == 0)
            {
                AcademicYear = new AcademicYearBLL().CurrentAcademicStartYear;
            }
            else
            {
                AcademicYearBLL.AcademicStartYearIsValid(AcademicYear);
            }
            // These values overwrite whatever the caller put in the filter, so deleted users and
            // non-student types are never returned.
            filter_and.Active_Flag_NE = Enum_ActiveFlag.Deleted;
            filter_and.Type = Enum_UserType.Student;

            Framework.Model.Query query = new Framework.Model.Query();
            query.AddAndCriterion(filter_and.GetCriterions());
            // Criteria from filter_or are added as OR criteria next to the AND criteria from
            // filter_and.
            if (filter_or != null)
            {
                query.AddOrCriterion(filter_or.GetCriterions());
            }

            result = new DataList<StudentUser>();
            int TotalRows = 0;
            // The start row is 1-based. Page 3 with 20 rows per page gives 20*(3-1)+1 = 41, so
            // rows 41 to 60 are read. TotalRows receives the total number of matching rows.
            var StudentUsers = studentUserDAL_view.FindBy(query, (RowsPerPage * (CurrentPageNo - 1)) + 1, RowsPerPage, ref TotalRows).ToList<StudentUser>();
            // An empty page returns FetchNothing with count 0, even if TotalRows was non-zero.
            if (StudentUsers.Count == 0)
            {
                result.count = 0;
                result.data.rows = new List<StudentUser>();
                return Enum_Result.FetchNothing;
            }
            // This overload fills names from the current class (ClassID_Cur) and also sets
            // ClassRefInfo.
            GetClassAndGradeNameByCurrentClassID(ref StudentUsers);
            result.data.rows = StudentUsers;
            result.count = TotalRows;
            return Enum_Result.Success;

        }
        /// <summary>
        /// 按条件查询考生
        /// </summary>
        /// <param name="studentNumber">学生号</param>
        /// <param name="name">姓名</param>
        /// <returns></returns>
        public StudentUser Retrieve(string studentNumber, string name)
        {
            // Unlike the other queries, this one adds no active-flag or type condition. It returns
            // the first user matching both number and name, or null.
            Filter_StudentUsers filter_SruidentUsers = new Filter_StudentUsers();
            filter_SruidentUsers.PersonNumber = studentNumber;
            filter_SruidentUsers.RealName = name;

            var query = filter_SruidentUsers.ConvertToQuery();

            var singleStudentList = studentUserDAL_view.FindBy(query).ToList<StudentUser>();

            return singleStudentList.FirstOrDefault();
        }
        /// <summary>
        /// 按条件查询考生
        /// </summary>
        /// <param name="filterStudentUsers"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_StudentUsers filterStudentUsers, out List<StudentUser> result)
        {
            // Forces non-deleted Student users. This non-paged overload fills names from ClassID
            // and GradeID rather than from the current class, and always returns Success, even
            // when nothing is found.
            filterStudentUsers.Active_Flag_NE = Enum_ActiveFlag.Deleted;
            filterStudentUsers.Type = Enum_UserType.Student;
            Framework.Model.Query query = new Framework.Model.Query();
            query.AddAndCriterion(filterStudentUsers.GetCriterions());

            result = new List<StudentUser>();
            var StudentUsers = studentUserDAL_view.FindBy(query).ToList<StudentUser>();
            if (StudentUsers.Count > 0)
            {
                GetNameOfClassAndGrade(ref StudentUsers);
            }
            result = StudentUsers;
            return Enum_Result.Success;
        }
        public int CountOfClass(int ClassNumber)
        {
            // Loads every matching student and counts them in memory.
            Filter_StudentUsers filter_StudentUsers = new Filter_StudentUsers();
            filter_StudentUsers.ClassNumber = ClassNumber;
            List<StudentUser> result = new List<StudentUser>();
            this.Retrieve(filter_StudentUsers, out result);
            return result.Count;
        }
        public ExamStudent RetrieveByID(int ID, int examId)
        {
            // ExamStudentBLL takes the exam ID first and the user ID second, the reverse of this
            // method's parameters.
            return examStudentBLL.RetrieveStudentByExamIdAndUserId(examId, ID);
        }
        public ExamStudent RetrieveByID(int ID)
        {
            // Returns the user's first ExamStudent record, or null if there is none.
            return examStudentBLL.RetrieveByUserId(ID).FirstOrDefault();
        }
        public Enum_ChangeFlag GetStudentChangeFlagByStuUserID(int ID)
        {
            return Enum_ChangeFlag.New;
        }
        public bool CheckHasStudentsInClass(int classId)
        {
            var stuBinds = new StudentUserAndClassBindinfoBLL();

            // Reads page 1 with int.MaxValue rows so that every New binding for the class is
            // checked, including history students.
            var stus = stuBinds.RetrieveContainHistoryStudent(new Filter_StudentUserAndClassBindinfo_View() { ClassID = classId, ChangeFlag = Enum_ChangeFlag.New }, 1, int.MaxValue);
            if (stus.data.rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 通过学校ID范围内获取学校的学生，基本方法
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="startIndex">开始位置</param>
        /// <param name="count">条数</param>
        /// <returns></returns>
        public IList<StudentUser> GetStudentsFromSchoolId(int schoolId, int startIndex, int count)
        {
            // Returns only enabled users of the school (Group_ID), ordered by PersonNumber.
            // startIndex and count are passed straight to FindBy as its paging arguments.
            StudentUserDAL studentUserDAL = new StudentUserDAL();
            Filter_StudentUsers stuFilter = new Filter_StudentUsers();
            stuFilter.Group_ID = schoolId;
            stuFilter.Active_Flag= Enum_ActiveFlag.Enabled;
            var query = stuFilter.ConvertToQuery();

            query.AddOrderByClause(new OrderByClause("PersonNumber", true));
            int total = 0;
            var stulist = studentUserDAL.FindBy(query, startIndex, count, ref total);

            return stulist.ToList();
        }
        public IList<StudentUser> GetStudentsFromClassId(int classId)
        {
            Query query = new Query();

            StudentUserDAL studentUserDAL = new StudentUserDAL();
            Filter_StudentUsers stuFilter = new Filter_StudentUsers();
            query.AndCriterias.Clear();
            // Matches enabled users whose current class is the given class.
            stuFilter.ClassID_Cur = Convert.ToInt32(classId);
            stuFilter.Active_Flag = Enum_ActiveFlag.Enabled;
            query.AddAndCriterion(stuFilter.GetCriterions());
            var stulist = studentUserDAL.FindBy(query).ToList();

            return stulist;
        }
        public void Update(StudentUser studentUser)
        {
            // An ID is required because Save updates an existing record.
            if (studentUser.Id == null)
            {
                throw new ApplicationException("学生ID不能为空");
            }

            // The duplicate check runs only when a PersonNumber is supplied. It rejects the update
            // only when exactly one student holds that number and it is a different user.
            if (!studentUser.PersonNumber.IsNullOrEmpty())
            {
                List<UserInfo> result = null;
                this.Retrieve(new Filter_UserInfo { Type = Enum_UserType.Student, PersonNumber = studentUser.PersonNumber },
                    out result);

                if (result.Count == 1)
                {
                    if (result.First().Id.Value != studentUser.Id.Value)
                    {
                        throw new ApplicationException("学号重复");
                    }
                }
            }

            // Saves through the student view DAL after the duplicate check.
            studentUserDAL_view.Save(studentUser);
        }
     
        /// <summary>
        /// 删除用户信息，如果该用户是注册后的新用户系，即该用户还不属于任何班级，我们将直接从studentUser表中
        /// 直接从studentUser表中删除该生。如果该生已经属于某一个班级，这在该用户删除之前需要先将所有班级中的
        /// 该生信息删除。
        /// </summary>
        /// <param name="StudentUserID"></param>
        public Enum_DeleteStudentResult DeleteStudentInfoFromUserSystem(int StudentUserID)
        {
            // The record is removed only for AllowToDelete. Every other result, including
            // AllowToDeleteByPass, is returned to the caller with nothing removed.
            var result = GetStudentClassRefInfo(StudentUserID);
            StudentUserAndClassBindinfoBLL sameBLL = new StudentUserAndClassBindinfoBLL();
            if (result == Enum_DeleteStudentResult.AllowToDelete)
            {
                studentUserDAL_view.Remove(StudentUserID);
            }
            return result;
        }

        /// <summary>
        /// 获得学生的班级引用信息
        /// </summary>
        /// <param name="StudentUserID"></param>
        /// <returns></returns>
        private Enum_DeleteStudentResult GetStudentClassRefInfo(int StudentUserID)
        {
            Enum_DeleteStudentResult result=Enum_DeleteStudentResult.Default;
            StudentUserAndClassBindinfoBLL studentUserAndClassBindinfoBLL = new StudentUserAndClassBindinfoBLL();
            // A student with no class bindings at all may be deleted outright.
            if (studentUserAndClassBindinfoBLL.CountClassNumAllStudentIn(StudentUserID) == 0)
            {

                result = Enum_DeleteStudentResult.AllowToDelete;
            }
            else
            {
                
                // With exactly one bound class in the current academic start year, the result is
                // AllowToDeleteByPass. A single class from an earlier start year, or two or more
                // classes, gives NotAllowToDelete_0.
                List<Classe> classes = studentUserAndClassBindinfoBLL.GetClassOfStudentByUSerID(StudentUserID);
                if (classes.Count == 1)
                {
                    int? academicStartYear = classes.Single().AcademicStartYear;
                    var currentStartYear = new AcademicYearBLL().CurrentAcademicStartYear;
                    if (academicStartYear == currentStartYear)
                    {
                        result = Enum_DeleteStudentResult.AllowToDeleteByPass;

                    }
                    else
                    {
                        result = Enum_DeleteStudentResult.NotAllowToDelete_0;
                    }        
                }
                else {
                    result = Enum_DeleteStudentResult.NotAllowToDelete_0;
                }
               
            }
            return result;
        }
        /// <summary>
        /// 错误导出
        /// </summary>
        /// <param name="faults"></param>
        private void FaultsToFile(IEnumerable<string> faults, string Dir, out string fullFilepath, ExportExcel.FileExtensionName FileExtensionName)
        {
            fullFilepath = "";
            // A failure to create the directory is swallowed; the workbook write below then runs
            // against that path anyway.
            if (!Directory.Exists(Dir))
            {
                try
                {
                    Directory.CreateDirectory(Dir);

                }
                catch
                {
                }
            }
            ExportExcel exportExcel = new ExportExcel();
            // A GUID in braces makes each fault file name unique. fullFilepath receives the path
            // chosen by ExportExcel.
            exportExcel.WriteStartWorkbook("导入考生时产生的错误-" + Guid.NewGuid().ToString("B"), Dir, out fullFilepath, FileExtensionName);
            // The row count passed is the number of faults plus one for the header row. For 7
            // faults it is "8".
            exportExcel.WriteStartWorksheet("错误信息", "10", (faults.Count() + 1).ToString());
            var head = new string[] { "序号", "错误描述" };
            WriteRow(exportExcel, head);
            // Fault rows are numbered from 1 in the first column, with the message in the second.
            for (int i = 1; i < faults.Count() + 1; i++)
            {
                var row = new string[] { i.ToString(), faults.ToList()[i - 1] };
                WriteRow(exportExcel, row);
            }
            exportExcel.WriteEndWorksheet();
            exportExcel.WriteEndWorkbook();
        }
        /// <summary>
        /// 按学校的代码创建班级和年级
        /// </summary>
        /// <param name="AcademicYearID"></param>
        /// <param name="students"></param>
        /// <param name="faults"></param>
        private void CreateClassAndGrade(int AcademicYearID, ref List<ImportStudent_Center0827> students, ref List<string> faults)
        {
            //先创建学校的信息

            var codes = (from x in students select x.SchoolCode).Distinct();

            // Returns a map from school ID to school code for the distinct codes in the import.
            // The loop below relies on codes being values and IDs being keys.
            var schools = schooBLL.Retrieve(codes.ToList<string>(), false);

            for (int i = 0; i < students.Count; i++)
            {
                var theStu = students[i];
                // Rows whose school code is unknown are reported and removed. i-- makes the next
                // row, which shifts into index i, get checked. The reported line number is the
                // row's position in the list after earlier removals.
                if (schools.Values.Contains(theStu.SchoolCode))
                {
                    // Single throws if two schools in the map share the same code.
                    students[i].SchoolID = schools.Where(x => x.Value == theStu.SchoolCode).Single().Key;
                }
                else
                {
                    faults.Add("第" + (i + 1) + "行，没有在系统中找到对应编码的学校");
                    students.Remove(theStu);
                    i--;
                }
            }

            // Deferred queries. Each enumeration re-runs Distinct over students and yields the
            // same student object references, so writing GradeID or ClassID to an item writes into
            // one representative student in the list.
            var intersectForGrade = from x in students select x;
            var intersectForClass = from x in students select x;

            intersectForGrade = intersectForGrade.Distinct(new GradeNameEqualityComparer());
            intersectForClass = intersectForClass.Distinct(new ClassNameEqualityComparer());
            //创建年级
            foreach (var item in intersectForGrade)
            {
                // Finds the representative again inside the distinct set. Single throws if two
                // representatives share the same grade name and school code.
                var schoolID = (from x in intersectForGrade where x.GradeName == item.GradeName && x.SchoolCode == item.SchoolCode select x).Single().SchoolID;
                Grade grade = new Grade() { SchoolID = schoolID, GradeName = item.GradeName };

                int GradeID = 0;
                try
                {
                    // On success, the new grade ID goes onto the representative row only; it
                    // reaches the other rows through the copy loop at the end.
                    gradeBLL.Create(grade, out GradeID);
                    if (GradeID != 0)
                    {
                        item.GradeID = GradeID;
                    }
                    else
                    {
                        faults.Add("创建“" + item + "”这个年级时失败");
                    }
                }
                catch (PropertyException ex)
                {
                    if (GradeID != 0)
                    {
                        item.GradeID = GradeID;
                    }
                    else
                    {
                        faults.Add("创建“" + item + "”这个年级时失败");
                    }
                    faults.Add(ex.Message);
                }
            }
            //创建班级

            foreach (var item in intersectForClass)
            {
                // Takes the school ID from the first grade representative of the same school. The
                // grade ID must come from exactly one grade representative with the same school
                // and grade name, or Single throws.
                var schoolID = (from x in intersectForGrade where x.SchoolCode == item.SchoolCode select x).First().SchoolID;
                var gradeID = (from x in intersectForGrade where x.SchoolCode == item.SchoolCode && x.GradeName == item.GradeName select x).Single().GradeID;
                try
                {


                    int ClassID = 0;
                    int ClassNumber = 0;
                    // TryCreate returns 0 on failure; otherwise it returns the class ID and fills
                    // in the class number.
                    ClassID = classBLL.TryCreate(item.ClassName, schoolID, gradeID, AcademicYearID, out ClassNumber);
                    if (ClassID != 0)
                    {
                        item.ClasseNumber = ClassNumber;
                        item.ClassID = ClassID;
                        item.GradeID = gradeID;
                    }
                    else
                    {
                        faults.Add("创建“" + item + "”这个班级时失败");
                    }
                }
                catch (PropertyException ex)
                {
                    faults.Add(ex.Message);
                }
            }

            //将创建好的ID添加到对应的学校

            List<ImportStudent_Center0827> stu = students;
            ImportStudent_Center0827 thestu = null;

            // Copies the IDs created above from each class representative to every row with the
            // same class name, grade name and school code. SingleOrDefault throws if two class
            // representatives share those three values.
            for (int i = 0; i < stu.Count; )
            {
                thestu = intersectForClass.Where(x => x.ClassName == stu[i].ClassName && x.GradeName == stu[i].GradeName && x.SchoolCode == stu[i].SchoolCode).SingleOrDefault();
                if (thestu != null)
                {
                    // A ClassID of 0 means the class was not created. Only the grade and school
                    // IDs are copied in that case.
                    if (thestu.ClassID != 0)
                    {
                        stu[i].ClassID = thestu.ClassID;
                        stu[i].ClasseNumber = thestu.ClasseNumber;
                    }
                    stu[i].GradeID = thestu.GradeID;
                    if (!string.IsNullOrEmpty(thestu.SchoolCode))
                    {
                        stu[i].SchoolID = thestu.SchoolID;
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// 检查表格之中的列是否为空或者NULL
        /// </summary>
        /// <param name="user"></param>
        private void CheckCellsIsEmptyOrNull(string[] user, int line, out List<string> faults)
        {

            faults = new List<string>();
            for (int j = 0; j < user.Length; j++)
            {
                if (user[j].IsNullOrEmpty())
                {
                    faults.Add("第" + line + "行，第" + j + "列数据为空");
                }

            }

        }
        private void ConvertStreamToClass0827(Stream stream, Encoding encoding, out List<ImportStudent_Center0827> students, ref List<string> faults)
        {
            students = new List<ImportStudent_Center0827>();

            // The using block disposes the reader, which also closes the caller's stream.
            StreamReader reader = new StreamReader(stream, encoding);
            using (reader)
            {
                int i = 0;
                // Reads while Peek returns a positive value; at the end of the stream Peek returns
                // -1 and the loop stops. i counts every physical line, including header lines.
                while (reader.Peek() > 0)
                {
                    i++;
                    string content = reader.ReadLine();
                    // Every space is removed, including spaces inside names and class names.
                    content = content.Replace(" ", "");
                    if (!content.StartsWith(THead_StartWith))
                    {
                        string[] userContent = null;
                        userContent = content.Split(',');
                        List<string> cellFautls = null;
                        // The empty-cell check runs on the raw split, before padding. A 5-field
                        // line with no empty cells therefore passes and gets a sixth field.
                        CheckCellsIsEmptyOrNull(userContent, i, out cellFautls);
                        // A 5-field line gets "1001" appended as its school code field.
                        if (userContent.Count() == 5)
                        {
                            var L = new List<string>();
                            L.AddRange(userContent);
                            L.Add("1001");
                            userContent = L.ToArray();
                        }
                        // A line with any empty field is skipped as a whole after its faults are
                        // recorded.
                        if (cellFautls.Count > 0)
                        {
                            faults.AddRange(cellFautls);
                            continue;
                        }

                        // Any count other than 6 (after padding) is reported and the line is
                        // skipped.
                        if (userContent.Count() != 6)
                        {
                            faults.Add("第" + i + "行记录格式不正确，或不符号学校版考试系统规定的格式。请确保该行记录符合“学籍号，姓名，准考证号，班级名称，年级名称，学校编码”的格式。");
                            continue;
                        }


                        // Field order is: student number, name, exam card number, class name,
                        // grade name, school code.
                        ImportStudent_Center0827 stu = new ImportStudent_Center0827();
                        stu.StudentNum = userContent[0];
                        stu.Realname = userContent[1];
                        stu.TestCardNum = userContent[2];
                        stu.ClassName = userContent[3];
                        stu.GradeName = userContent[4];
                        stu.SchoolCode = userContent[5];


                        students.Add(stu);

                    }
                }
            }
        }


        #region 国资考试导入考生专用接口
        /// <summary>
        /// 指定行转换学生信息。
        /// </summary>
        /// <param name="partial_contents">是一个字典。包含key为第几行，value为该行的字符串内容</param>
        /// <param name="encoding"></param>
        /// <param name="students"></param>
        /// <param name="faults"></param>
        private void ConvertLineStringToCenterStudent(Dictionary<int, string> partial_contents, Encoding encoding, out List<ImportStudent_Center0827> students, ref List<string> faults)
        {
            students = new List<ImportStudent_Center0827>();

            {
                // The dictionary key is the line's number in the original file, so faults report
                // file line numbers even for later batches.
                foreach (var item in partial_contents)
                {
                    string content = item.Value;
                    content = content.Replace(" ", "");
                    // Parsing matches ConvertStreamToClass0827: spaces are removed, header lines
                    // are skipped, 5 fields are padded with "1001", and lines with empty cells or
                    // a field count other than 6 are rejected.
                    if (!content.StartsWith(THead_StartWith))
                    {
                        string[] userContent = null;
                        userContent = content.Split(',');
                        List<string> cellFautls = null;
                        CheckCellsIsEmptyOrNull(userContent, item.Key, out cellFautls);
                        if (userContent.Count() == 5)
                        {
                            var L = new List<string>();
                            L.AddRange(userContent);
                            L.Add("1001");
                            userContent = L.ToArray();
                        }
                        if (cellFautls.Count > 0)
                        {
                            faults.AddRange(cellFautls);
                            continue;
                        }

                        if (userContent.Count() != 6)
                        {
                            faults.Add("第" + item.Key + "行记录格式不正确，或不符号学校版考试系统规定的格式。请确保该行记录符合“学籍号，姓名，准考证号，班级名称，年级名称，学校编码”的格式。");
                            continue;
                        }


                        ImportStudent_Center0827 stu = new ImportStudent_Center0827();
                        stu.StudentNum = userContent[0];
                        stu.Realname = userContent[1];
                        stu.TestCardNum = userContent[2];
                        stu.ClassName = userContent[3];
                        stu.GradeName = userContent[4];
                        stu.SchoolCode = userContent[5];

                        students.Add(stu);

                    }
                }
            }
        }

        /// <summary>
        /// 批量转换，将IRow数据转换为国资考生 
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="firstElementIndex"></param>
        /// <param name="faults"></param>
        /// <returns></returns>
        private List<ImportStudent_Center0827> BulkConvertToCenterStudent(IList<IRow> rows, int firstElementIndex, ref List<string> faults)
        {
            List<ImportStudent_Center0827> lst = new List<ImportStudent_Center0827>();
            int LINE = firstElementIndex;
            ImportStudent_Center0827 stu = null;
            // Fixed column layout: 0 student number, 1 name, 2 gender, 3 school code, 4 exam card
            // number. A row missing any of these cells is reported and dropped.
            foreach (var item in rows)
            {
                int[] cellIndex = new int[] { 0, 1, 2, 3, 4 };
                stu = new ImportStudent_Center0827();
                string content = string.Empty;
                //学号
                if (TryGetValue(item.GetCell(cellIndex[0]), out content))
                {
                    // A row whose first cell is exactly the header word is skipped without a
                    // fault.
                    if (content.Equals(THead_StartWith))
                    {
                        continue;
                    }
                    stu.StudentNum = content;
                }
                else
                {
                    // TryGetValue fails only for a missing cell. A present but empty cell passes
                    // with an empty string.
                    AddTryGetFaults(ref faults, LINE, cellIndex[0]);
                    continue;
                }

                //姓名
                content = string.Empty;
                if (TryGetValue(item.GetCell(cellIndex[1]), out content))
                {
                    stu.Realname = content;
                }
                else
                {
                    AddTryGetFaults(ref faults, LINE, cellIndex[1]);
                    continue;
                }

                //性别
                content = string.Empty;
                if (TryGetValue(item.GetCell(cellIndex[2]), out content))
                {
                    stu.gender = content;
                }
                else
                {
                    AddTryGetFaults(ref faults, LINE, cellIndex[2]);
                    continue;
                }
                // Every row gets the same class and grade names, so all rows of one school land in
                // a single grade and class.
                stu.ClassName = "1";
                stu.GradeName = "初一";

                //学校code
                content = string.Empty;
                if (TryGetValue(item.GetCell(cellIndex[3]), out content))
                {
                    stu.SchoolCode = content;
                }
                else
                {
                    AddTryGetFaults(ref faults, LINE, cellIndex[3]);
                    continue;
                }

                //准考证号
                content = string.Empty;
                if (TryGetValue(item.GetCell(cellIndex[4]), out content))
                {
                    stu.TestCardNum = content;
                }
                else
                {
                    AddTryGetFaults(ref faults, LINE, cellIndex[4]);
                    continue;
                }

                lst.Add(stu);
                // LINE advances only after a row is added. Header rows and rows dropped by
                // continue do not move it.
                LINE++;
            }
            return lst;
        }

        /// <summary>
        /// 考生信息采集
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="firstElementIndex"></param>
        /// <param name="faults"></param>
        /// <returns></returns>
		private List<ImportStudent_Center0827> BulkConvertToCenterStudentNew(IList<IRow> rows, int firstElementIndex, ref List<string> faults)
        {
            List<ImportStudent_Center0827> lst = new List<ImportStudent_Center0827>();
            int LINE = firstElementIndex;
            ImportStudent_Center0827 stu = null;
            foreach (var item in rows)
            {
                // Only column 0 (name) is required and must be non-blank. All other columns are
                // optional and fall back to defaults.
                int[] cellIndex = new int[] { 0, 1, 2, 3, 4 };
                stu = new ImportStudent_Center0827();

                string content = string.Empty;
                //姓名
                if (TryGetValue(item.GetCell(cellIndex[0]), out content) && !string.IsNullOrWhiteSpace(content))
                {
                    // Skips the header row, and also the title row whose first cell contains the
                    // application-form title text.
                    if (content.Equals(THead_StartWith) || content.Contains("考生考试申请表"))
                    {
                        continue;
                    }
                    stu.Realname = content;
                }
                else
                {
                    AddTryGetFaults(ref faults, LINE, cellIndex[0]);
                    continue;
                }
                //学号
                stu.StudentNum = item.GetCell(1) != null ? item.GetCell(1).ToString() : "";
                //性别
                stu.gender = item.GetCell(2) != null ? item.GetCell(2).ToString() : "男";
                stu.ClassName = "1";
                stu.GradeName = "初一";

                //学校code
                stu.SchoolCode = item.GetCell(12) != null ? item.GetCell(12).ToString() : "";

                //准考证号
                stu.TestCardNum = item.GetCell(10) != null ? item.GetCell(10).ToString() : "";
                stu.CompanyName = item.GetCell(3) != null ? item.GetCell(3).ToString() : "";
                stu.Department = item.GetCell(4) != null ? item.GetCell(4).ToString() : "";
                stu.Duty = item.GetCell(5) != null ? item.GetCell(5).ToString() : "";
                stu.AddressDetail = item.GetCell(6) != null ? item.GetCell(6).ToString() : "";
                stu.PostCode = item.GetCell(7) != null ? item.GetCell(7).ToString() : "";
                stu.Phone = item.GetCell(8) != null ? item.GetCell(8).ToString() : "";
                stu.Email = item.GetCell(9) != null ? item.GetCell(9).ToString() : "";
                stu.ExamCenterCode = item.GetCell(11) != null ? item.GetCell(11).ToString() : "";
                lst.Add(stu);
                LINE++;
            }
            return lst;
        }
        /// <summary>
        /// 读取错误表格内容
        /// </summary>
        /// <param name="faults"></param>
        /// <param name="rowIndex"></param>
        /// <param name="cellIndex"></param>
        private void AddTryGetFaults(ref List<string> faults, int rowIndex, int cellIndex)
        {
            // Converts 0-based indexes to 1-based text. rowIndex 1499 and cellIndex 2 are reported
            // as row 1500, column 3.
            faults.Add("第" + (rowIndex + 1) + "行第" + (cellIndex + 1) + "列为空");
        }
        /// <summary>
        /// 从cell中读取值
        /// </summary>
        /// <param name="content"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        private bool TryGetValue(ICell cell, out string content)
        {
            content = string.Empty;
            // Returns false only for a missing cell; any present cell yields its ToString text.
            if (cell == null)
            {
                return false;
            }
            content = cell.ToString();
            return true;
        }
        /// <summary>
        /// 检查学生是否在数据库中
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool CheckStudentNumIsExisted(string p, out int UserID, out int? SchoolID)
        {
            UserID = 0;
            SchoolID = 0;
            Filter_StudentUsers filter_StudentUsers = new Filter_StudentUsers();
            filter_StudentUsers.PersonNumber = p;
            // Matches on PersonNumber alone, with no type or active-flag condition. The first
            // match supplies the user ID and its Group_ID, which may be null.
            var result = studentUserDAL_view.FindBy(filter_StudentUsers.ConvertToQuery()).ToList<StudentUser>();
            if (result.Count > 0)
            {
                UserID = result.First().Id.Value;
                SchoolID = result.First().Group_ID;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加考生之历程
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="TestCardNum"></param>
        /// <param name="ExamID"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        private bool CheckStudentIsExistedInExamStudent_c_i(int UserId, string TestCardNum, int ExamID, int line, ref List<string> faults)
        {
            if (AllExamStudent == null)
            {
                // Loads the exam, card number and user columns of every ExamStudent once. The
                // cache stays until a constructor or the text import clears it.
                AllExamStudent = examStudentDAL.FindAll(new string[] { "ExamID", "TestCardNum", "UserID" }).ToList<ExamStudent>();
            }
            Filter_ExamStudent filter_ExamStudent = new Filter_ExamStudent();
            filter_ExamStudent.TestCardNum = TestCardNum;
            /*准考证号已被使用时不可插入*/
            if ((examStudentDAL.Count(filter_ExamStudent.ConvertToQuery()) > 0))
            {
                faults.Add("第" + line + "行准考证号已经被用于另一场考试");
                return true;
            }
            filter_ExamStudent = new Filter_ExamStudent();
            filter_ExamStudent.ExamID = ExamID;
            filter_ExamStudent.UserID = UserId;
            /*查看学生时否在这场考试中了*/
            if ((examStudentDAL.Count(filter_ExamStudent.ConvertToQuery()) > 0))
            {
                faults.Add("第" + line + "行的用户已经存在于当前考试");
                return true;
            }
            return false;
        }
        /// <summary>
        /// 为某个考试添加考生
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="TestCardNum"></param>
        /// <param name="classId"></param>
        /// <param name="ExamID"></param>
        /// <param name="Inserted"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        private void AddStudentUserToExamStudent_c(int UserId, string TestCardNum, int classId, int schoolID, int ExamID, out bool Inserted, int line, ref List<string> faults, ImportStudent_Center0827 student)
        {
            Inserted = false;
            if (CheckStudentIsExistedInExamStudent_c_i(UserId, TestCardNum, ExamID, line, ref faults))
            {
                //如果准考证号相同或者学生id已经存在于这场考试则不添加
            }
            else
            {
                //add new
                ExamStudent examStu = new ExamStudent();
                examStu.UserID = UserId;
                // The stored card number comes from GenerateId. The imported TestCardNum is used
                // only in the duplicate check above.
                examStu.TestCardNum = GenerateId();
                examStu.ExamID = ExamID;
                examStu.SchoolID = schoolID;
                examStu.ClassID = classId;
                // GetGender returns null for anything other than the two gender values.
                examStu.Gender = GetGender(student.gender);
                // The password is the first 8 hex characters of a new GUID.
                examStu.ExamPassWord = Guid.NewGuid().ToString("N").Substring(0, 8);
                examStu.RealName = student.Realname;
                examStu.StudentNum = student.StudentNum;
                //appending new  info
                examStu.CompanyName = student.CompanyName;
                examStu.DepartName = student.Department;
                examStu.Duty = student.Duty;
                examStu.AddressDetail = student.AddressDetail;
                examStu.PostCode = student.PostCode;
                examStu.Phone = student.Phone;
                examStu.Email = student.Email;
                // parentOrgId is set only by ImportCenterStudentNew; other import paths leave it
                // at its default.
                examStu.SchoolParentId = student.parentOrgId;
                examStudentDAL.Add(examStu, true);
                Inserted = true;
            }
        }
        private string GenerateId()
        {
            // Multiplies (byte + 1) over the 16 GUID bytes in 64-bit arithmetic, which wraps in
            // the default unchecked context. It then subtracts the current tick count and formats
            // the result as lowercase hex; negative results print as 16 two's-complement hex
            // digits.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                i *= ((int)b + 1);
            }
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }
        /// <summary>
        /// 添加国资考生信息
        /// </summary>
        /// <param name="student"></param>
        /// <param name="SchoolID"></param>
        /// <param name="UserId"></param>
        /// <param name="add_faults"></param>
        private void AddStudentUser_import_c(ImportStudent_Center0827 student, int SchoolID, int line, out int UserId, out List<string> add_faults)
        {
            add_faults = new List<string>();
            UserId = -1;
            StudentUser studentUser = new StudentUser();
            int? originSchoolId = 0;
            /*查表，看学生是否已经在基础信息库*/
            if (!CheckStudentNumIsExisted(student.StudentNum, out UserId, out originSchoolId))
            {
                // UserName and PersonNumber both receive the student number, and the company name
                // is stored as the school name.
                studentUser.UserName = student.StudentNum;
                studentUser.RealName = student.Realname;
                studentUser.PersonNumber = student.StudentNum;
                studentUser.Type = Enum_UserType.Student;
                studentUser.Gender = GetGender(student.gender);
                studentUser.Group_ID = SchoolID;
                //appending info

                studentUser.SchoolName = student.CompanyName;
                // Create may throw for an empty name or number. That exception is not caught here
                // or in ImportCenterStudent, so it ends the whole batch.
                Create(studentUser, out UserId);
                if (UserId == 0)
                {
                    add_faults.Add("第" + line + "行,用户基本信息数据添加失败");
                }
            }
        }
        private Enum_Sex? GetGender(string gender)
        {
            switch (gender)
            {
                // Maps the two Chinese gender strings to the enum; any other value, including
                // null, gives null.
                case "男": return Enum_Sex.Male;
                case "女": return Enum_Sex.Female;
                default: return null;
            }
        }
        /// <summary>
        /// 更新考试的考生数量
        /// </summary>
        /// <param name="ExamID"></param>
        private void UpdateTheExamStudentCount_c(int ExamID)
        {
            /*更新*/
            Filter_ExamStudent filter = new Filter_ExamStudent();
            filter.ExamID = ExamID;
            // Recounts all candidates of the exam after the import and saves that count on the
            // exam record.
            int count = examStudentDAL.Count(filter.ConvertToQuery());
            Exams exams = new Exams() { Id = ExamID, StudentCount = count };
            examDAL.Save(exams);

        }

        #endregion


        #region import student informations
        /// <summary>
        /// 导入国资考生，这个方法的目标其实是考试系统中的考生，不同于普通学校考试系统的学生
        /// </summary>
        /// <param name="students"></param>
        /// <param name="AcademicYearID"></param>
        /// <param name="ExamID"></param>
        /// <param name="SuccedCount"></param>
        /// <param name="TotalCount"></param>
        /// <param name="faults"></param>
        /// <returns></returns>
        public Enum_Result ImportCenterStudent(List<ImportStudent_Center0827> students, int AcademicYearID, int ExamID, out int SuccedCount, out int TotalCount, ref List<string> faults)
        {

            // Center version only. The school version imports through ImportStudent instead.
            if (SystemInfo.Version != SystemInfo.VersionType.Center)
            {
                throw new ApplicationException("该方法仅限中心版使用");
            }
            TotalCount = 0;
            SuccedCount = 0;
            int LineUserAdded = 0;
            // TotalCount is taken before CreateClassAndGrade removes rows with unknown school
            // codes, so it counts every parsed row.
            TotalCount = students.Count;
            CreateClassAndGrade(AcademicYearID, ref students, ref faults);
            foreach (var student in students)
            {
                int UserId = 0;
                List<string> add_faultsUser = null;
                // The line number passed on is the row's position in the batch list after
                // removals, found by IndexOf, not its line in the file.
                AddStudentUser_import_c(student, student.SchoolID, students.IndexOf(student) + 1, out UserId, out add_faultsUser);
                // A row whose user could not be created is not added to the exam.
                if (add_faultsUser.Count > 0)
                {
                    faults.AddRange(add_faultsUser);
                    continue;
                }

                bool inserted = false;
                //添加准考证
                AddStudentUserToExamStudent_c(UserId, student.TestCardNum, student.ClassID, student.SchoolID, ExamID, out inserted, students.IndexOf(student) + 1, ref faults, student);

                // Only rows that actually created an ExamStudent count as successes.
                if (inserted)
                {
                    LineUserAdded++;
                }
                // Checked after every row. Once exactly one row has been inserted, SetState runs
                // for that row and for each later row that inserts nothing. Each batch starts its
                // own counter at 0.
                if (LineUserAdded == 1)
                {
                    try
                    {
                        examBLL.SetState(ExamID, Enum_ExamState.NotStart);
                    }
                    catch (Exception ex)
                    {
                        faults.Add("尝试更新考试状态时产生错误，详细信息：" + ex.Message);
                    }
                }
            }
            //只要将学生加入这场考试就成功。

            SuccedCount = LineUserAdded;

            //国资更新考试的考生数量
            UpdateTheExamStudentCount_c(ExamID);

            // Forces a garbage collection after each batch.
            GC.Collect();
            return Enum_Result.Success;

        }
        public Enum_Result Login(string TestCardNum, string PassWord, out IEnumerable<int> ValidExamID)
        {
            // Succeeds when the card number and password match at least one valid exam; the
            // matching exam IDs are returned.
            ValidExamID = new ExamStudentBLL().GetValidExamIDByTestCardNumAndPwd(TestCardNum, PassWord);
            if (ValidExamID.Count() > 0)
            {
                return Enum_Result.Success;
            }
            else
            {
                return Enum_Result.FetchNothing;
            }
        }
        /// <summary>
        /// 考生登录
        /// </summary>
        /// <param name="studentNumber"></param>
        /// <returns></returns>
        public Enum_Result Login(string studentNumber, out IEnumerable<int> ValidExamID)
        {
            // Same rule as above, keyed by student number only.
            ValidExamID = new ExamStudentBLL().GetValidExamIDByStudent(studentNumber);
            if (ValidExamID.Count() > 0)
            {
                return Enum_Result.Success;
            }
            else
            {
                return Enum_Result.FetchNothing;
            }
        }

        /// <summary>
        /// 学生登陆之后，进入目录之前，考试需要检查是该考生是否登录，需要检查用户是否已经在别的机器反复登录
        /// </summary>
        /// <param name="TestCardNum"></param>
        /// <param name="IP"></param>
        /// <param name="BrowserID"></param>
        /// <param name="outBrowserID"></param>
        /// <param name="outIP"></param>
        /// <returns></returns>
        public Enum_Result CheckSelectedExam(string TestCardNum, int ExamID, string IP, string BrowserID, out string outBrowserID, out string outIP)
        {
            outBrowserID = "";
            outIP = "";
            // Throws when no candidate has this card number in this exam.
            var exam_student = new ExamStudentBLL().GetExamStudentByTestCardNumAndExamID(TestCardNum, ExamID);
            if (exam_student == null)
            {
                throw new ApplicationException("没有找到考生用户。");
            }
            // NeedCheckRelogin is defined outside this class. When it is false, the checks are
            // skipped and login always succeeds.
            if (NeedCheckRelogin)
            {
                // If this candidate has no session and this IP has no logged-in user, a new
                // session is recorded. If the IP already has a user, login is refused. The second
                // call overwrites outBrowserID and outIP.
                if (!ReLoginManager.UserHasLogon((int)exam_student.Id, out outBrowserID, out outIP))//无其他用户
                {
                    if (!ReLoginManager.MachineHasLogonUser(IP, out outBrowserID, out outIP))//无其他用户。
                    {
                        ReLoginManager.Logon((int)exam_student.Id, UserType.Student, IP, BrowserID);
                    }
                    else
                    {
                        return Enum_Result.ClientMachineHasLogonedByOBCS;
                    }
                }
                else//有其他用户
                {
                    // If the candidate is already logged in from the same IP, login succeeds
                    // without a new Logon. A different IP is logged as an attempt and refused.
                    if (IP != outIP)//不是当前机器登陆的
                    {
                        WriteLog(Enum_AllOperaion.CheckSelectedExam, "“" + TestCardNum + "”账户尝试考试", true, true);
                        return Enum_Result.ServerUserHasLogonedOnOtherMachine;//不允许当前机器登陆
                    }
                }
            }
            WriteLog(Enum_AllOperaion.CheckSelectedExam, TestCardNum + "登录成功", true,true);
            return Enum_Result.Success;
        }

        public Enum_Result CheckSelectedExam(string TestCardNum, int ExamID)
        {
            // Same lookup as above, but with no re-login checks.
            var exam_student = new ExamStudentBLL().GetExamStudentByTestCardNumAndExamID(TestCardNum, ExamID);
            if (exam_student == null)
            {
                throw new ApplicationException("没有找到考生用户。");
            }
            WriteLog(Enum_AllOperaion.CheckSelectedExam, TestCardNum + "登录成功", true, true);
            return Enum_Result.Success;
        }
        /// <summary>
        /// 导出考生
        /// </summary>
        public IEnumerable<string> ExportExamStudent(int ExamID, string path, bool NeedSessionTime = false,
            int? ExamSiteID = null, int? examRoomId = null, ExportExcel.FileExtensionName fileExtensionName = ExportExcel.FileExtensionName._xls)
        {
            Exams exam = null;
            GetExamname(ExamID, out exam);
            // While the exam is still in the Waiting state, filtering by exam center or room is
            // refused. A zero or null value counts as no filter.
            if (exam != null && exam.ExamState == Enum_ExamState.Waiting && (ExamSiteID.GetValueOrDefault() != 0 || examRoomId.GetValueOrDefault() != 0))
            {
                throw new PropertyException("考试未发布时不能指定ExamCenterID或RoomID参数");
            }

            var paths = new List<string>();
            DataList<BELDARIO.Exam.Model.Entity.StudentUser> studentExamInfo = new
                DataList<StudentUser>();


            Filter_ExamStudent filterExamStudent = new Filter_ExamStudent();
            filterExamStudent.ExamID = ExamID;
            filterExamStudent.ExamCenterID = ExamSiteID;
            filterExamStudent.ExamRoomID = examRoomId;
            var query = filterExamStudent.ConvertToQuery();


            // Rows are ordered by session, then by password, and grouped by exam center, so one
            // workbook is written per center. Reading ExamCenterID.Value requires every row to
            // have a center.
            foreach (var group in new ExamStudentDetailInfoDAL().FindBy(query).OrderBy(x => x.ExamSessionID).ThenBy(item => item.ExamPassWord).GroupBy(x => x.ExamCenterID.Value))//导出的时候按某个id来分开导出不同的文件
            {
                ExportExcel exportExcel = new ExportExcel();
                string roomImportantName = group.First().ExamRoomName;
                string path2;
                // The workbook is named after the first row's room name plus a GUID. Its full path
                // is added to the returned list.
                exportExcel.WriteStartWorkbook(roomImportantName + Guid.NewGuid().ToString("B"), path, out path2, fileExtensionName);
                paths.Add(path2);
                // One worksheet per room within the center. Rooms with no name are labelled by a
                // running counter, such as "(第2个考场)".
                var roomGrp = group.GroupBy(x => x.ExamRoomID.Value);
                int i = 1;
                foreach (var item in roomGrp)
                {
                    string roomName = item.First().ExamRoomName;
                    if (roomName.IsNullOrEmpty())
                    {
                        roomName = "(第" + i + "个考场)";
                    }
                    i++;
                    //创建worksheet
                    exportExcel.WriteStartWorksheet(roomName, "13", (item.Count() + 1).ToString());
                    string[] head = null;
                    // The center version exports card number, ID number and password columns. The
                    // school version exports the student number instead.
                    if (SystemInfo.Version == SystemInfo.VersionType.Center)
                    {
                        head = new string[] { "姓名", "准考证号", "身份证号", "密码", "考试名称", "考点名称", "考场名称", "场次名称", "所属单位" };
                    }
                    else if (SystemInfo.Version == SystemInfo.VersionType.School)
                    {
                        head = new string[] { "姓名", "学号", "考试名称", "考点名称", "考场名称", "场次名称", "所属单位" };
                    }
                    var tempheadpack = new string[] { "场次考试时间", "场次结束时间" };
                    // The two session-time headers are appended last. GetCells appends the
                    // matching values last, in the same order, so columns line up.
                    if (NeedSessionTime)
                    {
                        var bufHead = head.ToList<string>();
                        bufHead.AddRange(tempheadpack.ToList<string>());
                        head = bufHead.ToArray<string>();
                    }

                    WriteRow(exportExcel, head);

                    foreach (var stu in item)
                    {

                        List<string> cells = new List<string>();
                        GetCells(cells, stu, NeedSessionTime);
                        WriteRow(exportExcel, cells.ToArray());
                    }
                    exportExcel.WriteEndWorksheet();
                }

                exportExcel.WriteEndWorkbook();
            }



            return paths;

        }

        private void GetCells(List<string> cells, ExamStudentDetailInfo stu, bool NeedSessionTime)
        {
            // Cell order must match the header arrays in ExportExamStudent. Center rows put
            // StudentNum under the ID-number header.
            cells.Add(stu.RealName);

            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                cells.Add(stu.TestCardNum);
                cells.Add(stu.StudentNum);
                cells.Add(stu.ExamPassWord);

            }
            else if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                cells.Add(stu.StudentNum);
            }
            cells.Add(stu.ExamName);
            cells.Add(stu.ExamCenterName);
            cells.Add(stu.ExamRoomName);
            cells.Add(stu.ExamSessionName);
            // Looks up the school's group once per exported row; SchoolID must be set.
            ComGroup comGroup = new ComGroupBLL().Retrieve(stu.SchoolID.Value);
            cells.Add(comGroup.Name);

            if (NeedSessionTime)
            {
                // A missing session time exports as an empty cell.
                cells.Add(stu.StartTime != null ? stu.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "");
                cells.Add(stu.EndTime != null ? stu.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "");

            }

        }

        private void WriteRow(ExportExcel excel, string[] Cells)
        {
            excel.WriteStartRow();
            foreach (string item in Cells)
            {
                // Every cell is written as a string, including numbers and dates.
                excel.WriteStartCell(item, ExportExcel.CellType.String);

                excel.WriteEndCell();
            }
            excel.WriteEndRow();

        }

        #endregion

        #region new import student informations
        /// <summary>
        /// 将注册用户导入的方式。
        /// </summary>
        /// <param name="registers"></param>
        /// <param name="examId"></param>
        public void ImportStudents(IEnumerable<Register> registers, int examId)
        {
            // 判断该考试中，是否已经导入
            var orgCodes = registers.Select(item => item.OrgCode).Distinct();

            // 过滤出来没有导入的那些学校
            var schoolFilter = new Filter_School() { Codes = orgCodes.ToList() };
            // Loads only the ID, code and name columns of the schools matching the registrants'
            // organisation codes.
            var schools = schoolDAl.FindBy(schoolFilter.ConvertToQuery(), new string[] { "Id", "Code", "Name" }).ToList();

            var filterStu = new Filter_ExamStudent() { SchoolIds = schools.Select(item => item.Id.Value).ToList(), ExamID = examId };

            // Collects the student numbers of candidates already in this exam for those schools.
            var importedInfos = examStudentDAL.FindBy(filterStu.ConvertToQuery(), new string[] { "StudentNum" });
            var importedExamStudents = importedInfos.Select(item => item.StudentNum);

            // 过滤出来没有导入的那些学生
            registers = registers.Where(item => !importedExamStudents.Contains(item.IDCard));

            int academicYearId = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();//获取当前学年

            List<ImportStudent_Center0827> centerStudents = new List<ImportStudent_Center0827>();
            int TestCardNumPrefix = 0;
            var exam = examBLL.Retrieve(examId);
            foreach (var register in registers)
            {
                // Every remaining registrant's OrgCode must match a loaded school; otherwise
                // reading Name from null throws.
                string schName = schools.FirstOrDefault(item => item.Code == register.OrgCode).Name;

                ImportStudent_Center0827 cntStu = new ImportStudent_Center0827()
                {
                    Email = register.Email,
                    ClassName = "1",
                    GradeName = "初一",
                    gender = register.Sex == Enum_Sex.Male ? "男" : "女",
                    StudentNum = register.IDCard,
                    Realname = register.Name,
                    SchoolCode = register.OrgCode,
                    TestCardNum = examId + register.OrgCode + TestCardNumPrefix++,
                    CompanyName = schName,

                };
                centerStudents.Add(cntStu);
                #region 拷贝照片
                // Copies the registrant's photo, named after their ID card number, from the
                // registration folder of this exam to the exam's candidate photo folder. An
                // existing copy is overwritten.
                string sourceDir = GlobleVariable.RootPath + "/Register/" + examId + "/";
                string destDir = GlobleVariable.RootPath + "/examStudentsPics/" + examId;
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }
                destDir = destDir + "/";
                try
                {
                    string sourceFile = sourceDir + register.IDCard + ".jpg";
                    string destFile = destDir + register.IDCard + ".jpg";
                    // Copies only when both full paths resolve inside their folders. An ID card
                    // value containing relative segments such as .. is therefore skipped.
                    if (IsInsideFolder(sourceDir, sourceFile) && IsInsideFolder(destDir, destFile))
                    {
                        File.Copy(sourceFile, destFile, true);
                    }
                }
                catch
                {
                }

                #endregion
            }

            // All registrants go through one ImportCenterStudent call. Its counts and faults are
            // discarded by this overload.
            PartialImport(centerStudents, academicYearId, examId);

        }

        private static bool IsInsideFolder(string dir, string file)
        {
            // GetFullPath resolves relative segments before the comparison. The trailing separator
            // stops a sibling such as "pics2" from passing as inside "pics". The comparison
            // ignores case.
            string root = Path.GetFullPath(dir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 导入国资考生，这个方法的目标其实是考试系统中的考生，不同于普通学校考试系统的学生
        /// </summary>
        /// <param name="stream">流文件。practycals or instructions文件</param>
        /// <param name="extension">文件格式</param>
        /// <param name="ExamID"></param>
        /// <param name="FaultFillDir">错误目录</param>
        /// <returns></returns>
        public ImportStudentsResult ImportCenterStudentAsync(Stream stream, Enum_SpreadSheetExtension extension, Encoding encoding, int ExamID, string FaultFillDir = "")
        {
            // The academic year is resolved on the calling thread. The method returns the result
            // object at once, and the background thread fills it in.
            int CurrentAcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            ImportStudentsResult asyncresult = new ImportStudentsResult() { Errors = new List<string>(), Result = Enum_Result.Default };
            //线程方法实现：
            Thread thr = new Thread(new ThreadStart(() =>
            {
                //准备
                try
                {
                    // Called first inside the new thread, before any import work.
                    SystemBiz.GetThreadPermission();
                    List<BELDARIO.Exam.Model.Entity.ImportStudent_Center0827> subStudents = null;
                    List<string> faults = new List<string>();
                    int count = 0;

                    Dictionary<int, string> Content = new Dictionary<int, string>();

                    if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.txt)//txt(1-10000行) 一次性读出，，否则比较慢。
                    {
                        // The buffer size is the whole stream length. An empty stream gives a zero
                        // buffer size, which the StreamReader constructor rejects, so the thread
                        // ends in the catch with OtherFaults.
                        StreamReader reader = new StreamReader(stream, encoding, true, System.Convert.ToInt32(stream.Length));

                        using (reader)
                        {
                            int line = 0;
                            while (reader.Peek() > 0)
                            {
                                line++;
                                string partial_content = reader.ReadLine();
                                // Keys are 1-based file line numbers, so faults from every batch
                                // report the original line.
                                Content.Add(line, partial_content);
                                if (line / MaxLinePerImport > 0 && line % MaxLinePerImport == 0)
                                {

                                    ConvertLineStringToCenterStudent(Content, encoding, out subStudents, ref faults);
                                    // line is passed by reference but only read, into
                                    // ImportedLine.
                                    PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref line, ref faults);

                                    Content = null;
                                    Content = new Dictionary<int, string>();
                                    subStudents = null;
                                    asyncresult.DonePercent = System.Convert.ToInt32(reader.BaseStream.Position * 100 / reader.BaseStream.Length);
                                }

                            }
                            // Imports the last partial batch, for example the final 200 lines of a
                            // 3200-line file.
                            if (Content.Count > 0)
                            {

                                ConvertLineStringToCenterStudent(Content, encoding, out subStudents, ref faults);
                                PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref line, ref faults);


                                Content = new Dictionary<int, string>();

                                asyncresult.DonePercent = System.Convert.ToInt32(reader.BaseStream.Position * 100 / reader.BaseStream.Length);
                            }
                            // Clears the shared caches once the whole text file is done.
                            AllStudentNum = null;
                            AllExamStudent = null;
                            Content = null;
                        }
                    }
                    else if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xls || extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xlsx)
                    {
                        //通过NPOI加载excel文件
                        IWorkbook result = null;
                        if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xls)
                        {
                            // xls files are read with HSSF and xlsx files with XSSF. Only the
                            // first sheet is imported.
                            result = new HSSFWorkbook(stream, false);
                        }
                        else if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xlsx)
                        {
                            result = new XSSFWorkbook(stream);

                        }
                        ISheet sheet = result.GetSheetAt(0);
                        IEnumerator rows = sheet.GetRowEnumerator();

                        int LINE = 0;

                        List<IRow> cacheForRows = new List<IRow>();

                        while (rows.MoveNext())
                        {
                            LINE++;
                            var item = (IRow)rows.Current;
                            cacheForRows.Add(item);
                            if (LINE / MaxLinePerImport > 0 && LINE % MaxLinePerImport == 0)
                            {
                                // For the batch ending at row 1500, the first index is 0, so
                                // AddTryGetFaults reports its first row as row 1.
                                subStudents = BulkConvertToCenterStudent(cacheForRows, LINE - MaxLinePerImport, ref faults);
                                PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref LINE, ref faults);
                                cacheForRows = new List<IRow>();
                                // Progress divides by LastRowNum, which is 0-based. A sheet whose
                                // only row is row 0 has LastRowNum 0, and this division throws
                                // into the catch.
                                asyncresult.DonePercent = System.Convert.ToInt32(LINE * 100 / sheet.LastRowNum);
                            }
                        }
                        if (cacheForRows.Count > 0)
                        {
                            subStudents = BulkConvertToCenterStudent(cacheForRows, LINE - 1, ref faults);
                            PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref LINE, ref faults);

                            asyncresult.DonePercent = System.Convert.ToInt32(LINE * 100 / sheet.LastRowNum);
                            // The percentage is capped at 100 only on the final partial batch.
                            asyncresult.DonePercent = asyncresult.DonePercent > 100 ? 100 : asyncresult.DonePercent;
                        }

                        cacheForRows = null;
                    }

                    //完成后再一次
                    asyncresult.TotalCount = count;
                    // A fault workbook is written only when a directory is given. Its path is not
                    // returned.
                    if (!FaultFillDir.IsNullOrEmpty())
                    {
                        string fullFilepath = string.Empty;
                        FaultsToFile(asyncresult.Errors, FaultFillDir, out fullFilepath, ExportExcel.FileExtensionName._xls);
                    }

                    // Runs once, after every batch has been imported.
                    new ExamStudentBLL().UpdateExamStudentSGCName(ExamID);


                    // Result and IsCompleted are set only after all batches and the fault file are
                    // done.
                    asyncresult.Result = Enum_Result.Success;
                    asyncresult.IsCompleted = true;
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Any exception ends the import with OtherFaults. Batches already imported
                    // stay in the database, because there is no transaction around the whole
                    // thread.
                    asyncresult.Errors.Add(ex.Message);
                    asyncresult.Result = Enum_Result.OtherFaults;
                    asyncresult.IsCompleted = true;
                }
                finally
                {
                    // The thread closes the caller's stream whether the import succeeds or fails.
                    stream.Close();
                }
            }));
            thr.Start();

            return asyncresult;
        }

        /// <summary>
        /// 导入考生信息采集表，并登记所属单位与考点的关联
        /// </summary>
        /// <param name="stream">流文件</param>
        /// <param name="parentOrgId">上级单位</param>
        /// <param name="extension">文件格式</param>
        /// <param name="encoding"></param>
        /// <param name="ExamID"></param>
        /// <param name="FaultFillDir">错误目录</param>
        /// <returns></returns>
        public ImportStudentsResult ImportCenterStudentNew(Stream stream, int parentOrgId, Enum_SpreadSheetExtension extension, Encoding encoding, int ExamID, string FaultFillDir = "")
        {
            int CurrentAcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            ImportStudentsResult asyncresult = new ImportStudentsResult() { Errors = new List<string>(), Result = Enum_Result.Default };
            // total counts the parsed rows of every batch. It later becomes StudentsCount on the
            // school-to-exam-center link.
            int total = 0;
            Thread thr = new Thread(new ThreadStart(() =>
            {
                try
                {
                    SystemBiz.GetThreadPermission();
                    List<BELDARIO.Exam.Model.Entity.ImportStudent_Center0827> subStudents = null;
                    List<string> faults = new List<string>();
                    int count = 0;

                    // Only xls and xlsx are handled here. Any other extension reads no rows but
                    // still reports Success.
                    if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xls || extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xlsx)
                    {
                        IWorkbook result = null;
                        if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xls)
                        {
                            result = new HSSFWorkbook(stream, false);
                        }
                        else if (extension == BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.xlsx)
                        {
                            result = new XSSFWorkbook(stream);
                        }
                        ISheet sheet = result.GetSheetAt(0);
                        IEnumerator rows = sheet.GetRowEnumerator();

                        int LINE = 0;

                        List<IRow> cacheForRows = new List<IRow>();

                        while (rows.MoveNext())
                        {
                            LINE++;
                            var item = (IRow)rows.Current;
                            cacheForRows.Add(item);
                            if (LINE / MaxLinePerImport > 0 && LINE % MaxLinePerImport == 0)
                            {
                                subStudents = BulkConvertToCenterStudentNew(cacheForRows, LINE - MaxLinePerImport, ref faults);
                                // Stamps the parent organisation on every row.
                                // AddStudentUserToExamStudent_c stores it as SchoolParentId.
                                subStudents.ForEach(x => x.parentOrgId = parentOrgId);
                                PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref LINE, ref faults);
                                cacheForRows = new List<IRow>();
                                asyncresult.DonePercent = System.Convert.ToInt32(LINE * 100 / sheet.LastRowNum);
                                total += subStudents.Count;
                            }
                        }
                        if (cacheForRows.Count > 0)
                        {
                            subStudents = BulkConvertToCenterStudentNew(cacheForRows, LINE - 1, ref faults);
                            subStudents.ForEach(x => x.parentOrgId = parentOrgId);
                            PartialImport(subStudents, CurrentAcademicYearID, ExamID, encoding, ref asyncresult, ref count, ref LINE, ref faults);

                            asyncresult.DonePercent = System.Convert.ToInt32(LINE * 100 / sheet.LastRowNum);
                            asyncresult.DonePercent = asyncresult.DonePercent > 100 ? 100 : asyncresult.DonePercent;
                            total += subStudents.Count;
                        }

                        cacheForRows = null;
                    }

                    // Same completion steps as ImportCenterStudentAsync.
                    asyncresult.TotalCount = count;
                    if (!FaultFillDir.IsNullOrEmpty())
                    {
                        string fullFilepath = string.Empty;
                        FaultsToFile(asyncresult.Errors, FaultFillDir, out fullFilepath, ExportExcel.FileExtensionName._xls);
                    }

                    new ExamStudentBLL().UpdateExamStudentSGCName(ExamID);

                    asyncresult.Result = Enum_Result.Success;
                    asyncresult.IsCompleted = true;

                    //登记单位与考点的关联
                    if (subStudents != null && subStudents.Count > 0)
                    {
                        string schoolCode = subStudents[0].SchoolCode;
                        string examCenterCode = subStudents[0].ExamCenterCode;
                        ComGroupBLL comGroupBLL = new ComGroupBLL();
                        // If either lookup finds nothing, the dereference below throws and the
                        // catch switches Result to OtherFaults, even though the rows were already
                        // imported.
                        ComGroup comGroup = comGroupBLL.Retrieve(new Filter_ComGroup() { Code = schoolCode }).FirstOrDefault();
                        ExamCenterBLL examCenterBLL = new ExamCenterBLL();
                        ExamCenter examCenter = examCenterBLL.Retrieve(new Filter_ExamCenter() { Code = examCenterCode, ExamId = ExamID }).FirstOrDefault();
                        SchoolAttachToExamcenter attach = new SchoolAttachToExamcenter()
                        {
                            ExamCenterId = examCenter.Id,
                            ExamId = ExamID,
                            SchoolId = comGroup.Id,
                            StudentsCount = total
                        };
                        SchoolAttachToExamcenterDAL attachDAL = new SchoolAttachToExamcenterDAL();
                        // Removes any existing link for this center and school before adding the
                        // new one, so re-importing replaces the count rather than adding a second
                        // link.
                        attachDAL.Remove(new Filter_SchoolAttachToExamcenter() { ExamcenterId = examCenter.Id, SchoolID = comGroup.Id }.ConvertToQuery());
                        attachDAL.Add(attach, true);
                    }
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    asyncresult.Errors.Add(ex.Message);
                    asyncresult.Result = Enum_Result.OtherFaults;
                    asyncresult.IsCompleted = true;
                }
                finally
                {
                    stream.Close();
                }
            }));
            thr.Start();

            return asyncresult;
        }

        /// <summary>
        /// 国资学生导入的核心实现
        /// </summary>
        /// <param name="CenterStudents"></param>
        /// <param name="AcademicYearID"></param>
        /// <param name="ExamID"></param>
        /// <param name="encoding"></param>
        /// <param name="asyncresult"></param>
        /// <param name="TotalCount"></param>
        /// <param name="line"></param>
        /// <param name="faults"></param>
        private void PartialImport(List<ImportStudent_Center0827> CenterStudents, int AcademicYearID, int ExamID, Encoding encoding, ref ImportStudentsResult asyncresult, ref int TotalCount, ref int line, ref List<string> faults)
        {
            int SuccedCount = 0;
            int totalCount = 0;
            // Runs one batch through ImportCenterStudent. faults is shared across batches, so it
            // keeps growing.
            ImportCenterStudent(CenterStudents, AcademicYearID, ExamID, out SuccedCount, out totalCount, ref faults);
            // Union also removes duplicates: identical messages from different batches, or
            // messages already copied from the shared list, appear only once.
            asyncresult.Errors = asyncresult.Errors.Union(faults).ToList();//添加这批考生中的错误
            asyncresult.SuccedCount += SuccedCount;
            // Adds this batch's parsed-row count to the caller's running total.
            TotalCount += totalCount;
            asyncresult.ImportedLine = line;
        }

        /// <summary>
        /// 用来处理注册用户导入专属方法。
        /// </summary>
        /// <param name="CenterStudents"></param>
        /// <param name="AcademicYearID"></param>
        /// <param name="ExamID"></param>
        private void PartialImport(List<ImportStudent_Center0827> CenterStudents, int AcademicYearID, int ExamID)
        {
            int SuccedCount = 0;
            int totalCount = 0;
            List<string> faults = new List<string>();
            // Counts and faults from this call are discarded.
            ImportCenterStudent(CenterStudents, AcademicYearID, ExamID, out SuccedCount, out totalCount, ref faults);

        }

        /// <summary>
        /// 新建考生
        /// </summary>
        /// <param name="student"></param>
        /// <param name="UserId"></param>
        private void AddStudentUser_import_s(ImportStudent_Center0827 student, int line, out int UserId, out List<string> add_faults)
        {
            add_faults = new List<string>();
            UserId = -1;
            StudentUser studentUser = new StudentUser();
            int? originSchoolId = 0;
            /*查表，看学生是否已经在基础信息库*/
            if (CheckStudentNumIsExisted(student.StudentNum, out UserId, out originSchoolId))
            {
                if (originSchoolId != null)
                {
                    if (originSchoolId != student.SchoolID)
                    {
                        add_faults.Add("第" + line + "行,学籍号为" + student.StudentNum + "的用户已经存在于基础信息用户表，但是原来所在的学校与你指定的学校不一致，因此该行数据未添加成功");
                    }
                }
                // An existing user with no school gets the row's school. The Save sends a new
                // entity carrying only Id and Group_ID.
                if (originSchoolId == null)//原来的学校为空，刚好指定了
                {
                    studentUser = new StudentUser();

                    studentUser.Id = UserId;

                    studentUser.Group_ID = student.SchoolID;

                    studentUserDAL_view.Save(studentUser);
                }
            }
            else
            {
                // For a new user, PersonNumber takes the third column (card number) while UserName
                // takes the student number.
                studentUser.UserName = student.StudentNum;
                studentUser.RealName = student.Realname;
                studentUser.PersonNumber = student.TestCardNum;
                // Setting ClassID_Cur makes Create bind the new user to the class that
                // CreateClassAndGrade created.
                studentUser.ClassID = student.ClassID;
                studentUser.ClassID_Cur = student.ClassID;
                studentUser.GradeID = student.GradeID;
                studentUser.Type = Enum_UserType.Student;
                studentUser.Group_ID = student.SchoolID;
                Create(studentUser, out UserId);
                if (UserId == 0)
                {
                    add_faults.Add("第" + line + "行,用户基本信息数据添加失败");
                }
            }
        }
        #endregion
        /// <summary>
        /// 导入学生
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Enum_Result ImportStudent(Stream stream, Encoding encoding, out int SuccedCount, out int TotalCount, out List<string> faults, out string fullFilepath, string Dir = "", ExportExcel.FileExtensionName FileExtensionName = ExportExcel.FileExtensionName._xml)
        {

            // The academic year is resolved before the version check, so it is created even when
            // the check throws.
            int CurrentAcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
            fullFilepath = "";
            if (SystemInfo.Version != SystemInfo.VersionType.School)
            {
                throw new ApplicationException("该方法仅限学校版使用");
            }
            faults = new List<string>();
            TotalCount = 0;
            SuccedCount = 0;
            int LineUserAdded = 0;
            // Parsing, grade and class creation, and every user insert share one transaction. An
            // exception from any row leaves the scope without Complete, and everything rolls back,
            // including the scopes inside Create, which join this one.
            using (TransactionScope scope = new TransactionScope())
            {


                List<BELDARIO.Exam.Model.Entity.ImportStudent_Center0827> students = new List<BELDARIO.Exam.Model.Entity.ImportStudent_Center0827>();
                ConvertStreamToClass0827(stream, encoding, out students, ref faults);

                TotalCount = students.Count;
                CreateClassAndGrade(CurrentAcademicYearID, ref students, ref faults);
                int successCount = 0;
                foreach (var item in students)
                {
                    int UserId = 0;
                    List<string> add_faultsUser = null;
                    // The line number is the row's position after rows with unknown schools were
                    // removed.
                    AddStudentUser_import_s(item, students.IndexOf(item) + 1, out UserId, out add_faultsUser);
                    if (add_faultsUser.Count > 0)
                    {
                        faults.AddRange(add_faultsUser);
                        continue;
                    }
                    {
                        // Counted as a success whenever no fault was recorded, including existing
                        // users whose school already matched.
                        successCount++;
                    }
                }
                LineUserAdded = successCount;

                //只要将学生加入这场考试就成功。

                scope.Complete();
                SuccedCount = LineUserAdded;
            }

            // A fault file is written only when a directory is given and there are more than 20
            // faults. With 15 faults, fullFilepath stays empty.
            if ((!Dir.IsNullOrEmpty()) && faults.Count > 20)
            {
                FaultsToFile(faults, Dir, out  fullFilepath, FileExtensionName);
            }

            // Returns Success however many rows failed; callers check faults and the counts.
            return Enum_Result.Success;
        }





    }

}
