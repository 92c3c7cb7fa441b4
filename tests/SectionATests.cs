using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Xunit;
using Key = BELDARIO.Exam.BLL.SystemSettingsBLL.Enum_Key;

namespace Tests
{
    /// <summary>
    /// Section A: start-up, exam mode and database, settings, operation log, refresher loop,
    /// licence check, machine code, chunked transfer, memcached and mail.
    /// </summary>
    [Collection("started")]
    public class SectionATests
    {
        private static string Local => ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
        private static string Center => ConfigurationManager.ConnectionStrings["CenterModeDB"].ConnectionString;

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "section-a-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // ---- A1 start-up ------------------------------------------------------------------

        [Fact]
        public void A1_StartChoosesTheLocalDatabaseAndReadsTheMode()
        {
            Assert.True(SystemBiz.TestConnection());
            Assert.Equal(Local, ConnectionClass.ConnectionString);
            Assert.True(Directory.Exists(ConfigurationManager.AppSettings["DBBackPath"]));
            Assert.True(Directory.Exists(Path.Combine(GlobleVariable.RootPath, "packages/exam")));
            Assert.True(Directory.Exists(GlobleVariable.TempPath));
            Assert.Equal(SystemInfo.SchoolExamMode.SchoolMode, SystemInfo.SchoolMode);
            Assert.Equal("http://" + SystemSettingsBLL.GetVolatileValue(Key.CenterIPKey, false) + ":" + SystemSettingsBLL.GetVolatileValue(Key.CenterPortKey, false) + "/centerservice.asmx",
                SystemInfo.CenterServerIPAddress);
        }

        [Fact]
        public void A1_EnvironmentInitMakesDefaultFoldersAndEmptiesTheTempFolder()
        {
            string root = TempDir();
            string temp = Path.Combine(root, "tmp");
            Directory.CreateDirectory(Path.Combine(temp, "old"));
            File.WriteAllText(Path.Combine(temp, "left.txt"), "x");

            SystemBiz.SystemEnviromentInit(root, null, null, "", temp);

            Assert.True(Directory.Exists(Path.Combine(root, "DBBackup")));
            Assert.True(Directory.Exists(Path.Combine(root, "packages/exam")));
            Assert.True(Directory.Exists(Path.Combine(root, "packages/result")));
            Assert.True(Directory.Exists(temp));
            Assert.Empty(Directory.GetFileSystemEntries(temp));
        }

        [Fact]
        public void A1_InitDBConnMovesToTheCentreDatabaseWhenTheLocalOneIsMarkedNotInUse()
        {
            try
            {
                SystemSettingsBLL.SetValue(Key.IsDBUsingKey, "false");
                SystemSettingsBLL.GetVolatileValue(Key.IsDBUsingKey, false);

                SystemBiz.InitDBConn();

                Assert.Equal(Center, ConnectionClass.ConnectionString);
                Assert.Equal("true", SystemSettingsBLL.GetVolatileValue(Key.IsDBUsingKey, false));
                Assert.True(SystemBiz.SetUsingDB(true, false));
                Assert.Equal(Local, ConnectionClass.ConnectionString);
                Assert.Equal("false", SystemSettingsBLL.GetVolatileValue(Key.IsDBUsingKey, false));
            }
            finally
            {
                SystemBiz.SetUsingDB(true, false);
                SystemSettingsBLL.SetValue(Key.IsDBUsingKey, "true");
            }
        }

        // ---- A2 exam mode and active database ---------------------------------------------

