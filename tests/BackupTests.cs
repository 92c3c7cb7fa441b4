using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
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

        private static DateTime lastBackup;

        /// <summary>Backs up through DBBackUPBLL; backup files are named by the second, so two backups are a second apart.</summary>
        private static DBBackUp Backup()
        {
            var wait = lastBackup.AddSeconds(1.1) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            int last = LastBackupId();
            new DBBackUPBLL().CreateBackUp();
            var backup = WaitForBackup(last);
            lastBackup = DateTime.Now;
            return backup;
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
            // an answer sheet goes back before its exam (tables go in by name)
            new AnswerSheetDAL().Add(new AnswerSheet { ExamID = new ExamDAL().Add(new Exams()) });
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
            // Every record but the full one and these two goes first (the rule counts all records).
            var others = new DBBackUpDAL().FindAll().Where(d => d.BackUpType != Enum_DBBackUpType.完整 && d.Id != first.Id && d.Id != second.Id);
            bll.DeleteBackUp(others.Select(d => d.Id.Value).ToList());

            bll.DeleteBackUp(first.Id.Value);
            Assert.Equal(new[] { second.Id }, Diffs().Select(d => d.Id));

            bll.DeleteBackUp(second.Id.Value);
            Assert.NotEqual(first.FullBackUpFilePath, Backup().FullBackUpFilePath);
        }

        [Fact]
        public void ClearDataRemovesExamDataSettingsAndLogsAndKeepsTheRest()
        {
            int logId = NewLog();
            var type = new ProblemType { Name = "clear " + Guid.NewGuid(), InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective };
            new ProblemTypeBLL().AddProblemType(type);
            var notice = new Notice();
            NoticeBLL.Save(notice);
            var backup = Backup();

            var settings = new SystemSettingDAL().FindAll();

            SystemBiz.ClearData();

            Assert.Throws<ApplicationException>(() => SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.SystemModeKey, false));
            // Put the settings back as PackageMgr does after clearing, so that business objects can be made again.
            new SystemSettingDAL().Add(settings);
            Assert.Null(new UserLogBLL().RetrieveLogById(logId));
            Assert.Null(new ProblemTypeBLL().RetrieveById(type.Id.Value));
            Assert.NotNull(NoticeBLL.GetNotice(notice.Id.Value));
            Assert.Contains(Diffs(), d => d.Id == backup.Id);

            SystemBiz.ReStoreDB(backup.FullBackUpFilePath, backup.BackUpFilePath);
            Assert.NotNull(new UserLogBLL().RetrieveLogById(logId));
            Assert.NotNull(new ProblemTypeBLL().RetrieveById(type.Id.Value));
        }

        [Fact]
        public void AutoBackupFollowsTheScheduleSettings()
        {
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, "-");
            Assert.False(DBBackUPBLL.IsAutoBackupON);
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeSpanKey, "24");
            Assert.False(DBBackUPBLL.IsAutoBackupON);
            int last = LastBackupId();

            try
            {
                // Due this minute: the worker starts and backs up at once.
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, DateTime.Now.ToString("HH:mm"));
                Assert.True(DBBackUPBLL.IsAutoBackupON);
                WaitForBackup(last);
            }
            finally
            {
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTimeKey, "-");
            }
            Assert.False(DBBackUPBLL.IsAutoBackupON);
        }
    }
}
