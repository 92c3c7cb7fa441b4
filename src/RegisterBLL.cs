/*
 * Holds the business rules for exam registrations. Single registrations are added or updated after
 * checks on the deadline, duplicate ID cards, the unit and the audit freeze, and the photo is
 * copied under RootPath/Register/{examId}. Registrations can be queried, counted, exported to an
 * .xls file and audited by unit, and whole spreadsheets of candidates can be imported. Register
 * rows are read and written through one static RegisterDAL. Unit, exam and audit-state lookups go
 * to other BLL objects created inside each call. A bulk import parses every row first, so a bad
 * row throws before any photo is copied or any row is saved.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Filter;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class RegisterBLL : BLL_Root
    {
        /// <summary>
        /// A single static instance shared by every RegisterBLL object, including the extra
        /// instance that Audit creates, so all register reads and writes in this class go through
        /// it.
        /// </summary>
        private static SQLServerDAL.RegisterDAL dal = new SQLServerDAL.RegisterDAL();
        /// <summary>
        /// Checks run in a fixed order, and each failure throws ApplicationException: the exam
        /// deadline, then a duplicate ID card within the exam, the unit found by OrgCode, and the
        /// unit's audit state. Only after that are ParentOrgId filled and the photo checked and
        /// copied. dal.Add runs last, so on any failure nothing is added, but a photo copied before
        /// a failing dal.Add stays on disk.
        /// </summary>
        public void Add(Model.Entity.Register register, string imagePah)
        {
            ExamBLL exambll = new ExamBLL();
            // register.ExamId must have a value, because .Value is read here and again for the
            // audit lookup.
            var exam = exambll.Retrieve(register.ExamId.Value);
            // A null AllowSubmitEndTime means the exam has no deadline and registration stays
            // open.
            if (exam.AllowSubmitEndTime != null
                && exam.AllowSubmitEndTime.Value < DateTime.Now)
            {
                throw new ApplicationException("已经超过报名截止时间");
            }
            Filter_Register registerFilter = new Filter_Register();
            registerFilter.IDCard = register.IDCard;
            registerFilter.ExamId = register.ExamId;
            // Any existing registration in the same exam with this IDCard blocks the add. Update
            // excludes its own Id instead.
            if (dal.Count(registerFilter.ConvertToQuery()) > 0)
            {
                throw new ApplicationException("身份证号 " + register.IDCard + "已经被注册");
            }
            SchoolBLL schoolBll = new SchoolBLL();
            var school = schoolBll.RetrieveByCode(register.OrgCode);
            if (school == null)
            {
                throw new ApplicationException("未找到 " + register.OrgCode + "对应的单位");
            }
            OrgStudentsAuditBLL stausBll = new OrgStudentsAuditBLL();
            // A missing audit record (null) lets registration go ahead. Only the Audited and
            // Committed states block it.
            var thisCompanyState = stausBll.Retrieve(register.ExamId.Value, school.Id.Value);
            if (thisCompanyState != null && thisCompanyState.AuditState == Enum.Enum_StudentAudit.Audited)
            {
                throw new ApplicationException("单位审核考生已经结束，不能再注册");
            }
            if (thisCompanyState != null && thisCompanyState.AuditState == Enum.Enum_StudentAudit.Committed)
            {
                throw new ApplicationException("报名信息已经被冻结，不能再注册");
            }
            //查找这个组织的上级组织
            ComGroupBLL comBll = new ComGroupBLL();
            Model.Entity.ComGroup group;
            // The unit's ComGroup row supplies Parent_ID, which is stored as the registration's
            // ParentOrgId. ParentOrgId is the key the bulk imports later filter on.
            comBll.Retrieve(school.Id.Value, out group);
            register.ParentOrgId = group.Parent_ID;
            //复制考生的照片
            var imageRoot = GlobleVariable.RootPath + "/Register/" + register.ExamId + "/";
            // Directory.CreateDirectory would also succeed when the folder exists; the Exists test
            // only skips the call.
            if (!Directory.Exists(imageRoot))
            { Directory.CreateDirectory(imageRoot); }
            System.Drawing.Image image = System.Drawing.Image.FromFile(imagePah);
            // Only the upper bounds are enforced, so smaller photos pass. For example, 120x160 is
            // accepted, while 151x200 and 150x211 are rejected.
            if (image.Width > 150
                || image.Height > 210)
            {
                throw new ApplicationException("图片像素必须为150*210");
            }
            else
            {
                register.Image = register.IDCard + imagePah.Substring(imagePah.LastIndexOf("."));
                File.Copy(imagePah, imageRoot + register.Image, true);
            }
            dal.Add(register);
        }
        /// <summary>
        /// 判断此考试下是否存在这个身份证号
        /// </summary>
        /// <param name="idCardNo"></param>
        /// <param name="examId"></param>
        /// <returns></returns>
        public bool CheckIDCardNumberExist(string idCardNo, int examId)
        {
            var filter = new Filter_Register { IDCard = idCardNo, ExamId = examId };
            return dal.Count(filter.ConvertToQuery()) > 0;
        }
        /// <summary>
        /// Follows the same checks as Add, in a different order. It also refuses when this
        /// registration's own FirstAudit is already Audited. The duplicate check ignores the record
        /// being updated. Persists with dal.Save rather than dal.Add.
        /// </summary>
        public void Update(Model.Entity.Register register, string imagePah)
        {
            SchoolBLL schoolBll = new SchoolBLL();
            var school = schoolBll.RetrieveByCode(register.OrgCode);
            if (school == null)
            {
                throw new ApplicationException("未找到 " + register.OrgCode + "对应的单位");
            }
            ExamBLL exambll = new ExamBLL();
            var exam = exambll.Retrieve(register.ExamId.Value);
            if (exam.AllowSubmitEndTime != null
                && exam.AllowSubmitEndTime.Value < DateTime.Now)
            {
                throw new ApplicationException("已经超过报名截止时间");
            }
            OrgStudentsAuditBLL stausBll = new OrgStudentsAuditBLL();
            var thisCompanyState = stausBll.Retrieve(register.ExamId.Value, school.Id.Value);
            if (thisCompanyState != null && thisCompanyState.AuditState == Enum.Enum_StudentAudit.Audited)
            {
                throw new ApplicationException("单位审核考生已经结束，不能再修改注册信息");
            }
            if (thisCompanyState != null && thisCompanyState.AuditState == Enum.Enum_StudentAudit.Committed)
            {
                throw new ApplicationException("报名信息已经被冻结，不能再修改注册信息");
            }
            // register.Id must have a value. If no stored record is found (null), the
            // personal-audit check is skipped.
            var nowInfo = Retrieve(register.Id.Value);
            if (nowInfo != null && nowInfo.FirstAudit == Enum.Enum_StudentAudit.Audited)
            {
                throw new ApplicationException("单位已经审核通过，不能再修改");
            }
            Filter_Register registerFilter = new Filter_Register();
            registerFilter.IDCard = register.IDCard;
            registerFilter.ExamId = register.ExamId;
            // Rows with the same IDCard and exam but a different Id count as duplicates. For
            // example, updating Id 5 with IDCard X fails if Id 9 already holds X, but not if only
            // Id 5 does.
            if (dal.FindBy(registerFilter.ConvertToQuery()).Count(item => item.Id != register.Id) > 0)
            {
                throw new ApplicationException("身份证号 " + register.IDCard + "已经被注册");
            }
            //查找这个组织的上级组织
            ComGroupBLL comBll = new ComGroupBLL();
            Model.Entity.ComGroup group;
            comBll.Retrieve(school.Id.Value, out group);
            register.ParentOrgId = group.Parent_ID;

            //复制考生的照片
            var imageRoot = GlobleVariable.RootPath + "/Register/" + register.ExamId + "/";
            if (!Directory.Exists(imageRoot))
            { Directory.CreateDirectory(imageRoot); }
            System.Drawing.Image image = System.Drawing.Image.FromFile(imagePah);
            if (image.Width > 150
                || image.Height > 210)
            {
                throw new ApplicationException("图片像素必须为150*210");
            }
            else
            {
                // The photo name is rebuilt on every update, so a new file extension also changes
                // the stored Image value.
                register.Image = register.IDCard + imagePah.Substring(imagePah.LastIndexOf("."));
                File.Copy(imagePah, imageRoot + register.Image, true);
            }

            dal.Save(register);
        }
        /// <summary>
        /// 根据考试ID及身份证号获取考生注册信息
        /// </summary>
        /// <param name="idCard"></param>
        /// <param name="examId"></param>
        /// <returns></returns>
        public Model.Entity.Register RetrieveByExamIdAndIDCard(string idCard, int examId)
        {
            // Returns the first match, or null when none match.
            return dal.FindBy(new Filter_Register { IDCard = idCard, ExamId = examId }.ConvertToQuery()).FirstOrDefault();
        }
        /// <summary>
        /// 根据考试ID及姓名和身份证号获取考生注册信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="idCard"></param>
        /// <param name="examId"></param>
        /// <returns></returns>
        public Model.Entity.Register RetrieveByNameAndIDCard(string name, string idCard, int examId)
        {
            Filter_Register filter = new Filter_Register();
            #region 过滤条件
            filter.Name = name;
            filter.IDCard = idCard;
            filter.ExamId = examId;
            #endregion
            // Name, IDCard and ExamId are all set on the filter, and the first matching register
            // or null is returned.
            return dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
        }
        /// <summary>
        /// 根据单位编码检索考生数量
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="code"></param>
        /// <param name="firstAuditState"></param>
        /// <returns></returns>
        public int RetrieveStudentsCount(int examId, string code, Enum.Enum_StudentAudit? firstAuditState)
        {
            Filter_Register filter = new Filter_Register();
            #region 过滤条件
            filter.OrgCode = code;
            filter.FirstAudit = firstAuditState;
            filter.ExamId = examId;
            #endregion
            // firstAuditState may be null; the nullable value is passed to the filter unchanged.
            return dal.Count(filter.ConvertToQuery());
        }
        /// <summary>
        /// 根据单位编码检索考生注册信息
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="examId"></param>
        /// <param name="auditState"></param>
        /// <returns></returns>
        public IEnumerable<Model.Entity.Register> Retrieve(string companyCode, int examId, int? auditState)
        {
            // Casts the raw integer to the audit enum. A null auditState stays null, and no range
            // check is made on other values.
            Enum.Enum_StudentAudit? state = (Enum.Enum_StudentAudit?)auditState;
            Filter_Register filter = new Filter_Register();
            #region 过滤条件
            filter.ExamId = examId;
            filter.OrgCode = companyCode;
            filter.FirstAudit = state;
            #endregion
            return dal.FindBy(filter.ConvertToQuery());
        }
        /// <summary>
        /// 根据单位ID检索考生注册信息
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="examId"></param>
        /// <param name="auditState"></param>
        /// <returns></returns>
        public IEnumerable<Model.Entity.Register> Retrieve(int schoolId, int examId, int? auditState)
        {
            // Resolves the unit id to its ComGroup so that the filter can use the unit's Code.
            // Registrations are matched by OrgCode, not by unit id.
            var com = new ComGroupBLL().Retrieve(schoolId);
            Enum.Enum_StudentAudit? state = (Enum.Enum_StudentAudit?)auditState;
            Filter_Register filter = new Filter_Register();
            #region 过滤条件
            filter.ExamId = examId;
            filter.OrgCode = com.Code;
            filter.FirstAudit = state;
            #endregion
            return dal.FindBy(filter.ConvertToQuery());
        }
        /// <summary>
        /// 导出考生注册信息
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="examId"></param>
        /// <param name="auditState"></param>
        /// <returns></returns>
        public string ExportRegisterInfo(string companyCode, int examId, int? auditState)
        {
            // Loads the registrations with the same filters as Retrieve(companyCode, …). The
            // unit's display name is looked up once and written on every row. It is an empty
            // string when no ComGroup has that code.
            var rList = Retrieve(companyCode, examId, auditState);
            var com = new ComGroupBLL().Retrieve(new Filter_ComGroup() { Code = companyCode }).FirstOrDefault();
            var companyName = com == null ? "" : com.Name;

            var wordBook = new HSSFWorkbook();
            var sheet = wordBook.CreateSheet("考生注册信息表");
            var rowpage = 0;
            // Row 0 is the header, and rowpage then advances once per registration. With three
            // registrations, the rows are 0 to 3.
            var titleRow = sheet.CreateRow(rowpage++);
            titleRow.CreateCell(0).SetCellValue("姓名");
            titleRow.CreateCell(1).SetCellValue("性别");
            titleRow.CreateCell(2).SetCellValue("身份证号");
            titleRow.CreateCell(3).SetCellValue("单位");
            foreach (var item in rList)
            {
                var row = sheet.CreateRow(rowpage++);
                row.CreateCell(0).SetCellValue(item.Name);
                // Sex is stored as a nullable value, cast to Enum_Sex and written as its
                // description text.
                row.CreateCell(1).SetCellValue(((Enum.Enum_Sex)item.Sex.Value).ToDescription());
                row.CreateCell(2).SetCellValue(item.IDCard);
                row.CreateCell(3).SetCellValue(companyName);
            }
            //生成文件
            var filepath = "/temp/" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".xls";
            // File.OpenWrite does not create folders, so RootPath/temp must already exist. The
            // returned relative path is what callers receive, not the full disk path.
            using (var fs = File.OpenWrite(GlobleVariable.RootPath + filepath))
            {
                wordBook.Write(fs);
            }
            return filepath;
        }
        /// <summary>
        /// 根据主键获取注册信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Model.Entity.Register Retrieve(int id)
        {
            return dal.FindBy(id);
        }
        /// <summary>
        /// 根据考试ID及单位ID查询需要审核的注册信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="parentOrgId"></param>
        /// <returns></returns>
        public IEnumerable<Model.Entity.Register> RetrieveByExamId(int examId, int parentOrgId, Enum.Enum_StudentAudit sutdentAuditState)
        {
            OrgStudentsAuditBLL bll = new OrgStudentsAuditBLL();
            // Every returned audit record must have a SchoolId, because .Value is read on it.
            IEnumerable<int> companyIds = bll.Retrieve(examId, parentOrgId, sutdentAuditState).Select(item => item.SchoolId.Value);
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            IList<Model.Entity.ComGroup> coms = comGroupBLL.Retrieve(new Filter_ComGroup { Ids = companyIds.ToList() });
            IEnumerable<string> codes = coms.Select(item => item.Code);

            Filter_Register findFilter = new Filter_Register { OrgCodes = codes, ExamId = examId, FirstAudit = Enum.Enum_StudentAudit.Audited };

            return dal.FindBy(findFilter.ConvertToQuery());
        }

        /// <summary>
        /// Sets FirstAudit on every listed registration to Audited when pass is true, and to Error
        /// otherwise. The unit-state and deadline checks use only the first id's registration, so
        /// the ids are treated as belonging to one unit and one exam. A null or empty list does
        /// nothing.
        /// </summary>
        public void Audit(IEnumerable<int> ids, bool pass)
        {
            if (ids != null && ids.Count() > 0)
            {
                var firstId = ids.ElementAt(0);
                RegisterBLL registerBll = new RegisterBLL();
                var firstRegister = registerBll.Retrieve(firstId);
                ComGroupBLL comGroupBll = new ComGroupBLL();
                // The unit is found through the first registration's OrgCode, and its Id is then
                // used to fetch that unit's audit state for the exam.
                var com = comGroupBll.Retrieve(new Filter_ComGroup { Code = firstRegister.OrgCode }).FirstOrDefault();
                OrgStudentsAuditBLL auditBll = new OrgStudentsAuditBLL();
                var school = auditBll.Retrieve(firstRegister.ExamId.Value, com.Id.Value);
                if (school != null && school.AuditState == Enum.Enum_StudentAudit.Audited)
                {
                    throw new ApplicationException("上级已经审核通过，不能再修改考生审核状态");
                }
                if (school != null && school.AuditState == Enum.Enum_StudentAudit.Committed)
                {
                    throw new ApplicationException("正在等待上级审核，不能再修改考生审核状态");
                }
                ExamBLL examBll = new ExamBLL();
                var exam = examBll.Retrieve(firstRegister.ExamId.Value);
                // Unlike Add and Update, the deadline check here is nested, but it has the same
                // effect: no deadline means auditing is always allowed.
                if (exam.AllowSubmitEndTime.HasValue)
                {
                    if (exam.AllowSubmitEndTime.Value < DateTime.Now)
                    {
                        throw new ApplicationException("中心已禁止审核操作");
                    }
                }

                // Each model carries only Id and FirstAudit. The whole array is passed to dal.Save
                // in one call.
                var models = new Model.Entity.Register[ids.Count()];
                var i = 0;
                foreach (var id in ids)
                {
                    models[i++] = new Model.Entity.Register { Id = id, FirstAudit = pass ? Enum.Enum_StudentAudit.Audited : Enum.Enum_StudentAudit.Error };
                }
                dal.Save(models);
            }
        }
        /// <summary>
        /// 导入上传的考生照片
        /// </summary>
        /// <param name="file"></param>
        /// <param name="photoDir"></param>
        public void ImportRegisters(int examId, int orgId, string file, string photoDir)
        {
            List<Model.Entity.Register> registers = new List<Model.Entity.Register>();
            ComGroupBLL comBll = new ComGroupBLL();
            var comGroups = comBll.Retrieve(new Filter_ComGroup { Parent_ID = orgId });//所有单位
            using (FileStream fs = File.OpenRead(file))
            {
                // XSSFWorkbook reads the .xlsx format. Every sheet is read, and row index 0 of
                // each sheet is treated as the header.
                IWorkbook wk = new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                for (int i = 0; i < wk.NumberOfSheets; i++)
                {
                    ISheet sheet = wk.GetSheetAt(i);
                    for (int j = 1; j <= sheet.LastRowNum; j++)
                    {
                        IRow row = sheet.GetRow(j);
                        // The zero-based row index j is what error messages show. For example, the
                        // second physical row of a sheet is reported as row 1.
                        registers.Add(CheckImportRegisterRow(row, j, comGroups, orgId, photoDir));//每一行检车会返回考生注册对象
                    }
                }
            }


            #region 进行过滤处理
            //考生照片所在文件夹
            var imageDir = GlobleVariable.RootPath + "/examStudentsPics/" + examId + "/";
            Directory.CreateDirectory(imageDir);
            Filter_Register filter = new Filter_Register { ParentOrgId = orgId, ExamId = examId };
            // Only the Id and IDCard names are passed for the existing registrations, since the
            // duplicate test below compares IDCard alone.
            var haved = dal.FindBy(filter.ConvertToQuery(), new string[] { "Id", "IDCard" }).ToList();//查找此组织内本考试已有的身份证号

            List<Model.Entity.Register> realSave = new List<Model.Entity.Register>();
            foreach (var item in registers)
            {
                //如果还不存在当前这个考生
                if (!haved.Any(registerItem => registerItem.IDCard == item.IDCard))
                {
                    //复制考生的照片
                    var desImage = imageDir + item.Image;
                    // Any exception from the copy skips this candidate without an error. The
                    // candidate is also not added to haved, so a later row with the same ID card
                    // can still be saved.
                    try
                    {
                        System.IO.File.Copy(photoDir + "/" + item.Image, desImage, true);
                    }
                    catch { continue; }
                    item.ExamId = examId;
                    realSave.Add(item);
                    // Adding the accepted row here makes a later row with the same ID card fail
                    // the Any test. For example, if rows A and B both hold X, A is saved and B is
                    // skipped.
                    haved.Add(item);//防止excel中重复
                }
            }
            #endregion
            // All accepted rows are added in one dal.Add call, after every photo copy has been
            // attempted.
            dal.Add(realSave);
        }
        /// <summary>
        /// 导入上传的考生照片
        /// </summary>
        /// <param name="file"></param>
        /// <param name="photoDir"></param>
        public void CompanyImportRegisters(int examId, int companyId, string file, string photoDir)
        {
            List<Model.Entity.Register> registers = new List<Model.Entity.Register>();
            ComGroupBLL comBll = new ComGroupBLL();
            var company = comBll.Retrieve(companyId);
            using (FileStream fs = File.OpenRead(file))
            {
                IWorkbook wk = new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                for (int i = 0; i < wk.NumberOfSheets; i++)
                {
                    ISheet sheet = wk.GetSheetAt(i);
                    for (int j = 1; j <= sheet.LastRowNum; j++)
                    {
                        IRow row = sheet.GetRow(j);
                        // The unit is passed as a one-element group list, and its Parent_ID (which
                        // must have a value) is passed as orgId, so rows get the unit's code and
                        // its parent as ParentOrgId.
                        registers.Add(CheckImportRegisterRow(row, j, new[] { company }, company.Parent_ID.Value, photoDir, true));//每一行检车会返回考生注册对象
                    }
                }
            }


            #region 进行过滤处理
            //考生照片所在文件夹
            var imageDir = GlobleVariable.RootPath + "/examStudentsPics/" + examId + "/";
            Directory.CreateDirectory(imageDir);
            Filter_Register filter = new Filter_Register { ParentOrgId = company.Parent_ID, ExamId = examId };
            var haved = dal.FindBy(filter.ConvertToQuery(), new string[] { "Id", "IDCard" }).ToList();//查找此组织内本考试已有的身份证号

            List<Model.Entity.Register> realSave = new List<Model.Entity.Register>();
            foreach (var item in registers)
            {
                //如果还不存在当前这个考生
                if (!haved.Any(registerItem => registerItem.IDCard == item.IDCard))
                {
                    //复制考生的照片
                    var desImage = imageDir + item.Image;
                    try
                    {
                        System.IO.File.Copy(photoDir + "/" + item.Image, desImage, true);
                    }
                    catch { continue; }
                    item.ExamId = examId;
                    realSave.Add(item);
                    haved.Add(item);//防止excel中重复
                }
            }
            #endregion
            dal.Add(realSave);
        }
        /// <summary>
        /// 检查考生信息
        /// </summary>
        /// <param name="row"></param>
        /// <param name="rowNumber"></param>
        /// <param name="allGroups"></param>
        /// <param name="orgId"></param>
        /// <param name="photoDir">图片存放路径</param>
        /// <param name="isCompanyImport"></param>
        /// <returns></returns>
        private Model.Entity.Register CheckImportRegisterRow(IRow row, int rowNumber, IEnumerable<Model.Entity.ComGroup> allGroups, int orgId, string photoDir, bool isCompanyImport = false)
        {
            Model.Entity.Register r = new Model.Entity.Register();
            int i = 0;
            var cell = row.GetCell(i++);
            if (cell == null || string.IsNullOrWhiteSpace(cell.StringCellValue))
            {
                throw new ApplicationException("第" + rowNumber + "行姓名不能为空");
            }
            // Removes both ASCII spaces and full-width spaces anywhere in the text, not only at
            // the ends. For example, "Li  Ming" becomes "LiMing".
            r.Name = cell.StringCellValue.Trim().Replace(" ", "").Replace("　", "");

            cell = row.GetCell(i++);
            if (cell == null || string.IsNullOrWhiteSpace(cell.StringCellValue))
            {
                throw new ApplicationException("第" + rowNumber + "行身份证号不能为空");
            }
            r.IDCard = cell.StringCellValue.Trim().Replace(" ", "").Replace("　", "");

            // The photo must already exist in photoDir as exactly {IDCard}.jpg. Other extensions
            // are not looked for.
            if (!File.Exists(photoDir + "\\" + r.IDCard + ".jpg"))
            {
                throw new ApplicationException("第" + rowNumber + "行未找到 " + r.IDCard + ".jpg 文件");
            }
            r.Image = r.IDCard + ".jpg";

            cell = row.GetCell(i++);
            if (cell == null || string.IsNullOrWhiteSpace(cell.StringCellValue))
            {
                throw new ApplicationException("第" + rowNumber + "行性别不能为空");
            }
            if (!cell.StringCellValue.Contains("男") && !cell.StringCellValue.Contains("女"))
            {
                throw new ApplicationException("第" + rowNumber + "行性别格式有误，只能填写 男 或 女");
            }
            // Any text containing 男 becomes Male, and any other text that passed the check above
            // becomes Female. A cell holding both characters is read as Male.
            r.Sex = cell.StringCellValue.Contains("男") ? Enum.Enum_Sex.Male : Enum.Enum_Sex.Female;

            if (!isCompanyImport)
            {
                //是否可以注册这个单位下的考生
                cell = row.GetCell(i++);
                if (cell == null || string.IsNullOrWhiteSpace(cell.StringCellValue))
                {
                    throw new ApplicationException("第" + rowNumber + "行单位编码不能为空");
                }
                int companyId;
                // The column holds a numeric ComGroup Id, not a code, despite the message. That Id
                // must be one of allGroups, and the group's Code is then stored as OrgCode.
                if (!int.TryParse(cell.StringCellValue, out companyId))
                {
                    throw new ApplicationException("第" + rowNumber + "行单位编码格式有误");
                }
                if (!allGroups.Any(item => item.Id == companyId))
                {
                    throw new ApplicationException("第" + rowNumber + "行所对应单位不在本人行管辖范围内");
                }
                r.OrgCode = allGroups.First(item => item.Id == companyId).Code;
                r.ParentOrgId = orgId;
            }
            else
            {
                // A company import always passes exactly one group, so that group's Code is used.
                r.OrgCode = allGroups.FirstOrDefault().Code;
                r.ParentOrgId = orgId;
            }

            cell = row.GetCell(i++);
            if (cell == null || string.IsNullOrWhiteSpace(cell.StringCellValue))
            {
                throw new ApplicationException("第" + rowNumber + "行Email不能为空");
            }
            r.Email = cell.StringCellValue.Trim().Replace(" ", "").Replace("　", "");

            cell = row.GetCell(i++);

            // QQ and phone are optional, and cell.ToString() is used so that numeric cells are
            // accepted too.
            if (cell != null)
            {
                r.QQ = cell.ToString().Trim().Replace(" ", "").Replace("　", "");
            }

            cell = row.GetCell(i++);
            if (cell != null)
            {
                r.Phone = cell.ToString().Trim().Replace(" ", "").Replace("　", "");
            }
            // Both audit stages start as Committed for imported candidates.
            r.FirstAudit = Enum.Enum_StudentAudit.Committed;
            r.SecondAudit = Enum.Enum_StudentAudit.Committed;
            return r;
        }
        /// <summary>
        /// Copies every registration of the exam into the backup table and then removes them, using
        /// the same filter. The backup is written before the delete, so a failing backup leaves the
        /// registrations in place.
        /// </summary>
        public void Clear(int examid)
        {
            Filter_Register filter = new Filter_Register();
            filter.ExamId = examid;
            IList<Model.Entity.Register> deleteList = dal.FindBy(filter.ConvertToQuery());
            SQLServerDAL.RegisterBackupDAL registerbackup = new SQLServerDAL.RegisterBackupDAL();
            registerbackup.Add(deleteList);
            dal.Remove(filter.ConvertToQuery());
        }
    }
}
