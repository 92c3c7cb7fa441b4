/*
 * Keeps an in-memory list of logged-on users and drops entries that stop reporting activity. Logon
 * adds an entry, UpdateStatu stamps its LastActivityTime, and Logout removes it. UserHasLogon and
 * MachineHasLogonUser look entries up by user id or by IP. A timer started in the static
 * constructor fires every 30 seconds on a thread-pool thread and sweeps out stale entries, which
 * is why the methods that touch the list take _lockObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    public static class ReLoginManager
    {
        /// <summary>
        /// Held in a static field so it stays referenced. AutoReset repeats the tick, and nothing
        /// in this class stops it.
        /// </summary>
        private static System.Timers.Timer timer = null;
        static ReLoginManager()
        {
            timer = new Timer();
            timer.AutoReset = true;
            timer.Interval = 30 * 1000;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
        }

        /// <summary>
        /// Exceptions from the sweep are swallowed so a failing tick does not surface on the timer
        /// thread; the next tick runs the sweep again.
        /// </summary>
        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                CheckOrtherStatu();
            }
            catch (Exception)
            {
            }
        }

        private static object _lockObj = new object();

        private static List<OnlineUser> _onlineUsers = null;

        public static List<OnlineUser> OnlineUsers
        {
            get
            {
                // The list is created on first access, without taking _lockObj.
                if (_onlineUsers==null)
                {
                    _onlineUsers = new List<OnlineUser>();
                }

                    return _onlineUsers;
            }
        }

        /// <summary>
        /// Both timeouts stay TimeSpan.Zero until set. With zero values, any sweep after an entry's
        /// last activity removes it.
        /// </summary>
        public static TimeSpan CheckOnlineIntervalTime { get; set; }

        public static TimeSpan ReceiveTimeout { get; set; }


        public static void Logout(int UserID)
        {
            lock (_lockObj)
            {
                if (OnlineUsers.Exists(x=>x.UserID==UserID))
                {
                    // Removes every entry for the user, since Logon can add more than one.
                    OnlineUsers.RemoveAll(x=>x.UserID==UserID);
                }
            }
        }

        public static void Logon(int UserID,UserType userType,string IP,string BrowserID)
        {

            lock (_lockObj)
            {
                // Each call adds a new entry without checking for an existing one with the same
                // UserID. LastActivityTime stays unset until UpdateStatu is called.
                OnlineUser online = new OnlineUser();
                online.UserID = UserID;
                online.UserType = userType;
                online.IP = IP;
                online.BrowserID = BrowserID;
                online.LogonTime = DateTime.Now;
                OnlineUsers.Add(online);
            }
        }

        public static bool UserHasLogon(int UserID,out string BrowserID,out string outIP)
        {
            lock (_lockObj)
            {
                BrowserID = "";
                outIP = "";
                bool flag = false;

                if (OnlineUsers.Exists(x => x.UserID == UserID))
                {
                    // When a user has several entries, the earliest one added is reported.
                    var user = OnlineUsers.Where(x => x.UserID == UserID).First();
                    BrowserID = user.BrowserID;
                    outIP = user.IP;
                    flag = true;
                }
                return flag;
            }
        }

        public static bool MachineHasLogonUser(string ip,out string BrowserID,out string outIP)
        {
            lock (_lockObj)
            {
                BrowserID = "";
                outIP = "";
                bool flag = false;

                if (OnlineUsers.Exists(x => x.IP == ip))
                {
                    // outIP always equals the ip argument here; BrowserID comes from the earliest
                    // matching entry.
                    var user = OnlineUsers.Where(x => x.IP == ip).First();
                    BrowserID = user.BrowserID;
                    outIP = user.IP;
                    flag = true;
                }
                return flag;
            }
        }



        public static int OnlineCount
        {
            get
            {
                lock (_lockObj)
	            {
                    return OnlineUsers.Count;
	            }
            }
        }

        public static void UpdateStatu(OnlineUser userOnlineStatu)
        {
            lock (_lockObj)
            {
                // Only the UserID of the argument is read. Only the first entry for that user gets
                // the new timestamp, and an unknown user is ignored.
                if (OnlineUsers.Exists(x => x.UserID == userOnlineStatu.UserID))
                {
                    var onlineUser = OnlineUsers.Where(x => x.UserID == userOnlineStatu.UserID).First();
                    onlineUser.LastActivityTime = DateTime.Now;
                }
            }
        }

        private static void CheckOrtherStatu()
        {
            // Taken before the lock, so time spent waiting for the lock does not count toward any
            // entry's age.
            DateTime now = DateTime.Now;
            lock (_lockObj)
            {
                if (OnlineUsers.Count > 0)
                {
                    // Walking backwards lets RemoveAt run without shifting entries that have not
                    // been visited yet.
                    for (int i = OnlineUsers.Count - 1; i >= 0; i--)
                    {
                        if (OnlineUsers[i].LastActivityTime != null)
                        {
                            TimeSpan mimus = now - OnlineUsers[i].LastActivityTime.Value;

                            // An active entry expires after CheckOnlineIntervalTime plus
                            // ReceiveTimeout without an update. With 60 s and 30 s, an entry last
                            // updated 95 s ago is removed. Sweeps run every 30 s, so removal can
                            // lag by up to that much.
                            if (mimus > (CheckOnlineIntervalTime + ReceiveTimeout))
                            {
                                OnlineUsers.RemoveAt(i);
                            }
                        }
                        else
                        {
                            TimeSpan mimus = now - OnlineUsers[i].LogonTime;

                            // An entry that was never updated gets one extra interval, measured
                            // from LogonTime: with 60 s and 30 s it is kept until more than 150 s
                            // after logon.
                            if (mimus > (CheckOnlineIntervalTime + CheckOnlineIntervalTime + ReceiveTimeout))
                            {
                                OnlineUsers.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }


    }
}
