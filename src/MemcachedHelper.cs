/*
 * Static wrapper around a Memcached client and its socket pool. Init sets up the pool and client
 * only on its first call, and later calls change nothing. Remove, Set, Get and ContainsKey each
 * run Check first. Check throws unless the build is the Center version and Init has already
 * supplied servers.
 */
using System;
using System.Collections.Generic;
using Memcached.ClientLibrary;
using System.Linq;
namespace BELDARIO.Exam.BLL
{
    public static class MemcachedHelper
    {
        private static SockIOPool pool;
        private static MemcachedClient mc;
        private static string[] servers;
        public static void Init(IEnumerable<string> memecachedServerAddresses)
        {
            // Only the first call configures the pool; addresses passed to later calls are
            // ignored.
            if (servers == null)
            {
                servers = memecachedServerAddresses.ToArray();
                pool = SockIOPool.GetInstance();
                pool.SetServers(servers);
                pool.InitConnections = 3;
                pool.MinConnections = 3;
                pool.MaxConnections = 1000;
                pool.SocketConnectTimeout = 1000;
                pool.SocketTimeout = 3000;
                pool.MaintenanceSleep = 30;
                // Failover is on and Nagle off, and compression is turned off on the client below.
                pool.Failover = true;
                pool.Nagle = false;
                pool.Initialize();
                mc = new MemcachedClient();
                mc.EnableCompression = false;
            }
        }

        public static void Remove(string key)
        {
            Check();
            mc.Delete(key);
        }

        public static bool Set(string key, object value)
        {
            Check();
            return mc.Set(key, value);
        }

        public static object Get(string key)
        {
            Check();
            return mc.Get(key);
        }
        public static bool ContainsKey(string key)
        {
            Check();
            return mc.KeyExists(key);
        }



        private static void Check()
        {
            // Every cache call fails on non-Center versions, even after Init has run.
            if (SystemInfo.Version != SystemInfo.VersionType.Center)
            {
                throw new ApplicationException("非中心版不能调用此方法");
            }
            if (servers == null)
            {
                throw new ApplicationException("未配置Memcached服务器地址");
            }
        }
    }
}
