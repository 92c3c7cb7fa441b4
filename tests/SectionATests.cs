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

        // ---- A7 licence check -------------------------------------------------------------

        [Fact]
        public void A7_LicenceCheckRefusesWithoutDongleOrTrialService()
        {
            var watch = Stopwatch.StartNew();
            Assert.False(new beldarioEt99().Authentication());
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "licence check took " + watch.Elapsed);
            Assert.False(BLL_Root.NeedCheckProductAuthorization);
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
        public void A8_MachineCodeReadsWmiOrMonoSaysItCannot()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono's System.Management has no WMI: the values cannot be read (README, Known limits).
                Assert.Throws<NotImplementedException>(() => MachineCode.GetMachineCode());
                Assert.Throws<NotImplementedException>(() => MachineCode.GetMoAddress());
                return;
            }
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
        /// A one-message SMTP listener on 127.0.0.1. SmtpClient takes its port from the
        /// system.net/mailSettings/smtp setting when the code sets none; that setting is pointed here.
        /// </summary>
        private sealed class SmtpListener
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread thread;
            public string User, MailFrom, RcptTo, Data;

            public SmtpListener()
            {
                listener.Start();
                ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            private void Serve()
            {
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

            public void Wait() => Assert.True(thread.Join(10000), "no message reached the listener");
        }

        /// <summary>Quoted-printable (and RFC 2047 Q-words) to text in the given charset.</summary>
        private static string FromQuotedPrintable(string text, string charset)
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
