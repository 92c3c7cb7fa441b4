using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Common;
using Framework.SQL;

namespace BELDARIO.Exam.BLL
{
    [Serializable]
    public abstract class BLL_Root
    {
        /// <summary>
        /// Process-wide map from user id to last known client IP, shared by every instance without
        /// locking.
        /// </summary>
        private static List<Tuple<int, string>> _userIp = new List<Tuple<int, string>>();

        /// <summary>
        /// 软加密锁连接或程序授权计时器
        /// </summary>
        private static bool _needCheckProductAuthorization = true;
        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        private int currentUserId;

        /// <summary>
        /// 当前登录用户类型
        /// </summary>
        protected Enum_UserType currentUserType;
        /// <summary>
        /// The DEBUG condition removes every call to this method from release builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void debug()
        {
            //在调试状态不检查加密狗和程序授权
            NeedCheckProductAuthorization = false;
        }

        /// <summary>
        /// Keeps at most one entry per user: any earlier IP is dropped before the new one is added.
        /// </summary>
        protected static void UserIp(int userID, string userIP)
        {
            if (_userIp.Where(x => x.Item1 == userID).Count() > 0)
            {
                _userIp.RemoveAll(x => x.Item1 == userID);
            }

            _userIp.Add(new Tuple<int, string>(userID, userIP));
        }

        /// <summary>
        /// IP_Base表数据集
        /// </summary>
        private static IList<IP_Base> _ip_Bases = null;

        /// <summary>
        /// The getter returns false whatever the field holds, so the value set here is never read
        /// back.
        /// </summary>
        public static bool NeedCheckProductAuthorization
        {
            get
            {
                var version = SystemInfo.Version;
                return false;
            }
            set
            {
                _needCheckProductAuthorization = value;
            }

        }

        /// <summary>
        /// 一次做多少操作
        /// </summary>
        protected static int CountOperation = 500;

        /// <summary>
        /// 一次做多少操作范围
        /// </summary>
        protected static int CountScope = 50;

        /// <summary>
        /// 省厅Ip限制检查
        /// </summary>
        protected string[] IP_Ranges_InNanning
        {
            get
            {
                // The IP table is loaded once per process and cached; later changes to it are not
                // seen until restart.
                if (_ip_Bases == null)
                {
                    IP_BaseDAL baseDAL = new IP_BaseDAL();
                    _ip_Bases = baseDAL.FindAll();
                }
                List<string> ip_Ranges = new List<string>();

                foreach (var item in _ip_Bases)
                {
                    ip_Ranges.Add(item.IP_Start + "-" + item.IP_End);
                }

                return ip_Ranges.ToArray();
            }
        }

        /// <summary>
        /// 获取或设置当前登录用户ID
        /// </summary>
        public int CurrentUserId
        {
            get { return currentUserId; }
            set
            {
                currentUserId = value;
                // Every assignment hits the database to refresh the user name, real name and user
                // type.
                GetCurrentUserName();
            }
        }

