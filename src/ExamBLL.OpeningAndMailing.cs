/*
 * Handles the lifecycle transitions of an exam and the exports and mailings that go with them. The
 * open, close and lock-release steps each load the exam and then write a new Exams object holding
 * only the id and the changed fields, inside a TransactionScope. They also cascade to the exam's
 * sessions, package and log. The export methods build a folder tree under a given directory (exam,
 * then exam center, then exam room). They fill it with files produced by other business classes
 * and can zip the tree. The mailing methods reuse those exports as attachments. Every file or
 * folder name built from exam, center or room data passes through ResolveExportPath, which rejects
 * names that would leave the export directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.BLL.Security;
using BELDARIO.Exam.BLL.OtherComponents;

using Framework.SQL;
using System.Threading;
using Framework.Model;
using SevenZip;
using System.Data;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 考试实体类的业务类
    /// </summary>
    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="examId">考试的编号</param>
        /// <returns>操作结果</returns>
        public Enum.Enum_Result OpenExam(int examId)
        {
            // Stays fail when the exam is missing or is not in the 未开始 state; the method returns
            // that result rather than throwing.
            Enum.Enum_Result result = Enum_Result.fail;

            Exams exam = examDAL.FindBy(examId);

            //只对未开始的考试执行开始操作
            if (exam != null && exam.ExamState == Enum_ExamState.未开始)
            {
                // The exam update and every session opening run in one ambient transaction. An
                // exception before Complete leaves the scope uncommitted when it is disposed.
                using (TransactionScope transactionScope = new TransactionScope())
                {
                    //更改考试状态和记录考试开始时间
                    Exams newExam = new Exams(examId);
                    // The new end time is measured from the actual opening moment, not from the
                    // scheduled start.
                    newExam.ExamStartTime = DateTime.Now;
                    // In 不发包 mode the scheduled length is kept, truncated to whole minutes. For
                    // example, a 9:00–11:30 schedule gives 150 minutes, so opening at 9:05 sets
                    // the end to 11:35. Other modes add ExamTime minutes instead, which must then
                    // be non-null.
                    if (exam.ExamMode == Enum_ExamMode.不发包)
                        newExam.ExamEndTime = newExam.ExamStartTime.Value.AddMinutes((int)(exam.ExamEndTime.Value - exam.ExamStartTime.Value).TotalMinutes);
                    else
                        newExam.ExamEndTime = newExam.ExamStartTime.Value.AddMinutes(exam.ExamTime.Value);
                    newExam.ExamState = Enum_ExamState.进行中;
                    // Only the id, start time, end time and state are set on the object passed to
                    // Save.
                    examDAL.Save(newExam);

                    //开启所有考试场次
                    ExamSessionBLL examSessionBll = new ExamSessionBLL();
                    ExamSessionDAL examSessionDal = new ExamSessionDAL();
                    // The session filter is limited to this exam's id. Each matching session is
                    // opened through ExamSessionBLL inside the same scope.
                    Filter_ExamSession filter_Session = new Filter_ExamSession();
                    filter_Session.ExamId = examId;
                    (examSessionDal.FindBy(filter_Session.ConvertToQuery()) as List<ExamSession>).ForEach(examSession =>
                        {
                            examSessionBll.OpenExamSession(examSession.Id.Value);
                        });

                    // Complete is called only after all sessions have opened. The success result
                    // is set after it.
                    transactionScope.Complete();

                    result = Enum_Result.success;
                }
            }


            return result;
        }

        /// <summary>
        /// Releases an exam that is in the 正在编排 state. It stores the password, sets the state to
        /// 未开始, stamps the exam's package with this machine's code and writes a center log entry,
        /// all in one transaction. It throws ApplicationException when the exam is missing or in
        /// any other state.
        /// </summary>
        public void OpenBigExam(int examId, string password)
        {
            Exams exam;

            // A separate ExamBLL carrying the current user id is used both to load and to update
            // the exam.
            ExamBLL _examBll = new ExamBLL(this.CurrentUserId);
            _examBll.RetrieveExamById(examId, out exam);

            CenterExamLogBLL _centerExamLogBll = new CenterExamLogBLL(this.CurrentUserId);

            if (exam != null)
            {
                // Any state other than 正在编排 is rejected before anything is written.
                if (exam.ExamState.Value != Enum_ExamState.正在编排)
                    throw new ApplicationException("考试未被锁定");

                //开启考试
                Exams newExams = new Exams(exam.Id.Value);
                newExams.ExamPassword = password;
                newExams.ExamState = Enum_ExamState.未开始;


                // The machine code becomes the package hash code. It ties the package record to
                // the machine running this call.
                string hashCode = MachineCode.GetMachineCode();

                //开启中心端
                Package package = new Package { ExamPackageHashCode = hashCode };
                // The package is saved against a query built from the exam id, so the hash code
                // goes to the package rows matching this exam.
                Filter_Package filter_Package = new Filter_Package { ExamID = exam.Id.Value };


                // The exam update, the package save and the log entry commit together or not at
                // all.
                using (TransactionScope transactionScope = new TransactionScope())
                {
                    _examBll.Update(newExams);

                    (new PackageDAL()).Save(package, filter_Package.ConvertToQuery());

                    _centerExamLogBll.WriteExamLog(examId, Enum_CenterExamLogType.开启考试, "开启考试");

                    transactionScope.Complete();
                }
            }
            else
            {
                // A missing exam raises an error here, unlike OpenExam, which returns fail.
                throw new ApplicationException("不存在该考试");
            }
        }


        /// <summary>
        /// 结束考试
        /// </summary>
        /// <param name="examId">考试的编号</param>
        /// <returns>操作结果</returns>
        public Enum.Enum_Result CloseExam(int examId)
        {
            // Stays fail unless the exam is in the 进行中 or 闭卷考试 state.
            Enum.Enum_Result result = Enum_Result.fail;

            Exams exam = examDAL.FindBy(examId);

            //只对进行中的考试执行结束操作
            if (exam != null && (exam.ExamState == Enum_ExamState.进行中 || exam.ExamState == Enum_ExamState.闭卷考试))
            {
                // Closing the sessions, updating the exam and deleting registrations share one
                // transaction. A failure in any of them leaves the scope uncommitted.
                using (TransactionScope transactionScope = new TransactionScope())
                {
                    //结束所有考试场次
                    ExamSessionBLL examSessionBll = new ExamSessionBLL();
                    ExamSessionDAL examSessionDal = new ExamSessionDAL();
                    Filter_ExamSession filter_Session = new Filter_ExamSession();
                    filter_Session.ExamId = examId;
                    // The sessions are loaded once. Their ActualStudentCount values come from this
                    // list as it was loaded before the close calls run.
                    var examSessions = (examSessionDal.FindBy(filter_Session.ConvertToQuery()) as List<ExamSession>);
                    int actualStudentsCount = 0;
                    // Each session is closed and its count added, with null counted as 0. For
                    // example, counts of 30, null and 25 give 55.
                    examSessions.ForEach(examSession =>
                    {
                        examSessionBll.CloseExamSession(examSession.Id.Value);
                        //同时统计实际考试的人数 
                        actualStudentsCount += examSession.ActualStudentCount ?? 0;
                    });

                    //更改考试状态和记录考试结束时间
                    Exams newExam = new Exams(examId);
                    // The end time becomes the actual closing moment, which replaces the scheduled
                    // or extended end time.
                    newExam.ExamEndTime = DateTime.Now;
                    newExam.ExamState = Enum_ExamState.已结束;
                    newExam.ActualStudentCount = actualStudentsCount;
                    // The summed student count is stored on the exam together with the 已结束 state.
                    examDAL.Save(newExam);

                    //删除报名信息
                    DeleteRegisterInfos(examId);

                    // DeleteRegisterInfos has already run inside the scope, so the registration
                    // deletion commits together with the close.
                    transactionScope.Complete();

                    result = Enum_Result.success;
                }
            }


            return result;
        }


        /// <summary>
        /// 延长考试结束时间
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="endTime">新的考试结束时间</param>
        internal static void AdjustEndTime(int examId, DateTime endTime)
        {
            // Only moves the end time later. For example, with a current end of 11:00, a request
            // for 11:30 is saved and 10:45 is ignored. The exam must exist and already have an end
            // time.
            if (examDAL.FindBy(examId).ExamEndTime.Value < endTime)
            {
                Exams newExam = new Exams(examId);
                newExam.ExamEndTime = endTime;
                examDAL.Save(newExam);
            }
        }


        /// <summary>
        /// 根据主键查询考试实体
        /// </summary>
        /// <param name="examId">要查询考试主键</param>
        /// <param name="exam">返回值：考试实体</param>
        /// <returns>操作结果</returns>
        public Enum_Result RetrieveExamById(int examId, out Exams exam)
        {
            exam = RetrieveExamById(examId);

            // Always reports success, even when no exam matched and exam is null. Callers must
            // check exam themselves.
            return Enum_Result.success;
        }

        /// <summary>
        /// 根据主键查询考试实体
        /// </summary>
        /// <param name="examId">要查询考试主键</param>
        /// <returns>返回值：考试实体</returns>
        public Exams RetrieveExamById(int examId)
        {
            return examDAL.FindBy(examId);
        }

        /// <summary>
        /// 根据主键集合批量查询考试实体集合
        /// </summary>
        /// <param name="examIds">要查询的考试主键集合</param>
        /// <returns>考试集合</returns>
        public IEnumerable<Exams> RetrieveExamById(IEnumerable<int> examIds)
        {
            // Loads the whole id set in one query through the filter's IDs condition.
            Filter_Exam filter = new Filter_Exam { IDs = examIds };
            return examDAL.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 导出考场管理员及监考信息
        /// </summary>
        /// <param name="examRoomId">考场主键</param>
        /// <param name="directory">导出文件保存目录</param>
        /// <returns>导出的监考账户、考场监考安排文件路径</returns>
        public IEnumerable<string> ExportExamRoomAdminInfo(int examRoomId, string directory)
        {
            // The target directory is created on demand, so callers may pass a path that does not
            // exist yet.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            ExamRoom examRoom = new ExamRoomBLL().RetrieveExamRoomById(examRoomId);
            List<string> filePath = new List<string>();

            // An unknown room id skips the export and returns an empty list.
            if (examRoom != null)
            {
                Filter_BigAdmin filter_BigAdmin = new Filter_BigAdmin();
                filter_BigAdmin.ExamRoomID = examRoomId;
                filter_BigAdmin.ExamID = examRoom.ExamId.Value;
                // Only 主考 and 监考 admins of this room within the room's own exam are exported.
                filter_BigAdmin.AdminTypes = new System.Collections.Generic.List<Enum.Enum_AdminType> { Enum_AdminType.主考, Enum_AdminType.监考 };

                TeacherUserBLL teacherUserBll = new TeacherUserBLL(CurrentUserId);
                // The out parameter replaces the empty list created above with the paths the
                // teacher export produced.
                teacherUserBll.ExportInvigilationAndAdminTeacher(filter_BigAdmin, directory, out filePath, ExportExcel.FileExtensionName._xls);


                if (filePath.Count > 0)
                {
                    // The first exported file is renamed to the room name and id plus a fixed
                    // suffix, keeping its extension. For example, a file ending in ".xls" keeps
                    // ".xls".
                    string fullPath = ResolveExportPath(directory, examRoom.RoomName + "(" + examRoom.Id.Value + ")考场管理员及监考账号" + filePath[0].Substring(filePath[0].LastIndexOf('.')));

                    // An older file of the same name is removed first, because File.Move throws
                    // when the destination already exists.
                    if (File.Exists(fullPath))
                    {
                        File.Delete(fullPath);
                    }

                    File.Move(filePath[0], fullPath);
                    filePath[0] = fullPath;
                }
            }

            // Holds the renamed path in position 0 when a file was produced.
            return filePath;
        }

        /// <summary>
        /// 发送考试考生信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="webRootUrl">考试系统web根路径</param>
        public void SendStudentExamInfos(int examId, string webRootUrl)
        {
            // Test cards are generated and mailed on a new background thread. This call returns
            // immediately and reports neither completion nor errors.
            Thread thread = new Thread(new ParameterizedThreadStart(this.SendStudentTestCards));
            TestCardSendInfo sendInfo = new TestCardSendInfo { ExamId = examId, webRootUrl = webRootUrl };
            thread.Start(sendInfo);
        }

        /// <summary>
        /// Thread entry point. Its argument must be a TestCardSendInfo. It loads the exam's
        /// students and mails each one a generated test card.
        /// </summary>
        private void SendStudentTestCards(object examInfo)
        {
            TestCardSendInfo sendInfo = (TestCardSendInfo)examInfo;
            int examId = sendInfo.ExamId;

            List<ExamStudent> studentList = new ExamStudentBLL().RetrieveStudentsByExamID(examId);

            string addresser = "考试中心";
            string smtpHost = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpHost);
            string smtpUsername = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpUser);
            string smtpUserpassword = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpPassword);

            //发件邮箱
            string mail = smtpUsername.Contains("@") ? smtpUsername : (smtpUsername + smtpHost.Replace("smtp.", "@"));


            // The sender address above is the SMTP user when it already contains '@'. Otherwise it
            // is the user joined to the host with "smtp." turned into "@"; for example, user u and
            // host smtp.d give u@d.
            Mail mailBll = new Mail(mail, addresser, smtpHost, smtpUsername, smtpUserpassword);

            // The exam is loaded once, only for its name in the subject line.
            Exams exam = new ExamBLL().Retrieve(examId, null);
            foreach (var student in studentList)
            {
                // Each student is handled on their own. Any export or send failure is ignored so
                // the remaining students still get mail.
                try
                {
                    // The card is built from the web root URL and the student's test card number
                    // into the temp path. The resulting file is attached.
                    string path=TestCardCreater.ExportTestCard(sendInfo.webRootUrl, student.TestCardNum,GlobleVariable.TempPath);

                    mailBll.Sendmail(student.Email, student.Email, exam.ExamName + " 准考证", "详见附件", path);
                }
                catch
                { }
            }
        }


        /// <summary>
        /// 发送考场管理信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="directory">生成文件目录</param>
        public void SendExamRoomAdminInfos(int examId, string directory)
        {

            // The base directory is created before the exam is checked, so it exists even when the
            // method then throws.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            Exams exam = examDAL.FindBy(examId);

            string addresser = "考试中心";
            string smtpHost = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpHost);
            string smtpUsername = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpUser);
            string smtpUserpassword = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpPassword);
            //发件邮箱
            string mail = "sender@mail.example";

            // A fixed sender address is used here instead of the address derived from the SMTP
            // user.
            Mail mailBll = new Mail(mail, addresser, smtpHost, smtpUsername, smtpUserpassword);


            if (exam != null)
            {
                // A timestamp folder down to fractions of a second separates repeated runs. The
                // exam-named folder inside it holds the per-room folders.
                directory = ResolveExportPath(directory + "/" + DateTime.Now.ToString("yyyyMMddHHmmssffffff"), exam.ExamName + "考务帐号信息");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                ExamRoomBLL examRoomBll = new ExamRoomBLL();
                var examRooms = examRoomBll.RetrieveExamRoomsByExamId(examId);

                string zipPath = null;
                foreach (var examRoom in examRooms)
                {
                    // Each room gets its own folder under the exam folder. The student, admin and
                    // arrangement files are written there.
                    string examRoomDirectory = CreateExamRoomDirectory(directory, examRoom.RoomName);

                    ExportStudentsInfoByExamRoom(examRoom, examRoomDirectory);
                    ExportExamRoomAdminInfo(examRoom.Id.Value, examRoomDirectory);
                    ExportExamArrangeMentByExamRoomId(examRoom.Id.Value, examRoomDirectory);

                    // The zip is built from the whole exam folder, not just this room's folder.
                    // CompressExpoortDirectory then tries to delete that folder.
                    zipPath = CompressExpoortDirectory(directory);
                    
                    // The mail goes to the room's own email address, with the zip just built as
                    // the attachment.
                    mailBll.Sendmail(examRoom.Email, examRoom.Email, "考务信息", "详见附件", zipPath);
                }
            }
            else
            {
                // A missing exam is reported only after the SMTP settings are read and the base
                // directory is created.
                throw new ApplicationException("不存在编号为"+examId+"的考试");
            }
        }

        /// <summary>
        /// 发送考点负责人信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="directory">生成文件目录</param>
        public void SendExamCenterInfos(int examId, string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // All centers share this seconds-resolution timestamp folder within one call.
            directory = directory + "/" + DateTime.Now.ToString("yyMMddHHmmss");

            Exams exam = examDAL.FindBy(examId);


            string addresser = "考试中心";

            string smtpHost = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpHost);
            string smtpUsername = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpUser);
            string smtpUserpassword = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.SmtpPassword);

            //发件邮箱
            string _mail = smtpUsername.Contains("@") ? smtpUsername : (smtpUsername + smtpHost.Replace("smtp.", "@"));

            // The sender is derived in the same way as for student test cards.
            Mail mailBll = new Mail(_mail, addresser, smtpHost, smtpUsername, smtpUserpassword);



            if (exam != null)
            {
                // The copies kept for the mail list go under the application root in a folder
                // named after the exam. ResolveExportPath rejects an exam name that would leave
                // it.
                string packageFileDirectory = ResolveExportPath(GlobleVariable.RootPath + "/packageMailAttachment", exam.ExamName);

                if (!Directory.Exists(packageFileDirectory))
                {
                    Directory.CreateDirectory(packageFileDirectory);
                }

                ExamCenterBLL examCenterBll = new ExamCenterBLL();
                var examCenters = examCenterBll.RetrieveExamCentersByExamID(examId);

                ComGroupBLL comGroupBll = new ComGroupBLL();
                ComGroup comGroup;

                string zipPath = null;

                // The table lists one row per center whose zip was copied: its number, recipient,
                // subject, body and kept attachment path. It is written out as an Excel file at
                // the end.
                DataTable dt = new DataTable();
                dt.Columns.Add("序号", typeof(int));
                dt.Columns.Add("接受者邮箱", typeof(string));
                dt.Columns.Add("收件人", typeof(string));
                dt.Columns.Add("主题", typeof(string));
                dt.Columns.Add("内容", typeof(string));
                dt.Columns.Add("附件", typeof(string));

                // The row number advances only when a row is added, so numbers stay consecutive
                // even when a center fails before its row.
                int dataRowId = 1;
                foreach (var examCenter in examCenters)
                {
                    // The center's school record supplies the recipient address.
                    comGroup = comGroupBll.Retrieve(examCenter.SchoolId.Value);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // Exports the center with compression on. The returned value is the zip path
                    // beside the center folder.
                    zipPath = ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(examCenter.Id.Value, directory, true);
                    try
                    {
                        // Slashes are changed to backslashes so the file name can be cut after the
                        // last backslash. For example, "C:/out/t/CenterA.zip" gives "CenterA.zip".
                        zipPath = zipPath.Replace("/", "\\");
                        var zipName = zipPath.Substring(zipPath.LastIndexOf('\\') + 1);
                        var fileNewPath = (packageFileDirectory + "/" + zipName).Replace("/", "\\");
                        // A zip of the same name already in the kept folder is overwritten.
                        System.IO.File.Copy(zipPath, fileNewPath, true);

                        DataRow row = dt.NewRow();
                        // The row is added before the mail is sent, so a failed send still leaves
                        // the center listed.
                        row["序号"] = dataRowId++;
                        row["接受者邮箱"] = comGroup.Email;
                        row["收件人"] = comGroup.Email;
                        row["主题"] = "考务信息";
                        row["内容"] = "详见附件";
                        row["附件"] = fileNewPath;
                        dt.Rows.Add(row);



                        // The mail attaches the original zip, not the copy. Any failure for this
                        // center is swallowed and the loop moves on.
                        mailBll.Sendmail(comGroup.Email, comGroup.Email, "考务信息", "详见附件", zipPath);
                    }
                    catch
                    { }
                }

                // The summary workbook is written even when no row was added.
                WriteExcel.ExportToExcel(dt, packageFileDirectory + "/邮件信息.xls", "邮件信息");
                
            }
            else
            {
                throw new ApplicationException("不存在编号为" + examId + "的考试");
            }
        }


        /// <summary>
        /// 导出考试“整张纸密码”
        /// </summary>
        /// <param name="examId">考试的编号</param>
        /// <param name="directory">导出文件的保存目录</param>
        /// <param name="compress">导出以后，是否自动压缩</param>
        /// <returns>图纸密码文件保存的目录</returns>
        public string ExportAllExamStartPassword(int examId, string directory, bool compress, bool includeSummaryFile = false)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Without compression the method returns this original directory, not the GUID
            // subfolder holding the files.
            string resultDirectory = directory;//导出操作执行完毕以后，返回导出目录

            Exams exam = examDAL.FindBy(examId);

            if (exam != null)
            {
                // A fresh GUID folder keeps each export apart. The exam-named folder inside it
                // holds the center and room tree.
                directory = ResolveExportPath(directory + "/" + Guid.NewGuid(), exam.ExamName + "开考密码");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                //执行导出操作
                ExportAllExamStartPasswordByExamId(examId, directory);

                // The single Excel summary is optional and is written into the same folder as the
                // per-room text files.
                if (includeSummaryFile)
                {
                    ExportAllExamStartPasswordByExamIdInOneExcel(examId, directory);
                }

                if (compress)
                {
                    // With compression the return value becomes the zip path, and the method tries
                    // to delete the uncompressed folder.
                    resultDirectory = CompressExpoortDirectory(directory);
                }
            }
            else
            {
                throw new ApplicationException("不存在编号为" + examId + "的考试");
            }


            return resultDirectory;
        }

        /// <summary>
        /// 导出考试“整张纸密码”
        /// </summary>
        /// <param name="examId">考试的编号</param>
        /// <param name="directory">导出文件的保存目录</param>
        private void ExportAllExamStartPasswordByExamId(int examId, string directory)
        {
            //导出当前考试下各考场的图纸密码（以考试的考点、考场划分文件夹结构保存在directory目录下）
            List<Package> packageList = new PackageBLL().RetrievePackageByExamId(examId).ToList();

            // The packages are loaded once for the exam and then matched to rooms in memory, with
            // one folder per center and one per room inside it.
            var examCenters = new ExamCenterBLL().RetrieveExamCentersByExamID(examId);
            foreach (var examCenter in examCenters)
            {
                string examCenterDirectory = ResolveExportPath(directory, examCenter.Name);

                if (!Directory.Exists(examCenterDirectory))
                {
                    Directory.CreateDirectory(examCenterDirectory);
                }

                var examRooms = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(examCenter.Id.Value);
                foreach (var examRoom in examRooms)
                {
                    string examRoomDirectory = ResolveExportPath(examCenterDirectory, examRoom.RoomName);

                    if (!Directory.Exists(examRoomDirectory))
                    {
                        Directory.CreateDirectory(examRoomDirectory);
                    }

                    // A room is matched to the first package whose ExamRoomID equals the room id.
                    Package package = packageList.Find(item => item.ExamRoomID == examRoom.Id);

                    // A room without a package keeps an empty folder and gets no password file.
                    if (package != null)
                    {
                        // The package's DESKey is written as the room's opening password text
                        // file.
                        FileOperation.WriteToFile(ResolveExportPath(examRoomDirectory, examRoom.RoomName + "的考试开启密码.txt"), package.DESKey, false);
                    }
                }
            }

        }

        /// <summary>
        /// 导出考试“整张纸密码”
        /// </summary>
        /// <param name="examId">考试的编号</param>
        /// <param name="directory">导出文件的保存目录</param>
        /// <returns></returns>
        private string ExportAllExamStartPasswordByExamIdInOneExcel(int examId, string directory)
        {
            //导出当前考试下各考场的开考密码，汇总到一个Excel文件中
            List<Package> packageList = new PackageBLL().RetrievePackageByExamId(examId).ToList();

            // Rows follow the center order and then the room order. Rooms without a package are
            // left out.
            List<ExamCenter> examCenters = new ExamCenterBLL().RetrieveExamCentersByExamID(examId);
            Exams exam = RetrieveExamById(examId);

            var dt = new DataTable();
            dt.Columns.Add("序号");
            dt.Columns.Add("考点");
            dt.Columns.Add("考场");
            dt.Columns.Add("开考密码");

            // Numbers only the rows actually added, so they run 1, 2, 3 without gaps.
            int i = 1;
            foreach (var examCenter in examCenters)
            {
                var examRooms = new ExamRoomBLL().RetrieveExamRoomsByExamCenterId(examCenter.Id.Value);
                foreach (var examRoom in examRooms)
                {
                    Package package = packageList.Find(item => item.ExamRoomID == examRoom.Id);

                    if (package != null)
                    {
                        var row = dt.NewRow();

                        row[0] = i++;
                        row[1] = examCenter.Name;
                        row[2] = examRoom.RoomName;
                        row[3] = package.DESKey;

                        dt.Rows.Add(row);
                    }
                }
            }

            // The exam must exist here, because its name forms the workbook file name.
            string _filePath = ResolveExportPath(directory, exam.ExamName + "_开考密码(总表).xls");

            WriteExcel.ExportToExcel(dt, _filePath, "各考场开考密码(总表)");

            return _filePath;
        }

        /// <summary>
        /// 导出整场考试所有考场的所有信息（考试安排信息、考场管理员信息、监考员信息、各考场所有考生信息）
        /// </summary>
        /// <param name="examId">考试主键</param>
        /// <param name="directory">导出文件所保存的目录</param>
        /// <param name="compress">导出以后，是否自动压缩</param>
        /// <param name="orgId">学校单位id，如果不为空则只返回此单位的考点</param>
        /// <returns>导出文件存储路径</returns>
        public string ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(int examId, string directory, bool compress, bool needPassword = true,Int32? orgId = null)
        {
            // The base directory is created before the exam is checked.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }


            string resultDirectory = directory;//导出操作执行完毕以后，返回导出目录

            Exams exam = examDAL.FindBy(examId);

            if (exam != null)
            {
                // An exam in the 未安排 state has no arrangement to export and is refused.
                if (exam.ExamState == Enum_ExamState.未安排)
                {
                    throw new ApplicationException("只有编排后的考试才能导出编排信息");
                }


                // The GUID folder keeps repeated exports of the same exam apart.
                directory = ResolveExportPath(directory + "/" + Guid.NewGuid(), exam.ExamName + "考务帐号信息");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var examCenters = new ExamCenterBLL().RetrieveExamCentersByExamID(examId);

                // With orgId set, centers are kept only when their school's parent is orgId or one
                // of orgId's direct children. For example, orgId 5 with children 7 and 9 keeps
                // parents 5, 7 and 9.
                if (orgId != null)
                {
                    //返回父id等于orgId的机构
                    var childOrgList = new ComGroupBLL().Retrieve(new Filter_ComGroup() { Parent_ID = orgId });
                    var allChildIds=childOrgList.Select(item => item.Id.Value);
                    //返回所有子集机构及传入机构的id集合
                    List<int> allOrgIds = allChildIds.ToList();
                    // orgId itself is added so centers directly under it are kept. A null
                    // SchoolParentId counts as 0 and is kept only if 0 is in the set.
                    allOrgIds.Add(orgId.Value);
                    //返回在id查询条件集合里面的考点(父id包含其中)
                    examCenters = examCenters.Where(item => allOrgIds.Contains(item.SchoolParentId.GetValueOrDefault())).ToList();
                }

                examCenters.ForEach(examCenter =>
                    {
                        // Each center is exported uncompressed into the shared exam folder, so one
                        // zip below can hold all of them.
                        ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(examCenter.Id.Value, directory, false,needPassword);
                    });


                if (compress)
                {
                    resultDirectory = CompressExpoortDirectory(directory);
                }
            }
            else
            {
                throw new ApplicationException("不存在编号为" + examId + "的考试");
            }


            // Without compression this is the original directory argument. With compression it is
            // the zip of the exam folder.
            return resultDirectory;
        }


        /// <summary>
        /// 导出某个考点下所有考场的所有信息（考场管理员信息、监考员信息、各考场安排、考场所有考生信息）
        /// </summary>
        /// <param name="examCenterId">考点主键</param>
        /// <param name="directory">导出文件夹所在目录</param>
        /// <param name="compress">导出以后，是否自动压缩</param>
        /// <returns>导出目录，压缩时为考点目录压缩后的zip文件完整路径</returns>
        public string ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(int examCenterId, string directory, bool compress, bool needPassword = true)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }


            // Without compression the return value is this parent directory, not the center folder
            // created below it.
            string resultDirectory = directory;//导出操作执行完毕以后，返回导出目录

            ExamCenter examCenter = new ExamCenterBLL().RetrieveExamCenterByID(examCenterId);

            if (examCenter != null)
            {
                // Everything for this center goes into a folder named after it.
                string rootDirectory = ResolveExportPath(directory, examCenter.Name);

                if (!Directory.Exists(rootDirectory))
                {
                    Directory.CreateDirectory(rootDirectory);
                }

                ExamRoomBLL examRoomBll = new ExamRoomBLL();

                examRoomBll.RetrieveExamRoomsByExamCenterId(examCenterId).ForEach(examRoom =>
                      {
                          // Each room's files go into its own folder under the center folder.
                          string examRoomDirectory = CreateExamRoomDirectory(rootDirectory, examRoom.RoomName);

                          ExportStudentsInfoByExamRoom(examRoom, examRoomDirectory);
                          // With needPassword false, the admin and invigilator account file is
                          // left out of the room folder.
                          if (needPassword)
                              ExportExamRoomAdminInfo(examRoom.Id.Value, examRoomDirectory);
                          ExportExamArrangeMentByExamRoomId(examRoom.Id.Value, examRoomDirectory);
                      });

                //导出考点下各考场的考生安排信息
                ExportExamArrangeMentByExamCenterId(examCenterId, rootDirectory);

                //导出考试说明文件
                ExportExamDescriptionFile(examCenter.ExamId.Value, rootDirectory);


                // Only the center folder is zipped. The returned zip sits beside it in the given
                // directory.
                if (compress)
                {
                    resultDirectory = CompressExpoortDirectory(rootDirectory);
                }
            }
            else
            {
                // An unknown center id raises an error after the directory has been created.
                throw new ApplicationException("不存在编号为" + examCenterId + "的考点");
            }


            return resultDirectory;
        }


        private string CompressExpoortDirectory(string directory)
        {
            // The archive path is the folder path plus ".zip". For example, "out/CenterA" gives
            // "out/CenterA.zip" beside it.
            string resultFilePath = directory + ".zip";

            Compressor.CompressDirectory(directory, resultFilePath, OutArchiveFormat.Zip, CompressionLevel.Normal, null);



            try
            {
                // Deleting the source folder is attempted, and failures are ignored. The folder
                // may remain while the zip path is still returned.
                Directory.Delete(directory, true);
            }
            catch
            {

            }

            return resultFilePath;
        }


        //导出考试说明文件
        private void ExportExamDescriptionFile(int examId, string directory)
        {
            // The exam is assumed to exist, because its fields are read without a null check.
            Exams exam = examDAL.FindBy(examId);

            // An exam without a description file name writes nothing.
            if (!string.IsNullOrEmpty(exam.DescriptionFileName))
            {
                // FileMode.Create overwrites any file of that name. The stored name passes through
                // ResolveExportPath, so one pointing outside the folder throws.
                using (FileStream fs = new FileStream(ResolveExportPath(directory, exam.DescriptionFileName), FileMode.Create))
                {
                    fs.Write(exam.DescriptionFile, 0, exam.DescriptionFile.Length);

                    fs.Close();
                }
            }
        }


        //导出学生信息
        private void ExportStudentsInfoByExamRoom(ExamRoom examRoom, string directory)
        {
            // The student export for the room's exam and room writes its file into the room
            // folder.
            StudentUserBLL studentUserBll = new StudentUserBLL(CurrentUserId);
            var filePath = studentUserBll.ExportExamStudent(examRoom.ExamId.Value, directory, true, null, examRoom.Id.Value, ExportExcel.FileExtensionName._xls).ToList();

            if (filePath.Count > 0)
            {
                // The first file is renamed to the room name and id plus a fixed suffix, with its
                // extension kept.
                string fullPath = ResolveExportPath(directory, examRoom.RoomName + "(" + examRoom.Id.Value + ")考生安排" + filePath[0].Substring(filePath[0].LastIndexOf('.')));
                // No existing file of that name is removed first, so File.Move throws IOException
                // if one is already there.
                File.Move(filePath[0], fullPath);
            }
        }

        //拼接导出路径，并确保结果位于导出目录之内
        private static string ResolveExportPath(string baseDirectory, string name)
        {
            // The base is made absolute with exactly one trailing separator. This stops a sibling
            // such as "exports2" from passing as inside "exports".
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The name may contain separators, so "A/B" produces a nested path. This stays allowed
            // as long as it remains under the base.
            string combined = baseDirectory + "/" + name;
            // The check uses the fully resolved path, so "..\x" or an absolute name fails. The
            // comparison ignores case.
            if (!Path.GetFullPath(combined).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("名称“" + name + "”指向导出目录以外的位置");
            }
            // The unnormalised joined string is returned, not the full path used for the check.
            return combined;
        }

    }
}
