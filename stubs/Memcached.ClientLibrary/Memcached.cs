// Replacement of Memcached.ClientLibrary (outside code): a small client of memcached's text protocol over TCP, with the members this project calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Memcached.ClientLibrary
{
    /// <summary>Server list and socket settings, shared by every client.</summary>
    public class SockIOPool
    {
        private static readonly SockIOPool instance = new SockIOPool();
        private string[] servers = new string[0];
        private ConcurrentBag<Connection>[] idle = new ConcurrentBag<Connection>[0];

        public static SockIOPool GetInstance()
        {
            return instance;
        }

        public int InitConnections { get; set; }
        public int MinConnections { get; set; }
        public int MaxConnections { get; set; } = 10;
        public int SocketConnectTimeout { get; set; } = 1000;
        public int SocketTimeout { get; set; } = 3000;
        public long MaintenanceSleep { get; set; }
        public bool Failover { get; set; }
        public bool Nagle { get; set; }

        /// <summary>Addresses as "host:port" (port 11211 when left out).</summary>
        public void SetServers(string[] servers)
        {
            this.servers = servers;
        }

        public void Initialize()
        {
            var bags = new ConcurrentBag<Connection>[servers.Length];
            for (int i = 0; i < bags.Length; i++)
            {
                bags[i] = new ConcurrentBag<Connection>();
            }
            idle = bags;
        }

        /// <summary>Runs one request on the key's server (the next ones too when Failover is set); null when none answers.</summary>
        internal T Run<T>(string key, Func<Connection, T> request) where T : class
        {
            var bags = idle;
            if (bags.Length == 0)
            {
                return null;
            }
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(key))
            {
                hash = (hash ^ b) * 16777619;
            }
            int tries = Failover ? bags.Length : 1;
            for (int i = 0; i < tries; i++)
            {
                int server = (int)((hash + (uint)i) % (uint)bags.Length);
                Connection conn = null;
                try
                {
                    if (!bags[server].TryTake(out conn))
                    {
                        conn = new Connection(servers[server], this);
                    }
                    T result = request(conn);
                    if (bags[server].Count < MaxConnections)
                    {
                        bags[server].Add(conn);
                    }
                    else
                    {
                        conn.Dispose();
                    }
                    return result;
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is InvalidDataException)
                {
                    conn?.Dispose();
                }
            }
            return null;
        }
    }

    /// <summary>One TCP connection to a memcached server.</summary>
    internal class Connection : IDisposable
    {
        private readonly TcpClient client;
        private readonly Stream stream;

        public Connection(string server, SockIOPool pool)
        {
            int colon = server.LastIndexOf(':');
            string host = colon < 0 ? server : server.Substring(0, colon);
            int port = colon < 0 ? 11211 : int.Parse(server.Substring(colon + 1));
            client = new TcpClient { NoDelay = !pool.Nagle, ReceiveTimeout = pool.SocketTimeout, SendTimeout = pool.SocketTimeout };
            try
            {
                var connecting = client.BeginConnect(host, port, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(pool.SocketConnectTimeout))
                {
                    throw new IOException("memcached " + server + " did not answer");
                }
                client.EndConnect(connecting);
            }
            catch
            {
                client.Close();
                throw;
            }
            stream = new BufferedStream(client.GetStream());
        }

        public void Send(string line, byte[] data = null)
        {
            byte[] head = Encoding.UTF8.GetBytes(line + "\r\n");
            stream.Write(head, 0, head.Length);
            if (data != null)
            {
                stream.Write(data, 0, data.Length);
                stream.Write(new byte[] { 13, 10 }, 0, 2);
            }
            stream.Flush();
        }

        public string ReadLine()
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    throw new IOException("memcached closed the connection");
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            if (line.ToString().EndsWith("ERROR"))
            {
                throw new InvalidDataException(line.ToString());
            }
            return line.ToString();
        }

        public byte[] ReadBlock(int length)
        {
            byte[] data = new byte[length + 2];
            for (int read = 0, n; read < data.Length; read += n)
            {
                if ((n = stream.Read(data, read, data.Length - read)) <= 0)
                {
                    throw new IOException("memcached closed the connection");
                }
            }
            Array.Resize(ref data, length);
            return data;
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    /// <summary>Strings are stored as UTF-8 (flag 0), other objects with BinaryFormatter (flag 1).</summary>
    public class MemcachedClient
    {
        private const int FlagString = 0, FlagSerialized = 1;
        private readonly SockIOPool pool = SockIOPool.GetInstance();

        /// <summary>Values are always stored uncompressed.</summary>
        public bool EnableCompression { get; set; }

        public bool Set(string key, object value)
        {
            int flags = value is string ? FlagString : FlagSerialized;
            byte[] data;
            if (value is string text)
            {
                data = Encoding.UTF8.GetBytes(text);
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(ms, value);
                    data = ms.ToArray();
                }
            }
            return pool.Run(key, c =>
            {
                c.Send("set " + key + " " + flags + " 0 " + data.Length, data);
                return c.ReadLine();
            }) == "STORED";
        }

        /// <summary>The stored value, or null when the key is missing.</summary>
        public object Get(string key)
        {
            var item = pool.Run(key, c =>
            {
                c.Send("get " + key);
                string line = c.ReadLine();
                if (line == "END")
                {
                    return new object[] { null };
                }
                string[] parts = line.Split(' ');
                if (parts.Length < 4 || parts[0] != "VALUE")
                {
                    throw new InvalidDataException(line);
                }
                byte[] data = c.ReadBlock(int.Parse(parts[3]));
                if (c.ReadLine() != "END")
                {
                    throw new InvalidDataException("END expected");
                }
                return new object[] { int.Parse(parts[2]), data };
            });
            if (item == null || item[0] == null)
            {
                return null;
            }
            byte[] bytes = (byte[])item[1];
            if ((int)item[0] == FlagString)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            using (var ms = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        public bool Delete(string key)
        {
            return pool.Run(key, c =>
            {
                c.Send("delete " + key);
                return c.ReadLine();
            }) == "DELETED";
        }

        public bool KeyExists(string key)
        {
            return Get(key) != null;
        }
    }
}