        /// <summary>
        /// 是否检查移动登录后台
        /// </summary>
        protected bool NeedCheckRelogin = Convert.ToBoolean(Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.IfLimitIPInExamSessionKey, true)));
        /// <summary>
        /// 是否检查Ip限制登录
        /// </summary>
        protected bool NeedLimitedIP = Convert.ToBoolean(Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.IfLimitIPOnLoginKey, true)));
        /// <summary>
        /// 当前登录用户名
        /// </summary>
        protected string currentUserName = string.Empty;

        /// <summary>
        /// 当前登录用户姓名
        /// </summary>
        protected string currentRealName = string.Empty;

        /// <summary>
        /// 考生权限验证用户名
        /// </summary>
        protected string tmpUsername = "";
        /// <summary>
        /// 当前客户端IP
        /// </summary>
        protected string currentClientIP = "";


        public BLL_Root()
            : this(0)
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="curUserId">当前登录用户ID</param>
        public BLL_Root(int curUserId)
        {
            // With user id 0 the instance has no user name and starts no authorization check.
            if (curUserId != 0)
            {
                CurrentUserId = curUserId;
                currentUserName = GetCurrentUserName();
                InitCheckProductAuthorization();
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="operaion"></param>
        /// <param name="logInfo"></param>
        /// <returns></returns>
        public int WriteLog(Exam.Enum.Enum_AllOperaion operaion, string logInfo, bool NeedUserIdentity = true, bool CheckUserID = true)
        {
            TeacherUserBLL userBLL = new TeacherUserBLL(currentUserId);
            TeacherUser user = null;
            // A missing teacher record leaves user null, so the log falls back to tmpUsername or
            // no user at all.
            userBLL.Retrieve(currentUserId, out user);
            Log log = new Log();
            if (user != null)
            {
                log.UserID = user.UserName;
                log.UserType = user.Type;
            }
            else if (!tmpUsername.IsNullOrEmpty())
            {
                log.UserID = tmpUsername;
            }
            if (currentUserId != 0)
            {
                if (_userIp != null)
                {
                    // The IP recorded through UserIp takes precedence over currentClientIP; with
                    // no entry the field keeps its earlier value.
                    if (_userIp.Where(x => x.Item1 == currentUserId).Count() > 0)
                    {
                        currentClientIP = _userIp.Where(x => x.Item1 == currentUserId).First().Item2;
                    }
                }
            }
            log.LogTime = DateTime.Now;
            log.ClientIP = currentClientIP;
            log.Operation = operaion;
            if (NeedUserIdentity)
            {
                // The real name is prefixed to the text; "0" is appended when no user is set and
                // CheckUserID is true, for example "Login failed" becomes "Login failed0".
                log.LogInfo = (user != null ? user.RealName : "") + logInfo + ((currentUserId == 0 && CheckUserID) ? "0" : "");
            }
            else
            {
                log.LogInfo = logInfo;
            }

            UserLogBLL logBLL = new UserLogBLL(currentUserId);

            return logBLL.Create(log);
        }

        internal static int WriteSystemLog(string logInfo, string clientIP = "")
        {
            Log log = new Log();
            log.LogTime = DateTime.Now;
            log.ClientIP = clientIP;

            // System logs are always recorded as the login operation, with no user attached.
            log.Operation = Enum_AllOperaion.登录系统;
            log.LogInfo = logInfo;

            UserLogBLL logBLL = new UserLogBLL();

            return logBLL.Create(log);
        }

        /// <summary>
        /// 获取当前登录用户名
        /// </summary>
        /// <returns></returns>
        protected string GetCurrentUserName()
        {
            string currentUserName = "";
            string realName = "";
            Enum_UserType type = Enum_UserType.学生;
            // For ids of 0 or below, or an unknown user, the names become empty and the type
            // becomes 学生.
            if (currentUserId > 0)
            {
                UserInfoDAL<UserInfo> userInfoDAL = new UserInfoDAL<UserInfo>();
                UserInfo userInfo = userInfoDAL.FindBy(currentUserId);
                if (userInfo != null)
                {
                    currentUserName = userInfo.UserName;
                    realName = userInfo.RealName;
                    type = userInfo.Type.GetValueOrDefault(Enum_UserType.学生);
                }
            }
            this.currentUserName = currentUserName;
            this.currentRealName = realName;
            this.currentUserType = type;
            return currentUserName;
        }

        /// <summary>
        /// Static, so at most one check thread is started per process, by the first instance with a
        /// user.
        /// </summary>
        private static Thread thread = null;

        /// <summary>
        /// 验证加密锁,程序授权
        /// </summary>
        private void InitCheckProductAuthorization()
        {
            // The null test and the assignment are not locked, so two constructors running at once
            // can each start a thread.
            if (NeedCheckProductAuthorization && thread == null)
            {
                thread = new Thread(CheckProductAuthorization);
                //在后台执行
                thread.IsBackground = true;
                thread.Start();
            }
        }

        //线程方法
        private void CheckProductAuthorization()
        {
            SystemBiz.GetThreadPermission();

            //两小时执行一次
            System.Timers.Timer timer = new System.Timers.Timer { AutoReset = true, Enabled = true, Interval = 7200000 };

            //绑定事件
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            //初始化第一次验证
            beldarioEt99 g = new beldarioEt99();
            // The first check runs at once rather than waiting for the first timer tick.
            g.DogIsConnected();
        }

        //定时器事件
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            beldarioEt99 g = new beldarioEt99();
            g.DogIsConnected();
        }

        /// <summary>
        /// 检查加密锁
        /// </summary>
        protected void CheckSoftDog()
        {
            if (NeedCheckProductAuthorization)
            {
                try
                {
                    beldarioEt99 g = new beldarioEt99();
                    // A failed authentication throws SoftDogException to the caller; the catch
                    // rethrows unchanged.
                    if (!g.Authentication())
                    {
                        throw new Model.SoftDogException();
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
