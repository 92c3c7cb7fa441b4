/*
 * Reads and writes named system settings that are stored as name/value string rows keyed by the
 * names of Enum_Key members. Reads use two static caches. The volatile one is reloaded when it is
 * older than cacheTime seconds or when asked to. The static one is filled on first use and kept
 * for the life of the process, and the degree and score-level helpers read their thresholds
 * through it. Writes go through SetValue(Enum_Key, string), which validates the value, resolves
 * the stored row's Id and saves inside a transaction when the value differs. The static
 * constructor fetches or creates the current academic year before any member is first used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    public static class SystemSettingsBLL
    {
        /// <summary>
        /// Runs once, before the class is first used. The ID it obtains is discarded, so the call
        /// is made only for what GetOrCreateCurrentAcademicYearID does.
        /// </summary>
        static SystemSettingsBLL()
        {
            int academicYear = 0;
            new AcademicYearBLL().GetOrCreateCurrentAcademicYearID(out academicYear);
        }

        static SystemSettingDAL sysSettingsDAL = new SystemSettingDAL();
        /// <summary>
        /// 缓存时间
        /// </summary>
        static double cacheTime = 5;//秒
        /// <summary>
        /// Time of the last volatile reload. A null value means nothing has been loaded yet, which
        /// forces the first GetVolatileValue call to read from the database.
        /// </summary>
        static DateTime? firstTime = null;
        public enum Enum_Key
        {
            HardCoefficientKey,                                   //难度系数
            GeneralCoefficientKey,                                //一般系数
            ExceptionalRateKey,                                   //卓越比例系数
            WellRateKey,                                          //良好比例系数
            MCQ_NotExactlyRight_ScoreRateKey,                     //在“不全对得分比例”中的键名
            GeneralRateKey,                                       //一般比例系数
            ThreSholdRateKey,                                     //阀值级差
            ObjectiveItemAutoGradeOnExcerciseModeKey,             //在“客观题阅卷确认”中的键名，练习模式
            ChangePCMostTimesKey,                                 //允许换机次数
            IfLimitIPInExamSessionKey,                            //考试时是否锁定IP地址
            IfLimitIPOnLoginKey,                                  //登录时是否锁定IP地址
            BackUpPathKey,                                        //备份路径
            BackUpTimeSpanKey,                                    //备份天数间隔
            AllowStudentCountOnFreeExamKey,                       //自由考试允许考生人数
            ContainsAbsentScoreKey,                               //计算平均分时是否包括缺考考生得分（0不包含，1包含）
            NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey,  //提前生成练习试卷份数
            AllowTheTimeInAdvanceKey,                             //允许提前进入考场时间
            SystemModeKey,                                        //系统运行模式：单机、联机
            CenterIPKey,                                          //中心服务器IP
            CenterPortKey,                                         //中心服务器联机端口
            SampleSizeKey,                                          //抽样比例下限
            IsDBUsingKey,                                             //备份中的所有数据库
            BackUpTimeKey,                                       //每天备份时间
            AcademicYearStartMonthKey,                            //学年起始月
            AcademicYearEndMonthKey,                             //学年结束月
            NumberOfJudgersPerASDKey,
            SmtpHost,
            SmtpUser,
            SmtpPassword,
            Note,
            MinVersion
        }

        /// <summary>
        /// Precondition for saving: the name must be set and must match exactly one stored row,
        /// otherwise a PropertyException is thrown. On success, that row's Id is copied into
        /// setting, so the later Save receives the existing row's Id.
        /// </summary>
        private static void CheckConfigSetting(BELDARIO.Exam.Model.Entity.SystemSettings setting)
        {
            if (setting.CfgName.IsNullOrEmpty())
            {
                throw new PropertyException("设置项名称不能为空");
            }
            #region 判断是否存在
            Filter_Setting filter = new Filter_Setting();
            filter.CfgName = setting.CfgName;
            //判断要修改的项是否存在 
            var sys_cfgs = sysSettingsDAL.FindBy(filter.ConvertToQuery());
            if (sys_cfgs.Count==0)
            {
                throw new PropertyException("没要找到要设置的项");
            }
            else if (sys_cfgs.Count > 1)
            {
                throw new PropertyException("数据库存在重复键值");
            }
            else
            {
                BELDARIO.Exam.Model.Entity.SystemSettings old_setting = sys_cfgs.Single();
                setting.Id = old_setting.Id;
            }
          #endregion
        }
        private static void CheckValue(Enum_Key Key, string Value)
        {
            switch (Key)
            {
                //判断多选题不全对得分比例
                case Enum_Key.MCQ_NotExactlyRight_ScoreRateKey:
                    double rate = Convert.ToDouble(Value);
                    // 0 is accepted and 1 is not: 0 and 0.5 pass, while 1 and -0.1 throw.
                    if (rate >= 1d || rate < 0d)
                    {
                        throw new PropertyException("多选题不全对得分的设置项的值必须在0到1之间");
                    }
                    break;
                //判断多人阅卷阀值区间
                case Enum_Key.ThreSholdRateKey:
                    double rate2 = Convert.ToDouble(Value);
                    // Both ends are excluded here: 0 and 1 throw, while 0.2 passes.
                    if (rate2 >= 1d || rate2 <= 0d)
                    {
                        throw new PropertyException("多人阅卷阀值的设置项的值必须在0到1之间");
                    }
                    break;

                case Enum_Key.HardCoefficientKey:
                    break;
                case Enum_Key.GeneralCoefficientKey:
                    break;
                case Enum_Key.ExceptionalRateKey:
                    break;
                case Enum_Key.WellRateKey:
                    break;
                case Enum_Key.GeneralRateKey:
                    break;
                case Enum_Key.ObjectiveItemAutoGradeOnExcerciseModeKey:
                    break;
                case Enum_Key.ChangePCMostTimesKey:
                    break;
                case Enum_Key.IfLimitIPInExamSessionKey:
                    break;
                case Enum_Key.IfLimitIPOnLoginKey:
                    break;
                case Enum_Key.BackUpPathKey:
                    break;
                case Enum_Key.BackUpTimeSpanKey:
                    break;
                case Enum_Key.AllowStudentCountOnFreeExamKey:
                    break;
                case Enum_Key.ContainsAbsentScoreKey:
                    break;
                case Enum_Key.NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey:
                    break;
                case Enum_Key.AllowTheTimeInAdvanceKey:
                    break;
                case Enum_Key.SystemModeKey:
                    break;
                case Enum_Key.CenterIPKey:
                    break;
                case Enum_Key.CenterPortKey:
                    break;
            }
        }
        /// <summary>
        /// Reloads every row and picks the one with this name; Single throws if there are none or
        /// several. It saves only when the stored value differs, so setting the same value again
        /// writes nothing. The assignment to old_setting changes only this local list, not either
        /// cache.
        /// </summary>
        private static BELDARIO.Exam.Enum.Enum_Result SetValue(BELDARIO.Exam.Model.Entity.SystemSettings setting)
        {
            var sets = sysSettingsDAL.FindAll();
            BELDARIO.Exam.Model.Entity.SystemSettings old_setting = sets.ToList().Where(syss => syss.CfgName == setting.CfgName).Single();

            //success直接插入数据库
            if (old_setting.CfgValue != setting.CfgValue)
            {
                // Save runs in an ambient transaction that commits only when Complete is reached.
                // If Save throws, the scope is disposed without completing and the work is rolled
                // back.
                using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
                {
                    sysSettingsDAL.Save(setting);

                    old_setting.CfgValue = setting.CfgValue;
                    ts.Complete();
                }
            }
            return Enum_Result.SUCCESS;
        }

        /// <summary>
        /// Backs GetVolatileValue. It starts empty and is replaced wholesale on each reload.
        /// </summary>
        static List<SystemSettings> allsettings_cache = new List<SystemSettings>();
        /// <summary>
        /// 在内存中缓存，只第一次获取所有设置项
        /// </summary>
        static List<SystemSettings> allsettings = null;

        /// <summary>
        /// 易失性数据：缓存前90条设置项，保证缓存一定时间内的修改反应到数据库中的数据变化，
        /// 一定时间是指如果缓存后超过cacheTime，则可再度重新从新读取数据到服务器的缓存并且使用
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        static public string GetVolatileValue(Enum_Key Key,bool useChache = true)
        {
            // Reload rule with cacheTime 5: a load at t=0 serves calls until more than 5 seconds
            // have passed, so a call at t=3 uses the cache and one at t=6 reloads. Passing
            // useChache false forces a reload on every call.
            DateTime dt = DateTime.Now;
            //不再使用缓存
            if (useChache==false || firstTime == null || (firstTime != null && (dt - firstTime.Value).TotalSeconds > cacheTime))
            {
                // firstTime is set before the load. If FindAll throws, later calls within the
                // window keep using the previous list.
                firstTime = dt;
                allsettings_cache = sysSettingsDAL.FindAll(null, false, 90).ToList();
            }
            // An empty result is read again at once instead of being kept for cacheTime seconds.
            if (allsettings_cache.Count == 0)
            {
                allsettings_cache = sysSettingsDAL.FindAll(null, false, 90).ToList();
            }
            var cfgs = allsettings_cache.Where(x => x.CfgName == Key.ToString());
            // Exactly one row per name is required; a missing key or duplicate names throw
            // ApplicationException rather than returning a default.
            if (cfgs.Count() != 1)
            {
                throw new ApplicationException("系统设置表中的数据异常，键不存在或者存在同名键");
            }
            else
            {
                return cfgs.Single().CfgValue;
            }
        }

        static public string GetStaticValue(Enum_Key Key)
        {
            // Loads the whole table once per process and never clears allsettings, so values
            // changed later through SetValue are not seen here. Single throws
            // InvalidOperationException when the name is missing or repeated.
            if (allsettings == null)
            {
                allsettings = sysSettingsDAL.FindAll().ToList();
            }
            string val = allsettings.Where(x => x.CfgName == Key.ToString()).Single().CfgValue;
            return val;
        }

        static public string[] GetValue(Enum_Key[] Keys)
        {
            // A null Keys array makes Count throw ArgumentNullException, and an empty array
            // returns an empty result without touching the cache. Values come back in key order,
            // and a missing key aborts the whole call.
            if (Keys.Count() == 0)
            {
                return new string[0];
            }
            List<string> vals = new List<string>();
            foreach (Enum_Key k in Keys)
            {
                vals.Add(GetVolatileValue(k));
            }
            return vals.ToArray(); ;
        }

        /// <summary>
        /// The order of steps matters: the value is checked first, then CheckConfigSetting fills in
        /// the stored row's Id, and only then does the private SetValue save.
        /// </summary>
        static public Enum_Result SetValue(Enum_Key Key, string Value)
        {
            //检查待保存设置值的合法性
            CheckValue(Key, Value);

            var setting = new BELDARIO.Exam.Model.Entity.SystemSettings() { CfgName = Key.ToString(), CfgValue = Convert.ToString(Value) };
            CheckConfigSetting(setting);
            SetValue(setting);
            // The automatic-backup check runs only for the two backup keys, and only after the
            // save has returned.
            if (Key == SystemSettingsBLL.Enum_Key.BackUpTimeSpanKey
                || Key == SystemSettingsBLL.Enum_Key.BackUpTimeKey)
            {
                DBBackUPBLL.CheckAutoBackup();
            }

            return BELDARIO.Exam.Enum.Enum_Result.SUCCESS;
        }

        //精度
        private static double accuracy = 0.01;
        #region GetDegree
        /// <summary>
        /// 通过难度系数，及系统设置的难度等级，得到难度级别
        /// </summary>
        /// <param name="Difficulty"></param>
        /// <returns></returns>
        static public BELDARIO.Exam.Enum.Enum_HardDegree GetDegreeEnum(double Difficulty)
        {
            // Larger difficulty values mean easier items. With hard 0.3 and general 0.7, a
            // difficulty of 0.8 gives EASY, 0.5 gives GENERAL and 0.3 gives HARD. Both thresholds
            // come from the static cache.
            string hardString = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.HardCoefficientKey);
            string generalString = SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.GeneralCoefficientKey);

            double hard = Convert.ToDouble(hardString);
            double general = Convert.ToDouble(generalString);

            // UNKONW stays only when no comparison holds, as for NaN input.
            BELDARIO.Exam.Enum.Enum_HardDegree result = BELDARIO.Exam.Enum.Enum_HardDegree.UNKONW;
            if (Difficulty > general)
            {
                result = BELDARIO.Exam.Enum.Enum_HardDegree.EASY;
            }
            else if (Difficulty > hard && Difficulty <= general)
            {
                result = BELDARIO.Exam.Enum.Enum_HardDegree.GENERAL;
            }
            else if (Difficulty <= hard)
            {
                result = BELDARIO.Exam.Enum.Enum_HardDegree.HARD;
            }
            return result;
        }
        /// <summary>
        /// 通过设置难度等级，返回难度系数，即难度范围
        /// </summary>
        /// <remarks>如返回0 到0.3，则该范围包括0和0.3</remarks>
        /// <param name="degree"></param>
        /// <returns></returns>
        static public Range<double> GetDegree(BELDARIO.Exam.Enum.Enum_HardDegree degree)
        {
            // The ranges are inclusive, and the lower bounds of GENERAL and EASY are raised by
            // accuracy (0.01). With hard 0.3 and general 0.7 this gives HARD 0–0.3, GENERAL
            // 0.31–0.7 and EASY 0.71–1. A degree without a case, such as UNKONW, returns the range
            // as newly constructed.
            Range<double> range = new Range<double>();

            string hardString = GetStaticValue(Enum_Key.HardCoefficientKey);
            string generalString = GetStaticValue(Enum_Key.GeneralCoefficientKey);

            switch (degree)
            {
                case Enum_HardDegree.HARD:
                    range.Min = 0d;
                    range.Max = hardString;
                    break;
                case Enum_HardDegree.GENERAL:
                    range.Min = Convert.ToDouble(hardString) + accuracy;
                    range.Max = generalString;
                    break;
                case Enum_HardDegree.EASY:
                    range.Min = Convert.ToDouble(generalString) + accuracy;
                    range.Max = 1d;
                    break;
            }
            return range;
        }
        #endregion


        static public Enum_ScoreLevels GetScoreLevels(double ActualScore, double PaperScore)
        {
            string ExceptionalRate = GetStaticValue(Enum_Key.ExceptionalRateKey);
            string WellRate = GetStaticValue(Enum_Key.WellRateKey);
            string GeneralRate = GetStaticValue(Enum_Key.GeneralRateKey);

            double dExceptionalRate = Convert.ToDouble(ExceptionalRate);
            double dWellRate = Convert.ToDouble(WellRate);
            double dGeneralRate = Convert.ToDouble(GeneralRate);
            // Example: a score of 80 out of 100 gives 0.8, which yields Well with rates of 0.9,
            // 0.75 and 0.6. A PaperScore of 0 gives Infinity for a positive score, which passes
            // the first test, or NaN for a zero score, which passes none. Both end as Exceptional.
            double singleRate = ActualScore / PaperScore;
            Enum_ScoreLevels result = Enum_ScoreLevels.Exceptional;
            if (singleRate >= dExceptionalRate)
            {
                result = Enum_ScoreLevels.Exceptional;
            }
            else if (singleRate < dExceptionalRate && singleRate >= dWellRate)
            {
                result = Enum_ScoreLevels.Well;
            }
            else if (singleRate < dWellRate && singleRate >= dGeneralRate)
            {
                result = Enum_ScoreLevels.General;
            }
            else if (singleRate < dGeneralRate)
            {
                result = Enum_ScoreLevels.Unqualified;
            }
            return result;
        }

        /// <summary>
        /// 显示在登录窗口标题栏的产品名称
        /// </summary>
        /// <returns></returns>
        static public string GetProductName()
        {
            try
            {
                // A missing ProductName key yields null, and appending to null leaves just the
                // edition suffix.
                string name = ConfigurationManager.AppSettings["ProductName"];

                // SystemInfo.Version chooses between the center-edition suffix and the
                // exam-room-edition suffix.
                if (SystemInfo.Version == SystemInfo.VersionType.Center) {
                    name += "（中心版）";
                } else {
                    name += "（考场版）";
                }
                return name;
            }
            catch
            {
                // Any exception yields an empty name instead of propagating to the caller.
                return "";
            }
        }
    }

}
