/*
 * Moves a file in chunks between callers and a temp file on disk. Uploads append each chunk and
 * track the next expected offset, then check the whole file against an expected hash, deleting the
 * file on a mismatch. Downloads read one slice at a caller-given offset. Calling Initialize
 * registers an instance under a new GUID in a static synchronized table. Later calls find it with
 * GetInstanceById and drop it with RemoveFromSession.
 */
using BELDARIO.Exam.BLL.Security;
using System;
using System.Collections;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    public class BufferedFileTranInstance
    {
        [Serializable]
        public struct Buffer
        {
            public byte[] data;
        }

        //缓存用户的会话内容
        private static Hashtable idContainer = Hashtable.Synchronized(new Hashtable());

        private long bytesReceived;
        private long _lastStopOffset = 0;
        public long NextOffset
        {
            get { return _lastStopOffset; }
        }

        public long BytesReceived
        {
            get
            {
                return bytesReceived;
            }

            set
            {
                bytesReceived = value;
            }
        }

        private string instanceId = "";
        public string Id { get { return instanceId; } }

        public string tempFilename = "";

        /// <summary>
        /// The directory is always created if missing. For uploads an empty file is created if
        /// absent, and offset sets where a resumed transfer continues.
        /// </summary>
        public BufferedFileTranInstance(string Filename, bool download, long offset = 0)
        {
            tempFilename = Filename;
            FileInfo file = new FileInfo(Filename);
            if (!Directory.Exists(file.DirectoryName))
            {
                Directory.CreateDirectory(file.DirectoryName);
            }
            if (download == false && !File.Exists(tempFilename))
            {
                File.Create(tempFilename).Close();
            }
            _lastStopOffset = offset;
        }

        public void ReSetNextOffset()
        {
            // Setting the offset back to 0 makes the next AppendChunk delete the file and start
            // over.
            _lastStopOffset = 00;
        }

        public BufferedFileTranInstance Initialize()
        {
            instanceId = Guid.NewGuid().ToString();
            // Hashtable.Add throws on a duplicate key, so each instance should be initialized only
            // once.
            idContainer.Add(instanceId, this);
            return this;
        }

        public void AppendChunk(byte[] buff)
        {
            long offset = this.NextOffset;
            // An offset of 0 means a fresh upload, so any old file is removed rather than appended
            // to.
            if (File.Exists(tempFilename) && offset == 0)
            {
                File.Delete(tempFilename);
            }

            int buffLength = buff.Length;
            using (FileStream fileStream = new FileStream(tempFilename, FileMode.Append))
            {
                fileStream.Write(buff, 0, buffLength);
                fileStream.Close();
                // The offset grows by each chunk's length and becomes the position the next chunk
                // is expected at.
                _lastStopOffset += buffLength;
            }
        }

        /// <summary>
        /// 检查文件完整性
        /// </summary>
        /// <param name="hashCode"></param>
        /// <returns></returns>
        public bool CheckUploadCompletely(string hashCode)
        {
            bool flag = false;
            FileStream fs = null;
            try
            {

                fs = new FileStream(tempFilename, FileMode.Open);
                // The whole file is read into memory in one buffer, whose size is bounded by the
                // int cast.
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                // Compares the hash helper's string output with hashCode as an exact,
                // case-sensitive string match.
                flag = BELDARIO.Exam.BLL.Security.MD5.Encrypt(buffer) == hashCode;
                return flag;
            }
            catch
            {
                return flag;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                try
                {
                    // On a mismatch or any exception above, the file is deleted; a failed delete
                    // is ignored.
                    if (!flag)
                    {
                        File.Delete(tempFilename);
                    }
                }
                catch { }
            }
        }

        public byte[] DownloadChunk(long offset,  int bufferSize)
        {
            byte[] buff = null;

            if (!File.Exists(tempFilename))
            {
                // A missing file raises an exception through the helper, so no read is attempted.
                CustomSoapException("Cannot Find Temp File", tempFilename);
            }

            FileStream stream = null;
            try
            {
                stream = new FileStream(tempFilename, FileMode.Open, FileAccess.Read, FileShare.Read);


                // An offset at or past the end returns null, which tells the caller the download
                // is done.
                if (offset >= stream.Length)
                {
                    buff = null;
                }
                else
                {

                    // The last chunk is trimmed. For example, a length of 1000 with offset 900 and
                    // bufferSize 256 gives 100 bytes.
                    if (offset + bufferSize >= stream.Length)
                    {
                        bufferSize = (int)(stream.Length - offset);
                    }

                    buff = new byte[bufferSize];
                    stream.Position = offset;
                    stream.Read(buff, 0, bufferSize);


                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return buff;
        }


        public void RemoveFromSession()
        {
            if (GetInstanceById(instanceId) != null)
            {
                idContainer.Remove(instanceId);
            }
        }


        public static BufferedFileTranInstance GetInstanceById(string InstanceId)
        {
            object obj = idContainer[InstanceId];
            if (obj != null)
            {
                return obj as BufferedFileTranInstance;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Always throws; the name and message are joined as "name: message".
        /// </summary>
        public static void CustomSoapException(string exceptionName, string message)
        {
            throw new Exception(exceptionName + ": " + message);
        }
    }
}
