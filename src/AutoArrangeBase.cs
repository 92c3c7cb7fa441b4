/*
 * Shared steps used by the arrangement strategies. Students are pulled per school in pages, and a
 * per-instance Hashtable remembers each school's next start position. Because of that, later calls
 * on the same instance continue with the next students rather than repeating the first ones.
 * Session records take their times from a slot list and their state from the current clock.
 * Answer-sheet creation is followed by writing the center, session and room back onto the
 * students. The remaining methods create invigilator, room-admin and center-admin accounts with
 * random 8-character passwords and record them against the exam.
 */
using BELDARIO.Exam.BLL.Security;
using BELDARIO.Exam.Enum;
using ExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigExamSessionsTime = BELDARIO.Exam.Model.BizModel.BigExam.BigExamSessionsTime;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public abstract class AutoArrangeBase : ExamBLLBase
    {

        /// <summary>
        /// 根据学生返回答卷
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examSessionId"></param>
        /// <param name="examCenterId"></param>
        /// <param name="examRoomId"></param>
        /// <param name="examStudents"></param>
        /// <param name="paperScoreAndIds"></param>
        /// <param name="arrangeMode"></param>
        /// <returns></returns>
        protected IEnumerable<AnswerSheet> GetAnswerSheetByStudents(int examId, int examSessionId, int examCenterId, int examRoomId, List<ExamStudent> examStudents, IList<PaperScoreAndId> paperScoreAndIds, Enum_ArrangeMentMode arrangeMode)
        {
            StudentUserBLL studentsBLL = new StudentUserBLL();
            ExamStudentBLL examStudentBLL = new ExamStudentBLL();
            AnswerSheetBLL answerSheetBLL = new AnswerSheetBLL();
            // Every student must have a UserID, since .Value throws on a null.
            List<int> studentUserIds = examStudents.ConvertAll(item => item.UserID.Value);
            // Sheets are created first, and only then are the students updated with their assigned
            // center, session and room.
            var answerSheets = AddAnswerSheets(examId, examSessionId, examStudents, paperScoreAndIds, arrangeMode);
            examStudentBLL.UpdateExamStudentInfo(examId, studentUserIds, examCenterId, examSessionId, examRoomId);
            return answerSheets;
        }

        /// <summary>
        /// 随机创建监考教师
        /// </summary>
        /// <param name="examSessionId"></param>
        protected void ArrangeRandomInviligator(int examid, int examCenterID, int examSessionId, int roomid)
        {
            TeacherUser inviligator = new TeacherUser();
            // The account name is a fixed prefix plus the session id, giving one invigilator
            // account per session.
            inviligator.UserName = "nnzkjk" + examSessionId;
            inviligator.RealName = "监考教师";
            inviligator.Password = PassWordProvider.GetRandomPassWord(8, true);
            inviligator.Type = Enum_UserType.Inviligator;
            TeacherUserBLL inviligatorBLL = new TeacherUserBLL();
            int ms = 0;
            // Create returns the new account's id through ms, which links the invigilator to the
            // session below.
            inviligatorBLL.Create(inviligator, out ms);

            AddInviligator(examid, examCenterID, examSessionId, ms, roomid);
        }

        /// <summary>
        /// 子中心学校下考生信息
        /// key为学校ID,value为考试考生信息
        /// </summary>
        private Hashtable SchoolArrangedStudentsCount = new Hashtable();
        /// <summary>
        /// 获取学校id学生数量
        /// </summary>
        /// <param name="schoolID"></param>
        /// <returns></returns>
        protected int GetArragedStudentCount(int schoolID)
        {
            // A school not yet seen is first stored with 0, so callers always get a number back.
            if (SchoolArrangedStudentsCount[schoolID] == null)
            {
                SchoolArrangedStudentsCount[schoolID] = 0;
            }
            return ((int)SchoolArrangedStudentsCount[schoolID]);
        }

        /// <summary>
        /// 更新学校id学生数量
        /// </summary>
        /// <param name="schoolID"></param>
        /// <returns></returns>
        protected void UpdateArragedStudentCount(int schoolid, int count)
        {
            // Both branches store count as the school's new start position; the Add branch runs
            // only for a key never read before.
            if (SchoolArrangedStudentsCount[schoolid] == null)
            {
                SchoolArrangedStudentsCount.Add(schoolid, count);
            }
            else
            {
                SchoolArrangedStudentsCount[schoolid] = count;
            }
        }

        /// <summary>
        /// 添加考试场次
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="room"></param>
        /// <param name="centerExamSessionTimes"></param>
        /// <returns></returns>
        protected ExamSession CreateExamSession(Exams exam,
                                                int roomId,
                                                string roomName,
                                                int examSessionIndex,
                                                List<BigExamSessionsTime> centerExamSessionTimes,
                                                int studentsCount)
        {
            // examSessionIndex must be below the slot count, or the indexer throws
            // ArgumentOutOfRangeException.
            BigExamSessionsTime currentSessionTime = centerExamSessionTimes[examSessionIndex];
            DateTime endTime = currentSessionTime.EndTime;
            Enum_ExamSessionState state = Enum_ExamSessionState.Finish;
            // State follows the clock: WaitExam before the start, Examing between start and end,
            // otherwise Finish.
            if (currentSessionTime.StartTime > DateTime.Now)
            {
                state = Enum_ExamSessionState.WaitExam;
            }
            else if (endTime > DateTime.Now)
            {
                state = Enum_ExamSessionState.Examing;
            }
            ExamSession session = new ExamSession
            {
                StartTime = currentSessionTime.StartTime,
                EndTime = endTime,
                //名称格式RoomName - [场次序号]
                Name = roomName + " - " + (examSessionIndex + 1),
                State = state,
                ExamName = exam.ExamName,
                ExamId = exam.Id,
                CompleteCount = 0,
                ActualStudentCount = 0,
                ExamRoomId = roomId,
                StudentCount = studentsCount
            };
            ExamSessionDAL examSessionDAL = new ExamSessionDAL();
            // The id returned by Add is stored on the session, because callers read
            // session.Id.Value right after.
            session.Id = examSessionDAL.Add(session, true);
            return session;
        }

        private Hashtable existStudents = new Hashtable();
        private int GetStartStudentIndex(int schoolId, int count)
        {
            int startIndex = 0;
            if (existStudents[schoolId] == null)
            {
                startIndex = 1;
                existStudents.Add(schoolId, count);
            }
            else
            {
                startIndex = (int)(existStudents[schoolId]) + 1;
                existStudents[schoolId] = startIndex;
            }

            return startIndex;
        }

        /// <summary>
        /// 根据学校id获取学生,不论是否评卷,无选择性获取
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="schoolId"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private IEnumerable<ExamStudent> GetStudentsBySchoolId(int examID, int schoolId, int count, ref int startIndex)
        {
            Filter_ExamStudent filter = new Filter_ExamStudent()
            {
                ExamID = examID,
                SchoolID = schoolId,
            };
            ExamStudentBLL examStudentBLL = new ExamStudentBLL();
            // Asks for up to count students of one school, starting at startIndex.
            IEnumerable<ExamStudent> students = examStudentBLL.Retrieve(examID, filter, startIndex, count);
            // The start advances by the number actually returned, so a short page moves it less
            // than count.
            startIndex += students.Count();
            return students;
        }

        /// <summary>
        /// 从大考点获取一个考场容量的学生
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="examCenter"></param>
        /// <returns></returns>
        protected IEnumerable<ExamStudent> GetStudentsFromBigExamCenter(int examid, ExamCenter examCenter)
        {
            List<ExamStudent> students = new List<ExamStudent>();
            int startIndex = 0;
            foreach (var item in examCenter.ExamSchools)
            {
                // A school's position carries over from earlier centers on this instance. For
                // example, a first fetch of 30 starts at 1 and leaves 31, so the next center
                // sharing that school starts at 31.
                startIndex = GetArragedStudentCount(item.SchoolID);
                // A stored 0 means the school is new, and the 1-based start is 1.
                if (startIndex == 0)
                {
                    startIndex++;
                }
                // Each school contributes up to its StudentsCount students for this center,
                // appended in school order.
                students.AddRange(GetStudentsBySchoolId(examid, item.SchoolID, item.StudentsCount, ref startIndex));
                // The position after this fetch is stored so the next call continues from it.
                UpdateArragedStudentCount(item.SchoolID, startIndex);
            }
            return students;
        }

        /// <summary>
        /// 创建考场管理员
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="examCenterID"></param>
        /// <param name="examRoomId"></param>
        protected void CreateExamRoomAdmin(int examId, int examCenterID, int examRoomId)
        {
            string passWord = PassWordProvider.GetRandomPassWord(8, false);
            Model.Entity.TeacherUser teacherUser = new TeacherUser();
            teacherUser.Type = Enum_UserType.Inviligator;
            // The plain password is kept in a local so it can also be written into the package
            // record below.
            teacherUser.Password = passWord;
            teacherUser.UserName = "nnzkkc" + examRoomId;
            teacherUser.RealName = "考场管理员";
            TeacherUserBLL teacherUserBLL = new TeacherUserBLL();
            int userId;
            teacherUserBLL.Create(teacherUser, out userId);
            // The id from Create is copied onto the user so the package and admin records can
            // reference it.
            teacherUser.Id = userId;

            // A package record is created for the room with its starting import, generate,
            // download and upload states.
            Package packageData = new Package()
            {
                ExamID = examId,
                ExamRoomID = examRoomId,
                UserID = teacherUser.Id,
                UserPassWord = passWord,
                ImportState = Enum_DataPackageState.Imported,
                GenerateState = Enum_DataPackageState.ToCreat,
                DownloadState = Enum_TransState.ToTrans,
                UploadState = Enum_TransState.WaitDown,
            };
            PackageDAL packageDAL = new PackageDAL();
            packageDAL.Add(packageData, true);
            // The room admin record carries both the room and the center.
            BigExamAdmin admin = new BigExamAdmin();
            admin.ExamID = examId;
            admin.ExamRoomID = examRoomId;
            admin.UserID = teacherUser.Id.Value;
            admin.AdminType = Enum_AdminType.ExamRoomAdmin;
            admin.ExamCenterID = examCenterID;
            BigExamAdminDAL bigExamAdminDAL = new BigExamAdminDAL();
            bigExamAdminDAL.Add(admin, true);
        }

        /// <summary>
        /// 创建考点管理员
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examCenterID"></param>
        protected void CreateExamCenterAdmin(int examId, int examCenterID)
        {
            // Unlike the room admin, no package record is made here and no room is set on the
            // admin record.
            string passWord = PassWordProvider.GetRandomPassWord(8, false);
            Model.Entity.TeacherUser teacherUser = new TeacherUser();
            teacherUser.Type = Enum_UserType.Inviligator;
            teacherUser.Password = passWord;
            teacherUser.UserName = "nnzkkd" + examCenterID;
            teacherUser.RealName = "考点管理员";
            TeacherUserBLL teacherUserBLL = new TeacherUserBLL();
            int userId;
            teacherUserBLL.Create(teacherUser, out userId);
            BigExamAdmin admin = new BigExamAdmin();
            admin.ExamID = examId;
            admin.ExamCenterID = examCenterID;
            admin.UserID = userId;
            admin.AdminType = Enum_AdminType.ExamCenterAdmin;
            BigExamAdminDAL bigExamAdminDAL = new BigExamAdminDAL();
            bigExamAdminDAL.Add(admin, true);
        }

    }
}
