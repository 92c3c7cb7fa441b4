/*
 * Looks up, counts, adds, updates and removes exam student records by filling a
 * Filter_ExamStudent, turning it into a query with ConvertToQuery and handing that query to one
 * shared ExamStudentDAL. Some lookups change which field a card number is matched against, based
 * on the SystemInfo version and school mode. Both DeleteExamStudents overloads ask ExamBLL to
 * refresh the exam's stored student count after removing rows. FetchStudentToExamFromClass builds
 * exam students from class membership, optionally clearing the exam first. It then inserts them
 * and runs a stored procedure for the same exam inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    public class ExamStudentBLL : BLL_Root<ExamStudentBLL>
    {
        /// <summary>
        /// Name of the stored procedure that UpdateExamStudentSGCName runs with the exam ID.
        /// </summary>
        private const string UpdateExamStudentProcName = "Proc_UpdateSGCNameOfExamStudent";
        /// <summary>
        /// Static, so every ExamStudentBLL instance and every call goes through this single DAL
        /// object.
        /// </summary>
        static ExamStudentDAL examStudentDal = new ExamStudentDAL();

        #region 根据查询条件查找ExamStudent
        public List<ExamStudent> RetrieveStudentsByExamID(int examID)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examID
            };
            return examStudentDal.FindBy(f.ConvertToQuery()) as List<ExamStudent>;
        }
        public ExamStudent RetrieveStudentByExamIdAndUserId(int examId, int userId)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examId,
                UserID = userId
            };
            // FirstOrDefault gives null when the exam has no row for this user.
            return examStudentDal.FindBy(f.ConvertToQuery()).FirstOrDefault();
        }
        public IEnumerable<ExamStudent> RetrieveStudentByExamIdAndUserId(int? examId, IEnumerable<int> userIds)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examId,
                UserIDs = userIds.ToList()
            };
            return examStudentDal.FindBy(f.ConvertToQuery());
        }
        public ExamStudent RetrieveStudentByExamIdAndTestCardName(int examId, string testCardNum)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examId,
            };
            // In the school version running in school mode, the value passed in is matched against
            // the student number. Every other combination matches it against TestCardNum.
            if (SystemInfo.Version== SystemInfo.VersionType.School && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.SchoolMode)
            {
                f.StudentNum = testCardNum;
            }
            else
            {
                f.TestCardNum = testCardNum;
            }

            return examStudentDal.FindBy(f.ConvertToQuery()).FirstOrDefault();
        }
        public ExamStudent RetrieveStudentByExamIdAndStudentNumber(int examId, string studentNumber)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examId,
                StudentNum=studentNumber
            };
            return examStudentDal.FindBy(f.ConvertToQuery()).FirstOrDefault();
        }
        public ExamStudent RetrieveStudentByTestCardName(string testCardNum)
        {
            Filter_ExamStudent f = new Filter_ExamStudent();
            // Same switch as the exam-scoped lookup above, but with no ExamID condition, so the
            // first match from any exam is returned, or null.
            if (SystemInfo.Version == SystemInfo.VersionType.School && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.SchoolMode)
            {
                f.StudentNum = testCardNum;
            }
            else
            {
                f.TestCardNum = testCardNum;
            }
            return examStudentDal.FindBy(f.ConvertToQuery()).FirstOrDefault();
        }
        public IList<ExamStudent> RetrieveStudentsByExamCenterId(int examCenterId)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamCenterID = examCenterId
            };
            return examStudentDal.FindBy(f.ConvertToQuery());
        }
        public List<ExamStudent> RetrieveStudentsByExamIDAndSchoolID(int examID, int schoolId)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examID,
                SchoolID = schoolId,
            };
            return examStudentDal.FindBy(f.ConvertToQuery()) as List<ExamStudent>;
        }
        public Dictionary<int,string> RetrieveSchoolID(int ExamID)
        {
            Dictionary<int, string> school_DIC = new Dictionary<int, string>();
            Filter_ExamStudent f_ExamStudent = new Filter_ExamStudent() { ExamID = ExamID };
            List<ExamStudent> studentList = examStudentDal.FindBy(f_ExamStudent.ConvertToQuery()).ToList();
            if (studentList.Count == 0)
            {
                return school_DIC;
            }
            // Students without a school become 0. After Distinct, SkipWhile drops zeros only while
            // they lead the list, so [0, 5, 7] becomes [5, 7].
            List<int> schoolIDList = studentList.Select(x => { return x.SchoolID ?? 0; }).Distinct().SkipWhile(x => { return x == 0; }).ToList();
            SchoolDAL schoolDAL = new SchoolDAL();
            Filter_School f_School = new Filter_School() { Ids = schoolIDList };
            List<School> schoolList = schoolDAL.FindBy(f_School.ConvertToQuery()).ToList();
            // Keys are school IDs and values are school names. A school ID that SchoolDAL does not
            // return gets no entry.
            schoolList.ForEach(x => { school_DIC.Add(x.Id.Value, x.Name); });
            return school_DIC;
        }


        public List<ExamStudent> RetrieveStudentsByExamIDAndSchoolID(int examID, int schoolId, int index, int count)
        {
            int total;
            // The total filled by the overload below is discarded here.
            return RetrieveStudentsByExamIDAndSchoolID(examID, schoolId, index, count, out total);
        }

        public List<ExamStudent> RetrieveStudentsByExamIDAndSchoolID(int examID, int schoolId, int index, int count, out int total)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examID,
                SchoolID = schoolId,
            };
            var query = f.ConvertToQuery();
            // Gives the paged query a fixed order by id, so each index and count window is taken
            // from the same ordering.
            query.AddOrderByClause(new OrderByClause("id", true));
            total = 0;
            return examStudentDal.FindBy(query, index, count, ref total) as List<ExamStudent>;
        }

        #endregion 根据查询条件查找ExamStudent

        
        public void CreateByForce(IEnumerable<ExamStudent> examStudents)
        {
            examStudentDal.Add(examStudents.ToList(),false);
        }

        /// <summary>
        /// 根据指定的条件查找考试学生
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<ExamStudent> Retrieve(Filter_ExamStudent f_student, int RowsPerPage, int CurrentPageNo, out int total, params string[] props)
        {
            total = 0;
            // The page number is turned into a start index. With 20 rows per page and page 3 this
            // is 20 * 2 + 1 = 41, so page 1 starts at index 1. The total is filled through ref.
            return examStudentDal.FindBy(f_student.ConvertToQuery(), RowsPerPage * (CurrentPageNo - 1) + 1, RowsPerPage, ref total, props) as List<ExamStudent>;
        }
        /// <summary>
        /// 根据考试Id和学号获取指定的考试学生
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public ExamStudent Retrieve(int ExamID, int UserID)
        {
            int total = 0;
            // int.MaxValue rows with page 1 give start index 1 (int.MaxValue * 0 + 1) and no
            // practical row limit. The first match is returned, or null when the list is empty.
            var result = Retrieve(new Filter_ExamStudent() {ExamID = ExamID, UserID = UserID}, int.MaxValue, 1, out total);
            if (result.Count <= 0)
                return null;
            else
                return result.First();
        }
        public IEnumerable<ExamStudent> Retrieve(int examId, Filter_ExamStudent filter,int startIndex,int count)
        {
            int total = 0;
            Query query;
            // Loads the exam with only the RandomArrange property requested. When it is true, the
            // filter's criteria are put into a new query that sorts by testcardNum. Otherwise the
            // filter's own query and ordering are used.
            if (new ExamBLL().Retrieve(examId,new string[] { "RandomArrange"}).RandomArrange == true)
            {
                query = new Query(new List<OrderByClause>() { new OrderByClause("testcardNum", false) });//考生要求按考号排序
                query.AddAndCriterion(filter.GetCriterions());
            }
            else
            {
                query = filter.ConvertToQuery();
            }
            // The total is required by FindBy but is not returned to the caller.
            return examStudentDal.FindBy(query, startIndex, count, ref total);
        }
        public IEnumerable<ExamStudent> Retrieve(Filter_ExamStudent filter)
        {
            return examStudentDal.FindBy(filter.ConvertToQuery());
        }
        public int RetrieveExamStudentCount(int ExamID, int SchoolID)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = ExamID,
                SchoolID = SchoolID
            };
            return examStudentDal.Count(f.ConvertToQuery());
        }
        public int RetrieveExamStudentCount(int ExamID)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = ExamID,
            };
            return examStudentDal.Count(f.ConvertToQuery());
        }



        public BELDARIO.Exam.Enum.Enum_Result DeleteExamStudents(int examID, IEnumerable<int> ids = null)
        {
            Filter_ExamStudent f = new Filter_ExamStudent();
            // With no IDs given, the filter has only ExamID, so every student of the exam is
            // removed.
            if (ids != null)
            {
                f.UserIDs = ids.ToList();
            }
            f.ExamID = examID;
            examStudentDal.Remove(f.ConvertToQuery());
            // Runs after the removal so the exam's stored student count reflects the rows that
            // remain.
            BLL_Root<ExamBLL>.GetInstance.RefreshExamStudentsCount(examID);
            return Enum_Result.Successed;
        }

        public BELDARIO.Exam.Enum.Enum_Result DeleteExamStudents(int examID, int schoolId)
        {
            Filter_ExamStudent f = new Filter_ExamStudent();
            f.ExamID = examID;
            f.SchoolID = schoolId;
            examStudentDal.Remove(f.ConvertToQuery());
            BLL_Root<ExamBLL>.GetInstance.RefreshExamStudentsCount(examID);
            return Enum_Result.Successed;
        }
        /// <summary>
        /// 更新考试学生信息
        /// </summary>
        /// <param name="examStudent"></param>
        internal void UpdateExamStudentInfo(ExamStudent examStudent)
        {
            examStudentDal.Save(examStudent);
        }
        internal void UpdateExamStudentInfo(int examid, List<int> userids, int examCenterId, int examSessionId, int examRoomId)
        {
            Filter_ExamStudent f = new Filter_ExamStudent()
            {
                ExamID = examid,
                UserIDs = userids
            };
            ExamStudent es = new ExamStudent()
            {
                ExamCenterID = examCenterId,
                ExamSessionID = examSessionId,
                ExamRoomID = examRoomId
            };
            // Passes the filter query along with an entity that carries only the center, session
            // and room IDs. Saving it targets the students of this exam whose user IDs are in the
            // list.
            examStudentDal.Save(es, f.ConvertToQuery());
        }
        /// <summary>
        /// 获取考试学生的数量
        /// </summary>
        /// <param name="examId">考试Id</param>
        /// <param name="areaId">区域Id</param>
        /// <returns></returns>
        public int RetrieveExamStudentsCount(int examId, string areaCode)
        {
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            DataAdapter.DataList<ComGroup> schools;
            comGroupBLL.RetrieveAllSchoolsByAreaCode(areaCode,out schools);
            // Collects the IDs of all schools returned for the area code. This list can be empty.
            List<int> schoolIds = schools.data.rows.ConvertAll<int>(school => school.Id.Value);
            return GetExamStudentsCount(examId, schoolIds);
        }
        public int RetrieveExamStudentsCount(int examId, int schoolId)
        {
            return GetExamStudentsCount(examId, new List<int>() { schoolId });
        }
        private int GetExamStudentsCount(int examId, List<int> schoolIds)
        {
            // An empty school list returns 0 without querying, for example for an area that has no
            // schools.
            if (schoolIds.Count == 0) return 0;
            Filter_ExamStudent filter = new Filter_ExamStudent()
            {
                ExamID = examId,
                SchoolIds = schoolIds
            };
            int totalRecords = 0;
            // Asks for zero rows from index 1, so only the total count filled through ref is used.
            examStudentDal.FindBy(filter.ConvertToQuery(), 1, 0, ref totalRecords);
            return totalRecords;
        }




        /// <summary>
        /// Same result as RetrieveExamStudentsCount with the area code.
        /// </summary>
        public int RetrieveExamineeCount(int exid, string area)
        {
            return RetrieveExamStudentsCount(exid, area);
        }
        public IEnumerable<ExamStudent> RetrieveByExamIdAndClassIds(int examId, IEnumerable<int> classIds)
        {
            var filter = new Filter_ExamStudent() { ExamID = examId, ClassIds = classIds };
            return examStudentDal.FindBy(filter.ConvertToQuery());
        }
        public IEnumerable<ExamStudent> RetrieveByUserId(int userId)
        {
            var filter = new Filter_ExamStudent() { UserID = userId };
            return examStudentDal.FindBy(filter.ConvertToQuery());
        }
        internal void FetchStudentToExamFromClass(int ExamID, IEnumerable<int> ClassIDs, bool append = false)
        {
            // Unless appending, all of the exam's current students are removed first. This removal
            // happens before and outside the transaction below.
            if (!append)
            {
                Filter_ExamStudent f = new Filter_ExamStudent() { ExamID = ExamID };
                examStudentDal.Remove(f.ConvertToQuery());
            }
            StudentUserAndClassBindinfoBLL studentUserAndClassBindinfoBLL = new StudentUserAndClassBindinfoBLL();
            // Each distinct class is passed to TheClassIsInCurrentAcademicYear before any students
            // are fetched. Its return value is not used.
            foreach (int classId in ClassIDs.Distinct())
            {
                studentUserAndClassBindinfoBLL.TheClassIsInCurrentAcademicYear(classId);
            }

            // Only bindings flagged StillStudent for the given classes are fetched, in one page of
            // up to int.MaxValue rows.
            Filter_StudentUserAndClassBindinfo_View f_Student = new Filter_StudentUserAndClassBindinfo_View()
            {
                ClassIDs = ClassIDs.ToList(),
                ChangeFlag = Enum_ChangeFlag.StillStudent
            };
            //************更新考试学生信息************
            List<StudentUserAndClassBindinfo_View> query = studentUserAndClassBindinfoBLL.RetrieveContainHistoryStudent(f_Student, 1, int.MaxValue).data.rows;
            //以下添加事务 2016-12-05
            if (query.Count > 0)
            {
                List<ExamStudent> examStudent = new List<ExamStudent>();
                foreach (StudentUserAndClassBindinfo_View item in query)
                {
                    // UserID.Value throws if a fetched row has no user ID.
                    ExamStudent newItem = new ExamStudent()
                    {
                        UserID = item.UserID.Value,
                        ExamID = ExamID,
                        SchoolID = item.SchoolID,
                        ClassID = item.ClassID,
                        StudentNum = item.PersonNumber,
                        RealName = item.RealName,
                        Gender = item.Gender
                    };
                    if (SystemInfo.Version == SystemInfo.VersionType.School)
                    {
                        //学校版，考号使用姓名，准考证密码使用学号
                        newItem.TestCardNum = item.RealName;
                        newItem.ExamPassWord = item.PersonNumber;
                    }
                    examStudent.Add(newItem);
                }
                // The insert and the stored procedure either both commit or, if Complete is not
                // reached, both roll back.
                using (TransactionScope ts = new TransactionScope())
                {
                    examStudentDal.Add(examStudent, true);
                    // Runs after the insert, inside the same transaction, so the stored procedure
                    // works on the newly added students of this exam.
                    UpdateExamStudentSGCName(ExamID);
                    ts.Complete();
                }
            }

        }
        internal void UpdateExamStudentSGCName(int ExamID)
        {
            System.Data.SqlClient.SqlParameter parameter_examid = new System.Data.SqlClient.SqlParameter();
            parameter_examid.SqlDbType = System.Data.SqlDbType.Int;
            parameter_examid.SqlValue = ExamID;
            parameter_examid.ParameterName = "@examid";
            // Executes the stored procedure on the shared connection string with @examid as an Int
            // parameter.
            SqlHelper.ExecuteNonQuery(ConnectionClass.ConnectionString, System.Data.CommandType.StoredProcedure, UpdateExamStudentProcName, new System.Data.SqlClient.SqlParameter[] { parameter_examid }, false);
        }
        #region 学生端
        /// <summary>
        /// 根据学生的考试证，密码取得有效的考试ID列表
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<int> GetValidExamIDByTestCardNumAndPwd(string TestCardNum, string Password)
        {
            // Requests only the ExamID property for rows matching both card number and password.
            // The Select is deferred, so the IDs are read when the result is enumerated.
            return examStudentDal.FindBy(new Filter_ExamStudent { TestCardNum = TestCardNum, ExamPassWord = Password }.ConvertToQuery(), new string[] { "ExamID" }).Select(x => { return x.ExamID.Value; });
        }
        /// <summary>
        /// 根据学生的学号取得有效的考试ID列表
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<int> GetValidExamIDByStudent(string studentNumber)
        {
            // Requests only ExamID for every row with this student number, one ID per matching
            // row.
            return examStudentDal.FindBy(new Filter_ExamStudent { StudentNum = studentNumber }.ConvertToQuery(), new string[] { "ExamID" }).Select(x => { return x.ExamID.Value; });
        }
        /// <summary>
        /// 根据考试Id和准考证号获取指定的考试学生信息
        /// </summary>
        /// <param name="TestCardNum">考生准考证号</param>
        /// <param name="ExamID">考试Id号</param>
        /// <returns></returns>
        internal ExamStudent GetExamStudentByTestCardNumAndExamID(string TestCardNum, int ExamID)
        {
            // Matches on test card number and exam together and returns the first row, or null
            // when none match.
            var results = examStudentDal.FindBy(new Filter_ExamStudent { TestCardNum = TestCardNum, ExamID = ExamID }.ConvertToQuery());
            if (results.Count <= 0)
                return null;
            else
                return results.First();
        }
        #endregion 学生端
    }








}
