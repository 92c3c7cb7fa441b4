using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using Xunit;

namespace Tests
{
    /// <summary>A4: database backup, restore, automatic backup and clearing data.</summary>
    [Collection("started")]
    public class BackupTests
    {
        private static List<DBBackUp> Diffs()
        {
            return new DBBackUPBLL().Retrieve(1, 1000).data.rows;
        }

        /// <summary>Waits for a differential backup newer than afterId to leave the in-progress state.</summary>
        private static DBBackUp WaitForBackup(int afterId)
        {
            for (int i = 0; i < 600; i++)
            {
                var done = Diffs().FirstOrDefault(d => d.Id > afterId && d.BackUpState != Enum_DBBackUpState.进行中);
                if (done != null)
                {
                    Assert.True(done.BackUpState == Enum_DBBackUpState.成功, done.Remarks);
                    return done;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("backup did not finish");
        }

        private static int LastBackupId()
        {
            return Diffs().Select(d => d.Id.Value).DefaultIfEmpty(0).Max();
        }

        private static DBBackUp Backup()
        {
            int last = LastBackupId();
            new DBBackUPBLL().CreateBackUp();
            return WaitForBackup(last);
        }

        private static int NewLog()
        {
            return new UserLogBLL().Create(new Log { LogInfo = "backup test " + Guid.NewGuid(), LogTime = DateTime.Now });
        }

        private static int CopyBlocks(string file)
        {
            return Regex.Matches(File.ReadAllText(file), "^COPY \"", RegexOptions.Multiline).Count;
        }

        [Fact]
        public void RestoreBringsBackRowDeletedAfterBackup()
        {
            var logs = new UserLogBLL();
            int id = NewLog();
            var backup = Backup();
            logs.Delete(new[] { id });
            Assert.Null(logs.RetrieveLogById(id));

            new DBBackUPBLL().ReStoreDB(backup.Id.Value);

            Assert.NotNull(logs.RetrieveLogById(id));
            Assert.DoesNotContain(Diffs(), d => d.Id == backup.Id);
        }

        [Fact]
        public void SecondBackupIsDifferentialOnSameFullAndRestoresItsOwnTime()
        {
            var first = Backup();
            int id = NewLog();
            var second = Backup();

            Assert.Equal(first.FullBackUpFilePath, second.FullBackUpFilePath);
            Assert.True(File.Exists(first.FullBackUpFilePath));
            Assert.Contains("COPY \"log\" FROM stdin;", File.ReadAllText(second.BackUpFilePath));
            Assert.True(CopyBlocks(second.BackUpFilePath) < CopyBlocks(first.FullBackUpFilePath));

            new DBBackUPBLL().ReStoreDB(first.Id.Value);

            Assert.Null(new UserLogBLL().RetrieveLogById(id));
            Assert.DoesNotContain(Diffs(), d => d.Id == second.Id);
        }

        [Fact]
        public void DeletingLastDifferentialAlsoDropsFullRecord()
        {
            var first = Backup();
            var second = Backup();
            var bll = new DBBackUPBLL();
            var remaining = Diffs().Where(d => d.Id != first.Id && d.Id != second.Id).Select(d => d.Id.Value).ToList();
            bll.DeleteBackUp(remaining);

            bll.DeleteBackUp(first.Id.Value);
            Assert.Equal(new[] { second.Id }, Diffs().Select(d => d.Id));

            bll.DeleteBackUp(second.Id.Value);
            Thread.Sleep(1000);
            int last = LastBackupId();
            bll.CreateBackUp();
            Assert.NotEqual(first.FullBackUpFilePath, WaitForBackup(last).FullBackUpFilePath);
        }

        [Fact]
        public void ClearDataRemovesExamDataSettingsAndLogsAndKeepsTheRest()
        {
            int logId = NewLog();
            var type = new ProblemType { Name = "clear " + Guid.NewGuid() };
            new ProblemTypeBLL().AddProblemType(type);
            string userName = "clear" + Guid.NewGuid().ToString("N").Substring(0, 12);
            int userId;
            new UserBLL().Create(new UserInfo { Type = Enum_UserType.TeacherUser, UserName = userName, RealName = "清空" }, out userId);
            var backup = Backup();

            SystemBiz.ClearData();

            Assert.Null(new UserLogBLL().RetrieveLogById(logId));
            Assert.Null(new ProblemTypeBLL().RetrieveById(type.Id.Value));
            Assert.Throws<ApplicationException>(() => SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.SystemModeKey, false));
            Assert.True(new UserBLL().UserNameIsExisted(userName));

            new DBBackUPBLL().ReStoreDB(backup.Id.Value);
            Assert.NotNull(new UserLogBLL().RetrieveLogById(logId));
            Assert.Equal("0", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.SystemModeKey, false));
        }

        [Fact]
        public void AutoBackupFollowsTheScheduleSettings()
        {
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, "-");
            Assert.False(DBBackUPBLL.IsAutoBackupON);
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeSpanKey, "24");
            Assert.False(DBBackUPBLL.IsAutoBackupON);
            int last = LastBackupId();

            // Due this minute: the worker starts and backs up at once.
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, DateTime.Now.ToString("HH:mm"));
            Assert.True(DBBackUPBLL.IsAutoBackupON);
            WaitForBackup(last);

            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, "-");
            Assert.False(DBBackUPBLL.IsAutoBackupON);
        }
    }
}
