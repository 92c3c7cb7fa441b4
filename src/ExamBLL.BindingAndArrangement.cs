/*
 * Binds schools' exam students to exam centers and reports how many students are bound or unbound,
 * per school, per area or per exam. Unbound counts are exam-student totals minus the summed
 * StudentsCount of SchoolAttachToExamcenter rows limited to the exam's centers. It also rebuilds
 * bindings automatically, starts arrangement and paper distribution on separate threads, moves
 * exams between states, and builds BigExam views with their centers, rooms and bound schools.
 * Registration data for an organization is submitted only after its audit and acceptance checks
 * pass. The shared examDAL and examStudentDAL fields serve as the exam and exam-student stores
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Framework;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.SQLServerDAL;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Collections;
using NPOI.HSSF.UserModel;
using BigExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using ExamSchool = BELDARIO.Exam.Model.BizModel.BigExam.ExamSchool;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {
        #region other


        /// <summary>
        /// Loads every school under the area code and all centers of the exam, then keeps the
        /// centers whose host SchoolId matches one of those schools. A center with a null SchoolId
        /// throws at .Value, and each center scans the whole school list.
        /// </summary>
        private List<ExamCenter> GetExamCenterByAreaCode(int examId, string areaCode)
        {
            ComGroupBLL comGroupBll = new ComGroupBLL();
            DataList<ComGroup> schools;
            comGroupBll.RetrieveAllSchoolsByAreaCode(areaCode, out schools);
            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            return examCenterBll.RetrieveExamCentersByExamID(examId).ToList().FindAll(examCenter => schools.data.rows.Exists(school => school.Id == examCenter.SchoolId.Value));
        }

        /// <summary>
        /// Builds one ExBindInfo per school that has students in the exam, optionally limited to an
        /// area, with count set to that school's unbound students. It always returns Success, and
        /// with no matching schools the list is empty and count is 0.
        /// </summary>
        public Enum_Result RetrieveSchoolBindInfo(int examID, out DataList<ExBindInfo> exBindInfos, string areaCode = null)
        {
            List<ExBindInfo> temp_exBindInfos = new List<ExBindInfo>();
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            Filter_ComGroup filter = new Filter_ComGroup();
            if (!string.IsNullOrEmpty(areaCode))
            {
                filter.AreaCode = areaCode;
            }
            filter.Group_Flag = Enum_GroupFlags.School;
            // Restricts the group query to schools that actually appear among this exam's
            // students, so schools without candidates get no row.
            filter.Ids = RetrieveSchoolIdInExam(examID).ToList();
            DataList<ComGroup> result;
            // Page size int.MaxValue with page 1 fetches every matching school in a single page.
            comGroupBLL.Retrieve(filter, int.MaxValue, 1, out result, ComGroupBLL.Enum_GetDescendantWay.ParentAreaCode, false, false);
            if (result.data.rows.Count > 0)
            {
                result.data.rows.ForEach(school =>
                {
                    ExBindInfo temp_bindInfo = new ExBindInfo() { area = school.AreaCode };
                    temp_bindInfo.schoolId = school.Id.Value;
                    temp_bindInfo.school = school.Name;
                    // Runs its own student-count, center and attachment queries for each school,
                    // so the cost grows with the number of schools.
                    temp_bindInfo.count = RetrieveSchoolUnBindStudentsCount(examID, school.Id.Value);
                    temp_exBindInfos.Add(temp_bindInfo);
                });
            }
            exBindInfos = new DataList<ExBindInfo>();
            exBindInfos.data.rows = temp_exBindInfos;
            // The count mirrors the row total because nothing here is paged.
            exBindInfos.count = exBindInfos.data.rows.Count;
            return Enum_Result.Success;
        }

        /// <summary>
        /// Maps the exam-student rows fetched with the "schoolId" arguments to their SchoolID
        /// values, and a null SchoolID throws.
        /// </summary>
        private IEnumerable<int> RetrieveSchoolIdInExam(int examId)
        {
            Filter_ExamStudent filter = new Filter_ExamStudent();
            filter.ExamID = examId;
            return examStudentDAL.FindBy(filter.ConvertToQuery(), "schoolId", true).ToList().ConvertAll(item => item.SchoolID.Value);

        }

        /// <summary>
        /// Adds up the per-school bound counts over every school under the area code, whether or
        /// not the school has students in this exam.
        /// </summary>
        public int RetrieveSchoolBindedStudentsCount(int examID, string areaCode)
        {
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            DataList<ComGroup> result;
            comGroupBLL.RetrieveAllSchoolsByAreaCode(areaCode, out result);
            int total = 0;
            foreach (var school in result.data.rows)
            {
                total += RetrieveSchoolBindedStudentsCount(examID, school.Id.Value);
            }
            return total;
        }

        /// <summary>
        /// Area total of per-school unbound counts; a school with no exam students contributes 0
        /// because its student count and bound sum are both 0.
        /// </summary>
        public int RetrieveSchoolUnBindStudentsCount(int examID, string areaCode)
        {
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            DataList<ComGroup> result;
            comGroupBLL.RetrieveAllSchoolsByAreaCode(areaCode, out result);
            int total = 0;
            foreach (var school in result.data.rows)
            {
                total += RetrieveSchoolUnBindStudentsCount(examID, school.Id.Value);
            }
            return total;
        }

        /// <summary>
        /// Unbound = exam students (for one school, or the whole exam when schoolID is null) minus
        /// the StudentsCount summed over attachment rows of this exam's centers. Example: 120
        /// students with attachments of 50 and 40 gives 120 − 90 = 30. The difference is not
        /// clamped at zero.
        /// </summary>
        public int RetrieveSchoolUnBindStudentsCount(int examID, int? schoolID = null)
        {
            int examStudentCount;
            int totalBindCount = 0;
            ExamStudentBLL examStudentBll = new ExamStudentBLL();
            if (schoolID != null)
            {
                examStudentCount = examStudentBll.RetrieveExamStudentCount(examID, schoolID.Value);
            }
            else
            {
                examStudentCount = examStudentBll.RetrieveExamStudentCount(examID);
            }
            if (examStudentCount > 0)
            {
                // Limiting attachments to this exam's center IDs keeps rows that belong to other
                // exams' centers out of the bound sum.
                List<int> examCenterIds = GetExamCenterIdsByExamId(examID);
                Filter_SchoolAttachToExamcenter filter_SchoolAttachToExamcenter = new Filter_SchoolAttachToExamcenter();
                filter_SchoolAttachToExamcenter.SchoolID = schoolID;
                if (examCenterIds.Count != 0)
                {
                    filter_SchoolAttachToExamcenter.ExamCenterIDs = examCenterIds;
                }
                else
                {
                    return examStudentCount;//考试未设置考点，所有学校的学生未绑考点
                }
                SchoolAttachToExamcenterDAL schoolAttachToExamcenterDal = new SchoolAttachToExamcenterDAL();

                foreach (SchoolAttachToExamcenter temp in schoolAttachToExamcenterDal.FindBy(filter_SchoolAttachToExamcenter.ConvertToQuery()))
                {
                    // A null StudentsCount on any attachment row throws at .Value.
                    totalBindCount += temp.StudentsCount.Value;
                }
            }
            return examStudentCount - totalBindCount;
        }
        /// <summary>
        /// Sums StudentsCount over attachment rows for the exam's centers, optionally for one
        /// school. Unlike the unbound count, it has no early return when the exam has no centers,
        /// and it does not check the exam's student total.
        /// </summary>
        public int RetrieveSchoolBindedStudentsCount(int examID, int? schoolID = null)
        {
            int total = 0;
            StudentUserBLL studentUserBll = new StudentUserBLL(0);
            List<int> examCenterIds = GetExamCenterIdsByExamId(examID);
            Filter_SchoolAttachToExamcenter filter_SchoolAttachToExamcenter = new Filter_SchoolAttachToExamcenter();
            filter_SchoolAttachToExamcenter.SchoolID = schoolID;
            filter_SchoolAttachToExamcenter.ExamCenterIDs = examCenterIds;

            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDal = new SchoolAttachToExamcenterDAL();

            foreach (SchoolAttachToExamcenter temp in schoolAttachToExamcenterDal.FindBy(filter_SchoolAttachToExamcenter.ConvertToQuery()))
            {
                total += temp.StudentsCount.Value;
            }
            return total;
        }

        /// <summary>
        /// Clears every attachment on the exam's centers, then proposes one binding per center: its
        /// own host school with all that school's exam students. Example: a center at school 7 with
        /// 80 students yields {7, 80}, and a center whose school has 0 students is dropped. It
        /// always returns Success.
        /// </summary>
        public Enum_Result AutoBind(int examId)
        {
            BigExamCenter bigExamCenter;
            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDal = new SchoolAttachToExamcenterDAL();
            Filter_SchoolAttachToExamcenter filter_SchoolAttachToExamcenter = new Filter_SchoolAttachToExamcenter();
            ExamCenterBLL examCenterBll = new ExamCenterBLL();
            List<ExamCenter> examCenters = examCenterBll.RetrieveExamCentersByExamID(examId);
            filter_SchoolAttachToExamcenter.ExamCenterIDs = examCenters.ConvertAll(examCenter => examCenter.Id.Value);
            // The removal is skipped when the exam has no centers, so an empty ID list never
            // reaches Remove.
            if (filter_SchoolAttachToExamcenter.ExamCenterIDs.Count > 0) schoolAttachToExamcenterDal.Remove(filter_SchoolAttachToExamcenter.ConvertToQuery());//全部清除

            List<BigExamCenter> bigExamcenters = new List<BigExamCenter>();
            ExamStudentBLL examStudentBll = new ExamStudentBLL();
            examCenters.ForEach(examCenter =>
            {
                // The shared bigExamCenter variable gets a fresh instance on each pass before it
                // is added, so the list entries stay distinct.
                bigExamCenter = new BigExamCenter();
                bigExamCenter.ID = examCenter.Id.Value;
                bigExamCenter.ExamSchools = new List<ExamSchool>();
                bigExamCenter.ExamSchools.Add(new ExamSchool()
                {
                    SchoolID = examCenter.SchoolId.Value,
                    StudentsCount = examStudentBll.RetrieveExamStudentsCount(examId, examCenter.SchoolId.Value)
                });
                // Only centers whose host school has at least one exam student are passed on for
                // binding.
                if (bigExamCenter.ExamSchools[0] != null && bigExamCenter.ExamSchools[0].StudentsCount > 0)
                {
                    bigExamcenters.Add(bigExamCenter);
                }
            });


            // Receives the rebuilt center list only after the old attachments are gone, so the new
            // bindings replace the previous ones rather than adding to them.
            AddExamCenterBind(examId, bigExamcenters);
            return Enum_Result.Success;
        }
        /// <summary>
        /// CheckCanArrange runs on the calling thread, so if it throws, no worker is started. The
        /// returned AsyncResult is the same object the worker receives, which lets the caller
        /// follow progress. The worker is a foreground thread, so the process waits for it to
        /// finish.
        /// </summary>
        public AsyncResult AutoArrangeStudents(int examid)
        {
            CheckCanArrange(examid);
            AsyncResult ret = new AsyncResult();
            AutoArrangeParams param = new AutoArrangeParams()
            {
                Result = ret,
                ExamId = examid,
            };
            Thread thr = new Thread(new ParameterizedThreadStart(AutoArrangeStudents));
            thr.Start(param);
            return ret;
        }

        /// <summary>
        /// Carries the arguments through the single object parameter of ParameterizedThreadStart.
        /// Result is shared between the caller and the worker thread.
        /// </summary>
        public class AutoArrangeParams
        {
            public AsyncResult Result;
            public int ExamId;
            public int CurrentUserId;
        }

        /// <summary>
        /// Saves an Exams built from only the ID and the new state instead of loading the stored
        /// row first.
        /// </summary>
        public void SetState(int examId, Enum_ExamState state)
        {
            Exams exam = new Exams(examId);
            exam.ExamState = state;
            examDAL.Save(exam);
        }
        /// <summary>
        /// From 编排完成 or 已发布 it starts publishing and reports 发布中. From 考试中 it closes the exam and
        /// reports 回收中 or 回收失败. Any other state, or a missing exam, reports 准备中. It returns Success
        /// in every case, and the out value is the reported state, not one read back from the
        /// store.
        /// </summary>
        public Enum_Result ChangeExamState(int examID, out Enum_ExamState newExamState)
        {
            Exams examInfo = examDAL.FindBy(examID);

            newExamState = Enum_ExamState.准备中;

            if (examInfo != null)
            {
                if (examInfo.ExamState == Enum_ExamState.编排完成 || examInfo.ExamState == Enum_ExamState.已发布)
                {
                    PublishExam(examID);
                    newExamState = Enum_ExamState.发布中;
                }
                else if (examInfo.ExamState == Enum_ExamState.考试中)
                {
                    // Closes the exam through the shared BLL_Root instance rather than this
                    // object.
                    if (BLL_Root<ExamBLL>.GetInstance.CloseExam(examID) == Enum_Result.Success)
                    {
                        newExamState = Enum_ExamState.回收中;
                    }
                    else
                    {
                        newExamState = Enum_ExamState.回收失败;
                    }
                }
                return Enum_Result.Success;
            }

            return Enum_Result.Success;
        }

        #endregion other
        private BELDARIO.Exam.Model.Entity.Exams GetExamInfo(int bigExamId)
        {
            Exams exam = examDAL.FindBy(bigExamId);
            return exam;
        }
        /// <summary>
        /// Accepts 编排完成 and also 已发布, so an exam can be published again. Distribution runs on its
        /// own thread, so Success means only that the thread was started.
        /// </summary>
        public Enum_Result PublishExam(int examId)
        {
            Exams examInfo = examDAL.FindBy(examId);
            if (examInfo.ExamState != Enum_ExamState.编排完成 && examInfo.ExamState != Enum_ExamState.已发布)
            {
                throw new ApplicationException("发布考试前必须先完成考生编排");
            }


            Thread thrPublish = new Thread(new ParameterizedThreadStart(DistributePapersForBigExam));
            thrPublish.Start(examId);

            return Enum_Result.Success;
        }


        #region 大考
        /// <summary>
        /// 获取大考详情
        /// </summary>
        /// <param name="bigExamID"></param>
        /// <param name="bigExam"></param>
        /// <returns></returns>
        public Enum_Result RetrieveBigExamDetail(int bigExamID, out BigExam bigExam)
        {
            bigExam = new BigExam();
            // Loads the exam row, copies it into a BigExam, then attaches every center of that
            // exam with no area or center filter.
            bigExam = GetBigExamFromExam(GetExamInfo(bigExamID));
            bigExam.ExamCenters = GetExamCenters(bigExam.Id.Value);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 从考试类派生出大考对象
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>

        private BigExam GetBigExamFromExam(Exams exam)
        {
            // Copies the listed Exams properties one by one; ExamCenters is not set here. A new
            // property on Exams appears in BigExam only if a line is added here.
            BigExam bigExam = new BigExam();
            bigExam.Id = exam.Id;
            bigExam.ExamClasses = exam.ExamClasses;
            bigExam.ActualStudentCount = exam.ActualStudentCount;
            bigExam.AnsweredSheetCount = exam.AnsweredSheetCount;
            bigExam.AnsweredSheetWhichHasAnsweredSubjectDetailCount = exam.AnsweredSheetWhichHasAnsweredSubjectDetailCount;
            bigExam.CompletedCount = exam.CompletedCount;
            bigExam.CreatedPaperCount = exam.CreatedPaperCount;
            bigExam.CreatedTime = exam.CreatedTime;
            bigExam.CreaterID = exam.CreaterID;
            bigExam.CreaterName = exam.CreaterName;
            bigExam.ExamEndTime = exam.ExamEndTime;
            bigExam.ExamMode = exam.ExamMode;
            bigExam.ExamName = exam.ExamName;
            bigExam.ExamNote = exam.ExamNote;
            bigExam.ExamPassword = exam.ExamPassword;
            bigExam.ExamSessionCount = exam.ExamSessionCount;
            bigExam.ExamStartTime = exam.ExamStartTime;
            bigExam.ExamState = exam.ExamState;
            bigExam.ExamTime = exam.ExamTime;
            bigExam.JudgedSheetCount = exam.JudgedSheetCount;
            bigExam.MinTime = exam.MinTime;
            bigExam.PaperSolution = exam.PaperSolution;
            bigExam.JudgeHasOpened = exam.JudgeHasOpened;
            bigExam.JudgeState = exam.JudgeState;
            bigExam.JudgeMode = exam.JudgeMode;
            bigExam.JudgeType = exam.JudgeType;
            bigExam.LatestEnterTime = exam.LatestEnterTime;
            bigExam.MultiNotAllRightScore = exam.MultiNotAllRightScore;
            bigExam.SolutionName = exam.SolutionName;
            bigExam.PaperType = exam.PaperType;
            bigExam.State = exam.State;
            bigExam.UniPaper = exam.UniPaper;
            bigExam.StdentInfoDesc = exam.StdentInfoDesc;
            bigExam.StudentCount = exam.StudentCount;
            bigExam.UseExistRoom = exam.UseExistRoom;
            bigExam.ArrangeMentMode = exam.ArrangeMentMode;
            bigExam.RandomArrange = exam.RandomArrange;

            return bigExam;
        }


        /// <summary>
        /// 获取大考考点
        /// </summary>
        /// <param name="bigExamID">不能为空</param>
        /// <param name="areaCode">考点所在的地区代码</param>
        /// <param name="examCenterID">是否具体到某个考点</param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public List<BigExamCenter> GetExamCenters(int bigExamID, string areaCode = null, int? examCenterID = null, bool recursive = true)
        {
            int totalStudentCount;
            List<BigExamCenter> examCenters = new List<BigExamCenter>();
            ExamCentersDAL examCentersDal = new ExamCentersDAL();
            Filter_ExamCenter filter = new Filter_ExamCenter();
            filter.ExamId = bigExamID;

            // A specific examCenterID takes precedence, and areaCode is then ignored.
            if (examCenterID != null)
            {
                filter.ID = examCenterID;
            }
            else if (areaCode != null)
            {
                // Looks up ExamCenter-flagged groups under the area; their IDs become the
                // SchoolIds filter, so they are matched against each center's SchoolId.
                Filter_ComGroup filter_ComGroup = new Filter_ComGroup();
                filter_ComGroup.Group_Flag = Enum_GroupFlags.ExamCenter;
                filter_ComGroup.AreaCode = areaCode;
                ComGroupBLL comGroupBLL = new ComGroupBLL();
                DataList<ComGroup> result;
                comGroupBLL.Retrieve(filter_ComGroup, int.MaxValue, 1, out result, ComGroupBLL.Enum_GetDescendantWay.ParentAreaCode, false, false);
                filter.SchoolIds = new List<int>();
                if (result.count > 0)
                {
                    result.data.rows.ForEach(comGroup =>
                    {
                        // With recursive false, only groups whose AreaCode equals areaCode exactly
                        // are kept, and other area codes returned by Retrieve are dropped.
                        if (recursive || comGroup.AreaCode == areaCode)
                        {
                            filter.SchoolIds.Add(comGroup.Id.Value);
                        }
                    });
                }
                else
                {
                    // No center groups in the area means no centers, so the center query is never
                    // run.
                    return examCenters;
                }
            }
            (examCentersDal.FindBy(filter.ConvertToQuery()) as List<ExamCenter>).ForEach(center =>
           {
               // Each center costs one room query, one attachment query and one school lookup per
               // attached school.
               BigExamCenter examCenter = new BigExamCenter();
               examCenter.ID = center.Id.Value;
               examCenter.ExamCenterSchoolID = center.SchoolId.Value;
               examCenter.Name = center.Name;
               examCenter.Code = center.Code;
               DataList<ExamRoom> schools;
               BLL_Root<ExamRoomBLL>.GetInstance.RetrieveExamRoomsByExamCenterId(center.Id.Value, out schools);
               examCenter.ExamRooms = schools.data.rows;
               // totalStudentCount is overwritten by each call before it is read, so the shared
               // variable carries no value from one center to the next.
               examCenter.ExamSchools = GetExamSchools(center.Id.Value, out totalStudentCount);
               examCenter.TotalStudents = totalStudentCount;
               examCenters.Add(examCenter);
           });
            return examCenters;
        }


        /// <summary>
        /// 获取学校
        /// </summary>
        /// <param name="schoolID"></param>
        /// <returns></returns>
        private ComGroup GetSchool(int schoolID)
        {
            // Single-group lookup by ID; GetExamSchools calls it once for each attachment row.
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            ComGroup comGroup;
            comGroupBLL.Retrieve(schoolID, out comGroup);
            return comGroup;
        }

        /// <summary>
        /// 获取考试学校
        /// </summary>
        /// <param name="examCenterID"></param>
        /// <returns></returns>
        private List<ExamSchool> GetExamSchools(int examCenterID, out int totalStudentCount)
        {
            // Lists the schools attached to one center with their bound student counts and returns
            // their sum through the out parameter. Example: rows of 30 and 45 give a total of 75.
            int total = 0;
            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDal = new SchoolAttachToExamcenterDAL();
            Filter_SchoolAttachToExamcenter filter_SchoolAttachToExamcenter = new Filter_SchoolAttachToExamcenter();
            filter_SchoolAttachToExamcenter.ExamcenterId = examCenterID;
            var list = schoolAttachToExamcenterDal.FindBy(filter_SchoolAttachToExamcenter.ConvertToQuery()) as List<SchoolAttachToExamcenter>;
            List<ExamSchool> examSchools = new List<ExamSchool>();
            list.ForEach(school =>
            {
                ExamSchool examSchool = new ExamSchool();

                examSchool.SchoolID = school.SchoolId.Value;
                // The school name comes from a separate ComGroup query for each row.
                examSchool.SchoolName = GetSchool(school.SchoolId.Value).Name;
                examSchool.StudentsCount = school.StudentsCount.Value;
                examSchools.Add(examSchool);
                total += examSchool.StudentsCount;
            });
            totalStudentCount = total;
            return examSchools;
        }

        #endregion

        public IEnumerable<int> RetrieveSchoolIds(int examId)
        {
            // Returns one school ID per attachment row of the exam, so a school bound to several
            // centers appears more than once. The Select runs lazily, so .Value is evaluated only
            // when the caller enumerates.
            SchoolAttachToExamcenterDAL schoolAttachToExamcenterDal = new SchoolAttachToExamcenterDAL();

            Filter_SchoolAttachToExamcenter filter = new Filter_SchoolAttachToExamcenter() { ExamId = examId };
            return schoolAttachToExamcenterDal.FindBy(filter.ConvertToQuery(), new[] { "schoolId" }).Select(item => item.SchoolId.Value);


        }
        internal void RefreshExamStudentsCount(int examID)
        {
            // Counts the exam's student rows by loading them, then writes StudentCount through a
            // partial Exams object, the same way SetState does.
            Filter_ExamStudent filter = new Filter_ExamStudent();
            filter.ExamID = examID;
            var count = examStudentDAL.FindBy(filter.ConvertToQuery()).Count;

            Exams exam = new Exams(examID);
            exam.StudentCount = count;
            examDAL.Save(exam);
        }

        public List<StudentUser> GetStudentUserByExamID(int ExamID)
        {
            // Retrieves each exam student's user with its own query, in the order of the
            // exam-student rows. A user listed twice is added twice.
            List<StudentUser> students = new List<StudentUser>();
            Filter_ExamStudent filter = new Filter_ExamStudent();
            filter.ExamID = ExamID;
            var examStudents = examStudentDAL.FindBy(filter.ConvertToQuery()).ToList();
            if (examStudents.Count > 0)
            {
                var ids = examStudents.Select(e => e.UserID.Value);
                StudentUserBLL studentUserBll = new StudentUserBLL(CurrentUserId);
                foreach (var id in ids)
                {
                    List<StudentUser> temp = null;
                    Filter_StudentUsers filter_StudentUsers = new Filter_StudentUsers();
                    filter_StudentUsers.Id = id;
                    studentUserBll.Retrieve(filter_StudentUsers, out temp);
                    students.AddRange(temp);
                }
            }



            return students;
        }

        public void SubmitToExamSystem(int examId, int orgId)
        {
            // Submission requires that no audit for this exam and organization is still at
            // Enum_StudentAudit.None, and that the organization's submission is not already
            // Accepted. Exam centers, then student information, then bindings are submitted, in
            // that order.
            OrgStudentsAuditBLL orgStudentsAuditBLL = new OrgStudentsAuditBLL();
            if (orgStudentsAuditBLL.Retrieve(examId, orgId, Enum_StudentAudit.None).Count() > 0)
            {
                throw new ApplicationException("还有未审核单位报名信息，请审核后再试");
            }
            OrgSumitInfoBLL orgSumitInfoBLL = new OrgSumitInfoBLL();
            var org = orgSumitInfoBLL.Retrieve(examId, orgId);
            if (org != null && org.CenterAudit == Enum_SubmitState.Accepted)
            {
                throw new ApplicationException("该人行已经通过审核");
            }
            RegisterExamCenterBindBLL registerExamCenterBindBLL = new RegisterExamCenterBindBLL();
            SubmitExamCenters(examId, orgId);
            SubmitStudentsInfo(examId, orgId);
            SubmitBindInfo(examId, orgId);
        }
        void DeleteRegisterInfos(int examId)
        {
            new OrgSumitInfoBLL().Clear(examId);
            new OrgStudentsAuditBLL().Clear(examId);
            new RegisterExamCenterBindBLL().Clear(examId);
            new RegisterBLL().Clear(examId);
        }
    }


}
