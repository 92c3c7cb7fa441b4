/*
 * Manages database backups. Each backup request inserts a differential-backup record and runs the
 * backup on a new thread. If no full-backup record exists, that thread first takes a full backup
 * for the differential to build on. Restore and delete work through the same static DAL. A single
 * static scheduler thread, started or refreshed by CheckAutoBackup from system settings, wakes
 * every minute and starts a backup once the due time has passed. The scheduler's on flag,
 * interval, next time and last time are static fields shared by every instance and by that thread.
 */
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace BELDARIO.Exam.BLL
{
    public class DBBackUPBLL : BLL_Root
    {
        /// <summary>
        /// Static, so the instance methods and the static scheduler methods use one DAL object.
        /// </summary>
        static DBBackUpDAL dbBackUpDal = new DBBackUpDAL();

        /// <summary>
        /// Read from the DBBackPath app setting in both constructors; file paths are built as this
        /// directory + "/" + timestamp.
        /// </summary>
        string backUpDir;

        /// <summary>
        /// Replaced on each StartAutoBackup, after any earlier thread has been stopped.
        /// </summary>
        static Thread autoBackupThread =null;
        /// <summary>
        /// Loop condition of AutoBackup; clearing it ends the loop after its current one-minute
        /// sleep.
        /// </summary>
        static bool autoBackupOn;
        static TimeSpan? backupInterval = null;
        static DateTime? nextBackupTime=null;
        static DateTime? lastBackupTime=null;
        /// <summary>
        /// 创建数据库备份
        /// </summary>
        public void CreateBackUp()
        {
            // Returns before the backup finishes; progress is visible only through the record's
            // state, which goes from in-progress to success or failure.
            Thread createBackUpThread = new Thread(new ThreadStart(CreateDB_Thread));
            createBackUpThread.Start();  //This runs in ASYNC mode.
        }




        public void ReStoreDB(int backUpId)
        {
            DBBackUp backUp = dbBackUpDal.FindBy(backUpId);
            //清空原有数据库数据
            if (backUp != null)
            {
                // A restore needs both files: the full backup and the differential built on it.
                SystemBiz.ReStoreDB(backUp.FullBackUpFilePath, backUp.BackUpFilePath);
            }
            // The record is removed after the restore, and also when no record was found.
            dbBackUpDal.Remove(backUpId);
        }


        public DataAdapter.DataList<DBBackUp> Retrieve(int currentPageNum, int rowsPerPage)
        {
            // Only differential records are listed; full-backup records never appear in the page.
            Filter_DBBackUP filter = new Filter_DBBackUP() { BackUpType = Enum_DBBackUpType.差异 };
            Framework.Model.Query query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            DataAdapter.DataList<DBBackUp> result = new DataAdapter.DataList<DBBackUp>();
            int total;
            // The start row is 1-based: page 3 with 10 rows per page starts at 10 * (3 - 1) + 1 =
            // 21.
            result.data.rows = (dbBackUpDal.FindBy(query, rowsPerPage * (currentPageNum - 1) + 1, rowsPerPage, out total) as List<DBBackUp>);
            result.count = total;
            return result;
        }


        public void DeleteBackUp(int backupId)
        {
            dbBackUpDal.FindBy(backupId);
            dbBackUpDal.Remove(backupId);
            // Clean-up runs after the removal, so the count it checks already excludes the deleted
            // record.
            DeleteFullBackupWhenNoDiffBackup();
        }

        public void DeleteBackUp(IEnumerable<int> backupIds)
        {
            Filter_DBBackUP filter = new Filter_DBBackUP();
            filter.Ids=backupIds;

            dbBackUpDal.FindBy(filter.ConvertToQuery());
            dbBackUpDal.Remove(filter.ConvertToQuery());
            DeleteFullBackupWhenNoDiffBackup();
        }

        public static void StartAutoBackup()
        {
            // Only one scheduler loop may run. If the old thread does not stop within about 15
            // seconds, this throws BackUpException and the flag is not set.
            CloseBackupThread();
            autoBackupOn = true;
            autoBackupThread = new Thread(new ThreadStart(AutoBackup));
            autoBackupThread.Start();
        }

        public static void CloseAutoBackup()
        {
            autoBackupOn = false;
        }

        public static bool IsAutoBackupON
        {
            get
            {
                return autoBackupOn;
            }
        }

        public static void CheckAutoBackup()
        {
            // A value of "-" in either setting means scheduled backup is off; the first read skips the cache, so a value just saved counts.
            if (SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, false) != "-"
                && SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.BackUpTimeSpanKey) != "-")
            {
                // A running loop reads the shared static fields, so reloading settings is enough
                // to move its schedule.
                if (autoBackupOn)
                {
                    RefreshBackupSetting();
                }
                else
                {
                    StartAutoBackup();
                }
            }
            else
            {
                CloseAutoBackup();
            }
        }
        #region private methods

        private void DeleteFullBackupWhenNoDiffBackup()
        {
            // Acts only when exactly one record remains; with zero or several records nothing is
            // removed here.
            if (dbBackUpDal.Count() == 1)
            {
                dbBackUpDal.Remove(new Query(false));
            }
        }

        public DBBackUPBLL()
            : base()
        {
            GetBackUpDirectoryPath();
        }

        public DBBackUPBLL(int currentUserId)
            : base(currentUserId)
        {
            GetBackUpDirectoryPath();
        }

        private void GetBackUpDirectoryPath()
        {
            backUpDir = ConfigurationManager.AppSettings["DBBackPath"];
        }

        private void CreateDB_Thread()
        {
            // Runs first on the new thread, before any database work.
            SystemBiz.GetThreadPermission();

            #region execute difff backup
            //新的差异备份
            DateTime Now = DateTime.Now;
            // The record is inserted as in-progress before any backup work, with "-" as the
            // full-path placeholder until success fills in the real path.
            DBBackUp newDiffBackUp = new DBBackUp() { BackUpFilePath = backUpDir + "/" + Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".diff", BackUpType = Enum_DBBackUpType.差异, Name = "差异备份(" + Now.ToString("yyyy-MM-dd HH:mm:ss") + ")", BackUpTime = DateTime.Now, BackUpState = Enum_DBBackUpState.进行中, FullBackUpFilePath = "-" };
            int insertId = dbBackUpDal.Add(newDiffBackUp, true);
            try
            {
                // The full backup is checked, or taken, before the differential, because the
                // differential must have a base.
                string fullBackupPath = CheckFullBackUpFileExist();
                SystemBiz.BackUpDB_Differential(newDiffBackUp.BackUpFilePath);
                newDiffBackUp = new DBBackUp(insertId) { BackUpState = Enum_DBBackUpState.成功, FullBackUpFilePath = fullBackupPath };
                dbBackUpDal.Save(newDiffBackUp);
            }
            catch (Exception ex)
            {
                // A failure still saves the record, with the failed state and the exception
                // message as remarks.
                newDiffBackUp = new DBBackUp(insertId) { BackUpState = Enum_DBBackUpState.失败, Remarks = ex.Message };
                dbBackUpDal.Save(newDiffBackUp);
            }
            #endregion
        }

        /// <summary>
        /// 必要时创建完整备份
        /// </summary>
        /// <returns>返回完整备份文件所在路径</returns>
        private string CheckFullBackUpFileExist()
        {
            string result=null;
            Filter_DBBackUP query = new Filter_DBBackUP() { BackUpType = Enum_DBBackUpType.完整 };
            IList<DBBackUp> fullBackUpFile = dbBackUpDal.FindBy(query.ConvertToQuery());
            // With no full-backup record, every record whose full path is not "-" is removed,
            // since it belongs to an older base. Records still holding "-", including the
            // in-progress one, are kept.
            if (fullBackUpFile.Count == 0)
            {
                query.BackUpType = null;
                query.FullBackUpFilePathNotEqual = "-";
                dbBackUpDal.Remove(query.ConvertToQuery());
                DateTime Now = DateTime.Now;
                result=backUpDir + "/" + Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".bak";
                SystemBiz.BackUpDB_Full(result);
                DBBackUp newraceBackUp = new DBBackUp() { BackUpFilePath = result, BackUpTime = Now, Name = "完整备份", BackUpType = Enum_DBBackUpType.完整, BackUpState = Enum_DBBackUpState.成功 };
                dbBackUpDal.Add(newraceBackUp, true);
            }
            else
            {
                // When several full-backup records exist, the first one returned is used.
                result= fullBackUpFile[0].BackUpFilePath;
            }
            return result;
        }

        private static void RefreshBackupSetting()
        {
            string backupTimeSetting = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey);
            string backupSpanSetting = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.BackUpTimeSpanKey);
            if (backupTimeSetting != "-" && backupSpanSetting != "-")
            {
                // The span setting is whole hours, so "6" gives a 6-hour interval; int.Parse
                // throws on a non-integer value.
                backupInterval = new TimeSpan(int.Parse(backupSpanSetting), 0, 0);
                if (lastBackupTime == null)
                {
                    lastBackupTime = DateTime.Now;
                }
                // The due time is the last backup's date plus the configured time of day. For
                // example, a setting of "02:30" gives that date at 02:30:00, which may already be
                // past and so fire on the next check.
                nextBackupTime = DateTime.Parse(lastBackupTime.Value.ToString("yyyy-MM-dd ") + backupTimeSetting + ":00");
                CheckBackupHasCreated();
            }
            else
            {
                // Disabling also clears the last time, so re-enabling schedules from the current
                // date.
                autoBackupOn = false;
                lastBackupTime = null;
            }
        }

        private static void AutoBackup()
        {
            RefreshBackupSetting();
            // Polling once a minute means a backup can start up to a minute after its due time.
            int sleepTime = 60000;
            while (autoBackupOn)
            {
                // If nextBackupTime is null, the lifted comparison is false and nothing runs.
                if (nextBackupTime <= DateTime.Now)
                {
                    DBBackUPBLL backupBll = new DBBackUPBLL();
                    backupBll.CreateBackUp();
                    lastBackupTime = DateTime.Now;
                    // Steps forward whole intervals until the due time is in the future. For
                    // example, due 02:00 with a 6-hour interval at 13:10 gives 08:00 and then
                    // 14:00. The check on the interval being above zero stops a zero interval from
                    // looping forever.
                    do
                    {
                        nextBackupTime = nextBackupTime.Value.AddHours(backupInterval.Value.TotalHours);
                    }
                    while (nextBackupTime <= DateTime.Now && backupInterval.Value > TimeSpan.Zero);
                }
                Thread.Sleep(sleepTime);
            }

        }

        private static void CloseBackupThread()
        {
            int waitTime = 0;
            // Abort is sent only once; afterwards the loop polls every second.
            bool firstTry = false;
            while (autoBackupThread!=null&&autoBackupThread.IsAlive)
            {
                if (!firstTry)
                {
                    autoBackupThread.Abort();
                    firstTry = true;
                }
                Thread.Sleep(1000);
                // The counter is checked after each one-second sleep and throws on the 16th check.
                if ((++waitTime) > 15)
                {
                    throw new BackUpException("关闭自动备份线程超时");
                }
            }
        }

        private static bool CheckBackupHasCreated()
        {
            bool result=false;
            // Looks for a differential backup within two minutes either side of the due time; for
            // example, due 02:00 gives 01:58 to 02:02. If one is found, that slot counts as done
            // and the next time moves one interval past that backup's actual time.
            Filter_DBBackUP filter=new Filter_DBBackUP(){BackUpTimeRange=new Range<DateTime>(){Max=nextBackupTime.Value.AddMinutes(2),Min=nextBackupTime.Value.AddMinutes(-2)},BackUpType=Enum_DBBackUpType.差异};
            IList<DBBackUp> backups = dbBackUpDal.FindBy(filter.ConvertToQuery());
            if (backups.Count > 0)
            {
                lastBackupTime = backups[0].BackUpTime;
                nextBackupTime = lastBackupTime.Value.AddHours(backupInterval.Value.TotalHours);
                result= true;
            }
            return result;
        }
        #endregion
    }
}
