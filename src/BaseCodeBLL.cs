/*
 * Serves dictionary ("base code") rows, split into two groups by Code_Type: region rows and all
 * other code types. The static members load each group once into a static list on first use. Later
 * lookups filter those lists in memory. The instance members build a Filter_BaseCode and query
 * BaseCodeDAL on every call, returning an Enum_Result status with the rows in out parameters.
 * GetCodeType turns each Enum_CodeType into the Code_Type string that both paths filter on. Region
 * codes are six-digit strings: a trailing "0000" marks a province, a trailing "00" marks a city,
 * and anything else is a county.
 */
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;


namespace BELDARIO.Exam.BLL
{
    public class BaseCodeBLL : BLL_Root
    {

        public BaseCodeBLL() { }
        /// <summary>
        /// Passes the user id to BLL_Root and also stores it in CurrentUserId.
        /// </summary>
        public BaseCodeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;//当前用户
        }
        #region Static & "通用"
        /// <summary>
        /// One DAL instance shared by every static and instance member of this class.
        /// </summary>
        private static BaseCodeDAL baseCodeDAL = new BaseCodeDAL();
        /// <summary>
        /// Holds every non-region row after the first read of AllBaseCode; nothing in this class
        /// clears it, so that first load serves all later calls.
        /// </summary>
        static List<BaseCode> _AllBaseCode = null;
        static object obj = new object();
        /// <summary>
        /// 查询所有基础码集
        /// </summary>
        private static List<BaseCode> AllBaseCode
        {
            get
            {
                // The null check is the only load trigger, so the database is read on the first
                // access and the list is reused afterwards.
                if (_AllBaseCode == null)
                {
                    var Filter_BaseCode = new Filter_BaseCode();
                    // Excludes region rows so that this cache and _AllArea hold disjoint groups.
                    Filter_BaseCode.Code_Type_NOT = GetCodeType(Enum_CodeType.XZQH);
                    _AllBaseCode = baseCodeDAL.FindBy(Filter_BaseCode.ConvertToQuery(), null, false, 90).ToList();
                }
                return _AllBaseCode;
            }
        }
		/// <summary>
		/// Holds only the region rows, loaded on the first read of AllArea and kept for later calls
		/// in the same way as _AllBaseCode.
		/// </summary>
		private static List<BaseCode> _AllArea;
        /// <summary>
        /// 查询所有基础码集中的"行政区域"集
        /// </summary>
        private static List<BaseCode> AllArea
        {
            get
            {
                if (_AllArea == null)
                {
                    // Loads every base-code row and then keeps the ones whose Code_Type is the
                    // region type string.
                    _AllArea = baseCodeDAL.FindAll().ToList()
                            .Where(CodeItem => GetCodeType(Enum_CodeType.XZQH) == CodeItem.Code_Type).ToList();
                }
                return _AllArea;
            }
        }