        [Fact]
        public void A2_ChangeModeToVisitStoresModeAndCentreAddress()
        {
            string ip = SystemSettingsBLL.GetVolatileValue(Key.CenterIPKey, false);
            string port = SystemSettingsBLL.GetVolatileValue(Key.CenterPortKey, false);
            try
            {
                Assert.False(SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.CenterVisitMode, "center.example", "8089"));

                Assert.Equal(SystemInfo.SchoolExamMode.CenterVisitMode, SystemInfo.SchoolMode);
                Assert.Equal("1", SystemSettingsBLL.GetVolatileValue(Key.SystemModeKey, false));
                Assert.Equal("center.example", SystemSettingsBLL.GetVolatileValue(Key.CenterIPKey, false));
                Assert.Equal("8089", SystemSettingsBLL.GetVolatileValue(Key.CenterPortKey, false));
                Assert.Equal("http://center.example:8089/centerservice.asmx", SystemInfo.CenterServerIPAddress);
                Assert.Equal(Local, ConnectionClass.ConnectionString);
            }
            finally
            {
                SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.CenterVisitMode, ip, port);
                SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.SchoolMode;
            }
        }

        [Fact]
        public void A2_TestModeKeepsTheCentreDatabaseUntilSchoolModeSendsItBackToLocal()
        {
            try
            {
                Assert.True(SystemBiz.SetUsingDB(false));
                Assert.Equal(Center, ConnectionClass.ConnectionString);
                SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterTestMode;
                // ChangeMode reads the mode through the settings cache; a read without it reloads that cache.
                SystemSettingsBLL.GetVolatileValue(Key.SystemModeKey, false);

                // A request for visit mode while testing keeps test mode and the centre database.
                Assert.False(SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.CenterVisitMode));
                Assert.Equal("2", SystemSettingsBLL.GetVolatileValue(Key.SystemModeKey, false));
                Assert.Equal(Center, ConnectionClass.ConnectionString);

                // Leaving test mode for school mode goes back to the local database and asks for a new login.
                Assert.True(SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.SchoolMode));
                Assert.Equal(Local, ConnectionClass.ConnectionString);
                Assert.Equal("0", SystemSettingsBLL.GetVolatileValue(Key.SystemModeKey, false));
                Assert.Equal("true", SystemSettingsBLL.GetVolatileValue(Key.IsDBUsingKey, false));

                // From school mode the last centre exam mode comes back: test mode on the centre database.
                SystemBiz.RestoreLastCenterExamMode();
                Assert.Equal(SystemInfo.SchoolExamMode.CenterTestMode, SystemInfo.SchoolMode);
                Assert.Equal(Center, ConnectionClass.ConnectionString);
                Assert.Equal("2", SystemSettingsBLL.GetVolatileValue(Key.SystemModeKey, false));
            }
            finally
            {
                SystemBiz.SetUsingDB(false, false);
                SystemSettingsBLL.SetValue(Key.IsDBUsingKey, "true");
                SystemSettingsBLL.SetValue(Key.SystemModeKey, "0");
                SystemBiz.SetUsingDB(true, false);
                SystemSettingsBLL.SetValue(Key.IsDBUsingKey, "true");
                SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.SchoolMode;
            }
        }

        [Fact]
        public void A2_ModeCallsRefuseOnTheCentreVersionAndRestoreRefusesOutsideSchoolMode()
        {
            StartFixture.Visiting(() => Assert.Throws<MethodCallException>(() => SystemBiz.RestoreLastCenterExamMode()));
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try
            {
                Assert.Throws<ApplicationException>(() => SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.CenterVisitMode));
                Assert.Throws<MethodCallException>(() => SystemBiz.RestoreLastCenterExamMode());
                Assert.Throws<ApplicationException>(() => SystemInfo.SchoolMode);
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
        }

        // ---- A3 settings and grading thresholds -------------------------------------------

        [Fact]
        public void A3_SettingIsStoredAndGradesComeFromTheThresholds()
        {
            string old = SystemSettingsBLL.GetVolatileValue(Key.ChangePCMostTimesKey, false);
            try
            {
                Assert.Equal(Enum_Result.SUCCESS, SystemSettingsBLL.SetValue(Key.ChangePCMostTimesKey, "5"));
                Assert.Equal("5", SystemSettingsBLL.GetVolatileValue(Key.ChangePCMostTimesKey, false));
                Assert.Equal(new[] { "5", "0.3" }, SystemSettingsBLL.GetValue(new[] { Key.ChangePCMostTimesKey, Key.HardCoefficientKey }));
            }
            finally
            {
                SystemSettingsBLL.SetValue(Key.ChangePCMostTimesKey, old);
            }
            Assert.Equal(Enum_HardDegree.EASY, SystemSettingsBLL.GetDegreeEnum(0.8));
            Assert.Equal(Enum_ScoreLevels.Well, SystemSettingsBLL.GetScoreLevels(80, 100));
            Assert.Equal("在线考试系统（考场版）", SystemSettingsBLL.GetProductName());
        }

        [Theory]
        [InlineData(Key.MCQ_NotExactlyRight_ScoreRateKey, "0", true)]
        [InlineData(Key.MCQ_NotExactlyRight_ScoreRateKey, "1", false)]
        [InlineData(Key.MCQ_NotExactlyRight_ScoreRateKey, "-0.1", false)]
        [InlineData(Key.ThreSholdRateKey, "0.99", true)]
        [InlineData(Key.ThreSholdRateKey, "0", false)]
        [InlineData(Key.ThreSholdRateKey, "1", false)]
        public void A3_RatesOutsideTheirRangeAreRefused(Key key, string value, bool accepted)
        {
            string old = SystemSettingsBLL.GetVolatileValue(key, false);
            try
            {
                if (accepted)
                {
                    SystemSettingsBLL.SetValue(key, value);
                    Assert.Equal(value, SystemSettingsBLL.GetVolatileValue(key, false));
                }
                else
                {
                    Assert.Throws<Framework.Model.PropertyException>(() => SystemSettingsBLL.SetValue(key, value));
                    Assert.Equal(old, SystemSettingsBLL.GetVolatileValue(key, false));
                }
            }
            finally
            {
                SystemSettingsBLL.SetValue(key, old);
            }
        }

        [Theory]
        [InlineData(0.71, Enum_HardDegree.EASY)]
        [InlineData(0.7, Enum_HardDegree.GENERAL)]
        [InlineData(0.31, Enum_HardDegree.GENERAL)]
        [InlineData(0.3, Enum_HardDegree.HARD)]
        public void A3_DifficultyBoundariesBelongToTheHarderDegree(double difficulty, Enum_HardDegree degree)
        {
            Assert.Equal(degree, SystemSettingsBLL.GetDegreeEnum(difficulty));
            var range = SystemSettingsBLL.GetDegree(degree);
            Assert.InRange(difficulty, (double)range.Min, (double)range.Max);
        }

        [Theory]
        [InlineData(85, Enum_ScoreLevels.Exceptional)]
        [InlineData(84, Enum_ScoreLevels.Well)]
        [InlineData(75, Enum_ScoreLevels.Well)]
        [InlineData(60, Enum_ScoreLevels.General)]
        [InlineData(59, Enum_ScoreLevels.Unqualified)]
        public void A3_ScoreLevelBoundariesBelongToTheHigherLevel(double score, Enum_ScoreLevels level)
        {
            Assert.Equal(level, SystemSettingsBLL.GetScoreLevels(score, 100));
        }

        [Fact]
        public void A3_DegreeRangesAndCentreProductName()
        {
            var hard = SystemSettingsBLL.GetDegree(Enum_HardDegree.HARD);
            var general = SystemSettingsBLL.GetDegree(Enum_HardDegree.GENERAL);
            var easy = SystemSettingsBLL.GetDegree(Enum_HardDegree.EASY);
            Assert.Equal(new object[] { 0d, 0.3, 0.31, 0.7, 0.71, 1d }, new[] { hard.Min, hard.Max, general.Min, general.Max, easy.Min, easy.Max });
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try
            {
                Assert.Equal("在线考试系统（中心版）", SystemSettingsBLL.GetProductName());
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
        }

        // ---- A5 operation log -------------------------------------------------------------

        [Fact]
        public void A5_WriteLogRecordsTheUserAndCanBeFoundAndDeleted()
        {
            string name = "log" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.Equal(Enum_Result.Success, new UserBLL().Create(new UserInfo { UserName = name, RealName = "监考" + name, Type = Enum_UserType.Inviligator }, out int userId));
            var logs = new UserLogBLL(userId);

            int id = logs.WriteLog(Enum_AllOperaion.创建考试, "创建了考试");

            var log = logs.RetrieveLogById(id);
            Assert.Equal(name, log.UserID);
            Assert.Equal(Enum_UserType.Inviligator, log.UserType);
            Assert.Equal(Enum_AllOperaion.创建考试, log.Operation);
            Assert.Equal("监考" + name + "创建了考试", log.LogInfo);
            Assert.Equal(Enum_Result.Success, logs.Retrieve(new Filter_Log { UserID = name }, 10, 1, out var found));
            Assert.Equal(new[] { id }, found.data.rows.Select(x => x.Id.Value));
            logs.Delete(new[] { id });
            Assert.Null(logs.RetrieveLogById(id));
        }

        [Fact]
        public void A5_LogsWithoutUserArePagedAndShowTheirAddress()
        {
            string name = "nouser" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var logs = new UserLogBLL();
            int loopback = logs.Create(new Log { UserID = name, ClientIP = "::1", LogTime = DateTime.Now.AddMinutes(-2), Operation = Enum_AllOperaion.Login, LogInfo = "a" });
            int none = logs.Create(new Log { UserID = name, ClientIP = "", LogTime = DateTime.Now.AddMinutes(-1), Operation = Enum_AllOperaion.Login, LogInfo = "b" });
            logs.Create(new Log { UserID = name, ClientIP = "10.1.1.1", LogTime = DateTime.Now, Operation = Enum_AllOperaion.UpdateProblem, LogInfo = "c" });

            logs.Retrieve(new Filter_Log { UserID = name }, 2, 2, out var page2);
            Assert.Equal(3, page2.count);
            Assert.Single(page2.data.rows);
            logs.Retrieve(new Filter_Log { UserID = name, Operation = Enum_AllOperaion.Login }, 10, 1, out var login);
            Assert.Equal(new[] { "127.0.0.1", "-" }, login.data.rows.OrderBy(x => x.Id).Select(x => x.ClientIP));
            Assert.Equal("::1", logs.RetrieveLogById(loopback).ClientIP);

            // Without a user, the text gets "0" unless the user check is off or no identity is wanted.
            Assert.Equal("无用户0", logs.RetrieveLogById(logs.WriteLog(Enum_AllOperaion.Login, "无用户")).LogInfo);
            Assert.Equal("无用户", logs.RetrieveLogById(logs.WriteLog(Enum_AllOperaion.Login, "无用户", true, false)).LogInfo);
            Assert.Null(logs.RetrieveLogById(logs.WriteLog(Enum_AllOperaion.Login, "无用户", false)).UserID);
        }

        // ---- A6 online-state refresher loop -----------------------------------------------

        private static int AddSheet(int examId, bool online, int secondsSinceContact, Enum_ExamState state, int endedMinutesAgo, int delayTimes = 0, int userId = 1)
        {
            return AnswerSheetBLL.answerSheetDAL.Add(new AnswerSheet
            {
                ExamID = examId,
                UserID = userId,
                IsOnline = online,
                LastContact = DateTime.Now.AddSeconds(-secondsSinceContact),
                ExamState = state,
                ExamEndTime = DateTime.Now.AddMinutes(-endedMinutesAgo),
                DelayTimes = delayTimes,
                IsManulSubmit = true,
            });
        }

        [Fact]
        public void A6_TheStartedLoopTakesSilentStudentsOfflineAndClosesEndedSheets()
        {
            int examId = new ExamDAL().Add(new Exams());
            int silent = AddSheet(examId, true, 60, Enum_ExamState.Ongoing, 1);
            var bll = new AnswerSheetBLL();

            var watch = Stopwatch.StartNew();
            while (bll.RetrieveByAnswerSheetID(silent).IsOnline == true && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }
            var sheet = bll.RetrieveByAnswerSheetID(silent);
            Assert.False(sheet.IsOnline);
            Assert.Equal(Enum_ExamState.ExamOver, sheet.ExamState);
            Assert.False(sheet.IsManulSubmit);
            Assert.NotNull(sheet.HandInTime);
        }

        [Fact]
        public void A6_RecentContactDelayedTimeAndOtherStatesAreLeftAlone()
        {
            int examId = new ExamDAL().Add(new Exams());
            int recent = AddSheet(examId, true, 5, Enum_ExamState.Ongoing, -30);
            int virtualUser = AddSheet(examId, true, 60, Enum_ExamState.Ongoing, -30, userId: -1);
            int delayed = AddSheet(examId, false, 60, Enum_ExamState.Ongoing, 1, delayTimes: 1);
            int notStarted = AddSheet(examId, false, 60, Enum_ExamState.Initialized, 1);
            int ended = AddSheet(examId, false, 60, Enum_ExamState.EndedExam, 1);

            AnswerSheetBLL.RefreshOnlineState();

            var bll = new AnswerSheetBLL();
            Assert.True(bll.RetrieveByAnswerSheetID(recent).IsOnline);
            Assert.True(bll.RetrieveByAnswerSheetID(virtualUser).IsOnline);
            Assert.Equal(Enum_ExamState.Ongoing, bll.RetrieveByAnswerSheetID(recent).ExamState);
            Assert.Equal(Enum_ExamState.Ongoing, bll.RetrieveByAnswerSheetID(delayed).ExamState);
            Assert.Equal(Enum_ExamState.Initialized, bll.RetrieveByAnswerSheetID(notStarted).ExamState);
            Assert.Equal(Enum_ExamState.ExamOver, bll.RetrieveByAnswerSheetID(ended).ExamState);
        }

        // ---- A7 licence check -------------------------------------------------------------

        [Fact]
        public void A7_LicenceCheckRefusesWithoutDongleOrTrialService()
        {
            var watch = Stopwatch.StartNew();
            Assert.False(new beldarioEt99().Authentication());
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "licence check took " + watch.Elapsed);
        }

        [Fact]
        public void A7_DongleAndTrialServicePartsEachRefuse()
        {
            Assert.Equal(BeldarioEt99Ex.Enum_Result.NoneConnect, BeldarioEt99Ex.CheckDog());
            Assert.NotEqual(BeldarioEt99Ex.Enum_Result.OK, BeldarioEt99Ex.RetrieveVersionType(out _));

            var watch = Stopwatch.StartNew();
            Assert.False(NetAuth.ProbationIsValidByPipe());
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "trial service probe took " + watch.Elapsed);
            Assert.Equal(SystemInfo.VersionType.School, SystemInfo.Version);

            // The mark written after a failed dongle search does not let a later check pass.
            var check = new beldarioEt99();
            check.DogIsConnected();
            Assert.False(check.Authentication());
        }

        // ---- A8 machine fingerprint -------------------------------------------------------

        [Fact]
        public void A8_MachineCodeIsTheSameTwiceOnOneMachine()
        {
            string code = MachineCode.GetMachineCode();
            Assert.Matches("^[0-9a-f]{32}$", code);
            Assert.Equal(code, MachineCode.GetMachineCode());
        }

        // ---- A9 chunked upload and download -----------------------------------------------

        [Fact]
        public void A9_UploadInChunksThenDownloadInChunks()
        {
            string file = Path.Combine(TempDir(), "up", "paper.bin");
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();

            var upload = new BufferedFileTranInstance(file, false).Initialize();
            Assert.Same(upload, BufferedFileTranInstance.GetInstanceById(upload.Id));
            for (int offset = 0; offset < data.Length; offset += 300)
            {
                BufferedFileTranInstance.GetInstanceById(upload.Id).AppendChunk(data.Skip(offset).Take(300).ToArray());
            }
            Assert.Equal(1000, upload.NextOffset);
            Assert.True(upload.CheckUploadCompletely(BELDARIO.Exam.BLL.Security.MD5.Encrypt(data)));
            upload.RemoveFromSession();
            Assert.Null(BufferedFileTranInstance.GetInstanceById(upload.Id));

            var download = new BufferedFileTranInstance(file, true);
            var got = new List<byte>();
            byte[] chunk;
            while ((chunk = download.DownloadChunk(got.Count, 256)) != null)
            {
                got.AddRange(chunk);
            }
            Assert.Equal(data, got.ToArray());
        }

        [Fact]
        public void A9_ResumeAppendsAtOffsetWhileOffsetZeroStartsOver()
        {
            string file = Path.Combine(TempDir(), "part.bin");
            var first = new BufferedFileTranInstance(file, false);
            first.AppendChunk(new byte[] { 1, 2, 3 });

            var resumed = new BufferedFileTranInstance(file, false, 3);
            resumed.AppendChunk(new byte[] { 4, 5 });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(file));
            Assert.Equal(5, resumed.NextOffset);

            resumed.ReSetNextOffset();
            resumed.AppendChunk(new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(file));
        }

        [Fact]
        public void A9_WrongHashDeletesUploadAndMissingFileCannotBeDownloaded()
        {
            string file = Path.Combine(TempDir(), "bad.bin");
            var upload = new BufferedFileTranInstance(file, false);
            upload.AppendChunk(Encoding.ASCII.GetBytes("abc"));
            Assert.False(upload.CheckUploadCompletely(BELDARIO.Exam.BLL.Security.MD5.Encrypt("abd")));
            Assert.False(File.Exists(file));

            var download = new BufferedFileTranInstance(file, true);
            var e = Assert.Throws<Exception>(() => download.DownloadChunk(0, 10));
            Assert.Contains("Cannot Find Temp File", e.Message);
        }

        // ---- A10 memcached ----------------------------------------------------------------

        [Fact]
        public void A10_MemcachedStoresReadsAndRemovesOnTheCentreVersion()
        {
            string key = "section-a-" + Guid.NewGuid().ToString("N");
            SystemInfo.SetVersion(SystemInfo.VersionType.Center);
            try
            {
                MemcachedHelper.Init(new[] { "127.0.0.1:11211" });
                // Only the first call counts: a later list that names no server changes nothing.
                MemcachedHelper.Init(new[] { "127.0.0.1:1" });
                Assert.True(MemcachedHelper.Set(key, "考场 12"));
                Assert.True(MemcachedHelper.ContainsKey(key));
                Assert.Equal("考场 12", MemcachedHelper.Get(key));
                MemcachedHelper.Remove(key);
                Assert.False(MemcachedHelper.ContainsKey(key));
                Assert.Null(MemcachedHelper.Get(key));
            }
            finally
            {
                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
        }

        [Fact]
        public void A10_MemcachedRefusesOutsideTheCentreVersion()
        {
            var e = Assert.Throws<ApplicationException>(() => MemcachedHelper.Get("any"));
            Assert.Equal("非中心版不能调用此方法", e.Message);
        }

        // ---- A11 mail ---------------------------------------------------------------------

        /// <summary>
        /// An SMTP listener on 127.0.0.1 for the given number of messages (one a connection; the last
        /// one's parts in User, MailFrom, RcptTo, Data, every message's data in Messages). SmtpClient
        /// takes its port from the system.net/mailSettings/smtp setting when the code sets none; that
        /// setting is pointed here.
        /// </summary>
        internal sealed class SmtpListener
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread thread;
            private readonly int messages;
            public string User, MailFrom, RcptTo, Data;
            public readonly List<string> Messages = new List<string>();

            public SmtpListener(int messages = 1)
            {
                this.messages = messages;
                listener.Start();
                ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            private void Serve()
            {
                for (int n = 0; n < messages; n++)
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 localhost");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("EHLO"))
                        {
                            writer.WriteLine("250-localhost");
                            writer.WriteLine("250 AUTH LOGIN");
                        }
                        else if (line.StartsWith("AUTH LOGIN"))
                        {
                            writer.WriteLine("334 VXNlcm5hbWU6");
                            User = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadLine()));
                            writer.WriteLine("334 UGFzc3dvcmQ6");
                            reader.ReadLine();
                            writer.WriteLine("235 ok");
                        }
                        else if (line == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != ".")
                            {
                                data.Append(line).Append("\n");
                            }
                            Data = data.ToString();
                            lock (Messages) Messages.Add(Data);
                            writer.WriteLine("250 queued");
                        }
                        else if (line == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            if (line.StartsWith("MAIL FROM:")) MailFrom = line.Substring(10);
                            if (line.StartsWith("RCPT TO:")) RcptTo = line.Substring(8);
                            writer.WriteLine("250 ok");
                        }
                    }
                }
                listener.Stop();
            }

            public void Wait(int seconds = 10) => Assert.True(thread.Join(seconds * 1000), "no message reached the listener");
        }

        /// <summary>Quoted-printable (and RFC 2047 Q-words) to text in the given charset.</summary>
        internal static string FromQuotedPrintable(string text, string charset)
        {
            var bytes = new List<byte>();
            text = text.Replace("=\n", "");
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length)
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)text[i]);
                }
            }
            return Encoding.GetEncoding(charset).GetString(bytes.ToArray());
        }

        [Fact]
        public void A11_MailGoesToTheSmtpServerTheSettingsName()
        {
            string dir = TempDir();
            string attachment = Path.Combine(dir, "考务.txt");
            File.WriteAllText(attachment, "考场 3");
            string host = SystemSettingsBLL.GetStaticValue(Key.SmtpHost);
            string user = SystemSettingsBLL.GetStaticValue(Key.SmtpUser);
            var listener = new SmtpListener();

            var mail = new Mail(user, "考试中心", host, user, SystemSettingsBLL.GetStaticValue(Key.SmtpPassword));
            Assert.True(mail.Sendmail("room@school.example", "room@school.example", "考务信息", "详见附件", attachment));
            listener.Wait();

            Assert.Equal(user, listener.User);
            Assert.Equal("<" + user + ">", listener.MailFrom);
            Assert.Equal("<room@school.example>", listener.RcptTo);
            var subject = Regex.Match(listener.Data, @"Subject: =\?([^?]+)\?Q\?([^?]*)\?=");
            Assert.Equal("考务信息", FromQuotedPrintable(subject.Groups[2].Value, subject.Groups[1].Value));
            var body = Regex.Match(listener.Data, "charset=gb2312\ncontent-transfer-encoding: quoted-printable\n\n([^\n]*)\n", RegexOptions.IgnoreCase);
            Assert.Equal("详见附件", FromQuotedPrintable(body.Groups[1].Value, "GB2312"));
            var file = Regex.Match(listener.Data, "filename=([^\n]*)\n\n([^\n]*)\n");
            Assert.Equal("考场 3", Encoding.UTF8.GetString(Convert.FromBase64String(file.Groups[2].Value)));
        }

        [Fact]
        public void A11_EmptyPathSendsNoAttachmentAndAFailedSendReachesTheCaller()
        {
            var listener = new SmtpListener();
            var mail = new Mail("sender@mail.example", "考试中心", "127.0.0.1", "sender@mail.example", "");
            Assert.True(mail.Sendmail("a@school.example", "a", "准考证", "详见附件", ""));
            listener.Wait();
            Assert.DoesNotContain("multipart", listener.Data);

            // Nothing listens on the port now.
            Assert.Throws<SmtpException>(() => mail.Sendmail("a@school.example", "a", "准考证", "详见附件", ""));
        }
    }
}
