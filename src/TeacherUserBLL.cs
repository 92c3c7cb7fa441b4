/*
 * Manages teacher accounts: creation and update with uniqueness checks, paged retrieval with
 * optional role names, background spreadsheet import, and export of exam administrator credentials
 * to spreadsheet files. The import hands the caller an ImportAsyncRsult at once and a separate
 * thread fills in its Errors, DonePercent, Result and IsCompleted. That thread reads the first
 * sheet into TeacherUser objects. It then runs workbook-duplicate, system-duplicate and
 * school-code checks, which flag rows with DeletedOnImporting instead of removing them, and
 * finally adds the unflagged rows. The export loads BigExamAdmin records for a required exam,
 * fills their display names and credentials through InitExtendProp, then writes either one
 * workbook per exam center or a single workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.BLL.Security;
using System.Threading;
using System.IO;
using System.Transactions;
using NPOI.SS.UserModel;
using BELDARIO.Exam.Model;
using Framework.Model;
using BELDARIO.Exam.SQLServerDAL;
using Framework.SQL;


namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 功能：教师用户类
    /// </summary>
    public class TeacherUserBLL : UserBLL
    {
        /// <summary>
        /// Helpers built in the constructor from CurrentUserId, except examCenterBLL;
        /// InitExtendProp reads exam centers and sessions through them.
        /// </summary>
        ExamBLL examBLL;
        ExamCenterBLL examCenterBLL;
        ClassRoomBLL classRoomBLL;
        ExamSessionBLL examSessionBLL;

        /// <summary>
        /// Password given to imported rows whose password cell is missing or empty;
        /// ConvertToTeacherUser stores it MD5-hashed, like a supplied password.
        /// </summary>
        const string defaultPassWord = "123456";
        /// <summary>
        /// Header text of the first column; a row whose first cell equals it is rejected by
        /// ConvertToTeacherUser, so the header row shows up in the import's Errors as an invalid
        /// row.
        /// </summary>
        const string THead = "用户名";

        /// <summary>
        /// Static, so every instance shares one DAL; the export queries BigExamAdmin records
        /// through it.
        /// </summary>
        private static BigExamAdminDAL bigExamAdminDAL = new BigExamAdminDAL();

        /// <summary>
        /// Delegates with user id 0, so the helper BLLs are also built with id 0.
        /// </summary>
        public TeacherUserBLL()
            : this(0)
        {
        }

        public TeacherUserBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            // The helper BLLs below are built from CurrentUserId, so it has to be assigned before
            // them.
            this.CurrentUserId = CurrentUserID;
            this.examBLL = new ExamBLL(CurrentUserId);
            this.examCenterBLL = new ExamCenterBLL();
            this.classRoomBLL = new ClassRoomBLL(CurrentUserId);
            this.examSessionBLL = new ExamSessionBLL(CurrentUserId);
        }

        /// <summary>
        /// RoleID starts as an empty array so the out value is never null. A missing user or a null
        /// RoleIDs string returns 存在指定ID的实体; otherwise the RoleIDs string is parsed with GetIntList
        /// and 成功 is returned.
        /// </summary>
        private Enum_Result GetRoleIdsForUser(int UserId, out int[] RoleID)
        {
            RoleID = new int[0];
            TeacherUser user = (TeacherUser)teacherUserDAL.FindBy(UserId);

            if (user == null)
            {
                return Enum_Result.存在指定ID的实体;
            }
            if (user.RoleIDs == null)
            {
                return Enum_Result.存在指定ID的实体;
            }
            RoleID = user.RoleIDs.GetIntList().ToArray();
            return Enum_Result.成功;
        }

        public Enum_Result Create(TeacherUser teacherUser)
        {
                // Adds only when neither the person number with this type nor the username is
                // already taken; both conflicts return the same 操作失败, so callers cannot tell which
                // one hit.
                if (!RyhIsExisted(teacherUser.PersonNumber, teacherUser.Type))
                {
                    if (!UserNameIsExisted(teacherUser.UserName))
                    {
                        if (teacherUser.Permision == null)
                        {
                            // A missing permission array is replaced by a new all-zero array of
                            // CountOperation × CountScope bytes.
                            teacherUser.Permision = new byte[BLL_Root.CountOperation * BLL_Root.CountScope];
                        }
                            teacherUserDAL.Add(teacherUser, false);
                        return Enum_Result.成功;
                    }
                    else
                    {
                        return Enum_Result.操作失败;
                    }
                }
                else
                {
                    return Enum_Result.操作失败;
                }
        }
        
        public ImportAsyncRsult ImportTeacherUsersAsync(
            Stream stream, 
            Enum_SpreadSheetExtension extension,
            Encoding encoding, 
            string FaultFillDir = "")
        {
            // Shared with the worker thread; the caller keeps polling this same object after the
            // method returns.
            ImportAsyncRsult resultState = new ImportAsyncRsult()
            {
                 Errors = new List<string>()
            };
            // CSV is rejected here, synchronously, before any thread starts; other unsupported
            // formats are rejected inside the thread and reported through Errors.
            if (extension == Enum_SpreadSheetExtension.CSV)
            {
                throw new ApplicationException("指定的格式暂不支持");
            }

            // Captures stream, extension and resultState; the stream is read on the new thread
            // after this method returns, so it has to stay open until IsCompleted is set.
            ThreadStart starter = delegate
            {
                try
                {
                    IWorkbook workBook = null;

                    if (extension == Enum_SpreadSheetExtension.XLS)
                        workBook = new NPOI.HSSF.UserModel.HSSFWorkbook(stream, false);
                    else if (extension == Enum_SpreadSheetExtension.XLSX)
                        workBook = new NPOI.XSSF.UserModel.XSSFWorkbook(stream);
                    else
                        throw new ApplicationException("指定的格式暂不支持");

                    // Only the first sheet is read. rowIndex counts every row from 1, including
                    // the header, so invalid-row messages use one-based row positions.
                    var rows = workBook.GetSheetAt(0).GetRowEnumerator();
                    int rowIndex = 0;
                    List<TeacherUser> teachers = new List<TeacherUser>();

                    while (rows.MoveNext())
                    {
                        rowIndex++;

                        IRow row = (IRow)rows.Current;
                        TeacherUser item = ConvertToTeacherUser(row);
                        if (item == null)
                        {
                            resultState.Errors.Add(string.Format("第{0}行数据无效", rowIndex));
                            continue;
                        }
                        else
                        {
                            teachers.Add(item);

                            // Any valid row moves progress to 1; the later stages raise it to 2, 3
                            // and 4, and ImportTeacherUsers spreads the rest up to 100.
                            resultState.DonePercent = 1;
                        }
                    }

                    // Order matters: the three checks only set DeletedOnImporting, which keeps
                    // list positions stable for their messages, and ImportTeacherUsers then adds
                    // only the rows that are still unflagged.
                    ProcessSameUserNameInThisWorkBook(ref teachers, ref resultState);
                    ProcessSameUserNameInSystem(ref teachers, ref resultState);
                    ProcessSchoolCode(ref teachers, ref resultState);
                    ImportTeacherUsers(teachers, ref resultState);

                    // Set last, so a caller that sees IsCompleted also sees every error added
                    // above.
                    resultState.IsCompleted = true;
                }
                catch (Exception ex)
                {
                    // An exception from parsing or the checks ends the whole import; the message
                    // becomes an error entry and Result becomes OtherFaults.
                    resultState.Errors.Add(ex.Message);
                    resultState.Result = Enum_Result.OtherFaults;
                    resultState.IsCompleted = true;
                }
            };

            // Set before the thread starts, so a poller sees 成功 unless the thread later overwrites
            // it with OtherFaults.
            resultState.Result = Enum_Result.成功;
            Thread t = new Thread(starter);
            t.Start();

            return resultState;
        }

        private void ProcessSchoolCode(ref List<TeacherUser> teachers, ref ImportAsyncRsult resultState)
        {
            // Collects the codes of every row, flagged ones included, and resolves them in one
            // SchoolBLL call into a school id to code map.
            var codes = from x in teachers select x.SchoolCode;

            SchoolBLL sbll = new SchoolBLL();
            Dictionary<int, string> codesInSystem = sbll.Retrieve(codes.ToList(), false);

            foreach (TeacherUser item in teachers)
            {
                if (item.DeletedOnImporting) continue;

                // An unknown code flags the row, so ImportTeacherUsers skips it.
                if (!codesInSystem.ContainsValue(item.SchoolCode))
                {
                    resultState.Errors.Add(string.Format("第{0}行学校编码错误", teachers.IndexOf(item) + 1));
                    item.DeletedOnImporting = true;
                    continue;
                }

                // If two schools in the map share this code, SingleOrDefault throws and the outer
                // catch in the import thread ends the import.
                KeyValuePair<int, string>? singleOne = (from x in codesInSystem
                                 where x.Value == item.SchoolCode
                                 select x).SingleOrDefault();

                if (singleOne.HasValue)
                    item.Group_ID = singleOne.Value.Key;
            }
        }

        private void ImportTeacherUsers(List<TeacherUser> teachers, ref ImportAsyncRsult resultState)
        {
            // Spreads the remaining progress over the rows actually added. Example with
            // DonePercent 4 and 10 unflagged rows: after the 3rd row 4 + 3*96/10 = 4 + 28 = 32,
            // after the 10th 4 + 96 = 100.
            int sum_percent = 100 - resultState.DonePercent;
            int start_percent = resultState.DonePercent;

            // Counted before the loop; when it is zero the loop never divides.
            int count_really_dodo = (from x in teachers where !x.DeletedOnImporting select x).Count();
            int count_dodoed = 0;

            foreach (TeacherUser teacher in teachers)
            {
                if (!teacher.DeletedOnImporting)
                {
                    try
                    {
                        // Incremented before Add, so a row that fails still counts toward later
                        // percentages, though no percentage is written for the failed row itself.
                        count_dodoed++;

                        teacherUserDAL.Add(teacher, false);

                        resultState.DonePercent = 
                            start_percent + Convert.ToInt32(count_dodoed * sum_percent / count_really_dodo);
                    }
                    catch (Exception ex)
                    {
                        // A failing row gets a position-only error and the loop goes on; the
                        // exception's own message is not kept.
                        resultState.Errors.Add(string.Format("第{0}行发生未知错误", teachers.IndexOf(teacher) + 1));
                        continue;
                    }

                }
            }
        }

        private void ProcessSameUserNameInSystem(ref List<TeacherUser> teachers, ref ImportAsyncRsult resultState)
        {
            // Loads only the UserName column of all users. When there are none, the method returns
            // before setting progress, which stays at its earlier value.
            var ayy = teacherUserDAL.FindAll(new string[] { "UserName" }, false);
            if (ayy == null || ayy.Count == 0) return;
            var teachersInSystem = ayy.ToList();

            string tempUserName = string.Empty;
            for (int i = 0; i < teachers.Count; i++)
            {
                tempUserName = teachers[i].UserName;
                // Exact string comparison; a matching row is flagged even if an earlier check
                // already flagged it, so one row can carry several errors.
                if (teachersInSystem.Exists(x => x.UserName == tempUserName))
                {
                    resultState.Errors.Add(string.Format("第{0}行名为{1}的用户名与系统中现有的用户名冲突", i + 1, tempUserName));
                    teachers[i].DeletedOnImporting = true;
                    continue;
                }
            }

            resultState.DonePercent = 4;
        }

        private void ProcessSameUserNameInThisWorkBook(ref List<TeacherUser> teachers, ref ImportAsyncRsult resultState)
        {
            UserNameEnqualityComparer eqComparer = new UserNameEnqualityComparer();

            // Distinct with UserNameEnqualityComparer is a quick test; the grouping below runs
            // only when it finds fewer distinct names than rows.
            if (teachers.Distinct(eqComparer).Count() < teachers.Count)
            {
                // Grouping uses default string equality on UserName, not the comparer above.
                var grouping_UserName = from x in teachers
                                        group x by x.UserName;

                List<int> list_index = new List<int>();
                List<int> list_index_toDel = new List<int>();
                foreach (IGrouping<string, TeacherUser> item in grouping_UserName)
                {
                    int count = item.Count();
                    if (count > 1)
                    {
                        // Every member of a duplicated group is flagged, not only the later ones.
                        // Example: names a, b, a flags the 1st and 3rd rows and leaves b.
                        foreach (TeacherUser item1 in item)
                        {
                            list_index.Add(teachers.IndexOf(item1) + 1);
                            list_index_toDel.Add(teachers.IndexOf(item1));
                        }

                        // Positions go into placeholder {1} and the name into {0}; list_index is
                        // reset after each group so every message lists only its own group.
                        resultState.Errors.Add(string.Format("第{1}行名为“{0}”的用户名重复", item.Key, list_index.GetString()));
                        list_index = new List<int>();
                    }

                }

                resultState.DonePercent = 2;

                for (int i = 0; i < list_index_toDel.Count; i++)
                {
                    teachers[list_index_toDel[i]].DeletedOnImporting = true;
                }

                resultState.DonePercent = 3;
            }
        }

        private TeacherUser ConvertToTeacherUser(IRow row)
        {
            TeacherUser item = new TeacherUser();
            string stemp = string.Empty;

            // Column 0 is the username; a null cell or the header text rejects the row.
            if (TryGetValue(row.GetCell(0), out stemp))
            {
                if (stemp.Equals(THead)) return null;
                item.UserName = stemp;
            }
            else
            {
                return null;
            }

            // Column 1 is optional. An empty text yields null, and the check below then falls back
            // to the default password.
            if (TryGetValue(row.GetCell(1), out stemp))
            {
                // Stored MD5-hashed, as the default below is and as the login reads it.
                item.Password = stemp.IsNullOrEmpty() ? null : MD5.Encrypt(stemp);
            }
            //默认的密码
            if (item.Password.IsNullOrEmpty())
            {
                item.Password = MD5.Encrypt(defaultPassWord);
            }

            // Columns 2 and 3, real name and school code, are required; a null cell in either
            // rejects the row.
            if (TryGetValue(row.GetCell(2), out  stemp))
            {
                item.RealName = stemp;
            }
            else
            {
                return null;
            }

            if (TryGetValue(row.GetCell(3), out  stemp))
            {
                item.SchoolCode = stemp;
            }
            else
            {
                return null;
            }

            return item;
        }

        /// <summary>
        /// Returns false only for a null cell, which is how the row reports a cell it lacks;
        /// otherwise the cell's ToString text is returned, which may be empty and still counts as
        /// present.
        /// </summary>
        bool TryGetValue(ICell cell, out string content)
        {
            content = string.Empty;

            if (cell == null)
            {
                return false;
            }
            content = cell.ToString();

            return true;
        }

        public Enum_Result Retrieve(Filter_TeacherUsers filter_and,
            int RowsPerPage, int CurrentPageNo,
            out DataList<TeacherUser> result,
            Filter_TeacherUsers filter_or = null,
            bool NeedRoleInfo = false)
        {
            try
            {

                // These two values are written onto the caller's filter object, so the caller sees
                // them changed and deleted and non-teacher users are always excluded.
                filter_and.Active_Flag_NE = Enum_ActiveFlag.已删除;
                filter_and.Type = Enum_UserType.教师用户;
                this.SwitchParams(ref filter_and);

                Framework.Model.Query queryAnd = new Framework.Model.Query();
                queryAnd.AddAndCriterion(filter_and.GetCriterions());
                if (filter_or != null)
                    queryAnd.AddOrCriterion(filter_or.GetCriterions());
                result = new DataList<TeacherUser>();
                int TotalCounts = 0;
                // Start row is one-based: page 3 with 20 rows per page starts at 20*(3-1)+1 = 41.
                List<TeacherUser> get = ((List<TeacherUser>)teacherUserDAL.FindBy(queryAnd, RowsPerPage * (CurrentPageNo - 1) + 1, RowsPerPage, ref TotalCounts));


                if (NeedRoleInfo)
                {
                    RoleInfosBLL roleBLL = new RoleInfosBLL();

                    Filter_RoleInfos f_role = new Filter_RoleInfos();

                    // One role-id lookup and one role query per returned teacher; the same f_role
                    // object is reused with its RoleIDs replaced each time.
                    foreach (var item in get)
                    {
                        List<int> r_ids = UserRoleRangeBindInfosBLL.GetRoleIDs(item.Id.Value);
                        item.RoleIDs = r_ids.GetString();
                        f_role.RoleIDs = r_ids;

                        DataList<RoleInfos> d_roles = roleBLL.Retrieve(f_role, int.MaxValue, 1);

                        // RoleIDs and RoleNames are filled with lists joined by GetString.
                        item.RoleNames = (from x in d_roles.data.rows select x.RoleName).ToList().GetString();
                    }
                }

                result.data.rows = get;
                result.count = TotalCounts;
                return Enum_Result.成功;
            }
            catch (Exception Error)
            {
                // Only the message is carried into the new ApplicationException.
                throw new ApplicationException(Error.Message);
            }
        }

        public Enum_Result Retrieve(int id, out TeacherUser teacher)
        {
            // Returns 成功 whatever FindBy yields, so callers check teacher itself.
            teacher = teacherUserDAL.FindBy(id);
            return Enum_Result.成功;
        }

        public List<TeacherUser> GetAllTeacher()
        {
            DataList<TeacherUser> data = new DataList<TeacherUser>();
            // Goes through Retrieve, which also forces the teacher type and excludes deleted
            // users. One page of int.MaxValue rows makes the start row int.MaxValue*(1-1)+1 = 1.
            Retrieve(
                new Filter_TeacherUsers()
                {
                   Type_NE = Enum_UserType.学生用户
                },
                int.MaxValue, 1, out data);

            return data.data.rows;
        }

        public IList<TeacherUser> RetrieveTeacherByGroupID(int? GroupID)
        {
            Filter_TeacherUsers filter = new Filter_TeacherUsers() 
            { 
                Active_Flag_NE=Enum_ActiveFlag.已删除, 
                Group_ID = GroupID,
                Type = Enum_UserType.教师用户, 
                Type_NE = Enum_UserType.学生用户 
            };
            // Queries the DAL directly, so Retrieve's forced values and SwitchParams do not apply
            // here; the filter sets its own exclusions.
            return teacherUserDAL.FindBy(filter.ConvertToQuery());
        }

        public Enum_Result Update(TeacherUser teacherUser)
        {
            Enum_Result result = Enum_Result.操作失败;
                // Positive Id is an update. The save goes ahead when UserName is null or
                // UserNameIsExisted, given this Id, reports no clash; otherwise the result is
                // 用户名已经存在.
                if (teacherUser.Id > 0)
                {
                    if (teacherUser.UserName == null || UserNameIsExisted(teacherUser.UserName, teacherUser.Id) == false)
                    {
                        teacherUserDAL.Save(teacherUser);
                        result = Enum_Result.成功;
                    }
                    else
                    {
                        result = Enum_Result.用户名已经存在;
                    }
                }
                else
                {
                    // Id 0 means a new user: Id is cleared and Create runs, and the result is
                    // 成功并生成新的ID whatever Create returns. A null or negative Id matches neither
                    // branch and leaves 操作失败.
                    if (teacherUser.Id == 0)
                    {
                        teacherUser.Id = null;
                        Create(teacherUser);
                        result = Enum_Result.成功并生成新的ID;
                    }
                }
            return result;
        }


        //考试负责人班级老师导出监考老师和考场管理员账号密码
        public Enum_Result ExportInvigilationAndAdminTeacher(Filter_BigAdmin f_admin, 
            string path, 
            out List<string> FullFilePath,
            ExportExcel.FileExtensionName FileExtensionName = ExportExcel.FileExtensionName._xml)
        {
            // FullFilePath receives the real path of each workbook written, so callers can find
            // the generated files.
            FullFilePath = new List<string>();

            // Throws PropertyException unless the filter names an exam.
            CheckFilter(f_admin);

            List<BigExamAdmin> examAdmins = bigExamAdminDAL.FindBy(f_admin.ConvertToQuery()).ToList();

            // With no matching records, no file is written and the result is 请刷新后重试.
            if (examAdmins.Count == 0)
            {
                return Enum_Result.请刷新后重试;
            }

            // Names, credentials and contact fields have to be filled before the sheets are
            // written.
            InitExtendProp(examAdmins);

            // The query is deferred and is enumerated only in the branch below; a record without
            // ExamCenterID then throws at .Value.
            var group = from x in examAdmins
                        group x by x.ExamCenterID.Value;

            // Invigilator export: one workbook per exam center, each with an administrator sheet
            // and an invigilator sheet. Any other admin type goes to the single-workbook branch.
            if (f_admin.AdminType == Enum_AdminType.监考老师 ||
                (!f_admin.AdminTypes.IsNullOrTheCountIsZero() && f_admin.AdminTypes.Contains(Enum_AdminType.监考老师)))
            {
                foreach (var examAdmins_group in group)
                {
                    ExportExcel excel = new ExportExcel();


                    // The workbook is named after the center plus a braced Guid, so repeated
                    // exports never reuse a name; WriteStartWorkbook returns the actual path in
                    // realPath.
                    string temp = (from x in examAdmins
                                   where x.ExamCenterID == examAdmins_group.Key
                                   select x).First().ExamCenterName;
                    string realPath = "";

                    excel.WriteStartWorkbook(temp + Guid.NewGuid().ToString("B"), path, out realPath, FileExtensionName);

                    FullFilePath.Add(realPath);

                    // The first sheet holds only 考点管理员 and 督考老师 records of this center.
                    var newGroup_MonitorTeacher = from x in examAdmins_group
                                                  where x.AdminType.Value == Enum_AdminType.考点管理员
                                                    || x.AdminType.Value == Enum_AdminType.督考老师
                                                  select x;
                    // In this branch the name is 考场管理员 unless the filter's AdminType itself is
                    // 考点管理员, which can happen when only AdminTypes contains 监考老师.
                    string eADName = ((f_admin.AdminType == Enum_AdminType.考点管理员) ? "考点管理员" : "考场管理员");

                    // The third argument is the row count as text, header included: 3 records give
                    // "4".
                    excel.WriteStartWorksheet(eADName, "10", newGroup_MonitorTeacher.Count() + 1 + "");
                    string[] heads = { "考试名称", "考点名称", "考场名称", "管理员类型", "用户名", "密码","Email","QQ" };
                    WriteRow(excel, heads);

                    foreach (var item in newGroup_MonitorTeacher)
                    {

                        List<string> tempString = new List<string>();
                        tempString.Add(item.ExamName);
                        tempString.Add(item.ExamCenterName);
                        tempString.Add(item.RoomName);
                        tempString.Add(item.AdminTypeName);

                        tempString.Add(item.Username);
                        tempString.Add(item.Password);

                        tempString.Add(item.Email);
                        tempString.Add(item.QQ);


                        WriteRow(excel, tempString.ToArray());

                    }

                    excel.WriteEndWorksheet();

                    //第二个数据表格
                    var newGroup_ExamAdmin = from x in examAdmins_group
                                             where x.AdminType.Value == Enum_AdminType.监考老师
                                             select x;

                    excel.WriteStartWorksheet("监考老师", "10", newGroup_ExamAdmin.Count() + 1 + "");
                    string[] data_Heads = { "考试名称", "考点名称", "场次名称", "考场名称", "开考时间", "结束时间", "用户名", "密码" };
                    WriteRow(excel, data_Heads);
                    foreach (var item in newGroup_ExamAdmin)
                    {
                        List<string> tempString = new List<string>();
                        tempString.Add(item.ExamName);
                        tempString.Add(item.ExamCenterName);
                        tempString.Add(item.ExamSessionName);
                        tempString.Add(item.RoomName);
                        tempString.Add(item.SessionStartTime);
                        tempString.Add(item.SessionEndTime);

                        tempString.Add(item.Username);
                        tempString.Add(item.Password);

                        WriteRow(excel, tempString.ToArray());
                    }

                    excel.WriteEndWorksheet();

                    // Each workbook is closed before the next center's workbook is started.
                    excel.WriteEndWorkbook();
                }
            }
            else
            {
                ExportExcel excel = new ExportExcel();

                // The single workbook is named after the first record's exam, with a fixed
                // placeholder when that name is empty.
                string temp2 = examAdmins.First().ExamName;
                if (temp2.IsNullOrEmpty())
                {
                    temp2 = "(默认考试名称)";
                }
                string realPath2 = "";
                excel.WriteStartWorkbook(temp2 + Guid.NewGuid().ToString("B"), path, out realPath2, FileExtensionName);

                FullFilePath.Add(realPath2);


                // Every record goes on this one sheet, whatever its admin type.
                excel.WriteStartWorksheet("考点管理员", "10", examAdmins.Count() + 1 + "");
                string[] heads = { "考试名称", "考点名称", "考场名称","管理员类型", "用户名", "密码" ,"Email","QQ"};
                WriteRow(excel, heads);

                foreach (var item in examAdmins)
                {

                    List<string> tempString = new List<string>();
                    tempString.Add(item.ExamName);
                    tempString.Add(item.ExamCenterName);
                    tempString.Add(item.RoomName);
                    tempString.Add(item.AdminTypeName);
                    tempString.Add(item.Username);
                    tempString.Add(item.Password);
                    tempString.Add(item.Email);
                    tempString.Add(item.QQ);

                    WriteRow(excel, tempString.ToArray());

                }
                excel.WriteEndWorksheet();
                excel.WriteEndWorkbook();
            }

            return Enum_Result.成功;
        }
        private void WriteRow(ExportExcel excel, string[] Cells)
        {
            // Every value is written as a String cell, in array order, between the row's start and
            // end calls.
            excel.WriteStartRow();
            foreach (string item in Cells)
            {
                excel.WriteStartCell(item, ExportExcel.CellType.String);
                excel.WriteEndCell();
            }
            excel.WriteEndRow();
        }

       

        private void InitExtendProp(List<BigExamAdmin> eAdmins)
        {
            IEnumerable<int> examIDs, examCenterIDs, examRoomIDs, examSessionIDs, userIDs;
            // Ids are collected first so each entity type is loaded in a single batch instead of
            // once per admin.
            GetAboutExamIDs(eAdmins, out examIDs, out examCenterIDs, out examRoomIDs, out examSessionIDs, out userIDs);

            List<Exams> big_exam = new List<Exams>();
            List<ExamCenter> big_eCenter = new List<ExamCenter>();
            List<ExamRoom> big_room = new List<ExamRoom>();
            List<ExamSession> big_session = new List<ExamSession>();
            List<UserInfo> big_tUser = new List<UserInfo>();


            big_exam = new ExamBLL().RetrieveExamsBrief(examIDs.Distinct()).ToList();
            Filter_ExamCenter f_eCenter = new Filter_ExamCenter();
            f_eCenter.IDs = examCenterIDs.ToList();
            big_eCenter = examCenterBLL.Retrieve(f_eCenter);

            ComGroupBLL comGroupBll = new ComGroupBLL();

            // Rooms and sessions are queried only when there are ids; exams, centers and users are
            // queried unconditionally.
            if (examRoomIDs.Count() > 0)
            {
                DataList<ExamRoom> rooms;
                examRoomBLL.RetrieveExamRoomByIds(examRoomIDs.ToList(), out rooms);
                big_room = rooms.data.rows;
            }
            if (examSessionIDs.Count() > 0)
            {
                Filter_ExamSession f_session = new Filter_ExamSession();
                f_session.Ids = examSessionIDs.ToList();
                examSessionBLL.Retrieve(f_session, out big_session, false);
            }
            Filter_UserInfo f_tUser = new Filter_UserInfo();
            f_tUser.Ids = userIDs.ToList();
            DataList<UserInfo> t_users;
            base.Retrieve(f_tUser, int.MaxValue, 1, out t_users);
            big_tUser = t_users.data.rows;

            // id to text maps. Session and user entries pack several fields into one comma-joined
            // string that is split again below.
            Dictionary<int, string> exam_DIC = new Dictionary<int, string>();
            Dictionary<int, string> examCenter_DIC = new Dictionary<int, string>();
            Dictionary<int, string> examSession_DIC = new Dictionary<int, string>();
            Dictionary<int, string> examRoom_DIC = new Dictionary<int, string>();
            Dictionary<int, string> examTeacher_DIC = new Dictionary<int, string>();
            Dictionary<string, string> adminType_DIC = new Dictionary<string, string>();

            ConvertListToDic(big_exam, exam_DIC);
            ConvertListToDic(big_eCenter, examCenter_DIC);
            ConvertListToDic(big_room, examRoom_DIC);
            ConvertListToDic(big_session, examSession_DIC);
            ConvertListToDic(big_tUser, examTeacher_DIC);
            ConvertListToDic(typeof(Enum_AdminType), adminType_DIC);

            eAdmins.ForEach(x =>
            {
                // Exam, session and user lookups index directly, so every such id on an admin must
                // have been loaded; center and room lookups check the key first.
                if (exam_DIC.Count > 0)
                {
                    if (x.ExamID.HasValue)
                        x.ExamName = exam_DIC[x.ExamID.Value];
                }

                if (examCenter_DIC.Count > 0)
                {
                    if (x.ExamCenterID.HasValue)
                    {
                        if (examCenter_DIC.Keys.Contains(x.ExamCenterID.Value))
                        {
                            x.ExamCenterName = examCenter_DIC[x.ExamCenterID.Value];
                            // One ComGroup lookup per admin, keyed by the center's SchoolId,
                            // supplies the Email and QQ columns of the export.
                            ComGroup comses=comGroupBll.Retrieve(big_eCenter.First(item => item.Id==x.ExamCenterID.Value).SchoolId.Value);
                            x.Email = comses.Email;
                            x.QQ = comses.QQ;
                        }
                    }
                }

                if (examSession_DIC.Count > 0)
                {
                    if (x.ExamSessionID.HasValue)
                    {
                        // Splits "Name,Start,End" back into three parts; a comma inside the
                        // session name would shift the fields.
                        string[] temp = examSession_DIC[x.ExamSessionID.Value].Split(new char[] { ',' });
                        x.ExamSessionName = temp[0];
                        x.SessionStartTime = temp[1];
                        x.SessionEndTime = temp[2];
                    }
                }

                if (examRoom_DIC.Count > 0)
                {
                    if (x.ExamRoomID.HasValue)
                    {
                        if (examRoom_DIC.Keys.Contains(x.ExamRoomID.Value))
                        {
                            x.RoomName = examRoom_DIC[x.ExamRoomID.Value];
                        }
                    }
                }

                if (examTeacher_DIC.Count > 0)
                {
                    if (x.UserID.HasValue)
                    {
                        string[] temp = examTeacher_DIC[x.UserID.Value].Split(new char[] { ',' });
                        // Username and Password are set only when the split gives exactly two
                        // parts, so a comma in either value leaves both unset.
                        if (temp.Count() == 2)
                        {
                            x.Username = temp[0];
                            x.Password = temp[1];
                        }
                    }
                }

                if (adminType_DIC.Count > 0)
                {
                    if (x.AdminType.HasValue)
                    {
                        // The dictionary only gates this step; the name itself comes from
                        // EnumDescription.ToDescription.
                        x.AdminTypeName = EnumDescription.ToDescription(x.AdminType);
                    }
                }


            });
        }

        private void ConvertListToDic(Type type, Dictionary<string, string> adminType_DIC)
        {
            // Dictionary.Add throws on a repeated EnumValue.
            EnumDescription.GetEnumInfo(type).ForEach(x => adminType_DIC.Add(x.EnumValue, x.Description));
        }

        private void ConvertListToDic(List<UserInfo> big_tUser, Dictionary<int, string> examTeacher_DIC)
        {
            if (big_tUser.Count == 0) return;

            foreach (var item in big_tUser)
            {
                // Joined as "UserName,Password" for the split in InitExtendProp; a repeated Id
                // makes Add throw.
                examTeacher_DIC.Add(item.Id.Value,
                   string.Concat(item.UserName, ",", item.Password));
            }
        }

        private void ConvertListToDic(List<ExamSession> big_session, Dictionary<int, string> examSession_DIC)
        {
            if (big_session.Count == 0) return;

            // Joined as "Name,StartTime,EndTime" for the three-way split in InitExtendProp.
            big_session.ForEach(x =>
                examSession_DIC.Add(x.Id.Value,
                string.Concat(x.Name, ",", x.StartTime, ",", x.EndTime))
                );
        }

        private void ConvertListToDic(List<ExamRoom> big_room, Dictionary<int, string> examRoom_DIC)
        {
            if (big_room.Count == 0) return;

            // Room id to room name; a null Id throws at .Value.
            big_room.ForEach(x =>
                examRoom_DIC.Add(x.Id.Value, x.RoomName)
                );
        }

        private void ConvertListToDic(List<ExamCenter> big_eCenter, Dictionary<int, string> examCenter_DIC)
        {
            if (big_eCenter.Count == 0) return;

            // Center id to center name, used for the sheet cells and to find the center for
            // ComGroup.
            big_eCenter.ForEach(x =>
                examCenter_DIC.Add(x.Id.Value, x.Name)
                );
        }

        private void ConvertListToDic(List<Exams> big_exam, Dictionary<int, string> exam_DIC)
        {
            if (big_exam.Count == 0) return;

            // Exam id to exam name.
            big_exam.ForEach(x =>
                exam_DIC.Add(x.Id.Value, x.ExamName)
                );
        }

        private void GetAboutExamIDs(IList<BigExamAdmin> eAdmins,
            out IEnumerable<int> examIDs,
            out IEnumerable<int> examCenterIDs,
            out IEnumerable<int> examRoomIDs,
            out IEnumerable<int> examSessionIDs,
            out IEnumerable<int> userIDs)
        {
            // SkipWhile drops only leading zeros: ids [0, 5, 0, 7] give [5, 0, 7]. The sequences
            // are deferred and re-evaluated each time they are enumerated.
            examIDs = (from x in eAdmins
                       select x.ExamID ?? 0).SkipWhile(x => x == 0);

            examCenterIDs = (from x in eAdmins
                             select x.ExamCenterID ?? 0).SkipWhile(x => x == 0);
            DataList<ExamRoom> rooms;
            // Room ids come from every room of the listed exams, not from the admins' own
            // ExamRoomID.
            examRoomBLL.RetrieveExamRoomsByExamIds(examIDs.ToList(), out rooms);
            examRoomIDs = (from x in rooms.data.rows
                           select x.Id ?? 0).SkipWhile(x => x == 0);

            examSessionIDs = (from x in eAdmins
                              select x.ExamSessionID ?? 0).SkipWhile(x => x == 0);

            userIDs = (from x in eAdmins
                       select x.UserID ?? 0).SkipWhile(x => x == 0);
        }

        private void CheckFilter(Filter_BigAdmin f_admin)
        {
            // Either ExamID or a non-empty ExamIDs satisfies the check.
            if (!f_admin.ExamID.HasValue && f_admin.ExamIDs.IsNullOrTheCountIsZero())
            {
                throw new PropertyException("必须指定考试");
            }
        }
    }
}
