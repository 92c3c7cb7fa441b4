/*
 * Serves exam-administration lists: examinee rosters for an exam or one exam centre, an Excel
 * export of that roster, per-school examinee listings, exam-centre summaries, and session and room
 * lists. The two roster methods share one pipeline. They load the rooms and sessions in scope and
 * keep only sessions whose data package has been imported. They build Hashtables from session id
 * to session, room and centre names, then query answer sheets for those sessions and join each
 * sheet with its examinee record. Paged methods turn a one-based page number into a one-based
 * start row and report the total match count apart from the page rows.
 */
namespace BELDARIO.Exam.BLL
{
    using DataAdapter;
    using BELDARIO.Exam.Common;
    using Model.Entity;
    using BELDARIO.Exam.Enum;
    using Model.Filter;
    using BELDARIO.Exam.SQLServerDAL;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Linq.Expressions;
    using BELDARIO.Exam.Model.Filter;

    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// Static data-access objects, created once and shared by every ExamBLL instance.
        /// </summary>
        private static ExamStudentDAL examStudentDAL = new ExamStudentDAL();
        private static ExamDAL examDAL = new ExamDAL();
        private string _status;
        /// <summary>
        /// 试卷存储路径
        /// </summary>
        public static string AnswerFilesDirectory
        {
            get
            {
                // Reads the value held as a static on ExamDAL; this class keeps no copy of its
                // own.
                return ExamDAL.AnswerFilesDirectory;
            }
            set
            {
                // Assigning here writes ExamDAL's static setting, so the new path is what every
                // later read through either class sees.
                ExamDAL.AnswerFilesDirectory = value;
            }
        }

        /// <summary>
        /// 生成密文包的目录
        /// </summary>
        public static string PackageDirectory
        {
            get
            {
                // Same pass-through to ExamDAL's static setting as AnswerFilesDirectory.
                return ExamDAL.PackageDirectory;
            }
            set
            {
                ExamDAL.PackageDirectory = value;
            }
        }

