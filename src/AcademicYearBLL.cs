/*
 * Works out the current academic year from the clock, using 1 August as the boundary, and keeps
 * the academic-year table in step with it. CurrentAcademicStartYear takes the larger of the
 * clock-based year and the largest stored start year. Each read of it also runs the student
 * current-class stored procedure. GetOrCreateCurrentAcademicYearID uses that value to find or
 * insert the matching row, then clears the current flag from other rows. The static lookups share
 * one data-access object and convert between IDs, start years and display names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using BELDARIO.Exam.Model.Filter;
using Framework.SQL;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 关于学年基本操作
    /// </summary>
    public class AcademicYearBLL:BLL_Root
    {
        /// <summary>
        /// Static, so every instance and the static helpers share this one data-access object.
        /// </summary>
        private static AcademicYearDAL academicYearDAL = new AcademicYearDAL();

        /// <summary>
        /// 学年分界线（8月1号）。学年开始年份为旧式“年份+ AcademicYearyBoundry”所处在的年份
        /// </summary>
        public const string AcademicYearBoundry = "/8/1 00:00:00";

        /// <summary>
        /// 学年格式，{0}-开始年份，{1}-结束年份
        /// </summary>
        private const string AcademicYearNameFormat = "{0}~{1}";

        /// <summary>
        /// 学年显示格式添加的固定标志词
        /// </summary>
        private const string xuenian = "学年";

        /// <summary>
        /// 修整学年存储过程
        /// </summary>
        private const string Proc_ReviseAcademicYear_name = "Proc_ReviseAcademicYear";

        /// <summary>
        /// 修整学生总表中当前学年班级存储过程
        /// </summary>
        private const string Proc_ReviseStudentCurrentClass_Name = "Proc_ReviseStudentCurrentClass";


        /// <summary>
        /// 当前学年开始年份(通过系统时间检测，当前时间＜当年8月1号00：00：00时，当前学年开始年份为系统年份-1)
        /// 将返回还未添加到数据库中的可能学年
        /// </summary>
        public int CurrentAcademicStartYearTime
        {
            get
            {
                int StartYear = 0;//表示当前学年的开始年份
                int SystemYear = DateTime.Now.Year;
                StartYear = SystemYear;
                // Compares against midnight on 1 August of the clock year. With the clock in March
                // of year N the start year becomes N-1; in September it stays N.
                if (DateTime.Now < DateTime.Parse(SystemYear + AcademicYearBoundry))
                {
                    StartYear--;
                }
                return StartYear;
            }
        }
        /// <summary>
        /// 当前学年开始年份（取系统时间推算的学年与数据库中最大学年中的较大者），同时修整学生总表中学生的当前班级ID
        /// </summary>
        public int CurrentAcademicStartYear
        {
            get
            {                
                int curYear = 0;
                int SystemYear = DateTime.Now.Year;
                curYear = SystemYear;
                if (DateTime.Now < DateTime.Parse(SystemYear + AcademicYearBoundry))
                {
                    curYear--;
                }

                // GetMaxAcademicStartYear returns 0 on an empty table, so the clock year wins
                // then. A stored start year later than the clock year is returned instead, so the
                // result never falls below the newest row.
                int MaxYear = GetMaxAcademicStartYear();
                int res = MaxYear > curYear ? MaxYear : curYear;

                //修整学年中的当前学年
                AutoReviseCurrentAcademicYearByDataServerTime();

                //修整学生当前班级(关于每年用户班级的变更修整)
                ReviseStudentCurrentClassByCurrentAcademicYear();
                return res;
            }
        }

        /// <summary>
        /// 获取或添加当前学年ID
        /// </summary>
        /// <seealso cref="CurrentAcademicStartYear"/>
        /// <returns></returns>
        public int GetOrCreateCurrentAcademicYearID(out int StartYear)
        {
            int ResultID=0;//最后的结果
            // Reading CurrentAcademicStartYear here also runs its revise steps before the lookup
            // below.
            StartYear=Convert.ToInt16(CurrentAcademicStartYear);
            Filter_AcademicYear filter = new Filter_AcademicYear();
            filter.StartYear=StartYear;
            string[] fields = { "Id" };
            // Only the Id column is fetched. Any row with this start year supplies the result.
            IList<AcademicYear> LayAyList= academicYearDAL.FindBy(filter.ConvertToQuery(), fields);
            if (LayAyList.Count > 0)
            {
                #region 添加当前学年 （此处很重要）已经有此学年，将此学年的ID应用并修整学年表
                // When several rows share the start year, the first one returned is used.
                ResultID=Convert.ToInt32(LayAyList.First().Id);

                //修整学年问题，即当前学年更变
                //系统更变引起的学年ID更变，比如系统年份为2013年，后来更变为2010年8月 ，那么当前的学年ID为2013-8×1=2005(学年)此时的存储数据依然存在2013-1×1=2012学年中，重新开始的将会是2005学年
                IList<AcademicYear> OtherAyList = academicYearDAL.FindBy(new Filter_AcademicYear() { IsCurrent = true,ID_NE=ResultID }.ConvertToQuery());
                if (OtherAyList.Count > 0)
                {
                    foreach (AcademicYear Ay in OtherAyList)
                    {
                        // The entity passed to Save has only Id and IsCurrent set.
                        academicYearDAL.Save(new AcademicYear() { Id = (int)Ay.Id, IsCurrent = false });
                    }
                }

                #endregion
            }
            else//没有此学年，需要添加  （此处很重要）
            {
                #region 添加当前学年 （此处很重要）没有此学年，需要添加
                // The name follows AcademicYearNameFormat, so start year N gives "N~N+1". The new
                // row is marked current at once.
                AcademicYear CurrentAy = new AcademicYear()
                {
                    StartYear = StartYear,
                    Name = string.Format(AcademicYearNameFormat, StartYear, StartYear + 1),
                    IsCurrent = true
                };

                // Add returns the new row's ID, which the clearing step below needs so it can
                // exclude this row.
                ResultID = academicYearDAL.Add(CurrentAy, true);

                //修整学年问题，即当前学年更变
                //系统更变引起的学年ID更变，比如系统年份为2013年，后来更变为2010年8月 ，那么当前的学年ID为2013-8×1=2005(学年)此时的存储数据依然存在2013-1×1=2012学年中，重新开始的将会是2005学年
                IList<AcademicYear> OtherAyList = academicYearDAL.FindBy(new Filter_AcademicYear() { IsCurrent = true, ID_NE = ResultID }.ConvertToQuery());
                if (OtherAyList.Count > 0)
                {
                    foreach (AcademicYear Ay in OtherAyList)
                    {
                        academicYearDAL.Save(new AcademicYear() { Id = (int)Ay.Id, IsCurrent = false });
                    }
                }
                //这样做可以很好的防止更变学年年份 即使学年ID更变，之前的学年ID对应的学年数据将查询不到，而修正之后的学年数据也很容易查询出来
                #endregion
            }
            return ResultID;
        }

        /// <summary>
        /// 获取或添加当前学年ID
        /// </summary>
        /// <seealso cref="CurrentAcademicStartYear"/>
        /// <returns></returns>
        public int GetOrCreateCurrentAcademicYearID()
        {
            int StartYear = 0;
            // The out start year is discarded for callers that only need the ID.
            return GetOrCreateCurrentAcademicYearID(out StartYear);
        }

        /// <summary>
        /// 根据学年ID获取学年开始年份
        /// </summary>
        /// <param name="AcademicYearID"></param>
        /// <returns></returns>
        public static int GetStartYearOfAcademicYearByID(int AcademicYearID)
        {
            return (int)(academicYearDAL.FindBy(AcademicYearID).StartYear);
        }

        /// <summary>
        /// 通过开始年份获得学年ID
        /// </summary>
        /// <param name="StartYear"></param>
        /// <returns></returns>
        public static int GetAcademicYearIDByStartYear(int StartYear)
        {
            Filter_AcademicYear filter = new Filter_AcademicYear();
            filter.StartYear = StartYear;
            string[] fields = { "Id" };
            // Single throws when no row, or more than one row, has this start year. Callers get an
            // exception rather than a default ID.
            return (int)academicYearDAL.FindBy(filter.ConvertToQuery(),fields).Single().Id;
        }

        /// <summary>
        /// 获取一个包含所有学年开始年份的独立集合
        /// </summary>
        /// <returns></returns>
        public static List<int> GetStartYears()
        {
            // Loads every row and keeps only StartYear, in the order FindAll returns them.
            return academicYearDAL.FindAll().Select(x => { return (int)x.StartYear; }).ToList();
        }

        /// <summary>
        /// 获取一个含有所有学年的集合
        /// </summary>
        /// <returns></returns>
        public List<AcademicYear> GetAcademicYears()
        {
            // Sorting is on the name string. With the "N~N+1" format this matches start-year order
            // while all years have the same number of digits.
            List<AcademicYear> res=academicYearDAL.FindAll().OrderBy(x=>x.Name).ToList();
            // The 学年 suffix is appended only where missing, so names already ending with it are
            // not doubled. The change is made on the returned entities themselves.
            res.ForEach(x => { if (!x.Name.EndsWith(xuenian)) { x.Name += xuenian; } });
            return res;
        }

        /// <summary>
        /// 获取最大学年开始年份，若存在返回学年开始年份，否则返回0
        /// </summary>
        /// <returns></returns>
        public int GetMaxAcademicStartYear()
        {
            List<AcademicYear> AyList = GetAcademicYears();
            int MaxYear=0;
            if (AyList.Count > 0)
            {
                // The list comes from GetAcademicYears, so its sorting and suffixing also run, but
                // only StartYear matters here.
                MaxYear = (int)AyList.Max(x => (int)x.StartYear);
            }
            return MaxYear;
        }


        /// <summary>
        /// 检测学年开始年份合法性，不合法时抛出异常
        /// </summary>
        /// <param name="StartYear"></param>
        public static void AcademicStartYearIsValid(int StartYear)
        {
            // Loads all start years on every call. Throws ApplicationException when the given year
            // has no row.
            if (!GetStartYears().Contains(StartYear))
            {
                throw new ApplicationException("指定的学年开始年份在系统中不存在");
            }
        }

        /// <summary>
        /// 数据服务器时间修整学年
        /// </summary>
        public void AutoReviseCurrentAcademicYearByDataServerTime()
        {
        }

        /// <summary>
        /// 根据当前学年修整学生当前班级ID。缓解每年每个班级升级学年交替的问题
        /// </summary>
        public void ReviseStudentCurrentClassByCurrentAcademicYear()
        {
            // Runs the stored procedure with no parameters on the shared connection string; the
            // affected-row count is ignored.
            Framework.SQL.SqlHelper.ExecuteNonQuery(ConnectionClass.ConnectionString, System.Data.CommandType.StoredProcedure, Proc_ReviseStudentCurrentClass_Name);
        }
    }
}
