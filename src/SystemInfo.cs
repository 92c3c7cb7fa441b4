/*
 * Holds process-wide settings in static fields: the edition (School unless SetVersion is called),
 * the school's exam mode and the center service address. Assigning the exam mode also writes it to
 * system settings inside a transaction, and reading it is allowed only in the school edition.
 */
using System;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 全局系统信息类，用于保存系统的各个信息
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// These numbers are stored as text in the SystemModeKey setting and match SystemBiz's mode
        /// constants.
        /// </summary>
        public enum SchoolExamMode
        {
            /// <summary>
            /// 学校独立运行
            /// </summary>
            SchoolMode = 0,
            /// <summary>
            /// 学校访问中心考试
            /// </summary>
            CenterVisitMode = 1,
            /// <summary>
            /// 学校中心测试
            /// </summary>
            CenterTestMode = 2,
        }
        public enum VersionType {
            Center=1,
            School=2
        }

        private static VersionType _version =VersionType.School;
        /// <summary>
        /// 版本
        /// </summary>
        public static VersionType Version
        {
            get { return _version; }
        }
        /// <summary>
        /// 设置版本
        /// </summary>
        /// <param name="version"></param>
        public static void SetVersion(VersionType version)
        {
            _version = version;
        }

        static SchoolExamMode _schoolExamMode = SchoolExamMode.SchoolMode;
        public static SchoolExamMode SchoolMode
        {
            get
            {
                // Reading is refused in the center edition, but the setter does not check the
                // edition.
                if (Version == VersionType.School)
                {
                    return _schoolExamMode;
                }
                else
                { throw new ApplicationException("中心版不可获取系统模式"); }
            }
            set
            {
                // If SetValue throws, the scope is disposed without Complete, and the cached field
                // keeps its old value because it is assigned only after the write.
                using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                {
                    SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.SystemModeKey, ((int)value).ToString());
                    SystemInfo._schoolExamMode = value;
                    scope.Complete();
                }
            }
        }

        //centerServerIPAddress
        private static string _centerServerIPAddress;
        internal static  void SetCenterServerIPAddress(string address){_centerServerIPAddress = address;}

        public static string CenterServerIPAddress { get { return _centerServerIPAddress; } }
    }
}
