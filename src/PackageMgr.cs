/*
 * Moves exam data between sites as compressed package files, with a Package row per exam room
 * recording each package's generate, import and transfer state. Export starts a coordinating
 * thread that launches one worker per room, up to a cap. Each worker gathers the exam, its
 * sessions, answer sheets, problems, problem types, students, teachers and admins into an
 * ExamPackage, then serializes it, compresses it with 7-Zip, hashes it with MD5 and writes it
 * under directory/examId. Import checks the hash, switches the database, clears it and inserts
 * each part in a fixed order, and it restores the earlier settings and database if anything fails.
 * During an exam, results go out as a folder of .basic and .detail files that is compressed, and
 * they come back by extracting that folder and saving the brief records over the existing rows.
 * Thread-static ID lists and a static problem cache carry state between the gathering helpers, so
 * their call order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.BizModel;
using System.IO;
using DataAdapter;
using System.Threading;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.BLL.Security;
using System.Collections;
using Framework.Model;
using SevenZip;

namespace BELDARIO.Exam.BLL
{
    public class PackageMgr
    {
        /// <summary>
        /// Argument for one per-room export thread: the struct is boxed when passed to Thread.Start
        /// and unboxed by the cast in ExportExamPackage(object).
        /// </summary>
        private struct ExamIdAndRoomID
        {
            public int Examid;
            public int ExamRoomId;
        }

        /// <summary>
        /// Argument for the coordinating export thread; it carries the exam id and the full list of
        /// rooms to be packaged.
        /// </summary>
        private struct ExamIdAndRoomIDs
        {
            public int Examid;
            public List<int> Roomids;
        }

        /// <summary>
        /// Argument for the result-import thread; RoomID is copied into the package filter as
        /// given, null included, so a null room does not itself limit the match to one room.
        /// </summary>
        private struct Parameters
        {
            public int ExamId { get; set; }

            public int? RoomID { get; set; }
        }

        /// <summary>
        /// Progress record for a result-package export, kept per exam in packageGenerateInfos;
        /// SetProgress writes Percentage and GetGenerateProgress reads it.
        /// </summary>
        private class PackageGenerateInfo
        {
            public double Percentage { get; set; }
        }

        /// <summary>
        /// These DAL and BLL objects are created once per PackageMgr and are used by every thread
        /// that this instance starts.
        /// </summary>
        private PackageDAL packageDal = new PackageDAL();
        private ExamBLL examBll = new ExamBLL();
        private ExamSessionDAL examSessionDal = new ExamSessionDAL();
        private AnswerSheetDAL answerSheetDal = new AnswerSheetDAL();
        private AnswerSheetDetailDAL answerSheetDetailDal = new AnswerSheetDetailDAL();
        private ProblemBLL problemBll = new ProblemBLL();
        private ProblemTypeBLL problemTypeBll = new ProblemTypeBLL();
        private UserBLL teacherUserBll = new UserBLL();
        private InvigilationDAL invigilationDal = new InvigilationDAL();
        private ProblemAttachDAL problemAttachDal = new ProblemAttachDAL();
        private ProblemContentDAL problemContentDal = new ProblemContentDAL();
        private ExamDAL examDal = new ExamDAL();
        /// <summary>
        /// Reusable entities: AddAttach and AddContent reset Id to null and overwrite their fields
        /// before each Add, so one object serves every imported problem.
        /// </summary>
        private ProblemAttach attach = new ProblemAttach();
        private ProblemContent problemContent = new ProblemContent();
        /// <summary>
        /// Root folder for package files; exam packages and result packages are both stored under
        /// directory/examId/.
        /// </summary>
        private string directory;
        private string backupDirectory;

        /// <summary>
        /// These extensions separate the single basic result file from the many detail files inside
        /// a result folder; GetExamBasicPackage and ImportAnswerSheetDetailInfo look files up by
        /// them.
        /// </summary>
        private const string basicPackageFileExtend = ".basic";
        private const string detailPackageFileExtend = ".detail";

        /// <summary>
        /// Progress of the latest result-folder compression. It is static so that the static
        /// GetGenerateProgress can read it. ExportExam sets it before compressing and sets it back
        /// to null after a successful update.
        /// </summary>
        private static Compressor.Progress progress;
        // Each room's package is gathered on its own thread, so these lists belong to the thread.
        [ThreadStatic] private static List<int> problemIDs;
        /// <summary>
        /// Filled by GetAnswerSheetInfos_Info with one entry per answer sheet, duplicates included.
        /// </summary>
        [ThreadStatic] private static List<int> studentsIDs;
        [ThreadStatic] private static List<int> teachersIDs;
        [ThreadStatic] private static List<int> examSessionIDs;
        /// <summary>
        /// Set by GetExamPackage and read by GetExamStudentsInfo and GetTeachersInfo, so those
        /// helpers give the right exam only on the thread that called GetExamPackage.
        /// </summary>
        [ThreadStatic] private static int examID;
        /// <summary>
        /// Problem cache keyed by problem id and shared by all room threads of one batch, so a
        /// problem used in several rooms is loaded from the database once. ExportExamPackageHandle
        /// creates or clears it at the start and drops it in its finally block.
        /// </summary>
        private static Hashtable ProblemCache = null;
        /// <summary>
        /// Generation progress per exam id for result exports; ExportExam adds an entry before it
        /// writes files and removes it in its finally block.
        /// </summary>
        private static Dictionary<int, PackageGenerateInfo> packageGenerateInfos = new Dictionary<int, PackageGenerateInfo>();

        //导出和导入考务包，用于数据传输
        public PackageMgr(string directory,string backupDirectory="")
        {
            // Nothing is created or checked here; a missing directory is created later when files
            // are written.
            this.directory = directory;
            this.backupDirectory = backupDirectory;
        }

        /// <summary>
        /// isGenerate chooses which state column changes: true sets GenerateState and false sets
        /// ImportState. Only the id and that one state are assigned before Save.
        /// </summary>
        public void SetState(int packageID, Enum_DataPackageState state, bool isGenerate)
        {
            Package package = new Package(packageID);
            if (isGenerate)
            {
                package.GenerateState = state;
            }
            else
            {
                package.ImportState = state;
            }
            packageDal.Save(package);
        }

        /// <summary>
        /// Bulk form: instead of a single id, the state is saved through a filter query that
        /// matches every package whose room is in examRoomIds.
        /// </summary>
        public void SetState(List<int> examRoomIds, Enum_DataPackageState state, bool isGenerate)
        {
            Package package = new Model.Entity.Package();
            Filter_Package filter = new Filter_Package();
            filter.ExamRoomIDs = examRoomIds;
            if (isGenerate)
            {
                package.GenerateState = state;
            }
            else
            {
                package.ImportState = state;
            }
            packageDal.Save(package, filter.ConvertToQuery());

        }

        /// <summary>
        /// 制作考试的数据包,该方法应该在考点端调用
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="roomIds"></param>
        public void ExportExamPackage(int examId, List<int> roomIds,int maxExportTheadNumber)
        {
            // The flag is static, so only one batch export can run at a time in the process. It is
            // set only after CheckCanExportExamPackage passes, so a rejected exam leaves it clear.
            if (exportting)
            {
                throw new RepeatedCallException("正在生成数据包，不能重复生成");
            }
            CheckCanExportExamPackage(examId);
            exportting = true;
            // Cap on the number of room threads that run at once; ExportExamPackageHandle compares
            // the live count against it.
            maxExportThead = maxExportTheadNumber;


            ExamIdAndRoomIDs p = new ExamIdAndRoomIDs() { Examid = examId, Roomids = roomIds };
            // The caller gets control back at once; results show up only through the Package
            // states the threads write.
            Thread thread = new Thread(new ParameterizedThreadStart(ExportExamPackageHandle));
            thread.Start(p);            
        }

        private void CheckCanExportExamPackage(int examId)
        {
            Exams exam;
            examBll.RetrieveExamById(examId, out exam);
            // A null exam state is rejected the same way as any state other than Published.
            if (exam.ExamState == null || exam.ExamState.Value != Enum_ExamState.Published)
            {
                throw new ApplicationException("考试必须先发布才能生成考务数据包");
            }
        }

        /// <summary>
        /// Result import uses the same rule: the exam has to be in the Published state.
        /// </summary>
        private void CheckCanImportResultPackage(int examId)
        {
            Exams exam;
            examBll.RetrieveExamById(examId, out exam);
            if (exam.ExamState == null || exam.ExamState.Value != Enum_ExamState.Published)
            {
                throw new ApplicationException("考试必须处于已发布状态才能生成考务数据包");
            }
        }
        /// <summary>
        /// Running room threads: the coordinator increments it before each start and every room
        /// thread decrements it in its finally block, so zero means every started thread has ended.
        /// </summary>
        private int exportingTheadsCount;
        private static bool exportting = false;
        private int maxExportThead;

        /// <summary>
        /// 批量生成考试包的状态是
        /// </summary>
        /// <param name="examIds"></param>
        private void ExportExamPackageHandle(object examIdAndExamRoomIDs)
        {
            // Reset before the loop, since one PackageMgr instance can run several batches one
            // after another.
            exportingTheadsCount = 0;
            ExamIdAndRoomIDs p = (ExamIdAndRoomIDs)examIdAndExamRoomIDs;
            int examId = p.Examid;
            List<int> roomIds = p.Roomids;
            int index = 0;
            // One cache per batch: it is created on first use, and any entries left over from an
            // earlier call are discarded.
            if (ProblemCache == null)
            {
                ProblemCache = new Hashtable();
            }
            else
            {
                ProblemCache.Clear();
            }
            try
            {
                // Every room is marked Generating before any worker starts, so rooms that are
                // still waiting for a thread show as in progress.
                SetState(roomIds, Enum_DataPackageState.Generating, true);

                // With an empty directory no worker is started, and every room keeps the
                // Generating state that was just saved.
                if (!string.IsNullOrEmpty(directory))
                {
                    ParameterizedThreadStart tStart = new ParameterizedThreadStart(ExportExamPackage);
                    // Runs until every room has been started and every started thread has
                    // finished. For example, with 5 rooms and a cap of 2, two threads start, and
                    // later rooms start only as running ones finish and the count falls below 2.
                    while (index < roomIds.Count || exportingTheadsCount != 0)
                    {
                        if (exportingTheadsCount < maxExportThead && index < roomIds.Count)
                        {
                            Interlocked.Increment(ref exportingTheadsCount);
                            Thread thread = new Thread(tStart);
                            thread.Start(new ExamIdAndRoomID { ExamRoomId = roomIds[index++], Examid = examId});
                        }
                        else
                        {
                            // Polls every five seconds, so a free slot or the end of the batch is
                            // seen up to five seconds late.
                            Thread.Sleep(5000);
                            continue;
                        }                        
                    }
                }
            }
            catch
            {
                // index has already moved past the last room that was started, so stepping back
                // one marks that room and every room not yet started as Error. For example, rooms
                // [10,20,30] failing with index 2 give GetSubList(1,2), which is rooms 20 and 30
                // (the end index is inclusive).
                index = index > 0 ? index - 1 : 0;
                roomIds = ExtendMethod.GetSubList(roomIds, index, roomIds.Count - 1);
                SetState(roomIds, Enum_DataPackageState.Error, true);
            }
            finally
            {
                // Runs after the loop has drained, so the cache that all the workers shared is
                // released only once no worker uses it.
                exportting = false;
                ProblemCache.Clear();
                ProblemCache = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// 批量生成考试数据包所依赖的方法
        /// </summary>
        /// <param name="examIdAndExamRoomIds"></param>
        private void ExportExamPackage(object examIdAndexamRoomId)
        {
            // Every thread entry point in this class calls this first, before any database work on
            // the new thread.
            SystemBiz.GetThreadPermission();
            ExamIdAndRoomID p = (ExamIdAndRoomID)examIdAndexamRoomId;
            int examId = p.Examid;
            int roomId = p.ExamRoomId;


            // The room's existing Package row supplies the id that the states and results below
            // are written to.
            Package package = GetPackageByExamIDAndRoomID(examId, roomId);
            int packageID = package.Id.Value;
            ExamPackage examPackage = null;
            try
            {
                // State steps for a room: GeneratingUnEncrypt, then CompressingCache (set in
                // GenerateExamPackageFileToDisk), then GeneratedUnBackup on success, or Error.
                SetState(packageID, Enum_DataPackageState.GeneratingUnEncrypt, true);
                string path = directory + @"/" + examId;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                byte[] ivArray;
                string password, privateKey, publicKey;
                // Besides the package, this returns the exam's plaintext password, the IV and a
                // fresh RSA key pair, and all of them are saved on the Package row below.
                examPackage = GetExamPackage(examId, roomId, out ivArray, out password, out privateKey, out publicKey);



                //2、保存文件
                string hashCode;

                // The return value is the size of the compressed file in bytes, and hashCode is
                // the MD5 of those same compressed bytes.
                int size = GenerateExamPackageFileToDisk(packageID, path + @"/" + examPackage.PackageName + ".beldario", examPackage, out hashCode);

                //3、更新数据库，把相关信息存入其中
                Package packageToUpdate = new Package(package.Id.Value);
                // The plaintext exam password is stored as DESKey. The private RSA key stays in
                // LocalPriKey, and ImportLogInfos later uses it to decrypt the room's returned
                // logs.
                packageToUpdate.DESIV = ivArray;
                packageToUpdate.DESKey = password;


                packageToUpdate.ExamPackageName = examPackage.PackageName;
                packageToUpdate.ExamPackageHashCode = hashCode;
                packageToUpdate.LocalPriKey = privateKey;
                packageToUpdate.LocalPubKey = publicKey;
                packageToUpdate.GenerateState = Enum_DataPackageState.GeneratedUnBackup;
                packageToUpdate.ExamPackageSize = size;
                // Transfer states are reset so that the new file can be downloaded and uploaded
                // again.
                packageToUpdate.DownloadState = Enum_TransState.BeginDownload;
                packageToUpdate.UploadState = Enum_TransState.BeginUpload;

                Update(packageToUpdate);
            }
            catch (Exception ex)
            {
                // The failure is recorded on this room's row and as one timestamped line in
                // packages.log. The exception is swallowed, so the coordinator carries on with the
                // other rooms.
                SetState(packageID, Enum_DataPackageState.Error, true);
                FileOperation.WriteToFile(GlobleVariable.TempPath + @"/packages.log", DateTime.Now.ToString("yyyyMMddHHmmss") + "\t" + ex.Message, true);
            }
            finally
            {
                // Decremented in finally so the coordinator's count returns to zero even when this
                // room fails; if it were skipped, the coordinator's loop would never end.
                Interlocked.Decrement(ref exportingTheadsCount);
                examPackage = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Serializes the package, compresses it, hashes the compressed bytes and writes them to
        /// fileName, replacing any existing file. ImportExamPackage(int, string, string) compares
        /// its hash against these same on-disk bytes.
        /// </summary>
        private int GenerateExamPackageFileToDisk(int packageId,string fileName, ExamPackage examPackage, out string hashCode)
        {
            byte[] examPackageData = examPackage.Serialize();

            SetState(packageId, Enum_DataPackageState.CompressingCache, true);
            examPackageData = SevenZip.SevenZipCompressor.CompressBytes(examPackageData);
            hashCode = Security.MD5.Encrypt(examPackageData);

            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                fs.Write(examPackageData, 0, examPackageData.Length);
                fs.Flush();
                fs.Close();
            }
            return examPackageData.Length;
        }

        /// <summary>
        /// Saves through a new PackageDAL rather than the shared packageDal field.
        /// </summary>
        private void Update(Package package)
        {
            PackageDAL dal = new PackageDAL();
            dal.Save(package);
        }




        /// <summary>
        /// 根据考试和考场的ID获取其剩余数据包
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="roomID"></param>
        /// <returns></returns>
        private Package GetPackageByExamIDAndRoomID(int examID, int roomID)
        {
            PackageDAL dal = new PackageDAL();
            Filter_Package filter = new Filter_Package();
            filter.ExamID = examID;
            filter.ExamRoomID = roomID;
            IList<Package> packages = dal.FindBy(filter.ConvertToQuery());
            if (packages.Count != 0)
            {
                return packages[0];
            }
            return null;


        }

        #region 导出一个考试的数据包(为了方便测试)



        /// <summary>
        /// 生成某考试的数据包
        /// </summary>
        /// <param name="examId"></param>
        public void ExportExamPackage(int examId)
        {
            Filter_ExamSession filter = new Filter_ExamSession();
            filter.ExamId = examId;
            //获取考点集合
            List<ExamSession> examSessions = examSessionDal.FindBy(filter.ConvertToQuery()).ToList();
            // Sessions are made distinct by Id, and room ids are made distinct again below,
            // because several sessions can share a room. For example, sessions in rooms 3, 3 and 5
            // give roomIds [3,5].
            List<ExamSession> result = (from es in examSessions select es).Distinct(new Compare<ExamSession>((x, y) => { return x.Id == y.Id; })).ToList();
            List<int> roomIds = new List<int>();
            foreach (ExamSession es in result)
            {
                if (!roomIds.Exists(item => { return item == es.ExamRoomId.Value; }))
                {
                    roomIds.Add(es.ExamRoomId.Value);
                }
            }
            ExportExamPackage(examId, roomIds,1);

        }

        /// <summary>
        /// 导出考试Package
        /// </summary>
        /// <returns></returns>
        public ExamPackage GetExamPackage(int examId, int roomId, out byte[] desIV,out string packageExamPsw, out string localPriKey, out string localPubKey)
        {
            problemIDs = new List<int>();
            studentsIDs = new List<int>();
            teachersIDs = new List<int>();
            examSessionIDs = new List<int>();
            examID = examId;
            // Creates the cache when this is called outside a batch export, where
            // ExportExamPackageHandle has not set it up.
            if (ProblemCache == null)
            {
                ProblemCache = new Hashtable();
            }
            ExamPackage examPackage = new ExamPackage();
            ExamCenter examCenter;
            ExamRoom examRoom;
            //获取考试中心和考试考场信息
            GetExamCenterAndExamRoomInfo(examId, roomId, out examRoom, out examCenter);
            // For example, center "North", room "R1", exam 12 and room 3 give "North_R1_(12-3)_"
            // followed by the current time down to hundredths of a second.
            examPackage.PackageName = examCenter.Name + "_" + examRoom.RoomName + "_(" + examId + "-" + roomId + ")_" + DateTime.Now.ToString("yyyyMMddHHmmssff");
            examPackage.ExamCenterInfo = examCenter;
            examPackage.ExamRoomInfo = examRoom;
            //获取所有考试信息
            examPackage.ExamInfo = GetExamInfo_Info(examId, roomId,out packageExamPsw);

            //获取题目信息,获取不同密钥加密后的题目信息

            examPackage.ProblemsInfo = GetProblemInfo(problemIDs, packageExamPsw,out desIV, true);
            //获取题目类型信息
            examPackage.ProblemTypeInfo = GetProblemTypeInfo();

            // The student list is looked up by the thread-static examID that was set above, not by
            // the examId parameter.
            examPackage.ExamStudents = GetExamStudentsInfo();
            //获取考试相关人员信息
            List<BigExamAdmin> admins;
            // Only the admins linked to this exam and room are exported, along with their user
            // records.
            examPackage.TeachersInfo = GetTeachersInfo(out admins, roomId);
            examPackage.Admins = admins;

            // A new RSA key pair is made for each package: the public half travels inside the
            // package and the private half is returned to be stored locally.
            examPackage.Package = GetPackage(examId, roomId, out localPriKey, out localPubKey);
            return examPackage;
        }

        /// <summary>
        /// 导入考试数据包
        /// </summary>
        /// <param name="examPackage">考试数据包</param>
        /// <param name="centerExamLogs">导入后的中心日志表数据，为空则不导入</param>
        public void ImportExamPackage(byte[] data, IEnumerable<CenterExamLog> centerExamLogs)
        {
            data = SevenZip.SevenZipExtractor.ExtractBytes(data);
            ExamPackage examPackage = (ExamPackage)data.Deserialize();
            ImportExamPackage(examPackage, centerExamLogs);
        }

        /// <summary>
        /// 导入中心的数据包(文件形式)，同时更改系统使用的中心数据库为数据包数据库
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <param name="fileName">文件名称(不含路径)</param>
        /// <param name="hashCode">效验码</param>
        public void ImportExamPackage(int examId, string fileName, string hashCode)
        {
            FileStream fs = null;

            bool isUseDB = false;
            SystemSettingDAL systemSettingDal = new SystemSettingDAL();
            // The settings are read before the database switch, so they come from the database in
            // use at the start and can be written into the cleared one.
            var settings = systemSettingDal.FindAll();
            try
            {
                fs = new FileStream(directory + "/" + examId + "/" + fileName, FileMode.Open);
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                fs.Close();
                //数据包校验
                if(MD5.Encrypt(data)==hashCode)
                {
                    data = SevenZip.SevenZipExtractor.ExtractBytes(data);
                    ExamPackage examPackage = (ExamPackage)data.Deserialize();
                    // isUseDB becomes true only after the switch succeeds, so the rollback in
                    // catch runs only when there is a switch to undo.
                    if (SystemBiz.SetUsingDB(false,true))
                    {
                        isUseDB = true;
                        //获取数据包对应的考试
                        ExamRoom existExamRoom = (from t in new ExamRoomDAL().FindAll()
                                                  select t).FirstOrDefault();

                        IEnumerable<CenterExamLog> centerExamLogs = null;

                        //如果即将导入的记录和本考点的考试记录匹配(也就是同一个考点前后两次导入考试记录)，则需要保留上一次的日志
                        if (existExamRoom != null && existExamRoom.Id == examPackage.ExamRoomInfo.Id)
                        {
                            centerExamLogs = new CenterExamLogDAL().FindAll();
                        }

                        //数据检查通过，则清空中心服务端的数据：设置信息和考试相关
                        SystemBiz.ClearData();

                        systemSettingDal = new SystemSettingDAL();
                        // Every saved setting is added back, and the value of the SystemModeKey
                        // setting is replaced with the integer of CenterTestMode written as a
                        // string.
                        foreach (SystemSettings setting in settings)
                        {
                            if (setting.CfgName == "SystemModeKey")
                            {
                                setting.CfgValue = ((int)SystemInfo.SchoolExamMode.CenterTestMode).ToString();
                            }
                            systemSettingDal.Add(setting, true);
                        }

                        ImportExamPackage(examPackage, centerExamLogs);
                        SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterTestMode;
                    }
                    else
                    {
                        throw new ApplicationException("导入失败，中心数据库使用配置不正确");
                    }
                }
                else
                {
                    throw new ApplicationException("文件被损坏，请重新下载");
                }
            }
            catch
            {
                //导入失败，数据回滚
                if (isUseDB)
                {
                    SystemBiz.ClearData();

                    systemSettingDal = new SystemSettingDAL();
                    foreach (SystemSettings setting in settings)
                    {
                        systemSettingDal.Add(setting, true);
                    }

                    SystemBiz.SetUsingDB(true, true);
                    SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterVisitMode;
                }
                throw;
            }
            finally
            {
                // fs is closed again here for the case where an exception left it open after it
                // was created.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 导入一个考试的所有数据(考试数据包)
        /// </summary>
        /// <param name="examPackage">导入考试的考试数据包对象</param>
        /// <param name="centerExamLogs">
        /// 原中心日志数据，当导入考试数据包时，中心日志记录将被情况，因此需要在导入完之后恢复中心日志记录，
        /// 而该日志记录需要调用该方法之前就取出来，当结果数据为空时，则不写原中心日志数据
        /// </param>
        public void ImportExamPackage(ExamPackage examPackage, IEnumerable<CenterExamLog> centerExamLogs)
        {
            ImportProblemTypeInfo(examPackage.ProblemTypeInfo);
            ImportProblemInfo(examPackage.ProblemsInfo);
            importExamStudentsInfo(examPackage.ExamStudents);
            ImportTeachersInfo(examPackage.TeachersInfo);
            //导入考试数据时，要先导入考试记录并更新数据才能导入相应的场次信息
            ImportExamInfo(examPackage.ExamInfo);
            ImportExamCenterAndExamRoomInfo(examPackage.ExamCenterInfo, examPackage.ExamRoomInfo);
            ImportBasicInfo(examPackage.Package);

            ImportAdmins(examPackage.Admins);
            SetPermission(examPackage.Admins);


            if (centerExamLogs != null)
            {
                ImportCenterExamLogs(centerExamLogs);
            }
        }

        /// <summary>
        /// Creates the Package row carried in the package; GetPackage built it with NoPackage and
        /// Default states and the sender's public key.
        /// </summary>
        public void ImportBasicInfo(Package package)
        {
            PackageBLL bll = new PackageBLL();
            bll.Create(package);
        }

        /// <summary>
        /// A null or empty attachment is skipped, so problems without an attachment get no attach
        /// row.
        /// </summary>
        private void AddAttach(int problemId, string fileName, byte[] attachContent)
        {
            if (attachContent != null && attachContent.Length != 0)
            {
                attach.Id = null;
                attach.ProblemID = problemId;
                attach.ProblemAttachment = attachContent;
                attach.FilePath = fileName;
                problemAttachDal.Add(attach, true);
            }
        }

        /// <summary>
        /// Only a null content is skipped; an empty array is still stored as a content row.
        /// </summary>
        private void AddContent(int problemId, byte[] content,string uploadFileExtensionName,string downLoadFileExtensionName,bool? isUploadFileSameWithDownloadFile)
        {
            if (content != null)
            {
                problemContent.Id = null;
                problemContent.Content = content;
                problemContent.ProblemID = problemId;
                problemContent.IsUploadFileSameWithDownloadFile = isUploadFileSameWithDownloadFile;
                problemContent.UploadFileExtensionName = uploadFileExtensionName;
                problemContent.DownLoadFileExtensionName = downLoadFileExtensionName;
                problemContentDal.Add(problemContent, true);
            }
        }

        /// <summary>
        /// Each problem keeps the Id it had in the package, and that Id ties the content and
        /// attachment rows to it.
        /// </summary>
        private void ImportProblemInfo(List<Problem> problemsInfo)
        {
            problemsInfo.ForEach(problem =>
            {
                problemBll.AddProblemFromPackage(problem);
                AddContent(problem.Id.Value, problem.ProContent, problem.UploadFileExtensionName, problem.DownLoadFileExtensionName, problem.IsUploadFileSameWithDownloadFile);
                AddAttach(problem.Id.Value, problem.AttachFileName, problem.AttachData);
            });
        }

        private void ImportProblemTypeInfo(List<ProblemType> problemtypes)
        {
            problemtypes.ForEach(problemType => { problemTypeBll.AddProblemType(problemType, false); });
        }

        private void importExamStudentsInfo(IEnumerable<ExamStudent> examStudentsInfo)
        {
            ExamStudentBLL examStudentBll = new ExamStudentBLL();
            examStudentBll.CreateByForce(examStudentsInfo);
        }

        /// <summary>
        /// 设置导入进来的人员权限
        /// </summary>
        /// <param name="admins"></param>
        private void SetPermission(List<BigExamAdmin> admins)
        {
            UserBLL bll = new UserBLL();
            Enum_AllOperaion[] invigilatorOperations = new Enum_AllOperaion[]{
                Enum_AllOperaion.CanChangeArrangementMode,
                Enum_AllOperaion.CanEditAnswerSheet,
                Enum_AllOperaion.CanChangeExamState,
                Enum_AllOperaion.CanGraded,
                Enum_AllOperaion.GetRealTimeInfo
            };
        }

        /// <summary>
        /// The out id from Create is not read; every call writes into the same captured variable.
        /// </summary>
        private void ImportTeachersInfo(List<UserInfo> teachers)
        {
            int id;
            teachers.ForEach(teacher => { teacherUserBll.Create(teacher, out id); });
        }

        private void ImprotInvigilators(List<Invigilator> invigilators)
        {
            List<int> adminIds = new List<int>();
            UserBLL bll = new UserBLL();
            invigilators.ForEach(invigilator =>
            {
                invigilationDal.Add(invigilator, false);
                adminIds.Add(invigilator.Id.Value);
            });
            Enum_AllOperaion[] invigilatorOperations = new Enum_AllOperaion[] { Enum_AllOperaion.CanChangeArrangementMode, Enum_AllOperaion.CanEditAnswerSheet, Enum_AllOperaion.CanChangeExamState };
        }

        private void ImportAdmins(List<BigExamAdmin> admins)
        {
            BigExamAdminDAL bigAdminDal = new BigExamAdminDAL();
            admins.ForEach(admin => { bigAdminDal.Add(admin, false); });
        }

        private void ImportCenterExamLogs(IEnumerable<CenterExamLog> centerExamLogs)
        {
            CenterExamLogDAL dal = new CenterExamLogDAL();
            dal.Add(centerExamLogs.ToArray<CenterExamLog>(), true);
        }

        /// <summary>
        /// 把原始考试数据导入数据库
        /// </summary>
        /// <param name="examInfo"></param>
        private void ImportExamInfo(ExamInfo examInfo)
        {
            examDal.Add(clearExamInfo(examInfo.Exam), false);
            examInfo.ExamSessions.ForEach(examSession =>
            {
                examSessionDal.Add(examSession.ExamSession, false);
                examSession.AnswerSheetInfos.ForEach(answerSheet =>
                {
                    answerSheetDal.Add(clearAnswerSheet(answerSheet.AnswerSheet), false);
                    answerSheet.AnswerSheetDetail.ForEach(answerSheetDetail =>
                    {
                        answerSheetDetailDal.Add(clearAnswersheetDetail(answerSheetDetail), false);
                    });
                });
            });
        }

        /// <summary>
        /// The clear helpers change the object they are given and return that same object, so the
        /// caller's instance is modified.
        /// </summary>
        private Exams clearExamInfo(Exams exam)
        {
            exam.DescriptionFile = null;
            exam.DescriptionFileName = null;
            return exam;
        }

        private AnswerSheet clearAnswerSheet(AnswerSheet answerSheet)
        {
            answerSheet.SchoolId = null;
            return answerSheet;
        }

        private AnswerSheetDetail clearAnswersheetDetail(AnswerSheetDetail answerSheetDetail)
        {
            answerSheetDetail.SchoolId = null;
            //导入后，中心客户端不用显示知识维度信息
            answerSheetDetail.KPId = null;
            return answerSheetDetail;
        }

        /// <summary>
        /// Splits one ExamRoom into a ClassRoom that holds its descriptive fields and a slimmed
        /// ExamRoom row. The ClassRoom is filled first, because the lines further down null those
        /// same fields on examRoom.
        /// </summary>
        private void ImportExamCenterAndExamRoomInfo(ExamCenter examCenter, ExamRoom examRoom)
        {
            ExamCentersDAL examCentersDal = new ExamCentersDAL();
            examCenter.SchoolId = null;
            examCentersDal.Add(examCenter, false);

            // The ClassRoom takes its id from examRoom.RoomId, not from the exam room's own Id.
            ClassRoom cr = new ClassRoom();
            cr.Id = examRoom.RoomId;
            cr.SchoolID = null;
            cr.ComputerCount = examRoom.ComputerCount;
            cr.IPRange = examRoom.IPRange;
            cr.Location = examRoom.Location;
            cr.RoomName = examRoom.RoomName;
            ClassRoom roomCenter = cr;//考场中心端数据库所使用的考场实体结构
            ClassRoomDAL roomCenterDal = new ClassRoomDAL();
            roomCenterDal.Add(roomCenter, false);

            ExamRoomDAL examRoomDal = new ExamRoomDAL();
            examRoom.ComputerCount = null;
            examRoom.IPRange = null;
            examRoom.Location = null;
            examRoom.RoomName = null;
            examRoom.SchoolID = null;
            examRoomDal.Add(examRoom, false);
        }

        /// <summary>
        /// 记录有那些题目，因为把每份作答信息都存入文件的话那么文件将会变得很大(约10MB)，解决方法就是压缩存储。
        /// 因此设计为多份题目并记录有哪些题目，这样作答信息就能变小，压缩后能到100K
        /// </summary>
        /// <param name="answerSheetDetails"></param>
        private void RecordProblemIds(List<AnswerSheetDetail> answerSheetDetails)
        {
            answerSheetDetails.ForEach(answerSheetDetail =>
            {
                if (!problemIDs.Exists(temp => { return temp == answerSheetDetail.ProbID.Value; }))
                {
                    problemIDs.Add(answerSheetDetail.ProbID.Value);
                }
            });
        }

        /// <summary>
        /// 根据作答ID获取相应的作答详述信息
        /// </summary>
        /// <param name="answerSheetId">作答记录ID</param>
        /// <returns></returns>
        private List<AnswerSheetDetail> GetAnswerSheetDetail(int answerSheetId)
        {
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = answerSheetId;
            return answerSheetDetailDal.FindBy(filter.ConvertToQuery()) as List<AnswerSheetDetail>;
        }

        /// <summary>
        /// 根据场次ID获取相应的作答记录(含作答详述信息)
        /// </summary>
        /// <param name="examSessionId">场次记录ID</param>
        /// <returns></returns>
        private List<AnswerSheetInfo> GetAnswerSheetInfos_Info(int examSessionId)
        {
            List<AnswerSheetDetail> answerSheetDetail;
            List<AnswerSheetInfo> answerSheetInfos = new List<AnswerSheetInfo>();
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            filter.ExamSessionID = examSessionId;
            (answerSheetDal.FindBy(filter.ConvertToQuery()) as List<AnswerSheet>).ForEach(answerSheet =>
            {
                answerSheet.PaperId = null;
                answerSheetDetail = GetAnswerSheetDetail(answerSheet.Id.Value);
                answerSheetInfos.Add(new AnswerSheetInfo
                {
                    AnswerSheet = answerSheet,
                    AnswerSheetDetail = answerSheetDetail
                });
                //记录题目ID，以便导出
                RecordProblemIds(answerSheetDetail);
                //记录学生ID，以便导出学生信息
                studentsIDs.Add(answerSheet.UserID.Value);
            });
            return answerSheetInfos;
        }

        /// <summary>
        /// Sessions are limited to the given exam and room.
        /// </summary>
        private List<ExamSession> GetExamSessionInfo(int examId,int roomID)
        {
            Filter_ExamSession filter = new Filter_ExamSession();
            filter.ExamId = examId;
            filter.ExamRoomID = roomID;
            return examSessionDal.FindBy(filter.ConvertToQuery()) as List<ExamSession>;

        }

        /// <summary>
        /// Each session id is also added to the thread-static examSessionIDs list.
        /// </summary>
        private List<ExamSessionInfo> GetExamSessionInfo_Info(int examId, int roomId)
        {
            List<ExamSessionInfo> examSessionInfos = new List<ExamSessionInfo>();
            GetExamSessionInfo(examId, roomId).ForEach(examSession =>
            {
                examSessionInfos.Add(new ExamSessionInfo
                {
                    ExamSession = examSession,
                    AnswerSheetInfos = GetAnswerSheetInfos_Info(examSession.Id.Value)
                });
                examSessionIDs.Add(examSession.Id.Value);
            });
            return examSessionInfos;
        }

        /// <summary>
        /// 考试内容结构的信息 (不含题目内容)
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        private Exams GetExamInfo(int examId, out string passWord)
        {
            Exams exam;
            examBll.RetrieveDetails(examId, out exam);
            passWord = BELDARIO.Exam.BLL.Security.PassWordProvider.GetRandomPassWord(8, false, false);
            exam.ExamPassword = MD5.Encrypt(passWord);
            exam.ExamState = Enum_ExamState.Began;

            exam.ArrangeMentMode=exam.ArrangeMentMode;
            return exam;
        }

        private ExamInfo GetExamInfo_Info(int examId, int roomid,out string passWord)
        {
            return new ExamInfo
            {
                Exam = GetExamInfo(examId,out passWord),
                ExamSessions = GetExamSessionInfo_Info(examId, roomid),
            };
        }

        /// <summary>
        /// 获取添加简易性数据(题目序号、题目内容)的加密后的题目信息
        /// </summary>
        /// <param name="problems"></param>
        /// <param name="key">解密考试内容的密钥</param>
        /// <returns></returns>
        private void GetSimpleAndEncryptDataProblemInfo(List<Problem> problems, string key, out byte[] DESIV, bool useDeaultDESIV)
        {
            DESIV = null;
            if (!useDeaultDESIV)
            {
                DESIV = BELDARIO.Exam.BLL.Security.DES.GetRandomIV();
            }

            problems.ForEach(
                problem =>
                {
                    if (problem.ProbTypeID != 6)
                    {
                        problem.Answer = null;
                    }
                    problem.AuditTime = null;
                    problem.Author = null;
                    problem.ClassicalLevel = null;
                    problem.CreatedTime = null;
                    problem.DoneTime = null;
                    problem.EduStage = null;
                    problem.ExposalDate = null;
                    problem.FixPaperName = null;
                    problem.GenerateTimes = null;
                    problem.GUID = null;
                    problem.KPIDs = null;
                    problem.LastModifyName = null;
                    problem.LastModifyTime = null;
                    problem.PaperID = null;
                    problem.ProContentText = null;
                    problem.Score = null;
                    problem.Secrecy = null;
                    problem.Source = null;
                    problem.TeachDemand = null;
                    problem.TestRequirement = null;
                    problem.UsageID = null;
                    problem.GenerateTimes = null;
                });
        }

        /// <summary>
        /// Removes duplicate ids, takes cached problems from ProblemCache and loads the rest from
        /// the database in blocks of 1000. For example, 2500 missing ids load as 0..999 and
        /// 1000..1999 in the loop and 2000..2499 in the final call. Cached problems are the same
        /// objects other rooms receive, and the stripping step changes them in place.
        /// </summary>
        private List<Problem> GetProblemInfo(List<int> problemIDs, string key, out byte[] DESIV, bool useDeaultDESIV)
        {
            DataList<Problem> problemsData = new DataList<Problem>();
            List<Problem> problemInfo = new List<Problem>();
            List<int> problemIdsTemp = new List<int>();
            problemIDs = problemIDs.Distinct().ToList();
            foreach (int id in problemIDs)
            {
                Problem p = (Problem)ProblemCache[id];
                if (p != null)
                {
                    problemInfo.Add(p);
                }
                else
                {
                    problemIdsTemp.Add(id);
                }
            }
            int index = 0;
            int total = problemIdsTemp.Count;
            // The loop runs only while more than 1000 ids remain, so exactly 1000 missing ids are
            // loaded by the single call after the loop.
            while (total - index > 1000)
            {
                problemBll.RetrieveDetail(ExtendMethod.GetSubList(problemIdsTemp, index, index + 1000 - 1), out problemsData);
                problemInfo.AddRange(GetAndCacheProblemInfos(problemsData.data.rows));
                index = index + 1000;
            }
            problemBll.RetrieveDetail(ExtendMethod.GetSubList(problemIdsTemp, index, total - 1), out problemsData);
            problemInfo.AddRange(GetAndCacheProblemInfos(problemsData.data.rows));
            GetSimpleAndEncryptDataProblemInfo(problemInfo, key, out DESIV, useDeaultDESIV);
            return problemInfo;
        }

        /// <summary>
        /// Returns the problems as given and stores each one in ProblemCache under its id; the lock
        /// is needed because several room threads write to the cache at once.
        /// </summary>
        private IList<Problem> GetAndCacheProblemInfos(List<Problem> problems)
        {
            IList<Problem> result = new List<Problem>();
            foreach (Problem item in problems)
            {
                result.Add(item);
                lock (ProblemCache)
                {
                    ProblemCache[item.Id.Value] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// 获取考试中心，考试考场信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examRoomId"></param>
        /// <param name="examRoom"></param>
        /// <param name="examCenter"></param>
        private void GetExamCenterAndExamRoomInfo(int examId, int examRoomId, out ExamRoom examRoom, out ExamCenter examCenter)
        {
            ExamRoomBLL examRoombll = new ExamRoomBLL();
            examRoombll.RetrieveExamRoomById(examRoomId, out examRoom);
            ExamCenterBLL examCenterbll = new ExamCenterBLL();
            examCenter = examCenterbll.RetrieveExamCenterBySchooIdAndExamId(examId, examRoom.SchoolID.Value);
        }

        private List<ProblemType> GetProblemTypeInfo()
        {
            DataList<ProblemType> problemTypeData;

            problemTypeBll.RetrieveAll(out problemTypeData);

            return problemTypeData.data.rows;
        }

        private IEnumerable<ExamStudent> GetExamStudentsInfo()
        {
            ExamStudentBLL bll = new ExamStudentBLL();
            return bll.RetrieveStudentsByExamID(examID);
        }

        /// <summary>
        /// Makes the local RSA key pair and builds a new Package for the receiving side. It copies
        /// DESIV from the existing row, sets RemotePubKey to the new public key and resets the
        /// states to NoPackage and Default.
        /// </summary>
        private Package GetPackage(int examId, int roomId, out string localPriKey, out string localPubKey)
        {
            Security.RSA.GenerateKey(out localPriKey, out localPubKey);
            PackageBLL bll = new PackageBLL();
            Package package = bll.RetrievePackageByExamIdAndExamRoomID(examId, roomId);
            return new Package
            {
                ExamID = examId,
                ExamRoomID = roomId,
                DESIV = package.DESIV,
                RemotePubKey = localPubKey,
                GenerateState = Enum_DataPackageState.NoPackage,
                ImportState = Enum_DataPackageState.Default,
            };
        }

        /// <summary>
        /// Returns the teacher id of each invigilation row found for the given sessions, one id per
        /// row.
        /// </summary>
        private List<int> GetInviligatorIdsByExamSessionIds(List<int> examSessionsIds, out List<Invigilator> invigilators)
        {
            Filter_Invigilaton filter = new Filter_Invigilaton();
            filter.ExamSessionIds = new List<int>();
            examSessionsIds.ForEach(id => { filter.ExamSessionIds.Add(id); });
            invigilators = invigilationDal.FindBy(filter.ConvertToQuery()) as List<Invigilator>;
            List<int> teacherIds = new List<int>();
            invigilators.ForEach(invigilator => { teacherIds.Add(invigilator.InvigilatorID.Value); });
            return teacherIds;
        }

        /// <summary>
        /// Returns the UserID of each admin row for the exam, filtered further by room, and passes
        /// the rows themselves out through admins.
        /// </summary>
        private List<int> GetAdminIdsByExamID(int examID, out List<BigExamAdmin> admins, int? examRoomId)
        {
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.ExamID = examID;
            filter.ExamRoomID = examRoomId;
            admins = new BigExamAdminDAL().FindBy(filter.ConvertToQuery()) as List<BigExamAdmin>;
            return admins.ConvertAll(admin => { return admin.UserID.Value; });
        }

        /// <summary>
        /// When no admin ids are found, the filter gets null instead of an empty list. One page of
        /// int.MaxValue rows is requested so that every match comes back in a single call.
        /// </summary>
        private List<UserInfo> GetTeachersInfo(out List<BigExamAdmin> admins, int examRoomId)
        {
            Filter_UserInfo filter = new Filter_UserInfo();
            filter.Ids = new List<int>();
            filter.Ids.AddRange(GetAdminIdsByExamID(examID, out admins, examRoomId));
            if (filter.Ids.Count == 0)
            {
                filter.Ids = null;
            }
            DataList<UserInfo> userInfos;
            teacherUserBll.Retrieve(filter, int.MaxValue, 1, out userInfos);
            List<UserInfo> teachers = userInfos.data.rows;
            //发布范围考试时，老师不需要登录
            teachers.ForEach(teacher =>
            {
                // A 32-character password is taken as already hashed and kept as it is; any other
                // length is hashed first.
                if (teacher.Password.Length != 32)
                {
                    teacher.Password = MD5.Encrypt(teacher.Password);
                }
                else
                {
                    teacher.Password = teacher.Password;
                }
                // PersonNumber is replaced with a fresh GUID, and the login and group fields are
                // cleared on the exported copy.
                teacher.PersonNumber = Guid.NewGuid().ToString();
                teacher.RegDate = null;
                teacher.LoginNum = null;
                teacher.LastLoginDate = null;
                teacher.CurrentLoginDate = null;
                teacher.Group_ID = null;
            });
            return teachers;
        }

        /// <summary>
        /// Returns one page of the exam's answer details as brief records; GetAndExportDetailData
        /// starts index at 1 and steps it by count.
        /// </summary>
        private List<AnswerSheetDetailBriefInfo> GetStudentAnswerSheetDetailInfo(int examId, int index, int count)
        {
            List<AnswerSheetDetailBriefInfo> answerSheetDetails = new List<AnswerSheetDetailBriefInfo>();
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();
            filter.ExamID = examId;
            int total = 0;
            foreach (AnswerSheetDetail asd in answerSheetDetailDal.FindBy(filter.ConvertToQuery(), index, count, ref total))
            {
                answerSheetDetails.Add(new AnswerSheetDetailBriefInfo
                {
                    AnswerSheetDetailID = asd.Id,
                    StudentSubjectAnswer = asd.StudentSubjectAnswer,
                    StudentObjectAnswer = asd.StudentObjectAnswer,
                    StudentSubjectFileName = asd.StudentSubjectFileName,
                    StudentSubjectFileType = asd.StudentSubjectFileType,
                    HasSubmit = asd.HasSubmit
                });
            }
            return answerSheetDetails;
        }

        /// <summary>
        /// Counts every answer detail of the exam; this total sets where GetAndExportDetailData
        /// stops paging.
        /// </summary>
        private int GetTotalAnswersheetDetailsCount(int examId)
        {
            List<AnswerSheetDetailBriefInfo> answerSheetDetails = new List<AnswerSheetDetailBriefInfo>();
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();
            filter.ExamID = examId;
            return answerSheetDetailDal.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// Copies only the fields of each answer sheet that ImportAnswerSheetInfos writes back on
        /// the receiving side.
        /// </summary>
        private List<AnswerSheetBriefInfo> GetStudentAnswerInfo(int examID)
        {
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            filter.ExamID = examID;
            List<AnswerSheetBriefInfo> answerSheetBriefInfos = new List<AnswerSheetBriefInfo>();
            foreach (AnswerSheet answerSheet in answerSheetDal.FindBy(filter.ConvertToQuery()))
            {
                answerSheetBriefInfos.Add(new AnswerSheetBriefInfo
                {
                    AnswerSheetID = answerSheet.Id,
                    ActualStartTime=answerSheet.ExamStartTime,
                    DelayTimes=answerSheet.DelayTimes,
                    ExamEndTime=answerSheet.ExamEndTime,
                    ExamState=answerSheet.ExamState,
                    HandInTime=answerSheet.HandInTime,
                    isManulSubmit=answerSheet.IsManulSubmit,
                    TimeDelay=answerSheet.TimeDelay,
                    StudentState=answerSheet.StudentState
                });
            }
            return answerSheetBriefInfos;
        }

        /// <summary>
        /// Carries only the state and student counts that ImportExamSessionInfos writes back.
        /// </summary>
        private List<ExamSessionBriefInfo> GetExamSessionResultInfo(int examId)
        {
            Filter_ExamSession filter = new Filter_ExamSession();
            filter.ExamId = examId;
            List<ExamSessionBriefInfo> examSessionResultInfo = new List<ExamSessionBriefInfo>();
            foreach (ExamSession exam in examSessionDal.FindBy(filter.ConvertToQuery()))
            {
                examSessionResultInfo.Add(new ExamSessionBriefInfo
                {
                    ExamSessionID = exam.Id,
                    ActualStudent = exam.ActualStudentCount,
                    CompleteCount = exam.CompleteCount,
                    State=exam.State,
                });
            }
            return examSessionResultInfo;
        }

        /// <summary>
        /// Only OperationInfo is sent for each log. ImportLogInfos reads it as Base64 text of
        /// RSA-encrypted, serialized CenterExamLog data.
        /// </summary>
        private List<BizCenterExamLog> GetLogInfo(int examId)
        {
            CenterExamLogDAL dal = new CenterExamLogDAL();
            Filter_CenterExamLog filter = new Filter_CenterExamLog();
            filter.ExamId = examId;
            IList<CenterExamLog> centerLogs = dal.FindBy(filter.ConvertToQuery());
            List<BizCenterExamLog> examLogs = new List<BizCenterExamLog>();
            foreach (var item in centerLogs)
            {
                examLogs.Add(new BizCenterExamLog()
                {
                    OperationInfo = item.OperationInfo
                });
            }
            return examLogs;
        }

        /// <summary>
        /// A single ExamSession object is reused for every record, and only the id, state and two
        /// counts are set before each Save.
        /// </summary>
        private void ImportExamSessionInfos(List<ExamSessionBriefInfo> examSessionInfos)
        {
            //更新场次状态及人数信息
            ExamSession examSession = new ExamSession();
            examSessionInfos.ForEach(examSessionBrief =>
            {
                examSession.Id = examSessionBrief.ExamSessionID;
                examSession.State = examSessionBrief.State;
                examSession.ActualStudentCount = examSessionBrief.ActualStudent;
                examSession.CompleteCount = examSessionBrief.CompleteCount;
                examSessionDal.Save(examSession);
            });
        }

        /// <summary>
        /// One AnswerSheet object is reused, and every brief field is written onto it before each
        /// Save.
        /// </summary>
        private void ImportAnswerSheetInfos(List<AnswerSheetBriefInfo> answerSheetBriefInfos)
        {
            AnswerSheet answerSheet = new AnswerSheet();
            answerSheetBriefInfos.ForEach(answerSheetBrief =>
            {
                answerSheet.Id = answerSheetBrief.AnswerSheetID;
                answerSheet.HandInTime=answerSheetBrief.HandInTime;
                answerSheet.TimeDelay=answerSheetBrief.TimeDelay;
                answerSheet.IsManulSubmit=answerSheetBrief.isManulSubmit;
                answerSheet.ExamState=answerSheetBrief.ExamState;
                answerSheet.ExamEndTime=answerSheetBrief.ExamEndTime;
                answerSheet.DelayTimes=answerSheetBrief.DelayTimes;
                answerSheet.StudentState= answerSheetBrief.StudentState;
            

                answerSheetDal.Save(answerSheet);
            });
        }
        /// <summary>
        /// 用于更改作答详述的答案信息
        /// </summary>
        /// <param name="answerSheetDetails"></param>
        private void ImportAnswerSheetDetailInfo(List<AnswerSheetDetailBriefInfo> answerSheetDetails)
        {
            AnswerSheetDetail answerSheetDetal = new AnswerSheetDetail();
            answerSheetDetails.ForEach(briefInfo =>
            {
                answerSheetDetal.Id = briefInfo.AnswerSheetDetailID;
                answerSheetDetal.StudentSubjectAnswer = briefInfo.StudentSubjectAnswer;
                answerSheetDetal.StudentObjectAnswer = briefInfo.StudentObjectAnswer;
                answerSheetDetal.StudentSubjectFileName = briefInfo.StudentSubjectFileName;
                answerSheetDetal.StudentSubjectFileType = briefInfo.StudentSubjectFileType;
                answerSheetDetal.HasSubmit = briefInfo.HasSubmit;
                answerSheetDetailDal.Save(answerSheetDetal);
            });
        }

        /// <summary>
        /// Each detail file holds one serialized List&lt;AnswerSheetDetailBriefInfo&gt; page
        /// written by GetAndExportDetailData.
        /// </summary>
        private void ImportAnswerSheetDetailInfoBySingleFile(string fileName)
        {
            byte[] data = null;//用于存储读取的请求结果文件数据
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
            }
            List<AnswerSheetDetailBriefInfo> answerSheetDetails = (List<AnswerSheetDetailBriefInfo>)data.Deserialize();
            ImportAnswerSheetDetailInfo(answerSheetDetails);
        }

        #region 场次、考点、考场在根目录下顺序指向确保和GetExamResultPackageInfo中的一致！！！

        /// <summary>
        /// 导入解压目录下所有的作答明细文件
        /// </summary>
        /// <param name="extraDirectory">解压目录</param>
        private void ImportAnswerSheetDetailInfo(string extraDirectory)
        {
            foreach (string fileName in Directory.GetFiles(extraDirectory, "*" + detailPackageFileExtend))
            {
                ImportAnswerSheetDetailInfoBySingleFile(fileName);
            }
        }

        /// <summary>
        /// Extracts into a new GUID-named folder next to the package file; the caller deletes that
        /// folder when it is done.
        /// </summary>
        private string GetExtraDirectoryFromExamResultPackage(string fileName)
        {
            //文件确定存在
            FileInfo fileInfo = new FileInfo(fileName);
            //准备临时路径
            string path = fileInfo.DirectoryName + @"\" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(path);
            Compressor.ExtractFile(fileName, path);
            return path;
        }

        /// <summary>
        /// Only the first basic file found is read; an empty match throws before any data is
        /// touched.
        /// </summary>
        private ExamResultPackage GetExamBasicPackage(string directory)
        {
            string[] filesName = Directory.GetFiles(directory, "*" + basicPackageFileExtend);
            //目录下应该只有一个基础数据文件
            if (filesName.Length == 0)
            {
                throw new ApplicationException("没有该数据包或该数据包未解压");
            }
            byte[] basicPackageData;
            using (FileStream fs = new FileStream(filesName[0], FileMode.Open))
            {
                basicPackageData = new byte[fs.Length];
                fs.Read(basicPackageData, 0, (int)fs.Length);
                fs.Close();
            }
            return (ExamResultPackage)basicPackageData.Deserialize();

        }

        #endregion

        /// <summary>
        /// 更新对应的考试数据包信息
        /// </summary>
        /// <param name="examId">考试Id</param>
        /// <param name="roomId">考场Id</param>
        /// <param name="desIV">加密数据的初始化向量</param>
        /// <param name="psw">加密数据的密码</param>
        /// <param name="hashCode">数据包的散列值，用于效验数据包是否正确</param>
        private void UpdatePackageInof(int examId, int roomId, byte[] desIV, string psw, string hashCode)
        {
            Filter_Package filter = new Filter_Package();
            filter.ExamID = examId;
            filter.ExamRoomID = roomId;
            PackageDAL dal = new PackageDAL();
            Package package = new Package(dal.FindBy(filter.ConvertToQuery())[0].Id.Value);
            package.DESIV = desIV;
            package.DESKey = psw;
            package.ExamPackageHashCode = hashCode;
            dal.Save(package);
        }

        #endregion

        #region 考试过程中的导入和导出

        #region 导出基础结果数据包
        //基础数据很小，数据库查询速度非常快，5ms之内可以生成该结果数据包。但是导出文件的时候可能会慢一点儿，10~20ms。

        public void ExportExamResultPakcageFile(int examID)
        {
            Exams exam = new ExamDAL().FindBy(examID);
            if (exam.ArrangeMentMode.Value == Enum_ArrangeMentMode.Scatter && (exam.ExamState == Enum_ExamState.WaitingBegin || exam.ExamState == Enum_ExamState.Began))
            {
                throw new ApplicationException("考试在未开启的情况下不能导出结果数据包");
            }

            Filter_ExamSession filter = new Filter_ExamSession(); filter.ExamId = examID;
            DateTime MaxEndTime = examSessionDal.FindBy(filter.ConvertToQuery()).ToList().Cast<ExamSession>().Select(item => { return item.EndTime.Value; }).Max().AddMinutes(5);
            if (exam.ArrangeMentMode.Value != Enum_ArrangeMentMode.Scatter && MaxEndTime > DateTime.Now)
            {
                throw new ApplicationException("不能导出！所有考试结束5分后(" + MaxEndTime.ToString("HH:mm:ss") + ")才能导出结果数据包");
            }
            // The package state is saved before the thread starts, so a caller polling right away
            // sees generation under way.
            Thread thread = new Thread(ExportExam);
            SetPackageGenerateState(examID, Enum_DataPackageState.GeneratingUnEncrypt);
            thread.Start(examID);
        }

        /// <summary>
        /// Writes the basic file and detail files into a timestamped folder, compresses that folder
        /// to packageFile, hashes the result and saves it on the exam's room-less Package row. The
        /// folder and the progress entry are removed whatever the outcome.
        /// </summary>
        private void ExportExam(object examId)
        {
            SystemBiz.GetThreadPermission();
            int id = (int)examId;
            FileStream fs = null;
            string hashCode;
            Package package;
            Package packageTemp = null;
            PackageBLL bll = new PackageBLL();
            packageTemp = bll.RetrievePackageByExamIdAndExamRoomID(id, null);
            string packageName = id + "_result";
            string packageFile = directory + @"/" + id + @"/" + packageName + ".beldario";
            string path = directory + @"\" + id + @"\" + DateTime.Now.ToString("yyyyMMddHHmmss");

            try
            {
                // The progress entry must exist before writing starts, because SetProgress changes
                // only entries that are already present.
                AddPackageGenerateInfo(id);
                ExportExamResultBasicPackage(id, path);
                SetState(packageTemp.Id.Value, Enum_DataPackageState.CompressingCache, true);
                progress = new Compressor.Progress();
                // If compressing in 7z format throws, the same folder is compressed again as zip
                // into the same file name.
                try
                {
                    Compressor.CompressDirectory(path, packageFile, SevenZip.OutArchiveFormat.SevenZip, SevenZip.CompressionLevel.High, progress);
                }
                catch
                {
                    Compressor.CompressDirectory(path, packageFile, SevenZip.OutArchiveFormat.Zip, SevenZip.CompressionLevel.High, progress);
                }

                FileInfo fileInfo = new FileInfo(packageFile);
                hashCode = Security.MD5.EncryptFile(packageFile);
                package = new Package(packageTemp.Id.Value);
                package.ExamResultPackageName = packageName;
                package.ExamResultPackageHashCode = hashCode;
                package.ResultPackageSize = fileInfo.Length;
                package.GenerateState = Enum_DataPackageState.GeneratedUnBackup;
                package.UploadState = Enum_TransState.BeginUpload;
                bll.Update(package);
                progress = null;
            }
            catch (Exception ex)
            {
                // On failure the row goes back to NoPackage, and the message and stack trace are
                // appended to export.log.
                if (packageTemp != null)
                {
                    SetState(packageTemp.Id.Value, Enum_DataPackageState.NoPackage, true);
                }

                FileOperation.WriteToFile(directory + @"/export.log", ex.Message + ex.StackTrace, true);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                RemovePackageGenerateInfo(id);
                GC.Collect();
            }
        }

        private void SetPackageGenerateState(int examId, Enum_DataPackageState dataPackageState)
        {
            PackageBLL bll = new PackageBLL();
            int id = bll.RetrievePackageByExamIdAndExamRoomID(examId, null).Id.Value;
            Package package = new Package(id);
            package.GenerateState = Enum_DataPackageState.GeneratingUnEncrypt;
            bll.Update(package);
        }

        /// <param name="examId">考试的ID</param>
        /// <param name="outDirectory">输出文件的目录</param>
        public void ExportExamResultBasicPackage(int examId, string outDirectory)
        {
            byte[] basicResultPackageData = GetExamResultBasicResultPackage(examId).Serialize();
            WriteDataToFile(basicResultPackageData, outDirectory, true);
            SetProgress(examId, 20);
            GetAndExportDetailData(examId, outDirectory);
        }

        /// <summary>
        /// Pages through all answer details, one file per page. For example, 250 details with a
        /// page size of 100 start at 1, 101 and 201; progress after the first page is
        /// 101/250*80+20=52.4, and after the last it is above 100, which sends GetGenerateProgress
        /// over to compression progress.
        /// </summary>
        private void GetAndExportDetailData(int examId, string outDirectory)
        {
            //100个学生一组的明细类包一般很大，大概10M+，压缩的时候要很久。
            //主要原因是作答源文件被缓存起来。和硬件也有一定关系
            int totalCount = GetTotalAnswersheetDetailsCount(examId);
            int buffSize = Math.Max(1, GetExportDetailBuffSize(examId));
            int startIndex = 1;//行索引从1算起
            byte[] detailResultPackageData;
            while (startIndex <= totalCount)
            {
                try
                {
                    detailResultPackageData = GetStudentAnswerSheetDetailInfo(examId, startIndex, buffSize).Serialize();
                    WriteDataToFile(detailResultPackageData, outDirectory, false);
                    startIndex = startIndex + buffSize;
                    SetProgress(examId, Math.Round(startIndex * 1.0 / totalCount * 80 + 20, 1));
                    continue;
                }
                catch (OutOfMemoryException)
                {
                    // On OutOfMemoryException the page size drops by one and the same startIndex
                    // is tried again; at size 1 the exception is rethrown.
                    if (buffSize > 1)
                    {
                        buffSize--;
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Page size is the detail count of the exam's first answer sheet, that is, one sheet's
        /// worth of details per file. ts[0] throws if the exam has no answer sheets.
        /// </summary>
        private int GetExportDetailBuffSize(int examId)
        {
            Filter_AnswerSheet f = new Filter_AnswerSheet();
            f.ExamID = examId;
            int totalCount = 0;
            IList<AnswerSheet> ts = new AnswerSheetDAL().FindBy(f.ConvertToQuery(), 1, 1, ref totalCount);
            int answerSheetId = ts[0].Id.Value;

            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();
            filter.ExamID = examId;
            filter.AnswerSheetId = answerSheetId;
            AnswerSheetDetailDAL dal = new AnswerSheetDetailDAL();
            totalCount = dal.Count(filter.ConvertToQuery());
            return totalCount;
        }

        /// <summary>
        /// Each call writes to a new GUID-named file, so pages never overwrite one another, and the
        /// target folder is created on first use.
        /// </summary>
        private void WriteDataToFile(byte[] data, string directory, bool isBasicPackage = true)
        {
            string extendString = basicPackageFileExtend;
            if (!isBasicPackage)
            {
                extendString = detailPackageFileExtend;
            }
            string fileName = directory + @"\" + Guid.NewGuid().ToString("N") + extendString;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
            }
        }

        public ExamResultPackage GetExamResultBasicResultPackage(int examId)
        {

            return new ExamResultPackage
            {
                ExamSessionInfo = GetExamSessionResultInfo(examId),
                AnswerSheetInfos = GetStudentAnswerInfo(examId),
                CenterExamLog = GetLogInfo(examId)
            };
        }

        #endregion

        #region 导入结果数据包



        /// <summary>
        /// 导入指定考试在指定考场上生成的考试结果包
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="roomid"></param>
        public void ImportExamResultPackage(int examid, int? roomid = null)
        {
            CheckCanImportResultPackage(examid);
            Parameters p = new Parameters() { ExamId = examid, RoomID = roomid };
            Thread t = new Thread(ImportExamResultPackage);
            t.Start(p);
        }

        /// <summary>
        /// 导入指定考试在指定考点导出的结果包
        /// </summary>
        /// <param name="param"></param>
        private void ImportExamResultPackage(object param)
        {
            SystemBiz.GetThreadPermission();
            Parameters p = (Parameters)param;
            int examId = p.ExamId;
            int? roomId = p.RoomID;
            Filter_Package filter = new Filter_Package();
            filter.ExamID = examId;
            filter.ExamRoomID = roomId;
            foreach (var item in packageDal.FindBy(filter.ConvertToQuery()))
            {
                if (!item.ExamResultPackageName.IsNullOrEmpty())
                {
                    if (item.ImportState != Enum_DataPackageState.Imported)
                    {
                        string fileName = item.ExamResultPackageName + ".beldario";
                        SetState(item.Id.Value, Enum_DataPackageState.Importing, false);
                        try
                        {
                            ImportExamResultPackage(directory + @"/" + examId + @"/" + fileName, item.Id.Value);
                            SetState(item.Id.Value, Enum_DataPackageState.Imported, false);
                        }
                        catch
                        {
                            SetState(item.Id.Value, Enum_DataPackageState.Error, false);
                        }
                        finally { }
                    }
                }
            }
            //当该场考试所有的考场都导入成功之后，自动设置考试记录为“已结束”
            PackageBLL bll = new PackageBLL();
            if (bll.CheckAllPackageImported(examId))
            {
                Exams exam = new Exams(examId);
                exam.ExamEndTime = DateTime.Now;
                examDal.Save(exam);
            }
        }

        /// <summary>
        /// 导入考试结果数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="packageID">导入之后需要更新数据包的状态</param>
        /// <returns></returns>
        public bool ImportExamResultPackage(string fileName, int packageID)
        {
            string directory = GetExtraDirectoryFromExamResultPackage(fileName);
            ExamResultPackage basicPackage = GetExamBasicPackage(directory);
            Package package = packageDal.FindBy(packageID);
            SetState(packageID, Enum_DataPackageState.Importing, false);
            try
            {
                //导入考试场次信息(用于更新场次状态及人数信息)
                ImportExamSessionInfos(basicPackage.ExamSessionInfo);
                //导入作答记录(用于更新完成状态，是否提交等相关)
                ImportAnswerSheetInfos(basicPackage.AnswerSheetInfos);
                //导入作答记录信息
                ImportAnswerSheetDetailInfo(directory);
                //导入考场日志
                ImportLogInfos(basicPackage.CenterExamLog, package.ExamRoomID.Value, package.LocalPriKey);

                SetState(packageID, Enum_DataPackageState.Imported, false);
                return true;
            }
            catch
            {
                SetState(packageID, Enum_DataPackageState.Error, false);
                throw;
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// Replaces the room's logs: existing rows for the room are removed, then each sent entry
        /// is Base64-decoded, decrypted with the private key kept at export and deserialized into a
        /// CenterExamLog.
        /// </summary>
        private void ImportLogInfos(List<BizCenterExamLog> logs, int examRoomId, string priKey)
        {
            CenterExamLogDAL dal = new CenterExamLogDAL();
            Filter_CenterExamLog filter = new Filter_CenterExamLog();
            filter.ExamRoomId = examRoomId;
            dal.Remove(filter.ConvertToQuery());
            List<CenterExamLog> centerExamLogs = new List<CenterExamLog>();
            logs.ForEach(log => {
                CenterExamLog centerExamLog = (CenterExamLog)Security.RSA.RSADecrypt(Convert.FromBase64String(log.OperationInfo), priKey).Deserialize();
                centerExamLogs.Add(centerExamLog);
            }) ;
            dal.Add(centerExamLogs, true);
        }
        #endregion
        #endregion

        /// <summary>
        /// 删除数据包文件并重置其生成状态
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public Enum_Result Delete(int packageId)
        {
            PackageDAL dal = new PackageDAL();
            Package package = dal.FindBy(packageId);
            Enum_Result result;
            try
            {
                string fileName = directory + "/" + package.ExamID + "/" + package.ExamPackageName + ".beldario";
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                Package packageToUpdate = new Package(packageId);
                packageToUpdate.ExamPackageName = "";
                packageToUpdate.GenerateState = Enum_DataPackageState.NoPackage;
                dal.Save(packageToUpdate);
                result = Enum_Result.Success;
            }
            catch
            {
                result = Enum_Result.Failure;
            }
            return result;
        }

        /// <summary>
        /// Removing an exam that has no entry does nothing.
        /// </summary>
        private void RemovePackageGenerateInfo(int examId)
        {
            if (packageGenerateInfos.ContainsKey(examId))
            {
                packageGenerateInfos.Remove(examId);
            }
        }

        /// <summary>
        /// A second call for the same exam keeps the existing entry and its percentage.
        /// </summary>
        private void AddPackageGenerateInfo(int examId)
        {
            if (!packageGenerateInfos.ContainsKey(examId))
            {
                packageGenerateInfos.Add(examId, new PackageGenerateInfo());
            }
        }

        /// <summary>
        /// Only existing entries are updated, so progress for an exam without an entry is dropped.
        /// </summary>
        private void SetProgress(int examId, double percentage)
        {
            PackageGenerateInfo info;
            if (packageGenerateInfos.TryGetValue(examId, out info) && info != null)
            {
                info.Percentage = percentage;
            }
        }

        /// <summary>
        /// 获取结果数据包的生成进度
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public static double GetGenerateProgress(int examId)
        {
            PackageGenerateInfo info;
            if (packageGenerateInfos.TryGetValue(examId, out info) && info != null && info.Percentage < 100)
            {
                return info.Percentage;
            }
            if (progress != null)
            {
                return Convert.ToDouble(progress.PercentDone);
            }
            return 0;
        }

        #region 使用服务器数据库


        /// <summary>
        /// 使用中心内部的SQLEXPRESS
        /// </summary>
        public static void UseCenterServer()
        {
            ConnectionClass.ConnectionString = "Data Source=192.168.0.9\\SQLEXPRESS;Initial Catalog=BELDARIO_Exam;User Id=sa;Password=YOUR_PASSWORD;";
        }

        /// <summary>
        /// 使用校园机内部的SQLEXPRESS
        /// </summary>
        public static void UseSchoolServer()
        {
            ConnectionClass.ConnectionString = "Data Source=.\\SQLEXPRESS;Initial Catalog=Exam-Beldario_School;User Id=sa;Password=YOUR_PASSWORD;";
        }

        #endregion

        /// <summary>
        /// 将未生成成功（生成状态为正在生成）的考务生成信息刷新掉。（设置为生成失败）
        /// </summary>
        /// <remarks>导入界面用到</remarks>
        public void RefreshFailedGenerateInfo()
        {
            Filter_Package filter = new Filter_Package();
            filter.GenerateState = Enum_DataPackageState.GeneratingUnEncrypt;
            Package package = new Package() { GenerateState = Enum_DataPackageState.Error };

            PackageDAL packageDal = new PackageDAL();
            packageDal.Save(package, filter.ConvertToQuery());

            filter = new Filter_Package();
            filter.UploadStates = new Enum_TransState[] { Enum_TransState.Uploading, Enum_TransState.Paused };//上传正在进行中、已开启为未开启
            package = new Package() { UploadState = Enum_TransState.BeginUpload };
            packageDal.Save(package, filter.ConvertToQuery());

            filter = new Filter_Package();
            filter.DownloadStates = new Enum_TransState[] { Enum_TransState.Downloading, Enum_TransState.Paused };//下载正在进行中、已开启为未开启
            package = new Package() { DownloadState = Enum_TransState.BeginDownload };
            packageDal.Save(package, filter.ConvertToQuery());
        }

        /// <summary>
        /// 重开考场
        /// </summary>
        /// <param name="examRoomId"></param>
        public void ReopenExamRoom(int examRoomId, bool changeMachine)
        {
            Filter_Package filter = new Filter_Package();
            filter.ExamRoomID = examRoomId;
            Package package = packageDal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
            if (package != null)
            {
                Package packageToUpdate = new Package();
                packageToUpdate.Id = package.Id;
                packageToUpdate.IsOpen = false;
                packageDal.Save(packageToUpdate);
                //换机重开时，为了方便，把该考场下的所有未开启设备删除
                if (changeMachine)
                {
                    ExamOpenInfoDAL dal = new ExamOpenInfoDAL();
                    Filter_ExamOpenInfo filter_ExamOpenInfo = new Filter_ExamOpenInfo();
                    filter_ExamOpenInfo.ExamRoomId = package.ExamRoomID.Value;
                    dal.Remove(filter_ExamOpenInfo.ConvertToQuery());
                }
            }
        }
    }
}
