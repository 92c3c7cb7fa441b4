/*
 * Manages school grade records: it validates names and schools, creates, updates, pages and
 * deletes grades, and converts between grade IDs and grade codes. A static list of preset grade
 * codes is shared by every instance; the user-ID constructor loads it once, and the code-lookup
 * helpers read it without reloading. Create and Update run the same checks in a fixed order
 * (school present, school exists, name preset, no duplicate per school) before writing through the
 * shared data-access object. The ID lookups shift codes 1–3 up by 6 before querying, so the short
 * and long code forms resolve to the same record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System.Data;
using DataAdapter;


namespace BELDARIO.Exam.BLL
{
    public class GradeBLL : BLL_Root
    {
        /// <summary>
        /// One data-access instance, shared by all GradeBLL objects.
        /// </summary>
        static GradeDAL gradeDAL = new GradeDAL();
        /// <summary>
        /// Cached once per process and reused until it is empty again. GetGradeCode(String) and
        /// GetNextGradeCode read it directly, so it must already be loaded by the user-ID
        /// constructor or by CarlibrationGradeName.
        /// </summary>
        static List<BaseCode> grades = null;  //系统预设的年级列表


        /// <summary>
        /// This constructor does not load the preset list.
        /// </summary>
        public GradeBLL() { }

        public GradeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;

            if (grades == null || grades.Count == 0)
            {
                grades = BLL.BaseCodeBLL.Retrieve(Enum.Enum_CodeType.INT_Grade);
            }
        }

        #region 内部方法

        /// <summary>
        /// Returns the mapped name for three legacy spellings and otherwise the input unchanged.
        /// The preset check uses the original name, not the mapped one. A miss throws
        /// ApplicationException rather than PropertyException.
        /// </summary>
        private String CarlibrationGradeName(String oldName)
        {
            String gradeName = oldName;

            switch (oldName)
            {
                case "一年级":
                    gradeName = "初一"; break;
                case "二年级":
                    gradeName = "初二"; break;
                case "三年级":
                    gradeName = "初三"; break;
                default: break;
            }

            if (grades == null || grades.Count == 0)
            {
                grades = BLL.BaseCodeBLL.Retrieve(Enum.Enum_CodeType.INT_Grade);
            }
            if (grades.Where(x => x.Name == oldName).Count() == 0)
            {
                throw new ApplicationException("年级名称不符合标准");
            }

            return gradeName;
        }

        /// <summary>
        /// Returns 0 when the name has no preset entry. SingleOrDefault throws if two preset
        /// entries share the name.
        /// </summary>
        private int GetGradeCode(String gradeName)
        {
            int gradeCode = 0;
            BaseCode gradeType = grades.Where(x => x.Name == gradeName).SingleOrDefault();
            if (gradeType != null) gradeCode = Convert.ToInt32(gradeType.Code);
            return gradeCode;
        }

        /// <summary>
        /// 根据某年级的代码，升级并获取下一年级的年级代码（例如：传入初二的代码，返回初三的代码）
        /// </summary>
        /// <param name="CurrentGradeCode"></param>
        /// <returns></returns>
        internal int GetNextGradeCode(int CurrentGradeCode, int SchoolID)
        {
            // The next grade is simply the numeric successor, for example 8 → 9; it is not checked
            // against any upper bound.
            int NextGradeCode = CurrentGradeCode + 1;
            //获取Code对应的年级名称
            BaseCode gradeType = grades.Where(x => x.Code == NextGradeCode.ToString()).SingleOrDefault();
            // When no preset entry has the next code, the new grade is created with an empty name.
            String gradeName = String.Empty;
            if (gradeType != null)
            {
                gradeName = gradeType.Name;
            }

            //添加新的年级
            Grade newGrade = new Grade
            {
                GradeName = gradeName,
                GradeCode = NextGradeCode,
                SchoolID = SchoolID
            };

            int newGradeID = 0;
            // Create is called only for its side effect. A PropertyException, such as one for an
            // existing grade at that school, is swallowed so the code is still returned. An
            // ApplicationException from the name check in Create is not caught.
            try
            {
                this.Create(newGrade, out newGradeID);
            }
            catch (Framework.Model.PropertyException)
            {
                //程序运行过程中，后面的异常可以忽略，为的是正常返回 NextGradeCode
            }

            return NextGradeCode;
        }

        /// <summary>
        /// 通过年级代码得到年级ID（因为考试表、教室表只保存年级代码，为了和学生类关联一开始就需要转为年级ID）
        /// </summary>
        /// <param name="GradeCode"></param>
        /// <returns></returns>
        internal int GetGradeID(int GradeCode, int SchoolID)
        {
            // Codes 1, 2 and 3 become 7, 8 and 9. Any other code is queried as given.
            if (GradeCode <= 3)
                GradeCode = GradeCode + 6; //向后增加6个年级，初一=初中一年级：7， 高中一年级：13，


            int GradeID = 0;
            Filter_Grade filterGrade = new Filter_Grade();
            filterGrade.GradeCode = GradeCode;
            filterGrade.SchoolID = SchoolID;

            IList<Grade> gradeList = gradeDAL.FindBy(filterGrade.ConvertToQuery(), new string[] { "Id" }, false);
            // Yields 0 both when no grade matches and when more than one matches the code and
            // school.
            if (gradeList.Count == 1)
            {
                GradeID = gradeList.Single().Id.Value;
            }

            return GradeID;
        }

        /// <summary>
        ///根据年级ID，查询年级代码、学校ID
        /// </summary>
        /// <param name="GradeId">年级ID</param>
        /// <param name="SchoolID">学校ID</param>
        public int GetGradeCode(int GradeId, out int SchoolID)
        {
            int GradeCode = 0;
            SchoolID = 0;
            //根据GradeID获取GradeCode
            Grade grade = gradeDAL.FindBy(GradeId, new string[] { "GradeCode", "SchoolID" }, false);
            if (grade != null)
            {
                GradeCode = grade.GradeCode.Value;
                SchoolID = grade.SchoolID.Value;
            }

            return GradeCode;
        }

        /// <summary>
        /// Same lookup with the school ID discarded. Returns 0 for an unknown ID.
        /// </summary>
        public int GetGradeCode(int GradeId)
        {
            int SchoolID = 0;
            return GetGradeCode(GradeId, out SchoolID);
        }

        internal void GetGradeID(ref List<Classe> classes)
        {
            // All grades are fetched in one query and matched in memory, instead of one query per
            // class.
            IList<Grade> gradeList = gradeDAL.FindAll(new string[] { "Id", "GradeCode", "SchoolID" }, false);
            if (gradeList.Count > 0)
            {
                // If no grades exist at all, the loop is skipped, so codes are not shifted either.
                foreach (Classe classe in classes)
                {
                    // Mutates the caller's Classe objects: a code of 3 becomes 9 and stays 9
                    // afterwards.
                    if (classe.GradeCode <= 3)
                        classe.GradeCode = classe.GradeCode + 6; //向后增加6个年级，初一=初中一年级：7， 高中一年级：13，

                    var results = (from x in gradeList
                                   where x.GradeCode == classe.GradeCode
                                   && x.SchoolID == classe.SchoolID
                                   select x);

                    // Classes with no matching grade keep their existing GradeID. When several
                    // match, the first returned is used.
                    if (results.Count() > 0)
                    {
                        classe.GradeID = results.First().Id;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 添加年级
        /// </summary>
        /// <param name="Grade"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public Enum.Enum_Result Create(Grade grade, out int id)
        {
            //准确的年级的名称
            String gradeName = CarlibrationGradeName(grade.GradeName);

            //通过年级名称获取年级代码
            grade.GradeCode = GetGradeCode(grade.GradeName);

            //数据有效性验证
            //SchoolID不能为空，且SchoolID能在数据库中查询到
            if (!grade.SchoolID.HasValue)
            {
                // The checks run cheapest first. Each failure throws before any write, so Add runs
                // only when every check passes.
                throw new Framework.Model.PropertyException("学校ID不能为null");
            }
            SchoolBLL schoolBLL = new SchoolBLL(this.CurrentUserId);
            if (!schoolBLL.SchoolIdIsExisted(grade.SchoolID.Value))
            {
                throw new Framework.Model.PropertyException("学校ID在系统中不存在");
            }

            //GradeName有效性验证，是否存在
            if (!GradeNameIsRightful(grade.GradeName))
            {
                throw new Framework.Model.PropertyException("年级名称不是系统预设的");
            }

            //该学校的指定年级是否已经创建
            if (IsExisted(grade.GradeName, grade.SchoolID.Value, out id))
            {
                // On this path id has already been set to the existing grade's ID by IsExisted
                // before the throw.
                throw new Framework.Model.PropertyException("指定学校的该年级已经创建，不能重复创建或修改成已经存在的年级");
            }

            // The ID produced by Add replaces any value set by IsExisted.
            id = gradeDAL.Add(grade, true);

            return Enum.Enum_Result.success;
        }

        /// <summary>
        /// 根据条件检索年级
        /// </summary>
        /// <param name="filter">条件</param>
        /// <param name="result">结果集</param>
        /// <returns></returns>
        public Enum.Enum_Result Retrive(Filter_Grade f_Grade, int RowsPerPage, int CurrentPageNo, out DataList<Grade> result)
        {
            try
            {
                Framework.Model.Query query = new Framework.Model.Query();
                query.AddAndCriterion(f_Grade.GetCriterions());

                result = new DataList<Grade>();

                int count = 0;
                // The first row is one-based: with 10 rows per page, page 3 starts at row 10 × 2 +
                // 1 = 21. count receives the total matching rows for the pager.
                result.data.rows = gradeDAL.FindBy(query, RowsPerPage * (CurrentPageNo - 1) + 1, RowsPerPage, ref count).ToList();
                result.count = count;

                return Enum.Enum_Result.success;
            }
            catch (Exception ex)
            {
                // Callers receive an ApplicationException that carries only the original message.
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// 根据条件检索年级
        /// </summary>
        /// <param name="filter">条件</param>
        /// <param name="result">结果集</param>
        /// <returns></returns>
        public Enum.Enum_Result Retrieve(Filter_Grade f_Grade, out List<Grade> result)
        {
            try
            {
                Framework.Model.Query query = new Framework.Model.Query();
                query.AddAndCriterion(f_Grade.GetCriterions());

                // Unpaged, so every matching grade is loaded.
                result = gradeDAL.FindBy(query).ToList();

                return Enum.Enum_Result.success;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// 更新年级，若ID为0，就创建
        /// </summary>
        /// <param name="grade">年级对象</param>
        public Enum.Enum_Result Update(Grade grade)
        {
            // The three branches depend on Id: a positive Id updates, 0 creates, and a negative Id
            // returns unknow.
            if (!grade.Id.HasValue)
            {
                throw new Framework.Model.PropertyException("更新或添加必须提供ID");
            }

            int GradeID = 0;

            if (grade.Id.Value > 0)
            {
                Grade oldGrade = gradeDAL.FindBy(grade.Id.Value, null, false);

                if (oldGrade == null) throw new Framework.Model.PropertyException("提供的ID无效");

                //年级名称有效性验证
                if (grade.GradeName != null)
                {
                    //年级名称是否预设
                    if (!GradeNameIsRightful(grade.GradeName))
                    {
                        throw new Framework.Model.PropertyException("年级名称不是系统预设的");
                    }

                    //该学校的指定年级是否已经创建
                    if (IsExisted(grade.GradeName, oldGrade.SchoolID.Value, out GradeID) && GradeID != grade.Id.Value)
                    {
                        throw new Framework.Model.PropertyException("该学校的指定年级已经创建，不能重复创建或修改成已经存在的年级");
                    }
                }

                // A null SchoolID in the incoming object skips these checks.
                SchoolBLL schoolBLL = new SchoolBLL(this.CurrentUserId);

                //数据有效性验证
                //SchoolID不能为空，且SchoolID能在数据库中查询到
                if (grade.SchoolID.HasValue)
                {
                    if (!schoolBLL.SchoolIdIsExisted(grade.SchoolID.Value))
                    {
                        throw new Framework.Model.PropertyException("学校ID在系统中不存在");
                    }

                    //该学校的指定年级是否已经创建
                    if (IsExisted(oldGrade.GradeName, grade.SchoolID.Value, out GradeID) && GradeID != grade.Id.Value)
                    {
                        throw new Framework.Model.PropertyException("该学校的指定年级已经创建，不能重复创建或修改成已经存在的年级");
                    }
                }

                // The incoming object is passed as received. Any null fields it carries go to Save
                // as they are.
                gradeDAL.Save(grade);

                return Enum.Enum_Result.success;
            }
            else if (grade.Id.Value == 0)
            {
                int id;
                // Goes through the full validation in Create, including its requirement for a
                // non-null SchoolID.
                return this.Create(grade, out id);
            }
            else
            {
                return Enum.Enum_Result.unknow;
            }
        }

        /// <summary>
        /// 删除指定ID的年级
        /// </summary>
        /// <param name="gradeIds">指定的ID列表</param>
        /// <returns></returns>
        public Enum.Enum_Result Delete(int[] gradeIds)
        {
            // Removes the IDs one by one in array order. An empty array does nothing and still
            // reports success.
            foreach (int id in gradeIds)
            {
                gradeDAL.Remove(id);
            }

            return Enum.Enum_Result.success;
        }

        /// <summary>
        /// 通过年级名称和学校ID查询是否已经增加年级
        /// </summary>
        /// <param name="GradeName"></param>
        /// <param name="SchoolID"></param>
        /// <param name="GradeID">若已经存在，出参会返回年级ID，否则出参返回默认值0</param>
        /// <returns></returns>
        public bool IsExisted(String GradeName, int SchoolID, out int GradeID)
        {
            GradeID = 0;
            Filter_Grade filterGrade = new Filter_Grade();
            filterGrade.SchoolID = SchoolID;
            filterGrade.GradeName = GradeName;

            // Filters on both school and name and loads only Id.
            var results = gradeDAL.FindBy(filterGrade.ConvertToQuery(), new string[] { "Id" }, false);

            if (results.Count == 0)
            {
                return false;
            }
            else
            {
                // Single throws if the same name exists twice for one school.
                GradeID = results.Single().Id.Value;
                return true;
            }
        }

        /// <summary>
        /// 年级名称是否预设
        /// </summary>
        /// <param name="GradeName">年级名称</param>
        /// <returns></returns>
        public bool GradeNameIsRightful(String GradeName)
        {
            // Reloads the preset list on every call instead of using the static cache, so later
            // changes to the presets are seen here.
            BaseCodeBLL baseCodeBLL = new BaseCodeBLL(this.CurrentUserId);
            List<BaseCode> result = null;
            baseCodeBLL.Retrieve(Enum.Enum_CodeType.INT_Grade, out result);

            if (result.Where(x => GradeName == x.Name).Count() != 0)
            {
                return true;
            }
            return false;
        }
    }
}
