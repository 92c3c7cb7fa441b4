/*
 * Manages school classes (Classe records): creating, updating, deleting, querying and upgrading
 * them to the next grade, using the shared static ClasseDAL and SchoolDAL plus other BLL classes.
 * Query methods build a Filter_Class, turn it into a query for classeDAL.FindBy, then fill the
 * returned list in place with school and grade names, grade IDs, upgrade flags and student counts.
 * Each instance records the current academic year ID and start year in its constructor, and the
 * upgrade-flag and history-count logic compare classes against that recorded start year. Upgrading
 * and batch deletion run their steps inside a TransactionScope, so the steps commit together only
 * when every one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;


using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;

using Framework.Model;
using Framework.SQL;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Most public entry points return an Enum_Result and report invalid input or business-rule
    /// violations by throwing PropertyException or ApplicationException.
    /// </summary>
    public class CClassBLL:BLL_Root
    {
        /// <summary>
        /// ClassesCanUpgrated marks a class as upgradable only when its grade code is in this list.
        /// UpgradeClass separately rejects grade codes 9 and 12.
        /// </summary>
        private static int[] CanUpgratedCodes = new int[] { 7, 8, 10, 11 };
        /// <summary>
        /// In the School system version, Create overwrites any caller-supplied SchoolID with this
        /// value.
        /// </summary>
        const int DefaultSchoolIdInSchoolVersion = 1;
        /// <summary>
        /// The DAL instances are static, so every CClassBLL instance and the static methods at the
        /// end share them.
        /// </summary>
        private static ClasseDAL classeDAL = new ClasseDAL();
        private static StudentUserDAL stuUserDAL = new StudentUserDAL();
        private static SchoolDAL schoolDAL = new SchoolDAL();
        private GradeBLL gradeBLL;
        /// <summary>
        /// 当前学年的相关信息
        /// </summary>
        int CurrentAcademicYearID;
        /// <summary>
        /// Set once by the constructor through an out parameter. ClassesCanUpgrated and
        /// InitDividedCountOfHistoryClass compare class start years against this value, so a
        /// long-lived instance keeps the year it saw when it was built.
        /// </summary>
        int CurrentAcademicStartYear;

        #region 构造函数
        /// <summary>
        /// Both constructors ask AcademicYearBLL for the current academic year ID and may create
        /// that year if it is missing, so building an instance can write to the database.
        /// </summary>
        public CClassBLL():base()
        {
            //当前学年的相关信息
            gradeBLL = new GradeBLL();
            CurrentAcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID(out CurrentAcademicStartYear);
        }
        public CClassBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            //当前学年的相关信息
            gradeBLL = new GradeBLL();
            // Repeats the user ID assignment after the base constructor, so CurrentUserId matches
            // the argument before the GradeBLL in InitExtendProperty is built with it.
            CurrentUserId = CurrentUserID;
            CurrentAcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID(out CurrentAcademicStartYear);
        }
        #endregion

        /// <summary>
        /// Fills SchoolName and Gradename in place. School names come from one batched lookup over
        /// the distinct school IDs. Grade names come from a separate grade query for each class
        /// that has a GradeID.
        /// </summary>
        private void InitExtendProperty(List<Classe> klass)
        {
            //取得SchoolIDs
            List<int> distinctschoolids = new List<int>();
            distinctschoolids = GetDistinctSchoolIds(klass);
            //根据SchoolIDs获取学校名字集合
            Dictionary<int, string> SchoolIdAndName = new Dictionary<int, string>();
            SchoolIdAndName = GetSchool(distinctschoolids);
            //初始化对象的学校名字属性
            GradeBLL gradeBLL = new GradeBLL(CurrentUserId);
            Action<Classe> act = (c) =>
            {
                if (c != null)
                {
                    if (c.GradeID != null)
                    {
                        Filter_Grade filter = new Filter_Grade();
                        filter.ID = new List<int> { c.GradeID.Value };
                        List<Grade> gradelist;
                        gradeBLL.Retrieve(filter, out gradelist);
                        // A grade ID with no matching grade leaves Gradename unchanged. Single
                        // throws if the filter returns more than one grade.
                        if (gradelist.IsNullOrTheCountIsZero<Grade>() == false)
                        {
                            c.Gradename = gradelist.Single<Grade>().GradeName;
                        }
                    }
                }
                //班级加学校
                if (SchoolIdAndName.Count > 0)
                {
                    // Classes whose school is not in the lookup keep their existing SchoolName.
                    if (SchoolIdAndName.Keys.Contains(c.SchoolID.Value))
                    {
                        c.SchoolName = SchoolIdAndName.Where(x => x.Key == c.SchoolID.Value).Single<KeyValuePair<int, string>>().Value;
                    }
                }
            };
            klass.ForEach(act);
        }

        /// <summary>
        /// 取得集合中包含班级的相关信息（学校，年级）集合
        /// </summary>
        /// <param name="clase">已经通过其他方式取得初始班级集，但其中的类型属性SchoolName，Gradename等为null。</param>
        private void GetSchoolAndGradeInfo(ref List<Classe> clase)
        {
            // Both queries read the Value of SchoolID and GradeCode, so each class in the list
            // must have both set.
            var schoolids = from x in clase select x.SchoolID.Value;
            var gradecodes = from x in clase select x.GradeCode.Value.ToString();
            //取得包含班级的学校新的集合
            var schools = GetSchool(schoolids.ToList());
            //取得新的班级集合，包含学校
            var gradecode = GetGradeCodes().Where(x => gradecodes.Contains(x.Code));

            #region - - - 对返回的班级集：增加学校名，增加年级名 - - -
            // This is an inner join, so any class whose school ID is not in the school dictionary
            // is dropped from the list. The same happens below for classes whose grade code has no
            // matching BaseCode.
            clase = (from c in clase
                     join s in schools on (int)(c.SchoolID.Value) equals s.Key
                     select new { c, s.Value }).Select(z =>
                                                       {
                                                           z.c.SchoolName = z.Value;
                                                           return z.c;
                                                       }
                               ).ToList<Classe>();
            //对返回的班级集：增加年级名
            clase = (from c in clase
                     join g in gradecode on (c.GradeCode.Value.ToString()) equals g.Code
                     select new { c, g }).Select(z =>
                                                 {
                                                     z.c.Gradename = z.g.Name;
                                                     return z.c;
                                                 }
                               ).ToList<Classe>();
            #endregion
        }

        /// <summary>
        /// 获取年级码集合
        /// </summary>
        /// <returns></returns>
        private List<BaseCode> GetGradeCodes()
        {
            // Grade names come from the Grade code table, not from the per-school Grade records
            // that InitExtendProperty uses.
            return BaseCodeBLL.Retrieve(Enum_CodeType.Grade);
        }

        /// <summary>
        /// 班级集中唯一的学校ID集
        /// </summary>
        /// <param name="klass">班级集</param>
        /// <returns></returns>
        private List<int> GetDistinctSchoolIds(List<Classe> klass)
        {
            if (klass.Count == 0)
            {
                return new List<int> { };
            }
            // For example, classes in schools 3, 3 and 5 give the list {3, 5}.
            return klass.Select(k => k.SchoolID.Value).ToList<int>().Distinct().ToList<int>();
        }

        /// <summary>
        /// 取得唯一的学校字典集合
        /// </summary>
        /// <param name="SchoolIds">指定的学校Id集</param>
        /// <returns></returns>
        private Dictionary<int, string> GetSchool(List<int> SchoolIds)
        {
            Dictionary<int, string> schoolIdAndName = new Dictionary<int, string>();
            Filter_School filterSchool = new Filter_School();
            filterSchool.Ids = SchoolIds;

            // Returns an empty dictionary when no school matches. Otherwise the dictionary maps
            // each school ID to its Name.
            IList<School> findlist = schoolDAL.FindBy(filterSchool.ConvertToQuery());
            if (findlist.Count == 0)
            {
                return schoolIdAndName;
            }

            schoolIdAndName = findlist.Select(s => new { id = (int)(s.Id), Name = s.Name }).ToDictionary(x => x.id, k => k.Name);
            return schoolIdAndName;
        }

        /// <summary>
        /// 创建班级
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="ClassID"></param>
        /// <returns></returns>
        public Enum_Result Create(Classe classe, out int ClassID)
        {
            // ClassID stays 0 unless a new row is added. A duplicate name throws instead of
            // returning the existing ID.
            ClassID = 0;

            //1.参数合法性
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                // In the Center version the caller must choose the school. Any other version skips
                // this check.
                if (classe.SchoolID.HasValue == false)
                {
                    throw new PropertyException("必须指定学校");
                }
            }
            if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                classe.SchoolID = DefaultSchoolIdInSchoolVersion;
            }

            if (classe.GradeID.HasValue == false)
            {
                throw new PropertyException("必须指定年级ID");
            }
            else //2. 根据年级ID计算出对应的年级码
            {
                // GradeCode is always derived from GradeID, so any GradeCode the caller supplied
                // is discarded.
                classe.GradeCode = new GradeBLL().GetGradeCode(classe.GradeID.Value);
            }

            //3. 检查该班级是否已经存在
            if (IsExistedClassNameOnCreating(classe, out ClassID) == false)
            {
                //3.1 设置其他属性
                classe.CreateDate = DateTime.Now.ToString("yyyy/MM/dd");
                // The start year and year ID are read at insert time from fresh AcademicYearBLL
                // instances, not from the values this instance recorded.
                classe.AcademicStartYear = new AcademicYearBLL().CurrentAcademicStartYear;
                classe.AcademicYearID = new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();

                // classeDAL.Add returns the new row's ID.
                ClassID = classeDAL.Add(classe, true);
                return Enum_Result.Success;
            }
            else //3.2 该班级已经存在
            {
                // Create throws on a duplicate name, whereas Update reports one by returning
                // Enum_Result.ClassNameExists.
                throw new ApplicationException("该年级已经存在该名称的班级");
            }
        }

        /// <summary>
        /// 创建班级
        /// </summary>
        /// <param name="classeName">新班级名</param>
        /// <param name="createDate">创建日期</param>
        /// <param name="classeNumber">班级编号</param>
        /// <param name="schoolID">学校ID</param>
        /// <param name="gradeID">年级ID</param>
        /// <param name="academicStartYear">班级所属学年的开始年份</param>
        /// <param name="academicYearID">班级所属学年的ID</param>
        /// <returns></returns>
        public int Create(string classeName, string createDate, int classeNumber, int schoolID, int gradeID, int academicStartYear, int academicYearID)
        {
            //只能传入年级ID，不能传入年级码
            int gradecode = gradeBLL.GetGradeCode(gradeID);
            // This overload performs no validation and no duplicate-name check. The caller
            // supplies the class number, the year values and the date string, and only GradeCode
            // is derived, from gradeID.
            Classe item = new Classe()
            {
                ClassName = classeName,
                CreateDate = createDate,
                ClassNumber = classeNumber,
                SchoolID = schoolID,
                GradeID = gradeID,
                GradeCode = gradecode,
                AcademicStartYear = academicStartYear,
                AcademicYearID = academicYearID
            };
            return classeDAL.Add(item, true);
        }

        /// <summary>
        /// Returns the ID of the class with this name, school and grade in academicYearID, creating
        /// it if needed. classeNumber carries the number it shares with same-named classes in other
        /// years, or a new number when there are none.
        /// </summary>
        public int TryCreate(string classeName, int schoolID, int gradeID, int academicYearID, out int classeNumber)
        {
            int classeID = 0;

            //获取班级编号
            int[] academicYearIDs = null;
            // academicYearIDs lists the years in which a class with this name, school and grade
            // already exists. classeID is set only if one of those years is academicYearID.
            classeNumber = GetClasseNumber(classeName, schoolID, gradeID, academicYearID, out academicYearIDs, out classeID);

            //如果没找到该班级，则创建一个
            if (academicYearIDs.Contains(academicYearID) == false)
            {
                //当前日期
                string startDate = GetCurrentDate();
                // The new row is stamped with the current start year but the caller's
                // academicYearID. Its date is in the year/month form of GetCurrentDate, not the
                // yyyy/MM/dd form used by the other Create overload.
                classeID = Create(classeName, startDate, classeNumber, schoolID, gradeID, (new AcademicYearBLL()).CurrentAcademicStartYear, academicYearID);
            }
            return classeID;
        }

        /// <summary>
        /// Builds year and month without zero padding, so month 3 appears as "3" after the year and
        /// slash.
        /// </summary>
        private string GetCurrentDate(out int year)
        {
            var now = DateTime.Now;
            year = now.Year;
            int month = now.Month;
            return string.Format("{0}/{1}", year, month);
        }

        private string GetCurrentDate()
        {
            int year = 0;
            return GetCurrentDate(out year);
        }

        /// <summary>
        /// Matching ignores the academic year (Retrieve uses the Expired range), so classes with
        /// this name, school and grade from every year are considered. For example, matches in
        /// years 5 and 6 with academicYearID 6 give academicYearIDs {5, 6}, classeID of the year-6
        /// class, and the first match's ClassNumber.
        /// </summary>
        public int GetClasseNumber(string classeName, int schoolID, int gradeID, int academicYearID, out int[] academicYearIDs,  out int classeID)
        {
            int classeNumber = 0;
            academicYearIDs = new int[] { };
            classeID = 0;

            //按3个条件查询，三个条件时，班级名，学校，年级
            bool NeedGradeName = false;
            List<Classe> classeList = this.Retrieve(classeName, schoolID, gradeID, NeedGradeName);

            if (classeList.Count == 0)
            {
                // With no match anywhere, a new number is taken as the largest existing number
                // plus one.
                classeNumber = GetNextClasseNumber();
            }
            else
            {
                academicYearIDs = classeList.Select(x => x.AcademicYearID == null ? 0 : (int)(x.AcademicYearID)).ToArray();

                //如果学年中存在，则获取匹配的班级编号
                if (academicYearIDs.Contains(academicYearID))
                {
                    // If several matches share this year, the first one's ID is used.
                    classeID = classeList.Where(x => x.AcademicYearID == academicYearID).First().Id.Value;
                }

                //如果学年中不存在，则返回第一个班级的班级编号，以便新创建的班级中使用该班级编号
                if (classeList.First().ClassNumber != null)
                {
                    // The number always comes from the first match, even when classeID refers to a
                    // different class.
                    classeNumber = (int)classeList.First().ClassNumber;
                }
                else
                {
                    classeNumber = GetNextClasseNumber();
                }
            }
            return classeNumber;
        }

        public int GetCurrentMaxClasseNumber()
        {
            // Starts at 1, so with no classes at all GetNextClasseNumber returns 2.
            int CurrentMaxClasseNumber = 1;

            bool NeedGradeName = false;
            List<Classe> theclasslist = this.RetrieveAll(NeedGradeName);
            if (theclasslist.Count != 0)
            {
                // The scan covers every class in every year, because RetrieveAll is called with no
                // start year. Convert.ToInt32 turns a null ClassNumber into 0, so classes numbered
                // {3, null, 7} give 7 and the next number is 8.
                CurrentMaxClasseNumber = Convert.ToInt32(theclasslist.Select(x => Convert.ToInt32(x.ClassNumber)).ToList<int>().Max());
            }
            return CurrentMaxClasseNumber;
        }

        public int GetNextClasseNumber()
        {
            return GetCurrentMaxClasseNumber() + 1;
        }

        /// <summary>
        /// 按照条件查询班级集。
        /// </summary>
        /// <param name="classeName"></param>
        /// <param name="schoolID"></param>
        /// <param name="gradeID"></param>
        /// <returns>班级集</returns>
        public List<Classe> Retrieve(string classeName, int schoolID, int gradeID, bool NeedGradeName = true)
        {
            //1. 构造filter对象
            Filter_Class filterClass = new Filter_Class();
            filterClass.ClassName = classeName;
            filterClass.SchoolID = schoolID;
            // The filter matches on grade code, so the grade ID is first converted to its code.
            filterClass.GradeCode = new GradeBLL().GetGradeCode(gradeID);

            //2. 查询出班级的集合
            List<Classe> classlist = null;
            // The Expired range clears the start-year filter, so classes from every academic year
            // are returned.
            this.Retrieve(filterClass, out classlist, Enum_AcademicYearRange.Expired, NeedGradeName);

            //3. 为集合中的每个班级的GradeID属性赋值
            new GradeBLL().GetGradeID(ref classlist);

            // Returns an empty list rather than null when nothing matches, since the filtering
            // Retrieve overload always assigns a new list.
            return classlist;
        }

        /// <summary>
        /// 按照班级ID集合获取班级集合
        /// </summary>
        /// <param name="ClassIDs"></param>
        /// <returns></returns>
        public IList<Classe> GetClassesByIDs(List<int> ClassIDs)
        {
            // Returns the raw DAL rows, without names, counts or upgrade flags.
            Filter_Class filter = new Filter_Class() { IDs = ClassIDs };
            return classeDAL.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// The range argument rewrites the filter's start-year condition before the query runs: All
        /// restricts to the current start year, NoCurrentAcademicYear excludes it, Expired removes
        /// the condition, Former uses the previous year, and Group keeps the caller's year. Because
        /// f_Class is modified in place, the caller's filter object keeps these changes.
        /// </summary>
        public Enum_Result Retrieve(Filter_Class f_Class, out List<Classe> result, Enum_AcademicYearRange AcademicYearRange = Enum_AcademicYearRange.All, bool NeedGradeAndSchoolName = true, bool NeedCanUpgratedFlags = true)
        {
            // An empty list is assigned up front, so callers get an empty list rather than null
            // when NoSuchElement is returned.
            result = new List<Classe>();
            //根据学年范围添加相应的过滤条件
            switch (AcademicYearRange)
            {
                case Enum_AcademicYearRange.All:  //当前学年
                    f_Class.AcademicStartYear = new AcademicYearBLL().CurrentAcademicStartYear;
                    break;
                case Enum_AcademicYearRange.NoCurrentAcademicYear://其他学年(非当前学年)
                    f_Class.AcademicStartYear_NE = new AcademicYearBLL().CurrentAcademicStartYear;
                    break;
                case Enum_AcademicYearRange.Expired:           //过期年级
                    f_Class.AcademicStartYear = null;
                    break;
                case Enum_AcademicYearRange.Group: //该类型没有添加过滤条件，使用调用方指定的学年
                    // Group relies entirely on the caller's start year and throws if none is set.
                    if(f_Class.AcademicStartYear == null){
                        throw new ApplicationException("请指定具体的学年");
                    }
                    break;
                case Enum_AcademicYearRange.Former: //上一学年
                    f_Class.AcademicStartYear= new AcademicYearBLL().CurrentAcademicStartYear - 1;   
                    break;
                default: break;
            }


            result = (List<Classe>)classeDAL.FindBy(f_Class.ConvertToQuery());

            if (result.Count > 0)
            {
                // Enrichment order matters. Name filling can drop classes (see
                // GetSchoolAndGradeInfo) before sorting. Student counts must be set before
                // InitDividedCountOfHistoryClass derives NoneDividedCount from them.
                if (NeedGradeAndSchoolName)
                {
                    //取得包含班级的学校，年级信息的班级集合
                    GetSchoolAndGradeInfo(ref result);

                    //按Gradeid排序
                    result = result.OrderBy(x => x.GradeID).ToList<Classe>();
                }
                //是否标识班级是否可以升级
                if (NeedCanUpgratedFlags)
                {
                    ClassesCanUpgrated(ref result);
                }

                InitStudentCount(ref result);
                return Enum_Result.Success;
            }
            else
            {
                // When nothing matches, no enrichment runs and result remains the empty list.
                return Enum_Result.NoSuchElement;
            }
        }

        private void InitStudentCount(ref List<Classe> classes)
        {
            StudentUserAndClassBindinfoBLL studentUserAndClassBindinfoBLL = new StudentUserAndClassBindinfoBLL();
            foreach (var item in classes)
            {
                // Makes one count query per class, so the cost grows with the size of the list.
                item.StudentCount = studentUserAndClassBindinfoBLL.CountStudentByClassID((int)item.Id);
            }

            InitDividedCountOfHistoryClass(ref classes);
        }

        private void InitDividedCountOfHistoryClass(ref List<Classe> classes)
        {
            // A history class is any class whose start year differs from the start year recorded
            // at construction, or is unset.
            var historyclass = classes.Where(x => x.AcademicStartYear != CurrentAcademicStartYear || x.AcademicStartYear == null);
            StudentUserAndClassBindinfoBLL studentUserAndClassBindinfoBLL = new StudentUserAndClassBindinfoBLL();
            foreach (var item in historyclass)
            {
                item.HasDividedCount = studentUserAndClassBindinfoBLL.CountDividedInHistroyClass((int)item.Id);
                item.NormalStatusStudentCount = studentUserAndClassBindinfoBLL.CountNormalStatusStudentByClassID((int)item.Id);
                // Relies on StudentCount having been filled just before. For example, 40 students
                // with 25 already divided gives NoneDividedCount 15.
                item.NoneDividedCount = item.StudentCount - item.HasDividedCount;
                item.CanReDividedCount = studentUserAndClassBindinfoBLL.CountCanReDivided((int)item.Id);
            }
        }

        /// <summary>
        /// For example, with a recorded start year Y, a class with grade code 8, start year Y-1 and
        /// HasUpgrated null is marked upgradable. The same class with start year Y, or with
        /// HasUpgrated set to any value, is not.
        /// </summary>
        private void ClassesCanUpgrated(ref List<Classe> classes)
        {
            Action<Classe> cangradeup = x =>
            {
                /*x.CanUpgrated
                 *1）不能升级，若（1）年级码不符合要求（7，8，10，11），或（2）学年不符合要求（不是去年的班级）
                 *   A. 非去年的班级
                 *   B. 年级不符合规定
                 *
                 *2）能升级，若年级符合要求，是去年班级且未升级过
                 */
                if (CanUpgratedCodes.Contains(x.GradeCode.Value))
                {
                    // The comparison uses the start year recorded at construction, not a fresh
                    // read.
                    if (x.AcademicStartYear == (CurrentAcademicStartYear - 1))
                    {
                        if (x.HasUpgrated == null)
                        {
                            x.CanUpgrated = true;
                            return;
                        }
                    }
                }
                x.CanUpgrated = false;
            };
            classes.ForEach(cangradeup);
        }

        /// <summary>
        /// 读取班级集合
        /// </summary>
        /// <param name="NeedGradeName">是否需要年级名和学校名</param>
        /// <param name="AcademicStartYear">学年的开始年份</param>
        /// <returns></returns>
        public List<Classe> RetrieveAll(bool NeedGradeName = true, int? AcademicStartYear = null)
        {
            Filter_Class filter = new Filter_Class();
            filter.AcademicStartYear = AcademicStartYear;
            List<Classe> list = classeDAL.FindBy(filter.ConvertToQuery()).ToList<Classe>();

            if (list.Count > 0)
            {
                if (NeedGradeName)
                {
                    // Names are filled only when there are classes and the caller asks for them.
                    // GradeID is filled below in every case.
                    InitExtendProperty(list);
                }
            }

            new GradeBLL().GetGradeID(ref list);

            return list;
        }

        /// <summary>
        /// 根据班级ID查询对应的班级对象
        /// 目前版本 用于从班级ID获取班级名
        /// </summary>
        /// <param name="ClassID">班级ID</param>
        /// <returns>班级对象</returns>
        public Classe RetrieveById(int ClassID)
        {
            // Returns the bare DAL row. Unlike Retrieve(int, out Classe), it does not check the ID
            // or fill in names and grade ID.
            return classeDAL.FindBy((int)ClassID);
        }

        /// <summary>
        /// 只为XML备份提供，返回班级中XML备份所需的字段
        /// 备份的时候获取所有班级，所以不需要传入任何参数
        /// </summary>
        /// <param name="classids">所有班级的ID</param>
        /// <returns>枚举：成功</returns>
        public Enum_Result RetrieveAllDistinctClassIDsInSchoolVersion(out List<int> classids)
        {
           
            Filter_Class f_Class = new Filter_Class();
            classids  = new List<int>();
            // The empty filter matches every class, and only the Id column is requested. The
            // method returns Success even when the list is empty.
            IList<Classe> list = classeDAL.FindBy(f_Class.ConvertToQuery(), new List<string>(){"Id"});
            if (list.Count > 0)
            {
                classids = list.Select(x => (int)(x.Id)).ToList<int>();
            }
            
            return Enum_Result.Success;
        }

        /// <summary>
        /// 更新班级，除ID外
        /// </summary>
        /// <param name="cclass"></param>
        /// <returns></returns>
        public Enum_Result Update(Classe cclass)
        {
            //参数检查
            if (cclass.Id == 0)
            {
                // A new class (Id 0) needs both a name and a grade before Create is called.
                if (String.IsNullOrEmpty(cclass.ClassName) || (cclass.GradeID == null))
                {
                    throw new PropertyException("必须提供班级名称和所属年级");
                }
            }

            // A null Id fails both this test and the Id == 0 test, so it ends at
            // OtherError_NotCollected.
            if (cclass.Id > 0)
            {
                //客户端允许先选年级，班级再随后选择。
                if (String.IsNullOrEmpty(cclass.ClassName))
                {
                    // When updating, a missing name is accepted as long as a grade is given.
                    if (cclass.GradeID == null)
                    {
                        throw new PropertyException("必须提供班级名称或所属年级");
                    }
                }

                if (cclass.GradeID == null)
                {
                    // With no grade supplied, the stored grade is used, so the GradeCode computed
                    // below still has a grade to work from.
                    cclass.GradeID = classeDAL.FindBy((int)cclass.Id).GradeID;
                }
                else//提交的修改有所属年级，若与以前的不同，首先判断是不是已经包含学生了，
                {
                    var proto = classeDAL.FindBy((int)cclass.Id);
                    if (cclass.GradeID != proto.GradeID)
                    {
                        //如果当前班级有学生，则不能更改年级，应该通过升级班级来修改
                        if (new StudentUserAndClassBindinfoBLL().CountStudentByClassID((int)cclass.Id) > 0) {
                            throw new ApplicationException("当前班级有学生，不能直接修改年级。若要升级班级，请点击“升级”按钮");
                        }
                    }
                }

                //根据年级id精确计算年级号。
                cclass.GradeCode = gradeBLL.GetGradeCode((int)cclass.GradeID);

                //2 是否重名
                int CID = 0;
                // The duplicate check excludes this class's own ID and spans every academic year,
                // unlike the creation check, which looks only at the current year.
                if (IsExistedClassNameOnUpdating(cclass, out CID) == false)
                {
                    classeDAL.Save(cclass);
                    return Enum_Result.Success;
                }
                else
                {
                    return Enum_Result.ClassNameExists;
                }


            }
            else if (cclass.Id == 0)
            {
                int classId = 0;
                // An Id of 0 is treated as an insert and goes through the full Create validation.
                return Create(cclass, out classId);
            }
            else
            {
                return Enum_Result.OtherError_NotCollected;
            }
        }

        /// <summary>
        /// 升级班级
        /// </summary>
        /// <param name="classId"></param>
        /// <returns></returns>
        public Enum_Result UpgradeClass(int classId)
        {
            // This local read hides the recorded field, so the year checks use a fresh value. The
            // new class's AcademicYearID below still comes from the field recorded at
            // construction.
            int CurrentAcademicStartYear = new AcademicYearBLL().CurrentAcademicStartYear;

            //1. 获取指定的班级。 
            Classe oldclass;
            // Throws for a non-positive or unknown ID, so oldclass is non-null from here on.
            this.Retrieve(classId, out oldclass);

            #region - - - 检查已选择的班级是否能升级 - - - 
            //检查是否已经处理过AcademicStartYear为null的情况，如果是，则AcademicStartYearb不会为null;否则不能升级
            if (oldclass.AcademicStartYear == null)
            {
                // An unset start year is derived from the class's academic year ID before the year
                // check runs.
                oldclass.AcademicStartYear = AcademicYearBLL.GetStartYearOfAcademicYearByID((int)(oldclass.AcademicYearID));
            }


            // For example, with a current start year of Y, only classes that started in Y-1 can be
            // upgraded.
            if (oldclass.AcademicStartYear != (CurrentAcademicStartYear - 1))
            {

                throw new ApplicationException("只有去年的班级才可以升级");
            }

            if (oldclass.GradeCode == 9 || oldclass.GradeCode == 12)
            {
                throw new ApplicationException("目前只有“初一”、“初二”、“高一”和“高二”允许升级班级");
            }

            //是否已经升级过
            if (oldclass.HasUpgrated != null)
            {
                // A HasUpgrated of false is allowed through here. Only true blocks a repeat
                // upgrade.
                if (oldclass.HasUpgrated == true)
                {
                    throw new ApplicationException("该班级之前已经升级，不能重复升级。若需再次升级，请选择升级后的班级");
                }
            }
            #endregion

            //2. 新建班级
            Classe newClass = oldclass;

            //2.1 新增班级的ID应该是默认的
            newClass.Id = null;


            //2.2 修改相应的属性
            newClass.AcademicStartYear = CurrentAcademicStartYear;
            newClass.AcademicYearID = CurrentAcademicYearID;
            //2.2.2 新班级名以“班”结尾
            if (newClass.ClassName.EndsWith("班") == false)
            {
                newClass.ClassName = newClass.ClassName + "班";
            }

            //2.2.3 新班级的年级码是旧班级的下一个年级码
            newClass.GradeCode = gradeBLL.GetNextGradeCode(oldclass.GradeCode.Value, (int)oldclass.SchoolID);
            newClass.GradeID = gradeBLL.GetGradeID((int)newClass.GradeCode, (int)newClass.SchoolID);
            //2.3 创建班级
            int newClassID = 0;
            // Creating the new class, flagging the old one and moving students commit together. An
            // exception in any step skips Complete, so the scope does not commit.
            using (TransactionScope ts = new TransactionScope())
            {
                //不能做返回修改，因为“返回修改“意味着班级所有属性的重置，其中包括学年，而对于已经未结束的学年是不允许重置的！
                Create(newClass, out newClassID);

                //3.1 构造一个新的班级表示需要修改的班级对象
                Classe newClass4Save = new Classe();
                newClass4Save.Id = classId;
                newClass4Save.HasUpgrated = true;
                //3.2 修改原班级
                classeDAL.Save(newClass4Save);


                //4. 取得学生.
                new StudentUserAndClassBindinfoBLL().FetchStudentFromClass(newClassID, classId);

                ts.Complete();
            }

            return Enum_Result.Success;
        }

        /// <summary>
        /// 检查班级参数
        /// </summary>
        /// <param name="cclass"></param>
        private void CheckParam(Classe cclass)
        {
            // Requires an Id, plus either a class name or a HasUpgrated value.
            if (cclass.Id == null)
            {
                throw new PropertyException("要么指定班级名称，要么指定班级已经更新，其他的属性不能更改");
            }

            if (String.IsNullOrEmpty(cclass.ClassName) && cclass.HasUpgrated == null)
            {
                throw new PropertyException("要么指定班级名称，要么指定班级已经更新，其他的属性不能更改");
            }
        }

        public Enum_Result Delete(int[] cclassIDs)
        {
            // Checks and removals for all IDs share one transaction. The first class that still
            // has students throws, Complete is skipped, and the scope does not commit the earlier
            // removals.
            StudentUserAndClassBindinfoBLL bll = new StudentUserAndClassBindinfoBLL();
            using (TransactionScope ts = new TransactionScope())
            {
                foreach (int cclassID in cclassIDs)
                {
                    if (bll.CountStudentByClassID((int)(cclassID)) > 0)
                    {
                        throw new ApplicationException("该班级目前有学生，不能删除");
                    }
                    classeDAL.Remove(cclassID);
                }
                ts.Complete();
            }

            return Enum_Result.Success;
        }

        /// <summary>
        /// 在指定的班级中是否有重名
        /// </summary>
        /// <param name="cclass"></param>
        /// <param name="CID">符合条件的班级ID第一个</param>
        /// <returns></returns>
        public bool IsExistedClassNameOnCreating(Classe cclass, out int CID)
        {
            //用于查询的班级
            CID = 0;
            Filter_Class filter = new Filter_Class();

            filter.ClassName = cclass.ClassName;
            int sID = 0;
            // The grade ID yields both the grade code and, through sID, the school that the grade
            // belongs to, so the school comes from the grade rather than from cclass.SchoolID.
            filter.GradeCode = new GradeBLL().GetGradeCode((int)cclass.GradeID, out sID);
            filter.SchoolID = sID;
            // Only classes in the current academic year count as name clashes when creating.
            filter.AcademicStartYear = new AcademicYearBLL().CurrentAcademicStartYear;

            // Only the Id column is requested. Single below throws if more than one class matches.
            IList<Classe> cclass_list = classeDAL.FindBy(filter.ConvertToQuery(), new List<string>() { "Id" });

            //新班级没有覆盖已经班级
            if (cclass_list.Count == 0)
            {
                return false;
            }
            else
            {
                CID = (int)(cclass_list.ToList().Single<Classe>() .Id);
                return true;
            }


        }

        /// <summary>
        /// 在指定的年级中是否有重名以及ID是否有问题
        /// </summary>
        /// <param name="cclass"></param>
        /// <param name="CID">符合条件的班级ID</param>
        /// <returns></returns>
        public bool IsExistedClassNameOnUpdating(Classe cclass, out int CID)
        {
            //用于查询的班级
            CID = 0;
            var filter = new Filter_Class();
            // Excluding the class's own ID stops it from clashing with itself.
            filter.ID_NE = (int)(cclass.Id);
            filter.ClassName = cclass.ClassName;
            int sID = 0;
            filter.GradeCode = new GradeBLL().GetGradeCode((int)cclass.GradeID, out sID);
            // No start-year condition is set, so a same-named class in the same grade and school
            // in any year counts as a clash.
            filter.SchoolID = sID;

            IList<Classe> cclass_list = classeDAL.FindBy(filter.ConvertToQuery());

            if (cclass_list.Count == 0)
            {
                return false;
            }
            else
            {
                CID = (int)(cclass_list.ToList().Single<Classe>().Id);
                return true;
            }
        }

        /// <summary>
        /// 指定的ID对应的班级是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ClassIdIsExisted(int id)
        {
            // A missing class counts as not existing.
            Classe found = classeDAL.FindBy(id);
            // A class that is found but has an empty name is also reported as not existing.
            if (found != null && found.ClassName.Length > 0)
            {
                return true;
            }
            return false;
        }


        public Enum_Result Retrieve(int id, out Classe cClass)
        {
            if (id <= 0)
            {
                throw new ApplicationException("指定的班级ID无效，当前指定的班级ID的值为：" + id);
            }

            cClass = classeDAL.FindBy(id);

            if (cClass == null)
            {
                throw new ApplicationException("未找到指定的班级");
            }

            // GradeID is recomputed from the stored grade code and school, overriding any stored
            // value, before names are filled.
            cClass.GradeID = new GradeBLL().GetGradeID((int)cClass.GradeCode, (int)cClass.SchoolID);
            InitExtendProperty(new List<Classe> { cClass });
            return Enum_Result.Success;
        }

        /// <summary>
        /// 根据指定的班级集合ID获取学校ID
        /// </summary>
        /// <param name="classids">指定的班级集合ID</param>
        /// <returns></returns>
        public List<int> GetSchoolIDByClassIDs(List<int> classids)
        {
            Filter_Class f_Class = new Filter_Class();
            f_Class.IDs = classids;
            string[] returnProperty = { "SchoolID" };
            // Only the SchoolID column is fetched. The result has one entry per class found and is
            // not de-duplicated, so two classes in one school give that school's ID twice.
            return classeDAL.FindBy(f_Class.ConvertToQuery(), returnProperty).Select(x => (int)(x.SchoolID)).ToList<int>();
        }

        /// <summary>
        /// 根据班级ID获取班级号，登陆时用
        /// </summary>
        /// <param name="ClassIDs"></param>
        /// <returns></returns>
        public static List<int> GetClassNumbersByClassIDs(List<int> ClassIDs)
        {
            List<int> classnumbers = null;
            // Duplicate IDs are removed first, so the count check below compares distinct
            // requested IDs against rows found.
            List<int> classids = ClassIDs.Distinct().ToList<int>();
            Filter_Class filter = new Filter_Class();
            filter.IDs = classids;
            string[] returnProperty = { "ClassNumber" };
            IList<Classe> classes = classeDAL.FindBy(filter.ConvertToQuery(), returnProperty);
            // If any requested ID has no row, the method throws rather than returning a partial
            // list. The numbers follow the order the DAL returns the rows, not the order of
            // ClassIDs.
            if (classes.Count > 0 && classes.Count == classids.Count)
            {
                classnumbers = classes.Select(x => (int)(x.ClassNumber)).ToList<int>();
            }
            else
            {
                throw new ApplicationException("指定的班级ID在数据库中不存在");
            }
            return classnumbers;
        }

        /// <summary>
        /// 取得当前学年的所有班级编号的集合
        /// </summary>
        /// <returns></returns>
        public static List<int> GetClassNumbersOfCurrentAcademicYear()
        {
            Filter_Class filter = new Filter_Class();
            // The filter is empty, so no academic-year condition is set here. Each ClassNumber is
            // cast to int, and an empty list is returned when there are no rows.
            IList<Classe> classlist = classeDAL.FindBy(filter.ConvertToQuery(),"ClassNumber",true);
            var classnumbers = new List<int>();

            if (classlist.Count > 0)
            {
                classnumbers = classlist.Select(x => (int)x.ClassNumber).ToList<int>();
            }
            return classnumbers;
        }
    }
}