        /// <summary>
        /// Wraps RetrieveStudentExamInfoByExamCenterID with no keyword or state filters, so absent
        /// examinees are excluded. The callee takes examCenterID fourth, after rowsPerPage and
        /// pageNum, hence the reordered arguments.
        /// </summary>
        public Enum_Result RetrieveStudentInfoByExamCenterID(int examId, int examCenterID, int rowsPerPage, int pageNum, out DataList<ExRoomset> exRoomsets)
        {
            var result = RetrieveStudentExamInfoByExamCenterID(examId, rowsPerPage, pageNum, examCenterID);
            exRoomsets = new DataList<ExRoomset>();
            // Each StudentExamInfo row is cast to ExRoomset, and the total match count is carried
            // over; the result is Success whenever no exception is thrown.
            exRoomsets.data.rows = result.data.rows.ConvertAll(item=>(ExRoomset)item);
            exRoomsets.count = result.count;
            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取考试考生信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <param name="examCenterID"></param>
        /// <param name="keyWords">姓名，准考证，身份证</param>
        /// <param name="onlyAbsent"></param>
        /// <param name="onlyDelay"></param>
        /// <param name="autoHandin"></param>
        /// <param name="onlyCheat"></param>
        /// <returns></returns>
        public DataList<StudentExamInfo> RetrieveStudentExamInfoByExamCenterID(int examId, int rowsPerPage, int pageNum, int? examCenterID = null, string keyWords = "", bool onlyAbsent = false,bool onlyDelay=false,bool? autoHandin = null,bool onlyCheat=false)
        {
            // Builds one page of examinee rows, scoped to one exam centre when examCenterID has a
            // value, otherwise to the whole exam. The answer-sheet filters all apply together.
            // eroom is written by every session in the loop below and read right after each write.
            ExamRoom eroom;
            System.Collections.Hashtable examSessionName = new System.Collections.Hashtable(); //sessionId-sessionName          编号后标识第一场，第二场，，，
            System.Collections.Hashtable examRoomName = new System.Collections.Hashtable(); //sessionId-roomName           编号后标识所在考场的编号，编号不同，考场编号通常是相同的
            System.Collections.Hashtable examCenterName = new System.Collections.Hashtable();  //sessionId-examCenterName  编号后标识考点的编号
            System.Collections.Hashtable examRoomId_ExamCenterId = new System.Collections.Hashtable();  //examRoomId-examCenterId
            var examRoomBll = new ExamRoomBLL();
            var examSessionBll = new ExamSessionBLL(CurrentUserId);
            var examCenterBll = new ExamCenterBLL();
            var packageBll = new PackageBLL();
            DataList<StudentExamInfo> dataList = new DataList<StudentExamInfo>();
            List<int> roomIDs = new List<int>();
            Filter_ClassRoom cFilter = new Filter_ClassRoom();
            var classRoomList = new DataList<ExamRoom>();
            // Rooms and sessions below must use the same scope choice, because the room-to-centre
            // map built from these rooms is what resolves each session's centre name.
            if (examCenterID != null)
            {
                classRoomList.data.rows = examRoomBll.RetrieveExamRoomsByExamCenterId(examCenterID.Value).ToList();
            }
            else
            {
                classRoomList.data.rows = examRoomBll.RetrieveExamRoomsByExamId(examId).ToList();
            }

            // Hashtable.Add throws ArgumentException on a repeated key, so each room must appear
            // once here; Id and ExamCenterId are read with .Value and must be set.
            classRoomList.data.rows.ForEach(classRoom => { roomIDs.Add(classRoom.Id.Value); examRoomId_ExamCenterId.Add(classRoom.Id.Value, classRoom.ExamCenterId.Value); });

            List<ExamSession> examSessionList;
            if (examCenterID != null)
            {
                examSessionList = examSessionBll.RetrieveExamSessionsByExamCenterId(examCenterID.Value).ToList();
            }
            else
            {
                examSessionList = examSessionBll.RetrieveExamSessionsByExamId(examId).ToList();
            }
            if (examSessionList.Count > 0)
            {
                Model.Entity.ExamStudent examStudent;
                List<int> examSessionIds = new List<int>();
                // For each session: record its name, look up its room and that room's package for
                // this exam. Only when the package state is PackageImported does it register the
                // room name, the centre name and the session id. Sessions without an imported
                // package never reach examSessionIds, so their answer sheets are not listed.
                examSessionList.ForEach(examSession =>
                                            {
                                                examSessionName.Add(examSession.Id.Value, examSession.Name);

                                                examRoomBll.RetrieveExamRoomById(examSession.ExamRoomId.Value, out eroom);
                                                var package = packageBll.RetrievePackageByExamIdAndExamRoomID(examId, eroom.Id);

                                                if (package.ImportState == Enum_DataPackageState.PackageImported)
                                                {
                                                    examRoomName.Add(examSession.Id.Value, eroom.RoomName);//导入成功的场次的考点和考场放入hash表中


                                                    examSessionIds.Add(examSession.Id.Value);

                                                    // The Hashtable indexer returns null for a missing
                                                    // key, so this check guards the Add against a
                                                    // session id already registered.
                                                    if (examCenterName[examSession.Id.Value] == null)
                                                    {
                                                        // The centre id is read from the map built from the
                                                        // room list, keyed by the session's room id, and the
                                                        // centre's Name is fetched for it.
                                                        examCenterName.Add(examSession.Id.Value, examCenterBll.RetrieveExamCenterByID(Convert.ToInt32(examRoomId_ExamCenterId[examSession.ExamRoomId.Value])).Name);
                                                    }
                                                }
                                            });
                #region 获取考试人员
                AnswerSheetDAL answerSheetDal = new AnswerSheetDAL();
                Filter_AnswerSheet filter_answerSheet = new Filter_AnswerSheet();
                int studentCount = 0;
                filter_answerSheet.ExamSessionIDs = examSessionIds;
                // onlyDelay keeps only sheets whose delay is above zero.
                if (onlyDelay)
                {
                    filter_answerSheet.TimeDelayGreaterThan = 0;
                }

                // Absence is always filtered one way or the other: with onlyAbsent false, absent
                // examinees are excluded rather than included alongside the rest.
                if (onlyAbsent)
                {
                    filter_answerSheet.ExamState = Enum_ExamState.Absence;
                }
                else
                {
                    filter_answerSheet.NotExamState = Enum_ExamState.Absence;
                }

                if (onlyCheat)
                {
                    filter_answerSheet.StudentState = Enum_StudentState.Cheat;
                }

                if (!string.IsNullOrEmpty(keyWords))
                {
                    filter_answerSheet.StudentNameLike = keyWords;
                }


                // autoHandin maps to the inverse flag: true asks for sheets not submitted
                // manually, false for manual submissions, and null applies no submission filter.
                if (autoHandin != null)
                {
                    if (autoHandin == true)
                    {
                        filter_answerSheet.IsManulSubmit = false;
                    }
                    else
                    {
                        filter_answerSheet.IsManulSubmit = true;
                    }
                }
                // The data layer takes a one-based start row: rowsPerPage 20 and pageNum 3 give
                // 20*2+1 = 41, so rows 41 to 60. studentCount receives the total number of
                // matching sheets across all pages.
                var answerSheetList = answerSheetDal.FindBy(filter_answerSheet.ConvertToQuery(), rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref studentCount).ToList();
          

                List<StudentExamInfo> studentInfo = new List<StudentExamInfo>();
                List<int> studentIDs = new List<int>();
                var studentUserBll = new StudentUserBLL(0);
                var examStudentBll = new ExamStudentBLL();
                // One examinee lookup per sheet, using the sheet's own exam and user ids. The name
                // Hashtables are read with .ToString(), which depends on each sheet's session id
                // having been registered above; filtering on examSessionIds keeps it so.
                answerSheetList.ForEach(answerSheet =>
                                            {
                                                examStudent = examStudentBll.RetrieveStudentByExamIdAndUserId(answerSheet.ExamID.Value,answerSheet.UserID.Value);

                                                studentIDs.Add(answerSheet.UserID.Value);

                                                // Remarks joins a delay note with the state
                                                // description: TimeDelay 15 and StudentState null
                                                // give "延时15分钟", and no delay gives only the state
                                                // description or an empty string. centerState
                                                // prefers CenterStudentState, then StudentState,
                                                // then Normal.
                                                studentInfo.Add(new StudentExamInfo()
                                                    {
                                                        id = answerSheet.UserID.Value,
                                                        point = examCenterName[answerSheet.ExamSessionID.Value].ToString(),
                                                        room = examRoomName[answerSheet.ExamSessionID.Value].ToString(),
                                                        round = examSessionName[answerSheet.ExamSessionID.Value].ToString(),
                                                        school = examStudent.SchoolName,
                                                        pn = examStudent.StudentNum,
                                                        name = examStudent.RealName,
                                                        kaohao = examStudent.TestCardNum,
                                                        Remarks = (answerSheet.TimeDelay.GetValueOrDefault(0) > 0 ? "延时" + answerSheet.TimeDelay.Value + "分钟" : "") + (answerSheet.StudentState == null ? "" : EnumDescription.ToDescription(answerSheet.StudentState.Value)),
                                                        centerState=EnumDescription.ToDescription(answerSheet.CenterStudentState??answerSheet.StudentState??Enum_StudentState.Normal),
                                                        answerSheetId = answerSheet.Id.Value
                                                    });
                                            });
                dataList.data.rows = studentInfo;
                // count is the total from the paged query, so it can exceed the number of rows on
                // this page.
                dataList.count = studentCount;
                #endregion



            }
            else
            {
                // With no sessions in scope the count is 0 and the rows stay as the new DataList
                // created them.
                dataList.count = 0;
            }


            return dataList;
        }

        /// <summary>
        /// Uses the same scope, session registration and answer-sheet filters as the paged roster,
        /// but fetches every matching sheet. It writes them to an Excel file in directory and
        /// returns the file name. When the scope has no sessions, nothing is written and the empty
        /// string is returned.
        /// </summary>
        public string ExportStudentExamInfoByExamCenterID(int examId,string directory, int? examCenterID = null, string keyWords = "", bool onlyAbsent = false, bool onlyDelay = false, bool? autoHandin = null,bool onlyCheat=false)
        {
            ExamRoom eroom;
            string fileName = string.Empty;
            System.Collections.Hashtable examSessionName = new System.Collections.Hashtable(); //sessionId-sessionName          编号后标识第一场，第二场，，，
            System.Collections.Hashtable examRoomName = new System.Collections.Hashtable(); //sessionId-roomName           编号后标识所在考场的编号，编号不同，考场编号通常是相同的
            System.Collections.Hashtable examCenterName = new System.Collections.Hashtable();  //sessionId-examCenterName  编号后标识考点的编号
            System.Collections.Hashtable examRoomId_ExamCenterId = new System.Collections.Hashtable();  //examRoomId-examCenterId
            var examRoomBll = new ExamRoomBLL();
            var examSessionBll = new ExamSessionBLL(CurrentUserId);
            var examCenterBll = new ExamCenterBLL();
            var packageBll = new PackageBLL();
            var dataList = new DataList<StudentExamInfo>();
            List<int> roomIDs = new List<int>();
            Filter_ClassRoom cFilter = new Filter_ClassRoom();
            var classRoomList = new DataList<ExamRoom>();
            if (examCenterID != null)
            {
                classRoomList.data.rows = examRoomBll.RetrieveExamRoomsByExamCenterId(examCenterID.Value).ToList();
            }
            else
            {
                classRoomList.data.rows = examRoomBll.RetrieveExamRoomsByExamId(examId).ToList();
            }

            classRoomList.data.rows.ForEach(classRoom => { roomIDs.Add(classRoom.Id.Value); examRoomId_ExamCenterId.Add(classRoom.Id.Value, classRoom.ExamCenterId.Value); });

            List<ExamSession> examSessionList;
            if (examCenterID != null)
            {
                examSessionList = examSessionBll.RetrieveExamSessionsByExamCenterId(examCenterID.Value).ToList();
            }
            else
            {
                examSessionList = examSessionBll.RetrieveExamSessionsByExamId(examId).ToList();
            }

            if (examSessionList.Count > 0)
            {

                List<int> examSessionIds = new List<int>();
                // Same rule as the roster: only sessions with an imported package contribute names
                // and ids to the lookup tables and the query.
                examSessionList.ForEach(examSession =>
                {
                    examSessionName.Add(examSession.Id.Value, examSession.Name);

                    examRoomBll.RetrieveExamRoomById(examSession.ExamRoomId.Value, out eroom);
                    var package = packageBll.RetrievePackageByExamIdAndExamRoomID(examId, eroom.Id);

                    if (package.ImportState == Enum_DataPackageState.PackageImported)
                    {
                        examRoomName.Add(examSession.Id.Value, eroom.RoomName);//导入成功的场次的考点和考场放入hash表中


                        examSessionIds.Add(examSession.Id.Value);

                        if (examCenterName[examSession.Id.Value] == null)
                        {
                            examCenterName.Add(examSession.Id.Value, examCenterBll.RetrieveExamCenterByID(Convert.ToInt32(examRoomId_ExamCenterId[examSession.ExamRoomId.Value])).Name);
                        }
                    }
                });
                #region 获取考试人员
                AnswerSheetDAL answerSheetDal = new AnswerSheetDAL();
                Filter_AnswerSheet filter_answerSheet = new Filter_AnswerSheet();
                filter_answerSheet.ExamSessionIDs = examSessionIds;
                if (onlyAbsent)
                {
                    filter_answerSheet.ExamState = Enum_ExamState.Absence;
                }
                else
                {
                    filter_answerSheet.NotExamState = Enum_ExamState.Absence;
                }
                if (onlyDelay)
                {
                    filter_answerSheet.TimeDelayGreaterThan = 0;
                }
                if (!string.IsNullOrEmpty(keyWords))
                {
                    filter_answerSheet.StudentNameLike = keyWords;
                }

                if (autoHandin != null)
                {
                    if (autoHandin == true)
                    {
                        filter_answerSheet.IsManulSubmit = false;
                    }
                    else
                    {
                        filter_answerSheet.IsManulSubmit = true;
                    }
                }

                if (onlyCheat)
                {
                    filter_answerSheet.StudentState = Enum_StudentState.Cheat;
                }
                // FindBy without paging arguments returns all matches in one list.
                var answerSheetList = answerSheetDal.FindBy(filter_answerSheet.ConvertToQuery()).ToList();
                List<StudentExamInfo> studentInfo = new List<StudentExamInfo>();
                List<int> studentIDs = new List<int>();
                var studentUserBll = new StudentUserBLL(0);
                ExamStudentBLL examStudentBLL = new ExamStudentBLL();
                // The column captions become the sheet headers; the 身份证号 column is filled from
                // StudentNum.
                DataTable dt = new DataTable();
                dt.Columns.Add("准考证号",typeof(string));
                dt.Columns.Add("姓名",typeof(string));
                dt.Columns.Add("身份证号",typeof(string));
                dt.Columns.Add("考点",typeof(string));
                dt.Columns.Add("考场",typeof(string));
                dt.Columns.Add("场次",typeof(string));
                dt.Columns.Add("备注",typeof(string));
                answerSheetList.ForEach(answerSheet =>
                {
                    // Here the examinee is looked up by the method's examId through Retrieve, not
                    // by the sheet's ExamID as in the paged roster.
                    Model.Entity.ExamStudent stu = examStudentBLL.Retrieve(examId,answerSheet.UserID.Value);
                    DataRow dr = dt.NewRow();
                    dr["准考证号"] = stu.TestCardNum;
                    dr["姓名"] = stu.RealName;
                    dr["身份证号"] = stu.StudentNum;
                    dr["考点"] = examCenterName[answerSheet.ExamSessionID.Value].ToString();
                    dr["考场"] = examRoomName[answerSheet.ExamSessionID.Value].ToString();
                    dr["场次"] = examSessionName[answerSheet.ExamSessionID.Value].ToString();
                    // Remarks use the same delay-plus-state text as the paged roster; the export
                    // has no centre-state column.
                    dr["备注"] = (answerSheet.TimeDelay.GetValueOrDefault(0) > 0 ? "延时" + answerSheet.TimeDelay.Value + "分钟" : "") + (answerSheet.StudentState == null ? "" : EnumDescription.ToDescription(answerSheet.StudentState.Value));
                    dt.Rows.Add(dr);
                });
                // The file name starts with the exam's name and gains suffixes in a fixed order:
                // absent, cheat, delay. An exam named X with onlyAbsent and onlyDelay set gives
                // X_缺考_延时.xls. Keyword and hand-in filters add no suffix.
                fileName = Retrieve(examId).ExamName;
                if (onlyAbsent)
                {
                    fileName = fileName + "_缺考";
                }
                if (onlyCheat)
                {
                    fileName += "_作弊";
                }
                if (onlyDelay)
                {
                    fileName += "_延时";
                }
                fileName = fileName + ".xls";
                // directory is used as given and joined to the file name with a backslash.
                string path = directory + "\\"+fileName; 
                WriteExcel.ExportToExcel(dt, path, "sheet1");
                #endregion



            }
          


            return fileName;
        }


        /// <summary>
        /// 获取考试考生报考信息(证书)
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        public Enum_Result RetrieveStudentInfoByBigExamIDAndSchoolID(int examId, int schoolId,int rowsPerPage, int pageNum, out DataList<ExRoomset> exRoomsets)
        {
                // Pages the examinees of one school in one exam. The start row is computed as in
                // the roster: rowsPerPage 10 and pageNum 2 give row 11. total receives the overall
                // match count.
                ExamStudentBLL studentBll = new ExamStudentBLL();
                int total;
                List<Model.Entity.ExamStudent> students = studentBll.RetrieveStudentsByExamIDAndSchoolID(examId, schoolId, rowsPerPage * (pageNum - 1) + 1, rowsPerPage,out total);
                exRoomsets = new DataList<ExRoomset>();

                ExamCenterBLL examCenterBll = new ExamCenterBLL();
                ExamRoomBLL examRoomBll = new ExamRoomBLL();
                ExamSessionBLL examSessionBll = new ExamSessionBLL();
                SchoolBLL schoolBll = new SchoolBLL();
                var examCenterNameCollection = new System.Collections.Hashtable();
                var examRoomNameCollection = new System.Collections.Hashtable();
                var schoolNameCollection = new System.Collections.Hashtable();
                var examSessionNameCollection = new System.Collections.Hashtable();
                StudentUserBLL studentUserBll = new StudentUserBLL(CurrentUserId);

                // The four name tables are filled once per id from the examinees' centre, room,
                // session and school.
                foreach (var student in students)
                {
                    // Each of the four ids must have a value, since .Value is read for the name
                    // lookup on first sight of the id.
                    if (!examCenterNameCollection.ContainsKey(student.ExamCenterId))
                        examCenterNameCollection.Add(student.ExamCenterId, examCenterBll.RetrieveExamCenterByID(student.ExamCenterId.Value).Name);
                    if (!examRoomNameCollection.ContainsKey(student.ExamRoomID))
                        examRoomNameCollection.Add(student.ExamRoomID, examRoomBll.RetrieveExamRoomById(student.ExamRoomID.Value).RoomName);
                    if (!examSessionNameCollection.ContainsKey(student.ExamSessionID))
                        examSessionNameCollection.Add(student.ExamSessionID, examSessionBll.RetrieveExamSession(student.ExamSessionID.Value).Name);
                    if (!schoolNameCollection.ContainsKey(student.SchoolID))
                        schoolNameCollection.Add(student.SchoolID, schoolBll.Retrieve(student.SchoolID.Value).Name);
                }
                // Names are read with as string, so a missing entry would yield null; every key
                // was added in the loop above, so each lookup finds its name.
                exRoomsets.data.rows = students.ConvertAll(new Converter<Model.Entity.ExamStudent, ExRoomset>(student=>{

                    return new ExRoomset(){
                        id = student.UserID.Value,
                        point = examCenterNameCollection[student.ExamCenterId] as string,
                        room = examRoomNameCollection[student.ExamRoomID] as string,
                        round = examSessionNameCollection[student.ExamSessionID] as string,
                        school = schoolNameCollection[student.SchoolID] as string,
                        name = student.RealName,
                        kaohao = student.TestCardNum,
                        pn = student.StudentNum
                    };
                }));
                exRoomsets.count = total;

            // Success is returned whenever no exception is thrown.
            return Enum_Result.Success;
        }

        /// <summary>
        /// Lists exam centres for bigExamId, narrowed by areaCode and recursive through
        /// GetExamCenters, as one ExSchool row per school that hosts a centre. All matching rows
        /// come back in one list. Failure is returned with an empty list when no centre is found.
        /// </summary>
        public Enum_Result RetrieveExamCenters(int bigExamId, int rowsPerPage, int pageNumber, out DataList<ExSchool> examShcools, string areaCode = null, bool recursive = true)
        {
            var result = Enum_Result.Success;
            var examCenterFilter = new Filter_ExamCenter();
            examCenterFilter.ExamId = bigExamId;
           
            var examCenterDal = new ExamCentersDAL();
            examShcools = new DataList<ExSchool>();
            int total = 0;
            var examCenters = GetExamCenters(bigExamId, areaCode,null,recursive);
            Filter_School f_school=new Filter_School();
            if (examCenters.Count > 0)
            {
                
                SchoolBLL schoolBll = new SchoolBLL();
                f_school.Ids=new List<int>();
                System.Collections.Hashtable examCenterIDs=new System.Collections.Hashtable();
                examCenters.ForEach(center =>{
                    // Maps school id to centre id, and the same ids filter the school query.
                    // Hashtable.Add throws if two centres name the same school.
                    examCenterIDs.Add(center.ExamCenterSchoolID, center.ID);
                    f_school.Ids.Add(center.ExamCenterSchoolID);                
                });
                DataList<School> schools;
                // Asking for Int32.MaxValue rows on page 1 fetches every listed school in a single
                // page.
                schoolBll.Retrieve(f_school,Int32.MaxValue,1,out schools);
                List<ExSchool> exSchoolList = new List<ExSchool>();
                ClassRoomBLL classRoomBll = new ClassRoomBLL();
                ComGroupBLL comgroupBll = new ComGroupBLL();
                // Rows follow the order the school query returns, not the centre order. total
                // counts the schools found, so a centre whose school is not returned gets no row.
                schools.data.rows.ForEach(school =>{
                    var e_Center = examCenters.Find(temp => temp.ExamCenterSchoolID == school.Id );
                    ExSchool exSchool = new ExSchool();
                    exSchool.schoolId = school.Id.Value;
                    exSchool.id = Convert.ToInt32(examCenterIDs[school.Id.Value]);
                    exSchool.schoolName = school.Name;
                    exSchool.name = e_Center.Name;
                    // rooms counts the school's classrooms. studentsAttachCount comes from
                    // GetSchoolAttachToExamCenter through its out parameter. binder holds one
                    // entry per attached item, with its group name and student count, and
                    // compayAttachCount is the number of such entries.
                    exSchool.rooms = classRoomBll.RetrieveRoomsBySchoolID(school.Id.Value).Count;
                    exSchool.code = e_Center.Code;
                    int studentAttachCount;
                    var classList = GetSchoolAttachToExamCenter((int)examCenterIDs[school.Id.Value],out studentAttachCount);
                    exSchool.studentsAttachCount = studentAttachCount;
                    exSchool.binder = classList.Select(item => new { com = comgroupBll.Retrieve(item.SchoolID).Name, studentcount = item.StudentsCount }).ToList<object>();
                    exSchool.compayAttachCount = classList.Count;

                    exSchoolList.Add(exSchool);
                    ++total;
                });
                examShcools.data.rows = exSchoolList;
                examShcools.count = total;
            }else{
                result = Enum_Result.Failure;
            }

            return result;
        }
        /// <summary>
        /// 获取考试场次
        /// </summary>
        /// <param name="bigExamId"></param>
        /// <param name="examSessions"></param>
        /// <returns></returns>
        public Enum_Result RetrieveExamSessionsByExamID(int bigExamId, out DataList<ExamSession> examSessions)
        {
            // Returns every session of the exam, unpaged; count is the number of rows returned.
            examSessions = new DataList<ExamSession>();
            var examCenterFilter = new Filter_ExamSession();
            examCenterFilter.ExamId = bigExamId;
            var examSessionsDal = new ExamSessionDAL();
            examSessions.data.rows = examSessionsDal.FindBy(examCenterFilter.ConvertToQuery()).ToList() as List<ExamSession>;
            examSessions.count = examSessions.data.rows.Count;
            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取考试场次
        /// </summary>
        /// <param name="bigExamId"></param>
        /// <param name="rowsPerpage"></param>
        /// <param name="pageNumber"></param>
        /// <param name="examSessions"></param>
        /// <returns></returns>
        public Enum_Result RetrieveExamSessionsByExamID(int bigExamId, int rowsPerpage, int pageNumber, out DataList<ExamSession> examSessions)
        {
            examSessions = new DataList<ExamSession>();
            var examCenterFilter = new Filter_ExamSession();
            examCenterFilter.ExamId = bigExamId;
            var examSessionsDal = new ExamSessionDAL();
            int count=0;
            // Paged overload with a one-based start row: rowsPerpage 15 and pageNumber 1 give row
            // 1. count is the total across all pages, reported by the data layer.
            examSessions.data.rows = examSessionsDal.FindBy(examCenterFilter.ConvertToQuery(), rowsPerpage * (pageNumber-1)+1, rowsPerpage,ref count).ToList() as List<ExamSession>;
            examSessions.count = count;
            return Enum_Result.Success;
        }

        public Enum_Result RetrieveExamRoomsByExamCenterID(int examCenterID, out DataList<ExamRoom> examRooms)
        {
            var result = Enum_Result.Success;
            examRooms = new DataList<ExamRoom>();
            // Only the Center build serves room lists; other builds get ModuleUnsupport and an
            // empty list. In the Center build the inner call fills examRooms through its out
            // parameter, and the result stays Success.
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                ExamRoomBLL.GetInstance.RetrieveExamRoomsByExamCenterId(examCenterID, out examRooms);
            }
            else
            {
                result = Enum_Result.ModuleUnsupport;
            }
            return result;
        }

    }

   
}
