using System;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// 在线用户(包括学生、阅卷人、当前登录的管理员等)
    /// </summary>
    public class OnlineUser
    {
        /// <summary>
        /// UserID属性
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// UserType属性
        /// </summary>
        public UserType UserType { get; set; }

        /// <summary>
        /// LogonTime属性
        /// </summary>
        public DateTime LogonTime { get; set; }

        /// <summary>
        /// LastActivityTime属性
        /// </summary>
        public DateTime? LastActivityTime { get; set; }

        /// <summary>
        /// IP属性
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// BrowserID属性
        /// </summary>
        public string BrowserID { get; set; }

        /// <summary>
        /// UserName属性
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// RealName属性
        /// </summary>
        public string RealName { get; set; }
    }
}