        /// <summary>
        /// Maps each code type to the exact Code_Type text stored in the rows; ZYJSZW and
        /// ZYJSZW_New both map to the same string, so they select the same rows, and enum values
        /// without a case fall to the default branch.
        /// </summary>
        private static string GetCodeType(Enum_CodeType codeType)
        {
            switch (codeType)
            {
                case Enum_CodeType.DWLB: return "DWLB";        // 0 单位类别      
                case Enum_CodeType.DWBB: return "DWBB";        // 1 单位板块      
                case Enum_CodeType.SFBZ: return "SFBZ";        // 2 是否标志 

                case Enum_CodeType.XZQH: return "行政区划";     // 3 行政区划	   
                case Enum_CodeType.MZ: return "民族";     // 4 民族
                case Enum_CodeType.GJDQ: return "国家地区";     // 5 国家地区
                case Enum_CodeType.SFZJLX: return "SFZJLX";  // 6 身份证件类型	//applicant_id_type   userinfo id_type
                case Enum_CodeType.HYZK: return "婚姻状况";     // 7 婚姻状况 applicant_marriage   userinfo marriage
                case Enum_CodeType.GATQW: return "GATQW";  // 8   台港澳侨外	//applicant_cadre_nature   userinfo citizen
                case Enum_CodeType.ZZMM: return "政治面貌";     // 9 政治面貌 applicant_political_status   userinfo political_status
                case Enum_CodeType.JKZK: return "健康状况";     // 10 健康状况 applicant_health_status   userinfo health_status
                case Enum_CodeType.ZJXY: return "宗教信仰";     // 11 宗教信仰 applicant_religious_belief   userinfo religious_belief
                case Enum_CodeType.XX: return "XX";  // 12   学校	// RcPyjhbmbJbxxSchool
                case Enum_CodeType.XW: return "学位";     // 13 学位	//applicant_degreeType userinfo degreetype
                case Enum_CodeType.ZYJSZW: return "专业技术职务";     // 14 专业技术职务	//applicant_occupation userinfo techpost
                case Enum_CodeType.BXLX: return "BXLX";  // 15   报名表类型	//RcPyjhbmbJbb 
                case Enum_CodeType.XXJYJGJBZ: return "XXJYJGJBZ";  // 16   学习经历就读标志	//applicant_learning_education     userinfo study_status
                case Enum_CodeType.XSLB: return "XSLB";  // 17   学生类别	//RcPyjhbmbSx userinfo type
                case Enum_CodeType.XSDQZT: return "XSDQZT";  // 18   学生当前状态     // userinfo下拉数据      applicant里没有
                case Enum_CodeType.XJYDLB: return "XJYDLB";  // 19   学籍异动类别
                case Enum_CodeType.XJYDYY: return "XJYDYY";  // 20   学籍异动原因
                case Enum_CodeType.JZGLY: return "JZGLY";  // 21   机组供来源
                case Enum_CodeType.GXJZGLY: return "GXJZGLY";  // 22  供选及不供来源
                case Enum_CodeType.GBZW: return "干部职务";  // 23  干部职务	//applicant_cadre_post  userinfo cadre_post
                case Enum_CodeType.ZYJSZW_New: return "专业技术职务";  // 24   专业技术职务	//applicant_cadre_professional_post  userinfo techpost
                case Enum_CodeType.XKFL: return "学科分类";  // 25  学科分类	//RcPyjhbmbBszy    applicant_disciplinary_fleid  userinfo xkfl_code  没有applicant_discipline_code
                case Enum_CodeType.LZYY: return "离职原因";  // 26   离职原因	//userinfo dismission_reason
                case Enum_CodeType.LGYY: return "LGYY";  // 27   力根元器  // 没有用的
                case Enum_CodeType.NJ: return "NJ"; // 28   年级  // 年级表用的

                case Enum_CodeType.SEX: return "SEX";  // 29  性别	//userinfo (sex)  -  applicant里没有
                case Enum_CodeType.USERTYPE: return "USERTYPE";  // 30  用户类型	//userinfo   -  applicant里没有
                case Enum_CodeType.XZ: return "XZ";  // 31  学制   // 年级里用的

                default: return "";
            }
        }
        #endregion
        #region 通用GetBaseCodeList
        /// <summary>
        /// Filters the cached non-region list by the mapped type string; region rows are refused,
        /// because they are not in that cache.
        /// </summary>
        public static List<BaseCode> Retrieve(Enum_CodeType codeType)
        {
            if (codeType == Enum_CodeType.XZQH)
            {
                throw new PropertyException("行政区域或者出生地码请通过GetArea()获取");
            }
            return AllBaseCode.Where(CodeItem => GetCodeType(codeType) == CodeItem.Code_Type).ToList();
        }

        /// <summary>
        /// Queries the database for one code type, returns 无结果 when no row comes back, and
        /// otherwise returns 成功 with the rows in result.
        /// </summary>
        public Enum_Result Retrieve(Enum_CodeType codeType, out List<BaseCode> result)
        {
            result = new List<BaseCode>();
            if (codeType == Enum_CodeType.XZQH)
            {
                throw new PropertyException("行政区域或者出生地码请通过GetArea()获取");
            }

            Filter_BaseCode Filter_BaseCode = new Filter_BaseCode();
            Filter_BaseCode.Code_Type = GetCodeType(codeType);
            var list = baseCodeDAL.FindBy(Filter_BaseCode.ConvertToQuery());
            if (list.Count == 0)
            {
                return Enum_Result.无结果;
            }
            result = list.ToList();
            return Enum_Result.成功;

        }

