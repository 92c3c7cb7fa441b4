/*
 * Serves exam-session and exam-package listings for a large exam, sets its package download and
 * upload windows, and builds the per-room view for one exam administrator. Center listings page
 * through the centers from GetExamCenters and count each center's sessions through
 * RetrieveExamSessionsByExamCenterID. Room listings load the rooms of the chosen centers and cache
 * each room and its school in hashtables keyed by room id. They then fetch one database page of
 * packages and turn each package into a display row from package states, checks for package files
 * on disk and the room's sessions. RetrieveExamCenterInfoByUserID turns the caller's admin record
 * into a set of rooms and builds room and session details, hiding passwords by role and time. The
 * two session queries only run on the Center version and return invalid elsewhere.
 */
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using BELDARIO.Exam.Enum;
using System.IO;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;
using ExamCenter = BELDARIO.Exam.Model.Entity.ExamCenter;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL:ExamBLLBase
    {
        #region 按考点查询
        /// <summary>
        /// 按考点查询
        /// </summary>
        /// <param name="examCenterID"></param>
        /// <param name="rowsPerpage"></param>
        /// <param name="pageNum"></param>
        /// <param name="examSessions"></param>
        /// <returns></returns>
        public Enum_Result RetrieveExamSessionsByExamCenterID(int examCenterID, int rowsPerpage, int pageNum, out DataList<ExamSession> examSessions)
        {
            // The result stays success unless the deployment is not the Center version.
            Enum_Result enumResult = Enum_Result.success;
            // The out list is created before any check, so callers get an empty, non-null list
            // even when invalid is returned.
            examSessions = new DataList<ExamSession>(); //默认为空结果

            // Maps room id to room name; filled while room ids are collected and read after the
            // session page comes back, to set RoomName on each session.
            System.Collections.Hashtable roomNames=new System.Collections.Hashtable();//房间名缓存

            // Only the Center version answers this query; other versions get invalid together with
            // the empty list.
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                ExamCentersDAL examCenterDal = new ExamCentersDAL();
                ExamCenter examCenterObj = examCenterDal.FindBy(examCenterID) as ExamCenter;

                Filter_ExamSession examSessionFilter = new Filter_ExamSession();
                // The center's ExamId scopes the session filter to that center's exam.
                examSessionFilter.ExamId = examCenterObj.ExamId.Value;

                ExamSessionDAL examSessionDal = new ExamSessionDAL();

                //先取考场单元
                DataList<ExamRoom> rooms;
                // Sessions are reached through the center's rooms: the filter takes the list of
                // their ids rather than the center id.
                RetrieveExamRoomsByExamCenterID(examCenterObj.Id.Value, out rooms);
                if (rooms.count > 0)
                {
                    var examRoomIds = new List<int>();
                    rooms.data.rows.ForEach(room =>
                    {
                        examRoomIds.Add(room.Id.Value);
                        // Hashtable.Add throws ArgumentException on a repeated key, so each room
                        // id may appear only once in rooms.
                        roomNames.Add(room.Id.Value, room.RoomName);
                    });

                    examSessionFilter.ExamRoomIDs = examRoomIds;
                    int total = 0;
                    // The start row is 1-based: with 20 rows per page and pageNum 3 the query
                    // starts at row 41 and takes 20, while total receives the full match count
                    // through ref.
                    examSessions.data.rows = examSessionDal.FindBy(examSessionFilter.ConvertToQuery(),
                                                                   (rowsPerpage * (pageNum - 1)) + 1,
                                                                  rowsPerpage, ref total) as List<ExamSession>;
                    // count holds the unpaged total, not the number of rows on this page.
                    examSessions.count = total;
                    // Each session's room name is looked up in the cache by its ExamRoomId.
                    examSessions.data.rows.ForEach(session => { session.RoomName = roomNames[session.ExamRoomId.Value].ToString(); });
                }
                else
                {
                    // A center with no rooms skips the session query and yields an empty page with
                    // count 0.
                    examSessions.data.rows = new List<ExamSession>();
                    examSessions.count = examSessions.data.rows.Count;
                }
            }
            else
            {
                enumResult = Enum_Result.invalid;
            }

            return enumResult;
        }
        #endregion

        #region 按考场单元查询
        /// <summary>
        /// 按考场单元查询
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="roomID"></param>
        /// <param name="examSessions"></param>
        /// <returns></returns>
        public Enum_Result RetrieveExamSessionsByExamIdAndRoomID(int examId,int roomID, out DataList<ExamSession> examSessions)
        {
            Enum_Result enumResult = Enum_Result.success;
            examSessions = new DataList<ExamSession>(); //默认为空结果

            // Same Center-version gate as the center query; elsewhere the result is invalid and
            // the list stays empty.
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                ExamSessionDAL examSessionDal = new ExamSessionDAL();
                Filter_ExamSession examSessionFilter = new Filter_ExamSession();
                examSessionFilter.ExamId = examId;
                examSessionFilter.ExamRoomID = roomID;
                // Not paged: all sessions of the room for this exam are returned, so count equals
                // the rows returned.
                examSessions.data.rows = examSessionDal.FindBy(examSessionFilter.ConvertToQuery()) as List<ExamSession>;
                examSessions.count = examSessions.data.rows.Count;
            }
            else
            {
                enumResult = Enum_Result.invalid;
            }
            return enumResult;
        }
        #endregion

        #region 根据考点获取试卷包信息
        public Enum_Result RetrieveExamPackInfoWithExamCenters(int examId, int rowsPerpage, int pageNum,
                                                            out DataList<ExamPackageList> packageList , string areaCode=null)
        {
            // Used inside the loop to turn each center's AreaCode into a district name.
            BaseCodeBLL codeBll = new BaseCodeBLL();

            //1.取出所有考点
            var examCenters = GetExamCenters(examId, areaCode, null, true);

            // Rows for the page are gathered in examPackageList and assigned once the loop ends.
            packageList = new DataList<ExamPackageList>();
            List<ExamPackageList> examPackageList = new List<ExamPackageList>();

            //2.获取所有考点的试卷包
            ComGroupBLL comBll = new ComGroupBLL();
            // Paging is done in memory over the center list: with 10 per page, page 2 skips 10
            // centers and takes the next 10, so only the centers on the page trigger lookups.
            examCenters.Skip(rowsPerpage * (pageNum - 1)).Take(rowsPerpage).ToList().ForEach(examCenter =>
            {

                DataList<ExamSession> examSessions;
                ExamPackageList packing = new ExamPackageList();

                packing.centerName = examCenter.Name;
                packing.id = examCenter.ID;
                ComGroup comgroup;
                // The center's school group supplies the AreaCode; the district is empty when no
                // base code is found for it.
                comBll.Retrieve(examCenter.ExamCenterSchoolID, out comgroup);
                BaseCode baseCode;
                codeBll.GetAreaItem(comgroup.AreaCode, out baseCode);
                packing.district = baseCode == null ? "" : baseCode.Name;
                // Asking for Int32.MaxValue rows on page 1 gives start row Int32.MaxValue*0+1 = 1;
                // only the session count is used from the result.
                this.RetrieveExamSessionsByExamCenterID(packing.id, Int32.MaxValue, 1, out examSessions);
                packing.sessionsCount = examSessions.count;
                examPackageList.Add(packing);
            });
            packageList.data.rows = examPackageList;
            // count is the number of all matching centers, not of this page.
            packageList.count = examCenters.Count();

            return Enum_Result.success;
        }

        /// <summary>
        /// Builds an Exams keyed by bigExamId with only the two download times set and passes it to
        /// examDAL.Save.
        /// </summary>
        public Enum_Result SetPackageDownloadTime(int bigExamId,DateTime startTime,DateTime endTime)
        {
            Exams examObj = new Exams(bigExamId);
            examObj.PackageDownloadOpenTime = startTime;
            examObj.PackageDownloadCloseTime = endTime;

            examDAL.Save(examObj);
            return Enum_Result.success;
        }

        /// <summary>
        /// Same pattern as the download window, writing the upload open and close times.
        /// </summary>
        public Enum_Result SetPackageUploadTime(int bigExamId, DateTime startTime, DateTime endTime)
        {
            Exams examObj = new Exams(bigExamId);
            examObj.PackageUploadOpenTime = startTime;
            examObj.PackageUploadCloseTime = endTime;

            examDAL.Save(examObj);
            return Enum_Result.success;
        }
        #endregion

        #region 根据考点获取试卷包信息
        /// <summary>
        /// 根据考点获取试卷包信息
        /// </summary>
        /// <param name="rowsPerpage"></param>
        /// <param name="pageNum"></param>
        /// <param name="packageList"></param>
        /// <returns></returns>
        public Enum_Result RetrieveExamPackInfoWithRooms(int examId, int rowsPerpage, int pageNum, out DataList<ExamPackageList> packageList,string packageDiretory,
            string areaCode=null, int? examCenterSchoolId=null,Enum_TransState? transState=null, bool? isOpen=null)
        {

            //1.取出所有考点
            var examCenters = GetExamCenters(examId,areaCode,null,false).FindAll(examCenter => examCenterSchoolId == null || examCenter.ExamCenterSchoolID == examCenterSchoolId);

            // Rows are gathered in examPackageList; count comes from the paged package query's
            // total.
            packageList = new DataList<ExamPackageList>();

            List<ExamPackageList> examPackageList = new List<ExamPackageList>();

            Filter_ExamRoom roomFilter = new Filter_ExamRoom();
            // When no center remains after the area and school filters, the room and package
            // queries are skipped and the result has no rows and count 0.
            roomFilter.ExamCenterIds = examCenters.ConvertAll(examCenter => examCenter.ID);

            int total = 0;
            if (roomFilter.ExamCenterIds.Count!=0)
            {
                var rooms = ExamRoomBLL.GetInstance.RetrieveExamRoomsByFilter(roomFilter);
                // roomObj maps room id to its ExamRoom and center maps room id to the school
                // ComGroup from GetSchool, so each package row needs no further room or school
                // lookup.
                Hashtable roomObj=new Hashtable();
                Hashtable center=new Hashtable();
                rooms.ForEach(room =>
                                  {
                                      roomObj.Add(room.Id.Value,room);
                                      center.Add(room.Id.Value,GetSchool(room.SchoolID.Value));
                                  });
               
                Filter_Package packageFilter = new Filter_Package();
                packageFilter.ExamID = examId;
                packageFilter.ExamRoomIDs = rooms.ConvertAll(room => room.Id.Value);
                // Downloaded, failed and success filter on UploadState; any other value filters on
                // DownloadState; a null transState filters on neither.
                if (transState.HasValue && (transState == Enum_TransState.downloaded || transState == Enum_TransState.failed ||
                                 transState == Enum_TransState.success))
                    packageFilter.UploadState = transState;
                else if(transState.HasValue)
                    packageFilter.DownloadState = transState;
                // A null isOpen leaves the open flag unfiltered.
                if(isOpen.HasValue)
                {
                    packageFilter.IsOpen = isOpen;
                }
                PackageDAL packageDal = new PackageDAL();
                // Paged in the database with the same 1-based start row; total receives the count
                // of all matching packages and becomes the list count.
                var packages = packageDal.FindBy(packageFilter.ConvertToQuery(),
                                                  (rowsPerpage * (pageNum - 1)) + 1,
                                                  rowsPerpage, ref total) as List<Package>;
                packages.ForEach(package =>
                                     {
                                         ExamPackageList examPackage = new ExamPackageList();

                                         // The package's room id finds the school cached for that
                                         // room.
                                         ComGroup school = center[package.ExamRoomID.Value] as ComGroup;
                                         
                                         examPackage.examId = examId;
                                         examPackage.roomId = package.ExamRoomID.Value;
                                         examPackage.id = package.Id.Value;
                                         examPackage.centerName = school.Name;
                                         examPackage.district = GetAreaCodeName(school);
                                         examPackage.roomCode = (roomObj[package.ExamRoomID.Value] as ExamRoom).Code.ToString();
                                         examPackage.roomName = (roomObj[package.ExamRoomID.Value] as ExamRoom).RoomName.ToString();

                                         examPackage.ResultPackageUploaded =
                                             package.UploadState.Value == Enum_TransState.success
                                                 ? (CheckFileExist(package.ExamResultPackageName,
                                                     string.Format("{0}/{1}/{2}", packageDiretory, "result",examId)) ? "已上传" : "未上传")
                                                 : package.UploadState.Value.ToDescription();
                                         // A package with no ImportState is shown as the no state.
                                         examPackage.importeState = package.ImportState.GetValueOrDefault(Enum_DataPackageState.no).ToDescription();
                                         // Same pattern for the exam package: a generated state is
                                         // checked against the file under the exam subfolder, and
                                         // other states show their description.
                                         examPackage.examPackageCreated =
                                             package.GenerateState.Value == Enum_DataPackageState.generated
                                                 ? (CheckFileExist(package.ExamPackageName,
                                                     string.Format("{0}/{1}/{2}", packageDiretory, "exam", examId)) ? "已生成" : "未生成")
                                                 : package.GenerateState.Value.ToDescription();
                                         examPackage.downLoadstate =
                                             package.DownloadState.GetValueOrDefault(Enum_TransState.noAction).ToDescription();

                                          DataList<ExamSession> examSessions;
                                         // This session list supplies the earliest start time and
                                         // the QR code name; GetSessionsCount runs the same query
                                         // again to get the count.
                                         this.RetrieveExamSessionsByExamIdAndRoomID(examId, package.ExamRoomID.Value, out examSessions);
                                         examPackage.sessionsCount = GetSessionsCount(examId, package.ExamRoomID.Value, examCenterSchoolId);
                                         // Min throws on an empty sequence, so every room with a
                                         // package needs at least one session here; only the time
                                         // of day is kept.
                                         examPackage.startTime = examSessions.data.rows.Min(item => item.StartTime.Value).ToString("HH:mm:ss");
                                         examPackage.isOpen = package.IsOpen.GetValueOrDefault();
                                         // The QR code file name is derived from the room's
                                         // session rows.
                                         examPackage.QRCode = VirtualStudent.GetInstance.GetQRCodeFilename(examSessions.data.rows);
                                         examPackageList.Add(examPackage);
                                     });
            }
            packageList.data.rows = examPackageList;
            
            // The count is the total of matching packages across all pages, not the row count of
            // this page.
            packageList.count = total;
            return Enum_Result.success;
        }

        /// <summary>
        /// 考场中本次考试的场次数
        /// </summary>
        private int GetSessionsCount(int examId, int roomId, int? examCenterSchoolId)
        {
            // Returns the number of all sessions of the room for the exam, since the query behind
            // it is not paged; outside the Center version it is 0.
            DataList<ExamSession> examSessions;
            RetrieveExamSessionsByExamIdAndRoomID(examId, roomId, out examSessions);
            return examSessions.count;
        }

        /// <summary>
        /// 验证文件是否存在
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private bool CheckFileExist(string packageName, string dir)
        {
            bool exits = false;
            // Package files are stored as <dir>/<packageName>.beldario; an empty name counts as
            // absent without touching the disk.
            if(!string.IsNullOrEmpty(packageName) && File.Exists(dir+"/"+packageName+".beldario"))
            {
                exits = true;
            }
            return exits;
        }

        /// <summary>
        /// Returns the name of the group's area code, or an empty string when no base code matches.
        /// </summary>
        private string GetAreaCodeName(ComGroup comgroup)
        {
            BaseCodeBLL baseCodeBll = new BaseCodeBLL();
            BaseCode baseCode;
            baseCodeBll.GetAreaItem(comgroup.AreaCode, out baseCode);
            if (baseCode != null)
                return baseCode.Name;
            return "";
        }

        /// <summary>
        /// True only when the first package found for the exam and room has a non-empty
        /// ExamPackageName; any further matches are ignored.
        /// </summary>
        private bool CheckExamPackage(int bigExamID,int examRoomID)
        {
            PackageDAL dal=new PackageDAL();
            Filter_Package filter=new Filter_Package();
            filter.ExamID = bigExamID;
            filter.ExamRoomID = examRoomID;
            List<Package> packages = dal.FindBy(filter.ConvertToQuery()) as List<Package>;
            return packages != null && packages.Count > 0&&!string.IsNullOrEmpty(packages[0].ExamPackageName);
        }

        /// <summary>
        /// 获取指定大考的指定考点下的已生成考试包的考场，已生成考试包的考场场次数
        /// </summary>
        /// <param name="bigExamId"></param>
        /// <param name="examCenterID"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        private int GetGeneratedExamPackageCount(int bigExamId,int examCenterID,out int total)
        {
            // The return value counts packages with a name, and total counts all packages of the
            // center's rooms: 5 packages with 3 named gives 3 and total 5; no rooms gives 0 and 0
            // without a query.
            List<ExamRoom> rooms = GetRoomsByExamCenterID(examCenterID);
            Filter_Package filter = new Filter_Package();
            int count = 0;
            int temp_total = 0;
            if (rooms.Count > 0)
            {
                // The filter takes every room id of the center, scoped to the big exam.
                filter.ExamRoomIDs = new List<int>();
                filter.ExamID = bigExamId;
                rooms.ForEach(room => filter.ExamRoomIDs.Add(room.Id.Value));
                PackageDAL dal = new PackageDAL();
                var packages = dal.FindBy(filter.ConvertToQuery()) as List<Package>;

                packages.ForEach(package =>
                                     {
                                         if (!string.IsNullOrEmpty(package.ExamPackageName))
                                             count++;
                                         temp_total++;
                                     });
            }
            total = temp_total;
            return count;
        }
        #endregion

        public Enum_Result RetrieveExamCenterInfoByUserID(int examID, int userID, out SchoolviewExamcenter centerInfo)
        {
            // Reused in the room loop to read each room's package.
            PackageDAL packageDal = new PackageDAL();
            centerInfo=new SchoolviewExamcenter();

            //1.根据用户查询出此用户的信息：谁是监考员
            BigExamAdminDAL examAdminDal = new BigExamAdminDAL();
            Filter_BigAdmin examAdminFilter = new Filter_BigAdmin();
            examAdminFilter.ExamID = examID;
            examAdminFilter.UserID = userID;
            var admins = examAdminDal.FindBy(examAdminFilter.ConvertToQuery());

            List<int> rooms=new List<int>();
            int examCenterId;

            // A user with no admin record for the exam gets noRecord and an empty centerInfo.
            if (admins.Count == 0)
                return Enum_Result.noRecord;

            // The first admin record alone decides the center and the role.
            examCenterId=admins[0].ExamCenterID.Value;
            Enum_AdminType type=admins[0].AdminType.Value;
            // An usher sees every room of the center: the query is rerun with the user cleared and
            // the center set, and distinct room ids are collected, skipping records with no room;
            // other roles see only their own room.
            if (type == Enum_AdminType.usher)
            {
                centerInfo.isAdmin = true;
                examAdminFilter.UserID = null;
                examAdminFilter.ExamCenterID = admins[0].ExamCenterID;
                foreach (BigExamAdmin temp in examAdminDal.FindBy(examAdminFilter.ConvertToQuery()))
                {
                    if (temp.ExamRoomID.HasValue && !rooms.Exists(roomid => roomid == temp.ExamRoomID.Value))
                        rooms.Add(temp.ExamRoomID.Value);
                }
            }
            else
                rooms.Add(admins[0].ExamRoomID.Value);

            // The exam supplies its name, its start time for the password release rule, and its
            // state for the session labels.
            Exams exam = examDAL.FindBy(examID);
            centerInfo.examName = exam.ExamName;

            ExamCentersDAL examCenterDal = new ExamCentersDAL();
            ExamCenter examCenterObj = examCenterDal.FindBy(examCenterId);
            centerInfo.examCenterName = examCenterObj == null ? "" : examCenterObj.Name;
            centerInfo.examCenterCode = examCenterObj == null ? "" : examCenterObj.Code;
            centerInfo.roomsCount = rooms.Count;
            centerInfo.examId = examID;
            if (examCenterObj != null)
            {
                centerInfo.examCenterId = examCenterObj.Id.Value;
            }
            else
            {
                // -1 marks a center that could not be found.
                centerInfo.examCenterId = -1;
            }

            List<SchoolviewExamcenter.Rooms> roomsList = new List<SchoolviewExamcenter.Rooms>();

            ExamSessionDAL examSessionDal = new ExamSessionDAL();
            Filter_ExamSession f_examSession = new Filter_ExamSession();
            f_examSession.ExamId = examID;

            ExamRoomBLL examRoomBll=new ExamRoomBLL();
            
            // Totals are summed over all rooms and their sessions.
            int sessionCount = 0;
            int totalStuCount = 0;
            Filter_Package f_package = new Filter_Package();
            rooms.ForEach(roomID =>
            {
                // The session filter is shared and its room id is overwritten on each pass.
                f_examSession.ExamRoomID = roomID;
                string username;
                string psw;
                GetRoomAdminInfo(exam.Id.Value, roomID, out username, out psw);
                SchoolviewExamcenter.Rooms room = new SchoolviewExamcenter.Rooms();
                ExamRoom examRoom;
                examRoomBll.RetrieveExamRoomById(roomID, out examRoom);
                
                room.name = examRoom.RoomName;
                room.roomID = roomID;
                room.roomAdmin = username;
                room.roomPsw = psw;
                
                f_package.ExamID = examID;
                f_package.ExamRoomID = roomID;
                // Takes the first package for the exam and room, so each listed room needs a
                // package record.
                Package package = packageDal.FindBy(f_package.ConvertToQuery())[0];
                // The opening password is released once now plus three hours reaches the exam
                // start: for a 09:00 start it shows from 06:00, and before that a notice text is
                // shown instead.
                if (DateTime.Now.AddHours(3) >= exam.ExamStartTime.Value)
                    room.openPsw = package.ExamPassword;
                else
                    room.openPsw = "开考前三小时公布";
                room.packageName = package.ExamPackageName;
                room.packageSize = package.ExamPackageSize.GetValueOrDefault(0);
                room.sessions = new List<SchoolviewExamcenter.SessionInfo>();
                // Sessions are listed in start-time order.
                var sessions =
                    examSessionDal.FindBy(f_examSession.ConvertToQuery()).OrderBy(item => item.StartTime.Value).
                        ToList();
                sessionCount += sessions.Count;
                
                sessions.ForEach(session =>
                {
                    // username and psw are reused from the room admin lookup and are overwritten
                    // with the invigilator's account.
                    GetInviligatorInfo(session.Id.Value, out username, out psw);
                    // Invigilators see a masked password; ushers and other roles see the real one.
                    if (type == Enum_AdminType.invigilator)
                        psw = "********";
                    // Adds each session's student count to the overall total.
                    totalStuCount += session.StudentCount.Value;
                    SchoolviewExamcenter.SessionInfo item = new SchoolviewExamcenter.SessionInfo();
                    // Date and time are formatted separately for display.
                    item.date = session.StartTime.Value.ToString("yyyy.MM.dd");
                    item.start = session.StartTime.Value.ToString("HH:mm:ss");
                    item.end = session.EndTime.Value.ToString("HH:mm:ss");
                    item.sessionCode = session.Id.Value.ToString();
                    item.stuCount = session.StudentCount.Value;
                    item.inviligator = username;
                    item.invigilatorPassword = psw;
                    item.state = GetExamSessionStateString(exam,session);
                    room.sessions.Add(item);
                });
                roomsList.Add(room);
            });
            centerInfo.stuCount = totalStuCount;
            centerInfo.sessionCount = sessionCount;
            centerInfo.rooms = roomsList;

            return Enum_Result.success;
        }

        /// <summary>
        /// On the Center version the exam state's description is returned; otherwise a closed or
        /// closed_monitoring exam reads not opened, and the session times then choose not started,
        /// in exam, or ended.
        /// </summary>
        private string GetExamSessionStateString(Exams exam,ExamSession session)
        {
            string state;
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                state = exam.ExamState.ToDescription();
            }
            else if (exam.ExamState == Enum_ExamState.closed || exam.ExamState == Enum_ExamState.closed_monitoring)
            {
                state = "未开启";
            }
            else if (DateTime.Now < session.StartTime)
            {
                state = "未开始";
            }
            else if (DateTime.Now > session.StartTime && DateTime.Now < session.EndTime)
            {
                state = "考试中";
            }
            else
            {
                state = "已结束";
            }
            return state;
        }
    }
}
