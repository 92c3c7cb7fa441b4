/*
 * Provides the school-side system tasks: lazily loaded task lists, folder setup at startup, the
 * choice between the local and center databases, exam mode switching, and backup, restore and
 * clear calls passed on to SystemBizDAL. The database choice lives in
 * ConnectionClass.ConnectionString, which SetUsingDB changes only after trying the new connection,
 * and which it puts back on any exception. InitDBConn is the startup path: it selects the local
 * database, then in the school edition reads the stored flag, mode and center address and applies
 * them to SystemInfo. ChangeMode and RestoreLastCenterExamMode rewrite those settings and call
 * SetUsingDB again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.SQLServerDAL;
namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 包含以下字段：全局task列表，删除状态列表
    /// </summary>
    public static class ProfessionalTaskData
    {
        /// <summary>
        /// Each cache starts null and is filled on first read through the matching JudgeExamBLL
        /// init method, which the getters rely on to assign these internal fields.
        /// </summary>
        internal static List<GlobalTask> globalTask = null;
        internal static List<RecordStatus> recordStatus = null;
        internal static List<ExpertTask> expertTask = null;

        /// <summary>
        /// 查询task列表
        /// </summary>
        public static List<GlobalTask> GlobalTask
        {
            get
            {
                if (globalTask == null)
                {   
                    // The field is read again after the call, so the getter returns whatever the
                    // init method stored there.
                    JudgeExamBLL.Init_GlobalTask();            
                }
                return ProfessionalTaskData.globalTask;
            }
        }
        /// <summary>
        /// 查询删除状态列表
        /// </summary>
        public static List<RecordStatus> RecordStatus
        {
            get
            {
                if (recordStatus == null)
                {
                    JudgeExamBLL.Init_RecordStatus();
                }
                return ProfessionalTaskData.recordStatus;
            }
        }
        /// <summary>
        /// 查询专家任务列表
        /// </summary>
        public static List<ExpertTask> ExpertTask
        {
            get
            {
                if (expertTask == null)
                {
                    JudgeExamBLL.Init_ExpertTask();
                }
                return ProfessionalTaskData.expertTask;
            }
        }
    }

    /// <summary>
    /// 系统任务类，用于数据备份，数据恢复等
    /// </summary>
    public static class SystemBiz
    {
        //三种模式
        private const int CENTER_VisitMode = 1;
        /// <summary>
        /// These mirror the numeric values of SystemInfo.SchoolExamMode, so they can be compared
        /// with the byte taken from that enum in ChangeMode.
        /// </summary>
        private const int CENTER_TestMode = 2;
        private const int CENTER_SchoolMode = 0;

        /// <summary>
        /// 初始化系统直接相关的环境，创建需要创建的文件夹
        /// </summary>
        public static void SystemEnviromentInit(string rootDirctory, string backUpDirectory, string examPackageDirectory, string resultPackageDirectory, string tempDirectory)
        {
            //(1)检查目录
            CheckDirectories(rootDirctory, backUpDirectory, examPackageDirectory, resultPackageDirectory, tempDirectory);
            //(2)清空临时文件夹
            ClearUpProblemFiles(tempDirectory);
        }

        /// <summary>
        /// 测试与数据库的连接
        /// </summary>
        /// <returns></returns>
        public static bool TestConnection()
        {
            // Tests whichever connection string is selected at the moment, local or center,
            // depending on the last successful SetUsingDB.
            return Framework.SQL.SqlHelper.TestConnect(ConnectionClass.ConnectionString);
        }

        /// <summary>
        /// 设置使用本地的数据库还是中心数据库
        /// </summary>
        public static void InitDBConn()
        {
            // Every startup first selects the local database, passing writeMark false so no usage
            // flag is written for this step.
            SetUsingDB(true,false);
            if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                // When the stored flag is false, the center database is tried with marks written,
                // and if that attempt fails the local database is selected again, this time with
                // marks.
                if (!Convert.ToBoolean(SystemSettingsBLL.GetVolatileValue( SystemSettingsBLL.Enum_Key.IsDBUsingKey, true)))
                {
                    if (!SetUsingDB(false,true))
                    {
                        SetUsingDB(true, true);
                    }
                }

                // The stored mode goes through Convert.ToInt32 and back to text before Enum.Parse,
                // so a value of "2" becomes CenterTestMode; assigning SchoolMode also writes the
                // parsed value back to settings.
                SystemInfo.SchoolMode = (SystemInfo.SchoolExamMode)System.Enum.Parse(typeof(SystemInfo.SchoolExamMode), Convert.ToInt32(SystemSettingsBLL.GetVolatileValue( SystemSettingsBLL.Enum_Key.SystemModeKey, false).ToString()).ToString());
                var ip = SystemSettingsBLL.GetVolatileValue( SystemSettingsBLL.Enum_Key.CenterIPKey, true).ToString();
                var port = SystemSettingsBLL.GetVolatileValue( SystemSettingsBLL.Enum_Key.CenterPortKey, true).ToString();
                // The stored ip and port are joined into an http address for the center web
                // service ending in /centerservice.asmx.
                SystemInfo.SetCenterServerIPAddress("http://" + ip + ":" + port + "/centerservice.asmx");
            }
        }

        /// <summary>
        /// 清空指定文件夹下的所有文件
        /// </summary>
        /// <param name="directoryPath"></param>
        private static void ClearUpProblemFiles(string directoryPath)
        {
            try
            {
                // Deleting recursively and then recreating empties the folder in one step; any
                // error here is swallowed.
                DirectoryInfo dir = new DirectoryInfo(directoryPath);
                dir.Delete(true);
                dir.Create();
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // Whatever happened above, the folder is created if it is missing; a delete
                    // that failed partway can leave some files behind.
                    if (!System.IO.Directory.Exists(directoryPath))
                    { 
                        System.IO.Directory.CreateDirectory(directoryPath);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 创建文件夹，如果缺少的话
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="backUpDirectory"></param>
        /// <param name="examPackageDirectory"></param>
        /// <param name="resultPackageDirectory"></param>
        private static void CheckDirectories(string rootDirectory, string backUpDirectory, string examPackageDirectory, string resultPackageDirectory,string tempDirectory)
        {
            // Empty paths default under the root; for example, a root of D:/exam with no backup
            // folder gives D:/exam/DBBackup. tempDirectory has no default.
            if (String.IsNullOrEmpty(backUpDirectory))
                backUpDirectory = rootDirectory + "/DBBackup";
            if (String.IsNullOrEmpty(examPackageDirectory))
                examPackageDirectory = rootDirectory + "/packages/exam";
            if (String.IsNullOrEmpty(resultPackageDirectory))
                resultPackageDirectory = rootDirectory + "/packages/result";

            List<string> dirctoryPath = new List<string>() { backUpDirectory, examPackageDirectory, resultPackageDirectory,tempDirectory };
            dirctoryPath.ForEach(dir =>
            {
                // Errors are swallowed per folder, so one failure does not stop the other folders
                // from being created.
                try
                {
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// 完整备份当前数据库
        /// </summary>
        /// <param name="backUpFilePath">备份文件路径</param>
        internal static void BackUpDB_Full(string backUpFilePath)
        {
            try
            {
                // An existing file at the target path is deleted first; if the delete fails, the
                // error is ignored and the backup still runs.
                if (System.IO.File.Exists(backUpFilePath))
                { 
                    System.IO.File.Delete(backUpFilePath);
                }
            }
            catch { }
            
            SystemBizDAL.BackUpDB_Full(backUpFilePath);
        }
        /// <summary>
        /// 备份差异数据
        /// </summary>
        /// <param name="backUpFilePath"></param>
        internal static void BackUpDB_Differential(string backUpFilePath)
        {
            try
            {
                if (System.IO.File.Exists(backUpFilePath))
                {
                    System.IO.File.Delete(backUpFilePath);
                }
            }
            catch { }
            
            SystemBizDAL.BackUpDB_Differential(backUpFilePath);
        }
        /// <summary>
        /// 恢复完整备份（直接将当前数据置为备份数据）
        /// </summary>
        /// <param name="backUPFilePath">备份文件路径</param>
        public static void ReStoreDB(string backUPFilePath)
        {
            // Passes straight to the data layer; exceptions from it are not caught here.
            SystemBizDAL.ReStoreDB(backUPFilePath);
        }
        /// <summary>
        /// 使用指定的备份集【完整】【差异】恢复数据库数据
        /// </summary>
        /// <param name="fullBackupFilePath"></param>
        /// <param name="diffBackupFilePath"></param>
        public static void ReStoreDB(string fullBackupFilePath, string diffBackupFilePath)
        {
            SystemBizDAL.ReStoreDB(fullBackupFilePath, diffBackupFilePath);
        }
        /// <summary>
        /// 清空数据库中的考试结果信息、考试配置信息、登录记录信息数据
        /// </summary>
        public static void ClearData()
        {
            SystemBizDAL.ClearData();
        }

        /// <summary>
        /// 是否使用备机
        /// </summary>
        /// <param name="useLocal"></param>
        /// <param name="writeMark"></param>
        /// <returns></returns>
        public static bool SetUsingDB(bool useLocal,bool writeMark=true)
        {
            // Kept so the previous connection can be put back if any step below throws.
            var lastCString = ConnectionClass.ConnectionString;
            string currentConnStr;
            if (useLocal)
                currentConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
            else
                currentConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["CenterModeDB"].ConnectionString;
            try
            {
                // Only when the target differs is the new connection tested and the old database
                // marked "false" before ConnectionClass is switched; after the switch, or when
                // nothing changed, the current database is marked "true".
                if (currentConnStr != ConnectionClass.ConnectionString)//如果无变化就不做操作
                {
                    // The boolean result of TestConnect is not checked; only an exception from it,
                    // or from the steps after it, leads to the catch.
                    Framework.SQL.SqlHelper.TestConnect(currentConnStr);
                    new SystemSettingDAL();
                    if (writeMark)
                    {
                        SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.IsDBUsingKey,"false");
                    }
                    ConnectionClass.ConnectionString = currentConnStr;
                }
                new SystemSettingDAL();
                if (writeMark)
                {
                    SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.IsDBUsingKey, "true");
                }
                return true;
            }
            catch
            {
                // Any failure restores the saved connection string and reports false, which lets
                // callers such as InitDBConn fall back.
                ConnectionClass.ConnectionString=lastCString;
                return false;
            }
        }

        /// <summary>
        /// 改变学校模式下的考试模式.true表明需要重启
        /// </summary>
        /// <param name="schoolMode"></param>
        public static bool ChangeMode(SystemInfo.SchoolExamMode schoolMode,string centerAddress=null,string port=null)
        {
            bool relogin = false;
            bool useLocal = true;

            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                throw new ApplicationException("中心版不允许切换模式和设置地址");
            }

            // The enum is narrowed to a byte so it can be compared with the int mode constants and
            // written as its number.
            byte destiMode = (byte)schoolMode;

            int currentDBMode = Convert.ToInt16(SystemSettingsBLL.GetVolatileValue( SystemSettingsBLL.Enum_Key.SystemModeKey, true));
            // A move from test mode to visit mode keeps test mode and the center database. With
            // stored 2 and target 1, destiMode stays 2 and useLocal is false, so neither branch
            // below changes the mode or the connection, and the method returns false.
            if (currentDBMode == CENTER_TestMode && destiMode == CENTER_VisitMode)
            {
                destiMode = CENTER_TestMode;
                useLocal = false;
            }
            // The mode, address and port are written now, before the branches below may change the
            // connection.
            SystemSettingsBLL.SetValue( SystemSettingsBLL.Enum_Key.SystemModeKey, destiMode.ToString());
            if (!string.IsNullOrEmpty(centerAddress))
            {
                SystemSettingsBLL.SetValue( SystemSettingsBLL.Enum_Key.CenterIPKey, centerAddress);
            }
            if (!string.IsNullOrEmpty(port))
            {
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.CenterPortKey, port);
            }

            // Visit mode only updates SystemInfo.SchoolMode, which writes the mode again; the
            // connection is left as it is.
            if (destiMode == CENTER_VisitMode)
            {
                SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterVisitMode;
            }
            else
            {
                if (useLocal)
                {
                    SystemInfo.SchoolMode = (SystemInfo.SchoolExamMode)destiMode;
                    // This switch to the local database is why the mode, address and port are
                    // written once more right after it.
                    SetUsingDB(true, true);
                    SystemSettingsBLL.SetValue( SystemSettingsBLL.Enum_Key.SystemModeKey, destiMode.ToString());//刚才改的模式无论如何都要恢复以便校正
                    if (!string.IsNullOrEmpty(centerAddress))
                    {
                        SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.CenterIPKey, centerAddress);
                    }
                    if (!string.IsNullOrEmpty(port))
                    {
                        SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.CenterPortKey, port);
                    }
                    // Going from test mode (2) to school mode (0) is the only case that reports a
                    // needed restart.
                    if (currentDBMode == CENTER_TestMode && destiMode == CENTER_SchoolMode)
                    {
                        relogin = true;
                    }
                }
            }


            // Built from the arguments, with a missing address taken from the stored value, and only
            // after the connection switch above.
            if (!String.IsNullOrEmpty(centerAddress) || !String.IsNullOrEmpty(port))//放到后面来，避免上面ConnectionClass的连接字符串不对
            {
                // When only a port is given, the host comes from the stored CenterIPKey value.
                var host = String.IsNullOrEmpty(centerAddress) ? SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.CenterIPKey, true) : centerAddress;
            	SystemInfo.SetCenterServerIPAddress("http://" + host + ":" + port + "/centerservice.asmx");
            }

            return relogin;
        }

        private static bool CheckNeedRelogin(SystemInfo.SchoolExamMode destinationMode)
        {
            return false;
        }

        /// <summary>
        /// 获取运行path
        /// </summary>
        /// <returns></returns>
        public static string GetBinPath()
        {
            var path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            path = path.Substring(8, path.Length - 8);
            string[] dirs = path.Split('/');
            string dirPath = "";
            // Joining every segment but the last, each followed by a slash, gives C:/app/bin/ for
            // that path.
            for (int i = 0; i < dirs.Length - 1; i++)
            {
                dirPath += dirs[i] + "/";
            }
            return dirPath;
        }

        /// <summary>
        /// 获取运行时的根路径
        /// </summary>
        /// <returns></returns>
        public static string GetWebRootPath()
        {
            var path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            path = path.Substring(8, path.Length - 8);
            string[] dirs = path.Split('/');
            string dirPath = "";
            // Dropping the last two segments goes one folder higher, so the same path gives
            // C:/app/.
            for (int i = 0; i < dirs.Length - 2; i++)
            {
                dirPath += dirs[i] + "/";
            }

            return dirPath;
        }

        /// <summary>
        /// 还原上次的考试模式并提交到数据库
        /// </summary>
        public static void RestoreLastCenterExamMode()
        {
            // Allowed only in the school edition while in school mode; otherwise a
            // MethodCallException is thrown.
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                throw new Model.MethodCallException("中心版不能调用此方法");
            }
            if (SystemInfo.SchoolMode != SystemInfo.SchoolExamMode.SchoolMode)
            {
                throw new Model.MethodCallException("非学校模式下禁止调用此方法");
            }
            
            // Mode 2 (CenterTestMode) is written once before and once after the switch to the
            // center database with marks, the same rewrite-after-switch order ChangeMode uses;
            // both writes happen whatever SetUsingDB returns.
            SystemSettingsBLL.SetValue( SystemSettingsBLL.Enum_Key.SystemModeKey, 2.ToString());
            SetUsingDB(false, true);
            SystemSettingsBLL.SetValue( SystemSettingsBLL.Enum_Key.SystemModeKey, 2.ToString());
            
            // Assigning the property writes the mode a third time and updates the cached value.
            SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterTestMode;
        }

        /// <summary>
        /// 可解决当前线程无权限打开注册表问题
        /// </summary>
        [Obsolete]
        public static void GetThreadPermission()
        {
            // Impersonates the identity stored in windowsIdentity; the returned context is not
            // kept, so nothing here undoes it.
            System.Security.Principal.WindowsIdentity.Impersonate(windowsIdentity.Token);
        }
        /// <summary>
        /// Captured when SystemBiz's static fields are initialized, so it holds the identity of the
        /// thread running at that time, not that of the caller of GetThreadPermission.
        /// </summary>
        static System.Security.Principal.WindowsIdentity windowsIdentity =
            System.Security.Principal.WindowsIdentity.GetCurrent();
    }
}