        /// <summary>
        /// Paged form of the type query, where total receives the overall row count from the DAL.
        /// </summary>
        public Enum_Result Retrieve(Enum_CodeType codeType, int RowsPerPage, int CurrentPageNo, out List<BaseCode> result, out int total)
        {
            result = new List<BaseCode>();
            if (codeType == Enum_CodeType.XZQH)
            {
                throw new PropertyException("行政区域或者出生地码请通过GetArea()获取");
            }
            var Filter_BaseCode = new Filter_BaseCode();
            Filter_BaseCode.Code_Type = GetCodeType(codeType);
            total = 0;
            // Converts the page number into a 1-based start row; for example, page 3 with 20 rows
            // per page starts at row (3 - 1) * 20 + 1 = 41.
            var list = baseCodeDAL.FindBy(Filter_BaseCode.ConvertToQuery(), (CurrentPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref total);
            if (list.Count == 0)
            {
                return Enum_Result.无结果;
            }
            result = list.ToList();
            return Enum_Result.成功;
        }

        /// <summary>
        /// Searches both caches by id, and an id of 0 is rejected.
        /// </summary>
        public static BaseCode Retrieve(int id)
        {
            if (id == 0)
            {
                throw new PropertyException("非法参数");
            }
            BaseCodeEqualityComparer myComparer = new BaseCodeEqualityComparer();

            // Merges the two cached lists, with duplicates judged by BaseCodeEqualityComparer, and
            // keeps the rows with the requested id.
            var result = AllBaseCode.Union(AllArea, myComparer).Where(CodeItem => CodeItem.Id == id);
            // Returns null both when no row matches and when more than one does, so Single below
            // is only reached with exactly one match.
            if (result.Count() != 1)
            {
                return null;
            }
            return result.Single();
        }
        /// <summary>
        /// Database lookup by primary id: a null from the DAL gives 无结果, and any row found is
        /// returned in result with 成功.
        /// </summary>
        public Enum_Result Retrieve(int id, out BaseCode result)
        {
            result = null;
            if (id == 0)
            {
                throw new PropertyException("非法参数");
            }
            var list = baseCodeDAL.FindBy(id); ;
            if (list != null)
            {
                result = list;
            }
            else
            {
                return Enum_Result.无结果;
            }
            return Enum_Result.成功;
        }

        /// <summary>
        /// 获取区域
        ///   传入123456
        ///   传入123400 获取同区的
        ///   传入123000 获取同区的
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static List<BaseCode> GetArea(int code = 0)
        {
            // With no code, returns the province-level rows, meaning codes ending in "0000".
            if (code == 0)
            {
                return AllArea.Where(x => x.Code.EndsWith("0000")).ToList();
            }
            else
            {
                var pid = code.ToString();
                // This branch must come before the "00" check, because "0000" also ends with "00".
                // For example, 320000 returns the rows that start with "32" and end in "00" but
                // are not 320000 itself, such as 320100.
                if (pid.EndsWith("0000"))
                {
                    return AllArea.Where(x => x.Code != pid && x.Code.StartsWith(pid.Substring(0, 2)) && x.Code.EndsWith("00")).ToList();
                }
                if (pid.EndsWith("00"))
                {
                    // City level: for example, 320100 returns the rows that start with "3201" and
                    // do not end in "00", such as 320102.
                    return AllArea.Where(x => x.Code.StartsWith(pid.Substring(0, 4)) && !x.Code.EndsWith("00")).ToList();
                }
            }
            // A county code like 320102 matches neither suffix and gets an empty list.
            return new List<BaseCode>();
        }

        /// <summary>
        /// Returns the cached list itself, so changes the caller makes to it are visible to every
        /// later user of AllArea.
        /// </summary>
        public static List<BaseCode> GetAllAreas()
        {
            return AllArea;
        }

        public Enum_Result GetArea(out DataList<BaseCode> result, string code = "")
        {
            result = new DataList<BaseCode>();

            Filter_BaseCode Filter_BaseCode = new Filter_BaseCode();
            // The database version of the static GetArea follows the same province, city and
            // county rules over the region rows. A code that ends in neither "0000" nor "00" gets
            // an empty list.
            if (code == "")
            {
                Filter_BaseCode = new Filter_BaseCode();
                Filter_BaseCode.Code_RtMch = "0000";
            }
            else if (code.EndsWith("0000"))
            {
                Filter_BaseCode = new Filter_BaseCode();
                Filter_BaseCode.Code_NotEqa = code;
                Filter_BaseCode.Code_LtMch = code.Substring(0, 2);
                Filter_BaseCode.Code_RtMch = "00";
            }
            else if (code.EndsWith("00"))
            {
                Filter_BaseCode = new Filter_BaseCode();
                Filter_BaseCode.Code_LtMch = code.Substring(0, 4);
                Filter_BaseCode.Code_RtNotMch = "00";
            }
            else
            {
                // A county-level code returns 成功 with the empty DataList created above, and no
                // query is run.
                return Enum_Result.成功;
            }
            // Applies the region type to whichever branch's filter was built, so every query is
            // limited to region rows.
            Filter_BaseCode.Code_Type = GetCodeType(Enum_CodeType.XZQH);
            var list = baseCodeDAL.FindBy(Filter_BaseCode.ConvertToQuery());
            if (list == null)
            {
                return Enum_Result.无结果;
            }

            // Fills both the rows and the count from the same list so that the two stay in step.
            result.data.rows = list.ToList();
            result.count = list.Count;
            return Enum_Result.成功;
        }

        /// <summary>
        /// 根据地区编码查找条目
        /// </summary>
        /// <param name="code">编码</param>
        /// <returns></returns>
        public static BaseCode GetAreaItem(string code)
        {
            // Returns null when no cached region row has this code; SingleOrDefault throws if the
            // code occurs more than once.
            return AllArea.Where(x => x.Code == code).SingleOrDefault();
        }

        /// <summary>
        /// 根据地区编码查找条目
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Enum_Result GetAreaItem(string code, out BaseCode result)
        {
            result = null;
            // The database filter below sets only Code and not Code_Type, so the six-character
            // length is the sole guard that keeps this call to region-style codes.
            if (code.Length != 6)
            {
                throw new PropertyException("此方法仅适用于获取地区的字典数据，因为在其他情况的基础码code可能相同");
            }
            Filter_BaseCode Filter_BaseCode = new Filter_BaseCode();
            Filter_BaseCode.Code = code;
            var list = baseCodeDAL.FindBy(Filter_BaseCode.ConvertToQuery());
            if (list == null)
            {
                return Enum_Result.无结果;
            }
            // Gives null when the query returns no rows; SingleOrDefault throws if it returns more
            // than one.
            result = list.SingleOrDefault();
            return Enum_Result.成功;
        }



        #endregion
        #region 扩展方法GetCodeName
        /// <summary>
        /// Looks up the display name for a type and code pair in the non-region cache.
        /// </summary>
        public static string GetCodeName(Enum_CodeType codeType, string code)
        {
            try
            {
                return AllBaseCode.Where(CodeItem => GetCodeType(codeType) == CodeItem.Code_Type &&
                                                        code == CodeItem.Code).Single().Name;
            }
            catch (InvalidOperationException ex)
            {
                // Single throws InvalidOperationException for zero or multiple matches, and both
                // cases are rethrown as PropertyException with the original message appended.
                throw new PropertyException("数据库的记录不正确 " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Strips the level suffix to get a prefix: 320000 becomes "32" and 320100 becomes "3201".
        /// Any other region row starting with that prefix counts as a child, so all descendants
        /// count and not only direct ones.
        /// </summary>
        public static bool HasSon(string code)
        {
            string _code = code;
            if (_code.EndsWith("0000"))
            {
                _code = _code.Substring(0, _code.Length - 4);
            }
            else if (_code.EndsWith("00"))
            {
                _code = _code.Substring(0, _code.Length - 2);
            }

            bool result = false;
            // Excluding the code itself means a county like 320102 keeps its full value as the
            // prefix and usually finds no other match, giving false.
            result = AllArea.Exists(item => item.Code.StartsWith(_code) && item.Code != code);
            return result;
        }
        /// <summary>
        /// Uses the same prefix rule as HasSon but does not exclude the code itself. For example,
        /// GetSon("320000") returns 320000 together with every city and county whose code starts
        /// with "32".
        /// </summary>
        public static List<BaseCode> GetSon(string code)
        {
            string _code = code;
            if (_code.EndsWith("0000"))
            {
                _code = _code.Substring(0, _code.Length - 4);
            }
            else if (_code.EndsWith("00"))
            {
                _code = _code.Substring(0, _code.Length - 2);
            }

            return AllArea.Where(item => item.Code.StartsWith(_code)).ToList();
        }

    }
}
