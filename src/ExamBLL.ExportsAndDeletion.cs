/*
 * Implements exam export, statistics, retrieval and deletion for the exam business layer. The
 * score export gathers answer sheets, practical sub-scores and student records in batches, then
 * writes one sheet per call to an .xls file under GlobleVariable.TempPath and returns the file
 * name. The statistics methods map each exam center's school area code to a city-level code and
 * aggregate student or open-package counts per city name. Smaller helpers set pass scores, delete
 * exams logically or physically, validate exam properties before creation, and build paper sets
 * from a solution or a union paper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;

using Framework.Model;
using BELDARIO.Exam.Model.Filter;
using System.Collections;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.IO;
using DataAdapter;
using NPOI.POIFS.FileSystem;
using NPOI.HPSF;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// 导出考场时间安排表
        /// </summary>
        /// <param name="examRoomId"></param>
        /// <param name="directory"></param>
        private void ExportExamArrangeMentByExamRoomId(int examRoomId, string directory)
        {
            // Delegates the whole export to ExamSessionBLL, which writes its output into the given
            // directory.
            ExamSessionBLL examSessionBLL = new ExamSessionBLL();
            examSessionBLL.ExportExamSessionInfosToExcelByExamRoomId(examRoomId, directory);
        }

        /// <summary>
        /// 按考点导出考场时间安排表
        /// </summary>
        /// <param name="examCenterId"></param>
        /// <param name="directory"></param>
        private void ExportExamArrangeMentByExamCenterId(int examCenterId, string directory)
        {
            ExamSessionBLL examSessionBLL = new ExamSessionBLL();
            examSessionBLL.ExportExamSessionInfosToExcelByExamCenterId(examCenterId, directory);
        }

        /// <summary>
        /// 创建考场目录
        /// </summary>
        /// <param name="examRoomName"></param>
        /// <returns></returns>
        private string CreateExamRoomDirectory(string directory, string examRoomName)
        {
            // The path is joined with a forward slash; an existing directory is reused as is, so
            // repeated calls for the same room return the same path.
            string examRoomPath = directory + "/" + examRoomName;
            if (!Directory.Exists(examRoomPath))
            {
                Directory.CreateDirectory(examRoomPath);
            }
            return examRoomPath;
        }

        public void SetPassScore(int examId, double score)
        {
            // Only the id and PassScore are set on a fresh Exams instance before it is passed to
            // the DAL's Save.
            Exams exam = new Exams(examId);
            exam.PassScore = score;
            examDAL.Save(exam);
        }

        public void DeleteOldExams(DateTime deadTime)
        {
            // Only exams that are already in the Deleted state and ended before deadTime match, so
            // this removes logically deleted exams past the cutoff.
            Filter_Exam examFilter = new Filter_Exam();
            examFilter.ExamEndTimeLessThan = deadTime;
            examFilter.State = Enum_State.Deleted;
            examDAL.Remove(examFilter.ConvertToQuery());
        }

        public IList<Exams> RetrieveAll()
        {
            return examDAL.FindAll();
        }

        public IList<Exams> RetrieveAll(string propertyName)
        {
            return examDAL.FindAll(propertyName);
        }

        /// <summary>
        /// 获取某个用户能管理的考试集合
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns></returns>
        public IEnumerable<int> RetrieveCanManageExamIdsByUserId(int userId)
        {
            // The permission check below needs this BLL instance, built with the same user id that
            // is being queried.
            UserRoleRangeBindInfosBLL userRoleRangeBindInfosBLL = new UserRoleRangeBindInfosBLL(userId);

            IEnumerable<int> result = new List<int>();
            UserInfo currentUser;
            new UserBLL().Retrieve(userId, out currentUser);
            // Three exclusive branches: 省厅人员 users get the exams they administer, users with the
            // 查看所有考试 special permission get every exam id, and everyone else gets the exams they
            // are bound to by identity.
            if (currentUser.Type == Enum_UserType.省厅人员)
            {
                BigExamAdminBLL bigExamAdminBLL = new BigExamAdminBLL();
                result = bigExamAdminBLL.RetrieveByAdminId(userId).Select(delegate(BigExamAdmin item)
                {
                    // A record with a null ExamID throws InvalidOperationException when the
                    // sequence is enumerated, because Nullable.Value is read.
                    return item.ExamID.Value;
                });
            }
            else if (userRoleRangeBindInfosBLL.CheckSpecialPermisionOfUser(userId,Enum_Operations.查看所有考试))
            {
                result = examDAL.FindAll("id").Select(delegate(Exams item)
                {
                    return item.Id.Value;
                });
            }
            else
            {
                ExamIdentityUserBindInfosBLL examIdentityUserBindInfosBLL =
              new ExamIdentityUserBindInfosBLL(userId);
                IList<ExamIdentityUserBindInfos> examIdentityUserBindInfosList =
                    examIdentityUserBindInfosBLL.Retrieve(new Filter_ExamIdentityUserBindInfos() { UserID = userId });

                // A user can be bound to one exam under several identities, so Distinct collapses
                // the repeats; the other two branches do not apply Distinct.
                result = examIdentityUserBindInfosList.Select(delegate(ExamIdentityUserBindInfos item)
                {
                    return item.ExamID.Value;
                }
                    ).Distinct();
            }
            return result;
        }

        /// <summary>
        /// 获取考试信息（状态）
        /// </summary>
        /// <param name="examStates"></param>
        /// <returns></returns>
        public IEnumerable<Exams> RetrieveExamsByState(params Enum_ExamState[] examStates)
        {
            Filter_Exam filter = new Filter_Exam() ;
            // The params array becomes the state list of the filter; calling with no arguments
            // passes an empty list to the query.
            filter.ExamStates = examStates.ToList();
            return examDAL.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 获取省市各考点学生数(暂停使用)
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public IEnumerable<CityStudents> GetAllCityStudents(int examId)
        {
            List<CityStudents> lstResult = new List<CityStudents>();
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            List<ExamCenter> lstCenter = new ExamCenterBLL().RetrieveExamCentersByExamID(examId);
            string area;
            // Holds the municipality-level codes that the normalisation below treats as already
            // being city codes.
            string[] specialCity = new string[] { "110000", "310000", "120000", "500000" };
            foreach (ExamCenter item in lstCenter)
            {
                // SchoolId.Value throws if a center has no school; centers whose group lookup
                // returns null are skipped without adding a row.
                ComGroup com = comGroupBLL.Retrieve(item.SchoolId.Value);
                if (com != null)
                {
                    // Normalises an area code to city level: codes starting 11, 31, 12 or 50
                    // become the two-digit prefix plus 0000 (310115 becomes 310000), a province
                    // code ending 0000 becomes its first city (440000 becomes 440100), and a
                    // district code loses its last two digits (440305 becomes 440300).
                    if (com.AreaCode.StartsWith("11") || com.AreaCode.StartsWith("31") || com.AreaCode.StartsWith("12") || com.AreaCode.StartsWith("50"))
                    {
                        // The normalised code is written back onto the retrieved ComGroup object
                        // rather than into a local variable.
                        com.AreaCode = com.AreaCode.Substring(0, 2) + "0000";
                    }
                    else if (!specialCity.Contains(com.AreaCode))
                    {
                        if (com.AreaCode.EndsWith("0000"))
                        {
                            com.AreaCode = com.AreaCode.Replace("0000", "0100");
                        }
                        else if (!com.AreaCode.EndsWith("00"))
                        {
                            com.AreaCode = com.AreaCode.Remove(com.AreaCode.Length - 2) + "00";
                        }
                    }
                    BaseCode areaCode = BaseCodeBLL.GetAreaItem(com.AreaCode);
                    if (areaCode != null)
                    {
                        // The last character of the area name is dropped before it is used as
                        // CityName; centers whose code has no area entry are left out.
                        area = areaCode.Name.Remove(areaCode.Name.Length - 1);
                        // One entry is added per exam center, so several centers in the same city
                        // produce several rows with the same CityName.
                        lstResult.Add(new CityStudents()
                        {
                            CityName = area,
                            Count = item.StudentCount.GetValueOrDefault(0)
                        });
                    }
                }

            }
            return lstResult;

        }

        /// <summary>
        /// 获取省市各考点开考情况
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public IEnumerable<ExamCenterOpenStatus> GetExamCenterOpenStatus(int examId)
        {
            String areaName = string.Empty;
            List<ExamCenterOpenStatus> lstResult = new List<ExamCenterOpenStatus>();
            PackageBLL packageBLL = new PackageBLL();
            IEnumerable<Package> lstPackage = packageBLL.RetrievePackageByExamId(examId);
            // Rooms are grouped by ExamCenterId, so each group holds one center's rooms; a room
            // with a null center id throws at item.Key.Value below.
            IEnumerable<IGrouping<int?, ExamRoom>> group = new ExamRoomBLL().RetrieveExamRoomsByExamId(examId).GroupBy(item => item.ExamCenterId);
            ExamCenterBLL examCenterBLL = new ExamCenterBLL();
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            // Same city-level code normalisation as GetAllCityStudents, repeated for each center
            // group.
            string[] specialCity = new string[] { "110000", "310000", "120000", "500000" };

            foreach (IGrouping<int?, ExamRoom> item in group)
            {
                ExamCenter ex = examCenterBLL.RetrieveExamCenterByID(item.Key.Value);
                ComGroup com = comGroupBLL.Retrieve(ex.SchoolId.Value);
                if (com != null)
                {
                    if (com.AreaCode.StartsWith("11") || com.AreaCode.StartsWith("31") || com.AreaCode.StartsWith("12") || com.AreaCode.StartsWith("50"))
                    {
                        com.AreaCode = com.AreaCode.Substring(0, 2) + "0000";
                    }
                    else if (!specialCity.Contains(com.AreaCode))
                    {
                        if (com.AreaCode.EndsWith("0000"))
                        {
                            com.AreaCode = com.AreaCode.Replace("0000", "0100");
                        }
                        else if (!com.AreaCode.EndsWith("00"))
                        {
                            com.AreaCode = com.AreaCode.Remove(com.AreaCode.Length - 2) + "00";
                        }
                    }
                    BaseCode areaCode = BaseCodeBLL.GetAreaItem(com.AreaCode);
                    if (areaCode != null)
                    {
                        areaName = areaCode.Name.Remove(areaCode.Name.Length - 1);

                        ExamCenterOpenStatus existStatus =
                            lstResult.FirstOrDefault(t => t.CityName == areaName);
                        // Counts the packages that are marked open and belong to any room in this
                        // center's group; a null IsOpen counts as closed.
                        int openCount = lstPackage.Count(delegate(Package pak)
                        {
                            return item
                            .Select(t => (int?)t.Id)
                            .Contains(pak.ExamRoomID)
                            && pak.IsOpen.GetValueOrDefault();
                        }
                        );
                        // Results are keyed by city name: a second center in the same city adds
                        // its count to the existing entry, e.g. centers with 3 and 2 open packages
                        // give one row with OpenCount 5.
                        if (existStatus != null)
                        {
                            existStatus.OpenCount += openCount;
                            continue;
                        }

                        lstResult.Add(new ExamCenterOpenStatus()
                        {
                            CityName = areaName,
                            OpenCount = openCount
                        });
                    }
                }

            }
            return lstResult;
        }

        /// <summary>
        /// 导出考试分数
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="orgid">企业Id（企业登录）</param>
        /// <param name="companyId">机构Id（机构登录）</param>
        /// <param name="needObjScore">是否需要理论成绩</param>
        /// <param name="allexams">是否所有考试（考向未通过学生追加成绩）</param>
        /// <returns></returns>
        public string ExportExamScore(int examId, int? orgid = null, int? companyId = null,
            bool needObjScore = true, bool allexams = false, string lastName = "成绩表", bool needComment = true)
        {
            // temp only receives the total count from the paged answer-sheet calls and is not used
            // afterwards.
            int temp; IEnumerable<AnswerSheet> asheets;
            int? examIdtemp = examId;
            if (allexams)
            {
                // A null exam id is passed down to the retrievals below when allexams is set, in
                // place of the single exam id.
                examIdtemp = null;
            }

            if (companyId != null)
            {
                // The company id takes precedence; when it is null, orgid must have a value or
                // Value throws. Page size int.MaxValue fetches every row in one page.
                asheets = new AnswerSheetBLL().RetrieveByExamIdAndCompanyId(examIdtemp, companyId.Value, 1, int.MaxValue, out temp);
            }
            else
            {
                asheets = new AnswerSheetBLL().RetrieveByExamIdAndOrgId(examIdtemp, orgid.Value, 1, int.MaxValue, out temp);
            }
            List<int> userIds = new List<int>(); List<SubScore> allSubScores = new List<SubScore>();
            SubScoreDAL dal = new SubScoreDAL();
            Filter_SubScore subScoreFilter = new Filter_SubScore();
            // Only sub-scores recorded after the date two years before today are loaded.
            subScoreFilter.TimeGreaterThan = DateTime.Now.Date.AddYears(-2);
            int taskCount = 0;int pageSize=1000;
            IEnumerable<string> Allidcards = asheets.Select(item => item.IDCardNumber);
            userIds = asheets.Select(item => item.UserID.Value).Distinct().ToList();
            // ID card numbers are sent in batches of 1000 to keep each query's list bounded; 2500
            // cards give three queries of 1000, 1000 and 500.
            while (taskCount < Allidcards.Count())
            {
                IEnumerable<string> idCards = Allidcards.Skip(taskCount).Take(pageSize);
                subScoreFilter.IDcards = idCards;
                allSubScores.AddRange(dal.FindBy(subScoreFilter.ConvertToQuery()));
                taskCount = taskCount + pageSize;
            }
           
            if (allexams)
            {
                // Keeps each person's most recent sub-score by DateTime, then drops the answer
                // sheets of anyone whose latest sub-score passed, so only people who have not yet
                // passed remain.
                allSubScores = allSubScores.OrderByDescending(item => item.DateTime).GroupBy(item => item.IdCardNumber).Select(item => item.FirstOrDefault()).ToList();
                IEnumerable<string> passedIdCards = allSubScores.Where(item => item.Passed.GetValueOrDefault()).Select(item => item.IdCardNumber).Distinct();
                userIds = asheets.Where(item => !passedIdCards.Contains(item.IDCardNumber)).Select(item => item.UserID.Value).ToList();
                asheets = asheets.Where(item => !passedIdCards.Contains(item.IDCardNumber));
            }

            ExamStudentBLL examStudentBll = new ExamStudentBLL();
            List<ExamStudent> examStudents = new List<ExamStudent>();
            // User ids are queried in chunks of 1500; in the allexams case the list is not
            // de-duplicated, so the same user can appear in more than one chunk.
            for (int i = 0; i < userIds.Count(); i += 1500)
            {
                int[] idsTemp = userIds.Skip(i).Take(1500).ToArray();
                examStudents.AddRange(examStudentBll.RetrieveStudentByExamIdAndUserId(examIdtemp, idsTemp));
            }

            // Every exam is loaded once, and its Id, name and pass score (0 when unset) are passed
            // to q for the name and pass-score lookups below.
            IEnumerable<q<int?, string, double>> exams = RetrieveAll().Select(
              item => new q<int?, string, double>(item.Id, item.ExamName, item.PassScore.GetValueOrDefault()));
            // The projection is lazy and runs during the row loop; each sheet's latest sub-score
            // is chosen by highest Id, with 0 for score and pass score when the person has none.
            var needfields = asheets.Select(item =>
                new o<string, string, string, string, string, double, double, AnswerSheet>
                (examStudents.FirstOrDefault(t => t.UserID == item.UserID).StudentNum
                , item.StudentName, exams.FirstOrDefault(t => t.id == item.ExamID).name,
                item.SchoolName, (item.ObjectiveScore.GetValueOrDefault() >=
                    exams.FirstOrDefault(t => t.id == item.ExamID).passScore ? "合格" : "不合格"),
                allSubScores.Where(t => t.IdCardNumber == item.IDCardNumber).OrderByDescending(t => t.Id)
                .FirstOrDefault() == null ? 0 : allSubScores.Where(t => t.IdCardNumber == item.IDCardNumber)
                .OrderByDescending(t =>t.Id).FirstOrDefault().Score.GetValueOrDefault(),
                allSubScores.Where(t=>t.IdCardNumber==item.IDCardNumber).OrderByDescending(t=>t.Id)
                .FirstOrDefault()==null?0: allSubScores.Where(t => t.IdCardNumber == item.IDCardNumber)
                .OrderByDescending(t => t.Id).FirstOrDefault().PassScore.GetValueOrDefault(),
                item));
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            ComGroup com;
            if (companyId != null)
            {
                com = comGroupBLL.Retrieve(companyId.Value);
            }
            else
            {
                com = comGroupBLL.Retrieve(orgid.Value);
            }
            // The file name prefix is 所有考试 when exporting all exams, otherwise the selected exam's
            // name.
            string pre = "所有考试";
            if (!allexams)
            {
                pre = exams.FirstOrDefault(item => item.id == examId).name;
            }
            string fileName = pre + "-" + com.Name + "-" + lastName + ".xls";
            
            // The file is written to the temp path with a backslash separator, while only the bare
            // file name is returned to the caller.
            string sFullPath = GlobleVariable.TempPath + "\\" + fileName;
            HSSFWorkbook hssfworkbook = new HSSFWorkbook();
            ISheet ExcelSheet = hssfworkbook.CreateSheet("sheet1");

            int rowIndex = 0;
            IRow row1 = ExcelSheet.CreateRow(rowIndex++);
            int cellIndex = 0;
            // Header cells are created in a fixed order with two optional columns; with
            // needObjScore false and needComment true there are seven columns.
            row1.CreateCell(cellIndex++).SetCellValue("身份证号");
            row1.CreateCell(cellIndex++).SetCellValue("姓名");
            row1.CreateCell(cellIndex++).SetCellValue("实操成绩");
            row1.CreateCell(cellIndex++).SetCellValue("实操合格线");
            if (needObjScore)
            {
                row1.CreateCell(cellIndex++).SetCellValue("理论成绩");
            }
            row1.CreateCell(cellIndex++).SetCellValue("单位名称");
            row1.CreateCell(cellIndex++).SetCellValue("考试名称");
            if (needComment)
            {
                row1.CreateCell(cellIndex++).SetCellValue("备注");
            }
            foreach (var asheet in needfields)
            {
                IRow row;
                row = ExcelSheet.CreateRow(rowIndex++);
                // Each data row must follow the same optional-column conditions as the header so
                // that values stay under their titles.
                cellIndex = 0;
                row.CreateCell(cellIndex++).SetCellValue(asheet.idCardNo);
                row.CreateCell(cellIndex++).SetCellValue(asheet.name);
                row.CreateCell(cellIndex++).SetCellValue(asheet.subScore);
                row.CreateCell(cellIndex++).SetCellValue(asheet.subPassCore);
                if (needObjScore)
                {
                    row.CreateCell(cellIndex++).SetCellValue(asheet.objScore);
                }
                row.CreateCell(cellIndex++).SetCellValue(asheet.companyName);
                row.CreateCell(cellIndex++).SetCellValue(asheet.examName);
                if (needComment)
                {
                    row.CreateCell(cellIndex++).SetCellValue(GetComment(asheet.answerSheet));
                }
            }
            // File.Create overwrites any earlier export with the same name, and the using block
            // closes the stream once the workbook is written.
            using (FileStream excel = System.IO.File.Create(sFullPath))
            {
                hssfworkbook.Write(excel);
            }

            return fileName;
        }

        private string GetComment(AnswerSheet asheet)
        {
            List<string> str = new List<string>();
            // A missing end time means the student never finished and is marked 缺考.
            if (asheet.ExamEndTime == null)
            {
                str.Add("缺考");
            }
            if (asheet.StudentState.HasValue)
            {
                // The center-recorded state wins when set; otherwise the student's own state is
                // used, and 舞弊 in the effective state adds the cheating note.
                if (asheet.CenterStudentState.GetValueOrDefault(asheet.StudentState.GetValueOrDefault(Enum_StudentState.正常))
                    == Enum_StudentState.舞弊)
                {
                    str.Add("舞弊");
                }
            }
            if (asheet.TimeDelay.HasValue)
            {
                // Only positive delays are reported, e.g. a TimeDelay of 15 adds 延时15分钟.
                if (asheet.TimeDelay.Value > 0)
                {
                    str.Add("延时" + asheet.TimeDelay.Value + "分钟");
                }
            }
            if (str.Count > 0)
            {
                // Notes keep their order of absence, cheating and delay; a sheet with none of them
                // gets the "-" placeholder.
                return str.GetString();
            }
            return "-";
        }

        /// <summary>
        /// 检验某一考试是否已被使用，被使用返回true，未被使用返回false。
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        private bool CheckUsed(int examId)
        {
            Exams exam = examDAL.FindBy(examId);
            return CheckUsed(exam);
        }

        /// <summary>
        /// 检验某一考试是否已被使用，被使用返回true，未被使用返回false。
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        private bool CheckUsed(Exams exam)
        {
            // A null ActualStudentCount is treated as used, as is any non-zero count; only an
            // explicit 0 reports the exam as unused.
            if (exam.ActualStudentCount != 0 || exam.ActualStudentCount == null)
            {
                return true;
            }
            return false;
        }

        private Random random = new Random();

        /// <summary>
        /// 逻辑删除考试
        /// </summary>
        /// <param name="examId"></param>
        private void DeleteLogically(int examId)
        {
            // Marks the exam Deleted by saving an instance that carries only the id and the new
            // state; the row itself stays in the table.
            Exams exam = new Exams(examId);
            exam.State = Enum_State.Deleted;
            examDAL.Save(exam);
        }

        /// <summary>
        /// 指定id的物理删除
        /// </summary>
        /// <param name="id"></param>
        private void DeletePhysically(int id)
        {
            // If Remove throws, the scope is disposed without Complete and the ambient transaction
            // rolls back.
            using (TransactionScope ts = new TransactionScope())
            {
                examDAL.Remove(id);
                ts.Complete();
            }
        }

        public ExamBLL() { }
        /// <summary>
        /// The user id passed here is what AddCurrentUserAsCurrentExamManager later binds as the
        /// exam manager.
        /// </summary>
        public ExamBLL(int CurrentUserId) : base(CurrentUserId) { }

        /// <summary>
        /// 将当前用户加入当前考试的“考试管理员”一列
        /// </summary>
        /// <param name="examId"></param>
        private void AddCurrentUserAsCurrentExamManager(int examId)
        {
            ExamIdentityUserBindInfosBLL examIdentityUserBindInfosBLL =
                        new ExamIdentityUserBindInfosBLL();
            // Reset is called with a one-element array holding the current user's id, for this
            // exam and the 考试管理员 identity type.
            examIdentityUserBindInfosBLL.Reset(new int[] { CurrentUserId }, examId, Enum_ExamIdentityType.考试管理员);
        }

        /// <summary>
        /// 创建n份试卷，并返回试卷集合
        /// </summary>
        /// <param name="solutionId">方案编号</param>
        /// <param name="papersCount"></param>
        /// <returns></returns>
        private List<PaperProblem>[] CreatePapers(int solutionId, int papersCount)
        {
            PaperParamDAL paperParamDal = new PaperParamDAL();
            // The paper parameters stored for the solution drive the generator, which then
            // produces the requested number of papers.
            PaperGenerating paperGeneratting = new PaperGenerating(paperParamDal.FindBy(solutionId));
            return paperGeneratting.Generate(papersCount);
        }

        /// <summary>
        /// 创建n份试卷，并返回试卷集合
        /// </summary>
        /// <param name="solutionId">方案编号</param>
        /// <param name="papersCount"></param>
        /// <param name="pagerGenerating"></param>
        /// <returns></returns>
        private List<PaperProblem>[] CreatePapers(int solutionId, int papersCount, PaperGenerating pagerGenerating)
        {
            // Delegates straight to the supplied generator for the requested number of papers.
            return pagerGenerating.Generate(papersCount);
        }

        /// <summary>
        /// 创建n份试卷，并返回试卷集合
        /// </summary>
        /// <param name="uniPaper">联合试卷</param>
        /// <param name="papersCount"></param>
        /// <returns></returns>
        private List<PaperProblem>[] CreatePapers(UniPaper uniPaper, int papersCount)
        {
            PaperBLL paperBLL = new PaperBLL();
            // IsRandomOrder.Value throws if the union paper has no ordering flag set; the paper
            // ids come from its PapersCollection.
            return paperBLL.GetPapers(uniPaper.PapersCollection.GetIntList(), uniPaper.IsRandomOrder.Value, papersCount);
        }

        /// <summary>
        /// 创建试卷，并返回试卷集合
        /// </summary>
        /// <param name="uniPaper">联合试卷</param>
        /// <returns></returns>
        private List<PaperProblem>[] CreatePapers(UniPaper uniPaper)
        {
            PaperBLL paperBLL = new PaperBLL();
            // Same as the counted overload but leaves the number of papers to GetPapers itself.
            return paperBLL.GetPapers(uniPaper.PapersCollection.GetIntList(), uniPaper.IsRandomOrder.Value);
        }

        private void CheckProperty(Exams exam)
        {
            // Checks run in a fixed order and stop at the first failure, so only one problem is
            // reported per call.
            string prompt = "创建考试时，";
            if (exam.ExamEndTime == null)
            {
                prompt += "考试结束时间不能为Null";
            }
            else if (exam.ExamStartTime == null)
            {
                prompt += "考试开始时间不能为Null";
            }
            else if (exam.ExamTime == null)
            {
                prompt += "考试时间长度不能为Null";
            }
            else if (exam.LatestEnterTime == null)
            {
                prompt += "最晚进入考试时间不能为Null";
            }
            else if (exam.MinTime == null)
            {
                prompt += "最短交卷时间不能为Null";
            }
            else if (exam.PaperType == null)
            {
                prompt += "试卷类型不能为Null";
            }
            else if (exam.PaperType == Enum_PaperType.指定试卷 && exam.PaperSolution == null)
            {
                prompt += "试卷所用方案不能为Null";
            }
            else if (exam.LatestEnterTime == null)
            {
                prompt += "最晚允许进入时间不能为Null";
            }
            else if (exam.ExamMode == null)
            {
                prompt += "考试模式不能为Null";
            }
            else if (CheckExamNameExist(exam.ExamName, exam.Id))
            {
                prompt += "考试名称 " + exam.ExamName + " 已经存在";
            }
            // Any appended message means a check failed, which raises PropertyException; an exam
            // that passes every check returns normally.
            if (prompt != "创建考试时，")
            {
                throw new PropertyException(prompt);
            }
        }
    }
}
