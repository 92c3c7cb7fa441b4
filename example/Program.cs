using System;
using System.Configuration;
using System.IO;
using System.Threading;
using BELDARIO.Exam.BLL;

namespace Example
{
    /// <summary>
    /// The start: does the web host's part for the business layer (folders, database, background loops),
    /// then walks once through the main flow with the real business classes.
    /// </summary>
    public static class Program
    {
        private static bool started;

        /// <summary>
        /// What the web host does when it starts. Runs once per process.
        /// </summary>
        public static void Start()
        {
            if (started)
                return;
            // The host hands the site root with a trailing separator (as GetWebRootPath does).
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data") + Path.DirectorySeparatorChar;
            GlobleVariable.RootPath = root;
            GlobleVariable.TempPath = Path.Combine(root, "temp");
            SystemBiz.SystemEnviromentInit(root, ConfigurationManager.AppSettings["DBBackPath"], null, null, GlobleVariable.TempPath);
            SystemBiz.InitDBConn();
            new Thread(BELDARIO.Exam.BLL.Monitor.RefreshOnline) { IsBackground = true }.Start();
            new Thread(DistributePaper.Distributing) { IsBackground = true }.Start();
            started = true;
        }

        private static int Main(string[] args)
        {
            Start();
            Console.WriteLine("数据库连接: " + SystemBiz.TestConnection());
            return 0;
        }
    }
}
