/*
 * Decides whether the application is licensed. Authentication first accepts a recent, signed
 * result file in the web root; otherwise it checks the hardware token again, rewrites the file and
 * re-reads it, and it finally falls back to the trial service in NetAuth. The file holds named
 * byte arrays in a small length-prefixed format: the time of the last token check, an RSA-SHA1
 * signature over host name, machine name, process id and token result, an RSA-encrypted container
 * name, and the version type. The two lockers guard writing and reading of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ET99_FULLLib;
using System.Diagnostics;
using System.Net;
namespace BELDARIO.Exam.BLL
{
    public class beldarioEt99
    {
        #region private fields
        /// <summary>
        /// These are instance fields, so they only serialize file access made through the same
        /// beldarioEt99 object.
        /// </summary>
        object locker1 = new object();
        object locker2 = new object();
        private const string signature_containerName = "signature-container";
        private const string gzyexam_containerName = "gzyexam-container";
        private const string fileName = "et99.dat";
        public string ExtraInfo = "";
        #endregion
        #region properties
        /// <summary>
        /// Rebuilt on every access from SystemBiz.GetWebRootPath(); the result file sits directly
        /// in that folder.
        /// </summary>
        public string Dir { get { return SystemBiz.GetWebRootPath() +"\\"; } }
        /// <summary>
        /// A signed result stays acceptable for two hours after the token check it records.
        /// </summary>
        public TimeSpan ValidTimeSpan { get { return new TimeSpan(2, 0, 0); } }
        #endregion
        #region private methods
        /// <summary>
        /// Builds the record written to et99.dat; the IsValid flag enters only through the signed
        /// text and never as a key of its own.
        /// </summary>
        private Dictionary<string, byte[]> GetEt99Principal(bool IsValid)
        {
            Dictionary<string, byte[]> identity = new Dictionary<string, byte[]>();
            //当前系统检测到加密狗处于连接状态的查询执行时间
            string currentTime = DateTime.Now.ToFileTime().ToString();
            //签名的容器名。
            string signContainerName = signature_containerName;
            //签名数据
            string signData = GetSignData(IsValid);
            byte[] data = Encoding.UTF8.GetBytes(signData);
            byte[] container = Encrypy(signContainerName);
            identity.Add("PUBLICKEYCONTAINER", container);
            identity.Add("CURRENTTIME", Encoding.UTF8.GetBytes(currentTime));
            // The signing key lives in the signature_containerName key container, which the CSP
            // creates if it is absent; SignIsExpected opens the same container to verify.
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = signature_containerName,
                KeyNumber = (int)KeyNumber.Signature
            });
            byte[] sign = csp.SignData(data, new SHA1CryptoServiceProvider());
            identity.Add("SIGN", sign);
            SystemInfo.VersionType versionType = SystemInfo.VersionType.School;
            // Falls back to School when the token's version cannot be read; either way the version
            // is stored as its integer value in text.
            if (BeldarioEt99Ex.RetrieveVersionType(out versionType) == BeldarioEt99Ex.Enum_Result.OK)
            {
                identity.Add("VERSION", Encoding.UTF8.GetBytes(Convert.ToInt32(versionType).ToString()));
            }
            else
            {
                identity.Add("VERSION", Encoding.UTF8.GetBytes(Convert.ToInt32(SystemInfo.VersionType.School).ToString()));
            }
            return identity;
        }

        private string GetSignData(bool IsValid)
        {
            string hostname = Dns.GetHostName();
            Process process = Process.GetCurrentProcess();
            string processid = process.Id.ToString();//int
            string machineName = process.MachineName;
            // Produces text such as -HOST\-HOST\-1234\-True. Because the process id is part of it,
            // a file signed in one process does not verify in another.
            string signData = "-" + hostname + @"\" + "-" + machineName + @"\" + "-" + processid + @"\" + "-" + IsValid.ToString();
            return signData;
        }

        private void SerilizeToFile(Dictionary<string, byte[]> identity)
        {
            // Serialize runs outside the lock; only the file write itself is serialized.
            byte[] s_identity = Serialize(identity);
            lock (locker1)
            {
                FileStream fs = null;
                try
                {
                    // FileMode.Create replaces any earlier result. Write failures are swallowed,
                    // which leaves the next FileIsValid to fail.
                    fs = new FileStream(Dir + fileName, FileMode.Create);
                    fs.Write(s_identity, 0, s_identity.Length);
                }
                catch
                {
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Tries the ET99FullClass token first and sets the version to School when it opens; if
        /// that throws, the result of BeldarioEt99Ex.CheckDog decides instead.
        /// </summary>
        private bool CheckDog()
        {
            bool flag = false;
            try
            {
                ET99FullClass dog = new ET99FullClass();
                dog.FindToken("<ET99_PID>");
                dog.OpenToken("<ET99_PID>", 1);
                flag = true;

                SystemInfo.SetVersion(SystemInfo.VersionType.School);
            }
            catch (Exception)
            {
                flag = BeldarioEt99Ex.CheckDog() == BeldarioEt99Ex.Enum_Result.OK;
            }
            return flag;
        }

        private bool FileIsValid()
        {
            bool flag = false;
            try
            {
                byte[] o_identity;
                lock (locker2)
                {
                    // A missing file throws here, and the catch below reports it as false, which
                    // is how a first run reaches DogIsConnected.
                    FileStream fs = new FileStream(Dir + fileName, FileMode.Open);
                    o_identity = new byte[fs.Length];
                    fs.Read(o_identity, 0, o_identity.Length);
                    fs.Close();
                }
                if (o_identity.Length == 0)
                {
                    return false;
                }
                object o = Deserialize(o_identity);
                if (o == null)
                {
                    return false;
                }
                Dictionary<string, byte[]> dict = (Dictionary<string, byte[]>)o;
                // A missing key throws into the catch below, so it reads as an invalid file;
                // VERSION is not checked here, but if it is missing, the lookup inside the if
                // throws the same way.
                if (!dict.Keys.Contains("SIGN") || !dict.Keys.Contains("PUBLICKEYCONTAINER") || !dict.Keys.Contains("CURRENTTIME"))
                {
                    throw new ApplicationException("指定的键不存在");
                }
                string currentTime = Encoding.UTF8.GetString(dict["CURRENTTIME"]);
                byte[] sign = dict["SIGN"];
                // The time check runs first and also sets ExtraInfo; the signature check runs only
                // if the time check passes.
                if (TimeIsExpected(currentTime) && SignIsExpected(sign))
                {
                    SystemInfo.SetVersion((SystemInfo.VersionType)Convert.ToInt32(Encoding.UTF8.GetString(dict["VERSION"])));
                    flag = true;
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// 数字证书签名是否与期望一致。
        /// </summary>
        /// <param name="Actualed_sign">保存在验证结果文件中的签名。</param>
        private bool SignIsExpected(byte[] Actualed_sign)
        {
            // Always verifies against the text for IsValid true, so a file written after a failed
            // token check never verifies.
            string Expected_signData = GetSignData(true);
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(new CspParameters
            {
                KeyNumber = (int)KeyNumber.Signature,
                KeyContainerName = signature_containerName
            });
            csp.PersistKeyInCsp = true;
            bool flag = csp.VerifyData(Encoding.UTF8.GetBytes(Expected_signData), new SHA1CryptoServiceProvider(), Actualed_sign);
            csp.Clear();
            return flag;
        }

        /// <summary>
        /// 判断一段时间内是否检测到加密狗处于工作状态。
        /// </summary>
        /// <param name="Actualed_currenttime">上次检测到加密狗工作状态的时间</param>
        private bool TimeIsExpected(string Actualed_currenttime)
        {
            bool flag = false;
            // CURRENTTIME holds DateTime.ToFileTime as decimal text; a non-numeric value throws
            // out of here into FileIsValid's catch.
            DateTime expectedTime = DateTime.FromFileTime(long.Parse(Actualed_currenttime)); //上次加密狗工作状态插入的时间
            //1、如果当前的时间小于加密狗工作状态插入的时间，则返回false
            if (DateTime.Now < expectedTime)
            {
                ExtraInfo = "上次检测到加密处于连接状态是在" + (expectedTime - DateTime.Now).TotalMinutes.ToString("f2") + "(分钟)之后";
                return false;
            }
            //2、如果当前时间大于加密狗工作状态的插入时间。
            TimeSpan vts = DateTime.Now - expectedTime;
            // With the two-hour ValidTimeSpan, a check made 90 minutes ago passes and one made 121
            // minutes ago fails.
            if (vts.TotalMilliseconds <= ValidTimeSpan.TotalMilliseconds)
            {
                ExtraInfo = vts.TotalMinutes.ToString("f2") + "(分钟)前检测到加密狗处于连接状态";
                flag = true;
            }
            return flag;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Always rewrites the result file, even when the token is absent; such a file then fails
        /// signature verification.
        /// </summary>
        public void DogIsConnected()
        {
            //加密狗是否处于连接状态
            bool IsValid = CheckDog();
            Dictionary<string, byte[]> identity = GetEt99Principal(IsValid);
            SerilizeToFile(identity);
        }

        public bool Authentication()
        {
            // Throws ApplicationException before any check if Dir or ValidTimeSpan is empty.
            CheckParams();
            bool result = false;

            if (FileIsValid())
            {
                result = true;
            }
            else
            {
                // Re-reading the freshly written file sends the new token result through the same
                // signature and time checks as an older stored one.
                DogIsConnected();
                //对写入文件的进行再验证一次...
                if (FileIsValid())
                {
                    result = true;
                }
            }

            if (result == false)//验证加密狗是否通过，只有通过才认为验证有效；否则去试用服务查询结果。
            {
                // The trial check runs only when both file checks fail, and it may also set
                // SystemInfo's version.
                if (NetAuth.ProbationIsValidByPipe())
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion
        #region private methods
        private byte[] Encrypy(string data)
        {
            Encoding encoder = Encoding.UTF8;
            return this.Encrypt(encoder.GetBytes(data));
        }

        private byte[] Encrypt(byte[] data)
        {
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = "gzyexam-container",
                KeyNumber = (int)KeyNumber.Exchange
            });
            // PKCS#1 v1.5 padding takes 11 bytes per block, so with a 1024-bit key each plaintext
            // block holds at most 128 - 11 = 117 bytes, and each encrypted block is KeySize/8
            // bytes.
            int maxLen = csp.KeySize / 8 - 11;
            MemoryStream inputStream = new MemoryStream(data);
            MemoryStream outputStream = new MemoryStream();
            byte[] buffer = new byte[maxLen];//一块块的加密，加密完后返回的是长度等于密匙长度的字节集。
            int readLen;
            while ((readLen = inputStream.Read(buffer, 0, maxLen)) > 0)
            {
                byte[] block = new byte[readLen];
                Array.Copy(buffer, block, readLen);
                byte[] encrybuffer = csp.Encrypt(block, false);
                outputStream.Write(encrybuffer, 0, encrybuffer.Length);
            }
            byte[] encryptedData = outputStream.ToArray();
            outputStream.Close();
            inputStream.Close();
            return encryptedData;
        }

        private byte[] Decrypt(byte[] data)
        {
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = "gzyexam-container",
                KeyNumber = (int)KeyNumber.Exchange
            });
            // Ciphertext is read back in whole key-sized blocks, matching the block size Encrypt
            // writes.
            int blockSize = csp.KeySize / 8;
            MemoryStream inputStream = new MemoryStream(data);
            MemoryStream outputStream = new MemoryStream();
            byte[] buffer = new byte[blockSize];
            while (inputStream.Read(buffer, 0, blockSize) > 0)
            {
                byte[] decryptedBuffer = csp.Decrypt(buffer, false);
                outputStream.Write(decryptedBuffer, 0, decryptedBuffer.Length);
            }
            byte[] decryptedData = outputStream.ToArray();
            outputStream.Close();
            inputStream.Close();

            csp.Clear();
            return decryptedData;
        }

        /// <summary>
        /// Layout: an Int32 entry count, then for each entry a length-prefixed UTF-8 key, an Int32
        /// byte length and the bytes; Deserialize reads them back in the same order.
        /// </summary>
        private byte[] Serialize(Dictionary<string, byte[]> obj)
        {
            if (obj == null)
            {
                return null;
            }

            MemoryStream mStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(mStream, Encoding.UTF8);
            writer.Write(obj.Count);
            foreach (KeyValuePair<string, byte[]> pair in obj)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Length);
                writer.Write(pair.Value);
            }
            writer.Flush();
            return mStream.ToArray();
        }

        private Dictionary<string, byte[]> Deserialize(byte[] b)
        {
            if (b == null)
            {
                return null;
            }
            MemoryStream mStream = new MemoryStream(b);
            BinaryReader reader = new BinaryReader(mStream, Encoding.UTF8);
            // A truncated or foreign file makes the reader throw, and FileIsValid's catch turns
            // that into false.
            int count = reader.ReadInt32();
            Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                int length = reader.ReadInt32();
                // A repeated key overwrites the earlier value instead of throwing.
                result[key] = reader.ReadBytes(length);
            }
            return result;
        }

        private void CheckParams()
        {
            if (string.IsNullOrEmpty(Dir) || ValidTimeSpan == new TimeSpan(0))
            {
                throw new ApplicationException("请重试！验证结果文件路径或有效时间未设置。");
            }
        }
        #endregion
    }
}
