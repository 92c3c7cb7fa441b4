/*
 * Implements user-account rules on top of the SQL Server DAL objects held in static fields:
 * creating, updating, looking up and deleting users (logically or physically), changing passwords,
 * and recording which organization groups a user manages. Login is the central path. It optionally
 * switches the database, filters the client IP, checks product authorization, and matches the name
 * first against organization groups and then against user records. It then tracks sessions through
 * ReLoginManager and writes login counts and logs. Create and Update call UserNameIsExisted and
 * RyhIsExisted first, so duplicates come back as Enum_Result codes, while CanDelete reports
 * references by throwing RowHasQuotedException. Password methods act on CurrentUserId, which the
 * constructor sets and a successful login replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System.Transactions;
using BELDARIO.Exam.BLL.Security;
using DataAdapter;
using System.Text;
using Framework.Model;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.BLL.OtherComponents;
using Framework.SQL;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 用户BLL
    /// </summary>
    public class UserBLL : BLL_Root
    {
        protected ExamRoomBLL examRoomBLL;
        /// <summary>
        /// Used to replace the IPv6 loopback "::1" in Login, TheIpInInsideNetwork and TheIpIsRange,
        /// so that the IPv4-only range matching can handle local requests.
        /// </summary>
        private const string localIP = "127.0.0.1";
        private const string localIpBase = "";
        private List<TeacherUser> allUserInfo;

        /// <summary>
        /// These DAL instances are static and shared by every UserBLL instance. Several methods
        /// still create their own local DAL objects instead.
        /// </summary>
        private static BELDARIO.Exam.SQLServerDAL.ComGroupDAL comGroupDAL = new BELDARIO.Exam.SQLServerDAL.ComGroupDAL();
        private static BELDARIO.Exam.SQLServerDAL.BaseCodeDAL baseCodeDAL = new BELDARIO.Exam.SQLServerDAL.BaseCodeDAL();
        private static BELDARIO.Exam.SQLServerDAL.UserInfoDAL<UserInfo> userInfoDAL = new BELDARIO.Exam.SQLServerDAL.UserInfoDAL<UserInfo>();
        protected static BELDARIO.Exam.SQLServerDAL.TeacherUserDAL<TeacherUser> teacherUserDAL = new BELDARIO.Exam.SQLServerDAL.TeacherUserDAL<TeacherUser>();
        protected static BELDARIO.Exam.SQLServerDAL.StudentUserDAL studentUserDAL_view = new BELDARIO.Exam.SQLServerDAL.StudentUserDAL();
        protected static BELDARIO.Exam.SQLServerDAL.ComBaseRoleDAL comBaseRoleDal = new BELDARIO.Exam.SQLServerDAL.ComBaseRoleDAL();
        protected static BELDARIO.Exam.SQLServerDAL.RoleDAL roleDAL = new BELDARIO.Exam.SQLServerDAL.RoleDAL();
        protected static BELDARIO.Exam.SQLServerDAL.ExamStudentDAL examStudentDAL = new BELDARIO.Exam.SQLServerDAL.ExamStudentDAL();
        /// <summary>
        /// 构造方法
        /// </summary>
        public UserBLL()
            : this(0)
        {
        }

        //默认IP限制范围
        //局域网（*.*.*.*）、本机（127.0.0.1）
        private string[] AllowIPRanges = new string[] { "127.0.0.1" 
            , "10.0.0.0-10.255.255.255"
            , "172.16.0.0-172.31.255.255"
            , "192.168.0.0-192.168.255.255"
        };

        /// <summary>
        /// Per-instance cache of role id to role name, filled lazily by GetRoleName.
        /// </summary>
        private Dictionary<int, string> roles = new Dictionary<int, string>();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="CurentUserID"></param>
        public UserBLL(int CurentUserID)
            : base(CurentUserID)
        {
            // The parameterless constructor passes 0. ChangeOrgAdminPassword, ResetPassword,
            // ChangePassword and CheckPassword throw until a positive id is given here or Login
            // sets one.
            this.CurrentUserId = CurentUserID;
            this.examRoomBLL = new ExamRoomBLL();
        }

        /// <summary>
        /// 用qq.com的IP接口，确定客户端IP所属位置
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected bool CheckUserLocationBy_ipqqcom(string location)
        {
            // Downloads the whole page synchronously from a fixed external address and decodes it
            // with Encoding.Default. Returns true only if location occurs as a plain substring.
            // Network failures surface from DownloadData as exceptions.
            WebClient client = new WebClient();
            Byte[] page = client.DownloadData("http://ip.qq.com/");
            if (!Encoding.Default.GetString(page).Contains(location))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 人名和人员编号是否存在
        /// </summary>
        /// <param name="RealName">人名</param>
        /// <param name="PersonNumber">人员编号</param>
        /// <param name="ID">编辑时的Id</param>
        /// <returns></returns>
        public bool RyhIsExisted(string PersonNumber, Enum_UserType? userType, int? ID = null)
        {
            // Loads only the Id of users with the same PersonNumber and type, and logically
            // deleted users are excluded by Retrieve. Without ID, any match counts. With ID (the
            // record being edited), only the first match is compared: if its Id equals ID, the
            // match is the record itself. Example: person number A01 belongs to Id 7, so editing
            // Id 7 gives false and editing Id 9 gives true.
            bool IsExisted = false;
            List<UserInfo> userinfo;
            Retrieve(new BELDARIO.Exam.Model.Filter.Filter_UserInfo()
            {
                PersonNumber = PersonNumber,
                Type = userType
            }, out userinfo, new string[] { "Id" });
            if (ID.HasValue)
            {
                if (userinfo.Count == 0)
                    IsExisted = false;
                else if (userinfo.First().Id.Value == ID.Value)
                    IsExisted = false;
                else
                    IsExisted = true;
            }
            else
                IsExisted = userinfo.Count == 0 ? false : true;
            return IsExisted;
        }

        /// <summary>
        /// 用户名是否存在
        /// </summary>
        /// <param name="RealName">人名</param>
        /// <param name="PersonNumber">人员编号</param>
        /// <param name="ID">编辑时的Id</param>
        /// <returns></returns>
        public bool UserNameIsExisted(string userName, int? ID = null)
        {
            // Id_NE excludes the edited record, so on update a user's own name is not a conflict.
            // No Active_Flag filter is added, so logically deleted accounts still hold their
            // names.
            Filter_Users filter = new Filter_Users();
            filter.UserName = userName;
            filter.Id_NE = ID;

            Query query = new Query(false, null);
            query.AddAndCriterion(filter.GetCriterions());
            // The same query is counted against the student DAL and then the teacher DAL. The
            // teacher count runs only when no student matched, and a hit in either returns true.
            if (new BELDARIO.Exam.SQLServerDAL.StudentUserDAL().Count(query) == 0)
            {
                if (new BELDARIO.Exam.SQLServerDAL.TeacherUserDAL<TeacherUser>().Count(query) != 0)
                { return true; }
                else
                    return false;
            }
            else
                return true;
        }

        protected bool AllRoleIsExisted(int[] RoleID, out List<Role> roles)
        {
            // roles stays an empty list and the method returns false unless the number of Role
            // rows found equals the number of ids passed. Only then does roles receive the found
            // rows.
            roles = new List<Role>();
            Filter_Role filter = new Filter_Role();
            filter.Ids = RoleID.ToList();
            var dalroles = roleDAL.FindBy(filter.ConvertToQuery());
            if (dalroles.Count != RoleID.Count())
            {
                return false;
            }
            roles = dalroles.ToList<Role>();
            return true;
        }

        /// <summary>
        /// 判断人员是否可以删除
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        protected bool CanDelete(int uid) //删除用户，需要具体用户类型具体检查这个用户是否在使用中
        {
            // A blocked deletion is reported only by throwing RowHasQuotedException with the user
            // name and real name. The method returns true when no reference is found, when the
            // user does not exist, or when the type is neither teacher nor student.
            UserInfo user = userInfoDAL.FindBy(uid);
            if (user != null &&
                user.Type == Enum_UserType.TeacherUser) //只有老师可能担任阅卷老师、单位管理员、创建考试、出题（这个还没设计）
            {
                // Teacher references are checked in order: group admin binding (ComBaseRole),
                // judger allocation, then exams the user created. The first hit throws.
                Filter_ComBaseRole filterBaseRole = new Filter_ComBaseRole();
                filterBaseRole.User_id = uid;
                if (comBaseRoleDal.Count(filterBaseRole.ConvertToQuery()) > 0)
                {
                    throw new RowHasQuotedException(user.UserName + "(" + user.RealName + ")用户已经被设置为机构的管理员");
                }
                Filter_JudgerAllocate filterJudgerAllocate = new Filter_JudgerAllocate();
                filterJudgerAllocate.UserID = uid;
                if (new JudgerAllocateDAL().Count(filterJudgerAllocate.ConvertToQuery()) > 0)
                {
                    throw new RowHasQuotedException(user.UserName + "(" + user.RealName + ")用户已经被设置为阅卷老师");
                }
                Filter_Exam filterExamTable = new Filter_Exam();
                filterExamTable.CreaterID = uid;
                if (new ExamDAL().CountInTable(filterExamTable.ConvertToQuery()) > 0)
                {
                    throw new RowHasQuotedException(user.UserName + "(" + user.RealName + ")用户可能在创建考试");
                }
            }
            else if (user != null && user.Type == Enum_UserType.StudentUser)
            {
                Filter_AnswerSheet filter = new Filter_AnswerSheet();
                filter.UserID = uid;
                if (new AnswerSheetDAL().Count(filter.ConvertToQuery()) > 0)
                {
                    throw new RowHasQuotedException(user.UserName + "(" + user.RealName + ")学生有考试");
                }
                // Exam-student assignments block deletion only in the Center version. Answer
                // sheets block it in every version.
                if (SystemInfo.Version == SystemInfo.VersionType.Center)
                {
                    Filter_ExamStudent FilterExamStudent = new Filter_ExamStudent();
                    FilterExamStudent.UserID = uid;
                    if (new ExamStudentDAL().Count(FilterExamStudent.ConvertToQuery()) > 0)
                    {
                        throw new RowHasQuotedException(user.UserName + "(" + user.RealName + ")学生有大型考试");
                    }
                }
            }

            return true;
        }

        private bool TheIPIsLimited(string webRootPath, string IP, string locationKeyWords)
        {
            #region .NET4.0
            // Ensures exactly one separator, so "C:\site" and "C:\site\" both lead to
            // "C:\site\App_Data\LocalIPBase.dat".
            if (!webRootPath.EndsWith("\\"))
                webRootPath += "\\";
            AuthenticateIpFromLocalBase checker = new AuthenticateIpFromLocalBase(webRootPath + @"App_Data\LocalIPBase.dat");
            // Looks IP up in the local location data file. Returns true when the keyword occurs in
            // either the country or the area text of the result.
            IPLocation iplocation = checker.SearchIPLocation(IP);
            if (iplocation.country.Contains(locationKeyWords) || iplocation.area.Contains(locationKeyWords))
                return true;
            #endregion

            return false;
        }

        private bool TheIPIsLimited(string webRootPath, string IP, string[] locationKeyWords)
        {
            // Stops at the first matching keyword, and an empty keyword array gives false. Each
            // keyword opens a new checker over the data file through the single-keyword overload.
            bool result = false;
            foreach (var locationKeyWord in locationKeyWords)
            {
                if (TheIPIsLimited(webRootPath, IP, locationKeyWord))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 判断一个IP是否在内网范围
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        private bool TheIpInInsideNetwork(string IP)
        {
            // AllowIPRanges holds loopback plus the three private IPv4 blocks. Normalizing "::1"
            // first lets local IPv6 requests match the loopback entry.
            if (IP == "::1")
                IP = localIP;
            return TheIpIsRange(IP, AllowIPRanges);
        }

        private static bool TheIpIsRange(string ip, params string[] ranges)
        {
            // Any matching entry wins. An empty array, such as an empty custom IP table, yields
            // false.
            bool result = false;
            foreach (var range in ranges)
            {
                if (TheIpIsRange(ip, range))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private static bool TheIpIsRange(string ip, string ranges)
        {
            // A single-address entry matches only by exact text after the "::1" normalization. A
            // start-end entry matches IPv4 addresses numerically, inclusive at both ends. IPv6
            // addresses other than "::1" can therefore match only single-address entries.
            bool result = false;

            int count;
            string start_ip, end_ip;
            TryParseRanges(ranges, out count, out start_ip, out end_ip);

            if (ip == "::1")
                ip = localIP;

            try
            {
                // Validation only. Any parse failure becomes an ApplicationException, so callers
                // such as Login receive an exception rather than false.
                IPAddress.Parse(ip);
            }
            catch (Exception)
            {
                throw new ApplicationException("要检测的IP地址无效");
            }

            // Text comparison: the address must be written identically to the entry.
            if (count == 1 && ip == start_ip)
            {
                result = true;
            }

            if (count == 2 && IPAddress.Parse(ip).AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] by_start_ip = Get4Byte(start_ip);
                byte[] by_end_ip = Get4Byte(end_ip);
                byte[] by_ip = Get4Byte(ip);
                //按整个地址比较，范围可以跨越网段
                Func<byte[], long> toNumber = bytes => bytes.Aggregate(0L, (n, b) => n * 256 + b);
                long value = toNumber(by_ip);
                result = value >= toNumber(by_start_ip) && value <= toNumber(by_end_ip);
            }

            return result;
        }

        private static void TryParseRanges(string ranges, out int count, out string start_ip, out string end_ip)
        {
            // Splitting on '-' gives one part for a single address and two for a range. Any other
            // count, for example "a-b-c", throws. With one part, count is 1 and end_ip stays null.
            string[] rangeArray = ranges.Split('-');
            if (rangeArray.Count() != 2 && rangeArray.Count() != 1)
            {
                throw new ApplicationException("IP范围指定格式不正确，可以指定一个IP，如果是一个范围请用“-”分隔");
            }
            count = rangeArray.Count();
            start_ip = null;
            end_ip = null;
            try
            {
                start_ip = rangeArray[0];
            }
            catch (Exception)
            {
                throw new ApplicationException("IP地址无效");
            }
            if (rangeArray.Count() == 2)
            {
                end_ip = null;
                try
                {
                    end_ip = rangeArray[1];
                }
                catch (Exception)
                {
                    throw new ApplicationException("IP地址无效");
                }
            }
        }

        private static byte[] Get4Byte(string ip)
        {
            // Produces one byte per dot-separated part with Convert.ToByte, which throws for
            // non-numeric text or values above 255. Only four-part IPv4 text yields four bytes.
            string[] ipArray = ip.Split('.');
            List<byte> result = new List<byte>();

            foreach (var item in ipArray)
            {
                result.Add(Convert.ToByte(item));
            }
            return result.ToArray();
        }


        /// <summary>
        /// 客户端IP是否在南宁的IP范围内
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool ClientIpInNannning(string ip)
        {
            // Applies the same single-address and start-end rules as AllowIPRanges to the entries
            // in IP_Ranges_InNanning.
            return TheIpIsRange(ip, IP_Ranges_InNanning);
        }

        private bool ClientIpInCustomIpBase(string ip)
        {
            // Reads every CustomIpBase row on each call and treats each Ip value as a range entry,
            // which may be one address or "start-end". A malformed stored entry throws from
            // TryParseRanges or Get4Byte.
            List<CustomIpBase> customIpBase = new List<CustomIpBase>();
            new CustomIpBaseBLL().RetrieveAll(out customIpBase);
            string[] Ips = customIpBase.Select(x => x.Ip).ToArray();
            return TheIpIsRange(ip, Ips);
        }

        /// <summary>
        /// Web客户端IP是否合法
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        private bool IPIsValid(string IP)
        {
            // The checks stop at the first success, so the custom IP table is queried only for
            // addresses outside loopback and the private blocks.
            if (IP == localIP || TheIpInInsideNetwork(IP)
                || ClientIpInCustomIpBase(IP)
                || ClientIpInNannning(IP))
                return true;
            return false;
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="user"></param>
        /// <param name="usertype"></param>
        /// <returns></returns>
        public Enum_Result Create(UserInfo user, out int id)
        {
            if (!string.IsNullOrEmpty(user.UserName))
            {
                // Removes every space, not only the outer ones, so "li ming" is stored as "liming"
                // and duplicate checks see the compacted name.
                user.UserName = user.UserName.Replace(" ", string.Empty);
            }
            if (!string.IsNullOrEmpty(user.RealName))
            {
                user.RealName = user.RealName.Replace(" ", string.Empty);
            }
            id = 0;
            if (user == null)
                throw new PropertyException("参数为空");

            if (user.Type == null)
                throw new PropertyException("必须指定用户类型");

            // Only null is tested, so a name that was all spaces becomes empty and still satisfies
            // this rule.
            if (user.UserName == null && user.RealName == null)
                throw new PropertyException("用户名或姓名必须至少指定其中一个");

            //从用户Id来判断用户是否已经存在，也许可以检测人员编号是否存在
            if (user.UserName != null && UserNameIsExisted(user.UserName) == true)
                return Enum_Result.UserNameIsExisted;

            // Duplicates are returned as result codes rather than thrown. The user-name check runs
            // first, so a record duplicating both fields reports UserNameIsExisted.
            if (user.Type != null && user.PersonNumber != null
                && RyhIsExisted(user.PersonNumber, user.Type) == true)
                return Enum_Result.RyIDIsExisted;

            // Students without a user name get their person number as UserName. This happens after
            // the checks, so the copied value is not tested by UserNameIsExisted.
            if (user.Type == Enum_UserType.StudentUser && user.UserName == null)
            {
                user.UserName = user.PersonNumber;
            }

            // A missing permission array becomes a zero-filled array of CountOperation*CountScope
            // bytes.
            if (user.Permision == null)
                user.Permision = new byte[BLL_Root.CountOperation * BLL_Root.CountScope];
            // Add returns the new row id, which goes back through id. For teachers, the same id is
            // bound to every role of type ExamSolution.
            id = userInfoDAL.Add(user, false);
            if (user.Type == Enum_UserType.TeacherUser)
            {
                new UserRoleRangeBindInfosBLL().Save(id, new RoleInfosBLL().GetRoleIDsByRoleType(Enum_RoleType.ExamSolution));
            }
            return Enum_Result.Success;
        }

        /// <summary>
        /// Update方法
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Enum_Result Update(UserInfo user, out int id)
        {
            // Id 0 means a new record and is routed to Create. Otherwise user.Id is passed to both
            // checks, so the record's own name and person number do not count as conflicts.
            id = 0;
            if (user.Id == 0)
                return Create(user, out id);
            //从用户Id来判断用户是否已经存在，也许可以检测人员编号是否存在
            if (user.UserName != null && UserNameIsExisted(user.UserName, user.Id) == true)
                return Enum_Result.UserNameIsExisted;

            if (user.Type != null && user.PersonNumber != null
                && RyhIsExisted(user.PersonNumber, user.Type, user.Id.Value) == true)
                return Enum_Result.RyIDIsExisted;

            // DeleteUserLogical reaches this line with only Id and Active_Flag set. Both duplicate
            // checks are skipped in that case because UserName and PersonNumber are null.
            userInfoDAL.Save(user);
            return Enum_Result.Success;
        }
        /// <summary>
        /// Convenience overload that discards the id output.
        /// </summary>
        public Enum_Result Update(UserInfo user)
        {
            int id = 0;
            return Update(user, out id);
        }

        /// <summary>
        /// 修改管理员密码
        /// </summary>
        /// <param name="password"></param>
        public void ChangeOrgAdminPassword(string passA, string passB)
        {
            // CurrentUserId is used as a ComGroup id here, both for the lookup and for the save.
            if (this.CurrentUserId < 1)
                throw new PropertyException("构造方法中必须明确当前用户ID");
            ComGroupBLL comGroupBLL = new ComGroupBLL();

            var comGroup = comGroupBLL.Retrieve(this.CurrentUserId);
            if (comGroup == null)
                throw new PropertyException("内部错误");
            // The old password is compared exactly as stored, without the MD5 alternatives that
            // Login accepts.
            if (comGroup.Password != passA)
                throw new PropertyException("原密码不匹配");
            BELDARIO.Exam.SQLServerDAL.ComGroupDAL comGroupDAL = new BELDARIO.Exam.SQLServerDAL.ComGroupDAL();
            // Only Id and Password are set on the saved group object.
            comGroupDAL.Save(new ComGroup()
            {
                Id = this.CurrentUserId,
                Password = passB
            });
        }
        /// <summary>
        /// Saves password for group orgId directly, with no old-password comparison. The
        /// CurrentUserId check only requires that a positive id was given.
        /// </summary>
        public void ResetPassword(int orgId, string password)
        {
            if (this.CurrentUserId < 1)
                throw new PropertyException("构造方法中必须明确当前用户ID");
            BELDARIO.Exam.SQLServerDAL.ComGroupDAL comGroupDAL = new BELDARIO.Exam.SQLServerDAL.ComGroupDAL();
            comGroupDAL.Save(new ComGroup()
            {
                Id = orgId,
                Password = password
            });
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="password">新密码</param>
        public void ChangePassword(string passA, string passB)
        {

            // Same pattern as ChangeOrgAdminPassword, but against the user record. The stored
            // password must equal passA exactly, and the saved object carries only Id and the new
            // password.
            if (this.CurrentUserId < 1)
                throw new PropertyException("构造方法中必须明确当前用户ID");
            UserInfo userinfo;
            this.Retrieve(this.CurrentUserId, out userinfo);
            if (userinfo == null)
                throw new PropertyException("内部错误");
            if (userinfo.Password != passA)
                throw new PropertyException("原密码不匹配");
            userInfoDAL.Save(new UserInfo()
            {
                Id = userinfo.Id,
                Password = passB
            });
        }

        /// <summary>
        /// 检查密码
        /// </summary>
        /// <param name="password">密码</param>
        public bool CheckPassword(string password)
        {

            // Compares the raw stored value with password, so an MD5-stored password matches only
            // its hash here, not the plain text that Login also accepts.
            if (this.CurrentUserId < 1)
                throw new PropertyException("构造方法中必须明确当前用户ID");
            UserInfo userinfo;
            this.Retrieve(this.CurrentUserId, out userinfo);
            if (userinfo == null)
                throw new PropertyException("内部错误");
            return userinfo.Password == password;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="UserIDs"></param>
        /// <returns></returns>
        public Enum_Result Delete(int[] UserIDs)
        {
            // All removals share one TransactionScope. Because CanDelete throws on the first
            // referenced user, the exception leaves the scope before Complete, and removals
            // already made in this call roll back.
            using (TransactionScope ts = new TransactionScope())
            {
                bool canDelete = true;
                foreach (int id in UserIDs)
                {
                    if (CanDelete(id))//如果检查结果是可以删除，就删除
                        userInfoDAL.Remove(id);
                    else
                    {//如果不能删除，就退出
                        canDelete = false;
                        break;
                    }
                }
                // Complete is reached only after every id passed CanDelete and was removed.
                if (canDelete)
                { ts.Complete(); return Enum_Result.Success; }
                else
                    return Enum_Result.UserInfoHasQuoted;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="UserIDs"></param>
        /// <returns></returns>
        public Enum_Result Delete(int UserID)
        {
            // Runs without a transaction. A referenced user surfaces as the exception thrown by
            // CanDelete.
            if (CanDelete(UserID))
            {
                userInfoDAL.Remove(UserID);
            }
            else
            {
                return Enum_Result.UserInfoHasQuoted;
            }
            return Enum_Result.Success;
        }

        public Enum_Result DeleteUserLogical(int UserID, bool NeedCheck = false)
        {
            // A referenced user stops the logical delete through CanDelete's exception. Its return
            // value is not used.
            if (NeedCheck)
                this.CanDelete(UserID);
            // Marks the row with Active_Flag Delete through Update. Retrieve and Login exclude
            // such rows through Active_Flag_NE.
            Update(new UserInfo() { Id = UserID, Active_Flag = Enum_ActiveFlag.Delete });
            return Enum_Result.Success;
        }
        public Enum_Result DeleteUserLogical(int[] UserIDs, bool NeedCheck = false)
        {
            Enum_Result result = Enum_Result.Success;
            // Any failure is rethrown out of the loop, so the scope is disposed without Complete
            // and earlier logical deletes in the batch roll back. A normal return therefore
            // carries Success.
            using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
            {
                bool hasError = false;
                foreach (int id in UserIDs)
                {
                    try
                    {
                        this.DeleteUserLogical(id, NeedCheck);
                    }
                    catch (Exception e)
                    {
                        hasError = true;
                        result = Enum_Result.InnerExceptionError;
                        throw e;
                    }
                }
                if (!hasError)
                    ts.Complete();
            }
            return result;
        }

        /// <summary>
        /// 将组织机构ID GroupID  转换为组织机构ID数组
        /// </summary>
        /// <param name="filter_teacherUsers"></param>
        protected void SwitchParams(ref Filter_UserInfo filter_TeacherUsers)
        {
            // Replaces the single Group_ID with the ids returned by ComGroupBLL.GetDescendant and
            // clears Group_ID, so the query matches users in those groups instead.
            if (filter_TeacherUsers.Group_ID != null)
            {
                ComGroupBLL comGroupBLL = new ComGroupBLL();
                List<ComGroup> comGroups;
                comGroupBLL.GetDescendant(filter_TeacherUsers.Group_ID.Value, out comGroups);

                filter_TeacherUsers.Group_IDs = comGroups.Select(x => x.Id.Value).ToList();
                filter_TeacherUsers.Group_ID = null;
            }
        }
        /// <summary>
        /// Same expansion as the Filter_UserInfo overload, applied to a Filter_TeacherUsers.
        /// </summary>
        protected void SwitchParams(ref Filter_TeacherUsers filter_TeacherUsers)
        {
            if (filter_TeacherUsers.Group_ID != null)
            {
                ComGroupBLL comGroupBLL = new ComGroupBLL();
                List<ComGroup> comGroups;
                comGroupBLL.GetDescendant(filter_TeacherUsers.Group_ID.Value, out comGroups);

                filter_TeacherUsers.Group_IDs = comGroups.Select(x => x.Id.Value).ToList();
                filter_TeacherUsers.Group_ID = null;
            }
        }

        /// <summary>
        /// 从资源管理员表、老师表、监考人员、工作人员四张表中，查询到一个人
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userTableType"></param>
        /// <param name="teacherUsers"></param>
        /// <returns></returns>
        public virtual Enum_Result Retrieve(int id, out UserInfo userInfo, string propertyName = null)
        {
            // The result code reflects only whether a row came back. There is no Active_Flag
            // filter, so logically deleted users are still found by id.
            userInfo = null;
            if (propertyName == null)
                userInfo = userInfoDAL.FindBy(id);
            else
                userInfo = userInfoDAL.FindBy(id, propertyName);
            if (userInfo != null)
                return Enum_Result.Success;
            else
                return Enum_Result.NoFindRow;
        }

        /// <summary>
        /// 检索单位管理员
        /// </summary>
        /// <param name="filterAllUsers"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="currentPageNo"></param>
        /// <param name="alluserCount"></param>
        /// <param name="alluser"></param>
        /// <param name="teacherUsers"></param>
        /// <param name="studentUsers"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_UserInfo filter_and, int RowsPerPage, int CurrentPageNo,
            out DataList<UserInfo> ALlUsers, Filter_UserInfo filter_or = null, bool NeedRoleInfo = false)
        {
            ALlUsers = new DataList<UserInfo>();
            // Forces deleted users out by setting Active_Flag_NE on the caller's filter object,
            // which stays modified after the call. This overload does not expand Group_ID.
            filter_and.Active_Flag_NE = Enum_ActiveFlag.Delete;
            Query query = new Query(false, null);
            query.AddAndCriterion(filter_and.GetCriterions());
            if (filter_or != null)
            {
                // filter_or's criteria are added as OR criteria to the same query. How they
                // combine with the AND group is decided by Query.
                query.AddOrCriterion(filter_or.GetCriterions());
            }

            int count = 0;
            // The start row is 1-based. For example, page 3 with 20 rows per page asks for rows 41
            // to 60, and count receives the total number of matching rows, not the page size.
            List<UserInfo> TeacherUsers = userInfoDAL.FindBy(query, (CurrentPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref count).ToList();
            // Each user on the page costs two lookups: its role ids, then the role names, fetched
            // as one page of int.MaxValue rows. The shared filter gets new RoleIDs on every
            // iteration.
            if (NeedRoleInfo)
            {
                RoleInfosBLL roleInfosBLL = new RoleInfosBLL();
                Filter_RoleInfos roleInfosFilter = new Filter_RoleInfos();
                foreach (var item in TeacherUsers)
                {
                    var roleIDs = UserRoleRangeBindInfosBLL.GetRoleIDs(item.Id.Value);
                    item.RoleIDs = roleIDs.GetString();
                    roleInfosFilter.RoleIDs = roleIDs;
                    var roleInfos = roleInfosBLL.Retrieve(roleInfosFilter, int.MaxValue, 1);
                    item.RoleNames = roleInfos.data.rows.Select(x => x.RoleName).ToList().GetString();
                }
            }
            ALlUsers.count = count;
            ALlUsers.data.rows = TeacherUsers;
            return Enum_Result.Success;
        }

        protected string GetRoleName(string roleids)
        {
            // roles is filled from all Role rows on first use and kept for this instance's
            // lifetime, so roles added later are not seen. If there are no roles at all, the table
            // is queried again on every call.
            StringBuilder sb = new StringBuilder();
            if (roles.Count == 0)
            {
                var t = roleDAL.FindAll();
                if (t.Count > 0)
                {
                    t.ToList().ForEach(x => { roles.Add(x.Id.Value, x.RoleName); });
                }
            }
            var intlist = roleids.GetIntList();
            if (intlist.Count > 0)
            {
                // Ids without a cached name are skipped. For "1,3,9" with names Admin and Judge
                // for 1 and 3 only, the builder holds "Admin,Judge," before RemoveLastComma.
                intlist.ForEach(x => { sb.Append(roles.ContainsKey(x) ? roles[x] + "," : ""); });
                return sb.ToString().RemoveLastComma();
            }
            return "";

        }

        /// <summary>
        /// 检索用户
        /// </summary>
        /// <param name="filterAllUsers"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="currentPageNo"></param>
        /// <param name="alluserCount"></param>
        /// <param name="alluser"></param>
        /// <param name="teacherUsers"></param>
        /// <param name="studentUsers"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_UserInfo filterAllUsers, out List<UserInfo> ALlUsers
            , IEnumerable<string> prop = null)
        {
            // Expands Group_ID into descendant ids and forces Active_Flag_NE, both on the caller's
            // filter. prop limits the loaded properties, as RyhIsExisted does with Id.
            this.SwitchParams(ref filterAllUsers);
            filterAllUsers.Active_Flag_NE = Enum_ActiveFlag.Delete;
            ALlUsers = new List<UserInfo>();
            var a = userInfoDAL.FindBy(filterAllUsers.ConvertToQuery(), prop).ToList();
            ALlUsers = a;
            return Enum_Result.Success;
        }

        /// <summary>
        /// Returns only the non-deleted users among UserIDs, loading the properties named in prop.
        /// </summary>
        public List<UserInfo> Retrieve(List<int> UserIDs, IEnumerable<string> prop = null)
        {
            Filter_UserInfo filter = new Filter_UserInfo();
            filter.Ids = UserIDs;
            List<UserInfo> userInfos = null;
            this.Retrieve(filter, out userInfos, prop);
            return userInfos;
        }

        /// <summary>
        /// 登陆、验证用户名和密码是否匹配
        /// </summary>
        /// <param name="studentOrRandom"></param>
        /// <param name="loginLocation"></param>
        /// <param name="UserName"></param>
        /// <param name="PassWord"></param>
        /// <param name="rUser"></param>
        /// <param name="rStudentOrRandom"></param>
        /// <returns></returns>
        public Enum_Result Login(string UserName, string PassWord
            , out UserInfo rUser, string IP, out string outBrowserID, out string outIP
            , string webRootPath = "", string BrowserID = ""
            , bool switchToSchoolMode = false
            , bool localLogin = true)
        {
            // result starts as DataBaseError and becomes Success only on the two success branches.
            // The early returns leave it unchanged, and the finally block reads it to decide
            // whether to undo the database switch.
            Enum_Result result = Enum_Result.DataBaseError;
            rUser = null;
            try
            {
                //需要预先判断用电地点
                if (switchToSchoolMode)
                {
                    // The database is switched before any lookup, so all later queries in this
                    // login run against the switched database.
                    SystemBiz.SetUsingDB(true, false);
                }
                outBrowserID = "";
                outIP = "";
                if (IP == "::1")
                    IP = localIP;
                currentClientIP = IP;
                tmpUsername = UserName;

                // IP filtering applies only when NeedLimitedIP is set. IPIsValid throws rather
                // than returning false for a malformed address or range entry.
                if (NeedLimitedIP)
                    if (IPIsValid(IP) == false)
                    {
                        return Enum_Result.IpIllegal;
                    }

                if (NeedCheckProductAuthorization)
                {
                    // A false result from beldarioEt99.Authentication ends the login with
                    // ProductNotAuthorized.
                    if (new beldarioEt99().Authentication() == false)
                    {
                        return Enum_Result.ProductNotAuthorized;
                    }
                }

                ComGroupBLL comGroupBLL = new ComGroupBLL();
                Filter_ComGroup filterComGroup = new Filter_ComGroup();
                // The login name is first tried as an organization-group Code. A matching group
                // takes precedence over any user with the same UserName.
                filterComGroup.Code = UserName;

                ComGroup comGroup = comGroupBLL.Retrieve(filterComGroup).FirstOrDefault();

                if (comGroup != null)//机构管理员、单位管理员
                {
                    // Group passwords are compared as plain strings only, with no MD5
                    // alternatives.
                    if (comGroup.Password != PassWord)
                    {
                        return Enum_Result.PasswordError;
                    }
                    else
                    {
                        // The returned user has no Id. Org groups map to ExamAdministration and
                        // any other flag to SchoolLeader. No session is recorded and no login log
                        // is written on this branch.
                        rUser = new UserInfo()
                        {
                            RealName = comGroup.Group_Flag == Enum_GroupFlags.Org ? "人行管理员" : "单位管理员",
                            Type = comGroup.Group_Flag == Enum_GroupFlags.Org ? Enum_UserType.ExamAdministration : Enum_UserType.SchoolLeader,
                            Group_ID = comGroup.Id
                        };
                        result = Enum_Result.Success;
                    }
                }
                else
                {
                    Filter_Users filterUser = new Filter_Users();
                    filterUser.UserName = UserName;
                    // Deleted accounts are excluded, but forbidden ones are still found so that
                    // they can be reported as UserHadForbitude.
                    filterUser.Active_Flag_NE = Enum_ActiveFlag.Delete;

                    Query query = new Query(false, null);
                    query.AddAndCriterion(filterUser.GetCriterions());
                    IList<UserInfo> Users = userInfoDAL.FindBy(query);
                    if (Users.Count == 0)
                    {
                        WriteLog(Enum_AllOperaion.Login, "登录失败，用户名“" + UserName + "”不存在", true, false);
                        return Enum_Result.UserNoFind;
                    }
                    else if (Users.Count == 1)
                    {
                        rUser = Users.Single();
                        // Three forms pass. The first is an exact match. The second applies when
                        // the stored value is not 32 characters long and its MD5 equals the input.
                        // The third applies when the MD5 of the input equals the stored value.
                        // With hash H stored for "abc", entering "abc" passes the third test and
                        // entering H passes the first.
                        if (rUser.Password == PassWord //没经过MD5算法的匹配 
                                               || (rUser.Password.Length != 32 && PassWord == MD5.Encrypt(rUser.Password)) //传入的是原始密码，那么加密之后，和数据库中No匹配
                                               || MD5.Encrypt(PassWord) == rUser.Password)//数据库中存储的是原始密码，那么传入参数加密后和数据库Yes匹配
                        {
                            // A forbidden account still sets CurrentUserId, so the failure log is
                            // attributed to that account.
                            if (rUser.Active_Flag != Enum_ActiveFlag.Forbidden) //不是停用的用户才可以登陆
                            {
                                // A new session is recorded only when neither the user nor this
                                // machine IP already has one. If the machine is occupied, or the
                                // user is logged in from another IP, login is refused only when
                                // NeedCheckRelogin is set; otherwise it continues without
                                // recording a session. A user already logged in from the same IP
                                // continues. Every session is recorded as UserType.Teacher.
                                if (ReLoginManager.UserHasLogon(rUser.Id.Value, out outBrowserID, out outIP) == false)
                                {
                                    if (ReLoginManager.MachineHasLogonUser(IP, out outBrowserID, out outIP) == false)
                                    {
                                        ReLoginManager.Logon(rUser.Id.Value, OtherComponents.UserType.Teacher, IP, BrowserID);
                                    } //用户没有人登陆，当前计算机上也没有人登陆，允许登陆
                                    else //当前计算机上有人登陆
                                    {
                                        if (NeedCheckRelogin)
                                            return Enum_Result.MachineHasLoginUser;
                                    }
                                }
                                else if (IP != outIP) //重复登陆
                                {
                                    WriteLog(Enum_AllOperaion.Login, "“" + UserName + "”账户尝试重复登录", true, true);
                                    if (NeedCheckRelogin)
                                        return Enum_Result.UserHasLoginAtOtherMachine;
                                }

                                // Only the first BigExamAdmin row is used, and its AdminType
                                // number is stored as text in RandomType.
                                if (rUser.Type == Enum_UserType.AnswerTeacher) //监考考点
                                {
                                    BigExamAdminBLL bll = new BigExamAdminBLL();
                                    var l = bll.RetrieveByAdminId(rUser.Id.Value);
                                    if (l.Count > 0)
                                    {
                                        var model = l[0];
                                        rUser.RandomType = ((int)model.AdminType).ToString();

                                        // In the Center version, a local login is allowed only for
                                        // CenterAdmin. A non-local login is refused for
                                        // CenterAdmin, and for ExamRoom unless this is the School
                                        // version in CenterTestMode. Refusals throw instead of
                                        // returning a code, so callers must catch
                                        // LoginLocationWrongException and ApplicationException.
                                        if (SystemInfo.Version == SystemInfo.VersionType.Center
                                            && localLogin
                                            == true)
                                        {
                                            if (model.AdminType.Value != Enum_AdminType.CenterAdmin)//考点管理员可以登录中心网站
                                            {
                                                throw new LoginLocationWrongException("", model.AdminType.ToDescription() + "请在学校登录!");
                                            }
                                        }
                                        if (!localLogin)
                                        {
                                            if (model.AdminType.Value == Enum_AdminType.CenterAdmin)
                                            {
                                                string url = "";
                                                throw new LoginLocationWrongException(url, model.AdminType.Value.ToDescription() + "请进入中心网站登录");
                                            }
                                        }
                                        if (!localLogin)
                                        {
                                            if (model.AdminType.Value == Enum_AdminType.ExamRoom)
                                            {
                                                if (SystemInfo.Version != SystemInfo.VersionType.School
                                                      || SystemInfo.SchoolMode != SystemInfo.SchoolExamMode.CenterTestMode)
                                                {
                                                    throw new ApplicationException(model.AdminType.Value.ToDescription() + "请进入在考场导入考试数据后登录");
                                                }
                                            }
                                        }
                                    }
                                }

                                // LoginNum goes from null to 1 or increases by one. The previous
                                // CurrentLoginDate becomes LastLoginDate, and now becomes
                                // CurrentLoginDate. Only these fields and Id are set, through the
                                // teacher DAL, for every matched user type.
                                teacherUserDAL.Save(new TeacherUser()
                                {
                                    Id = rUser.Id
                                    ,
                                    LoginNum = rUser.LoginNum == null ? 1 : rUser.LoginNum + 1
                                    ,
                                    LastLoginDate = rUser.CurrentLoginDate
                                    ,
                                    CurrentLoginDate = DateTime.Now
                                });
                                UserIp(rUser.Id.Value, IP); //登录时更新IP地址

                                // Later password calls on this instance now act on the logged-in
                                // user.
                                CurrentUserId = rUser.Id.Value;
                                WriteLog(Enum_AllOperaion.Login, "登录成功", true, true);
                                result = Enum_Result.Success;
                            }
                            else
                            {
                                CurrentUserId = rUser.Id.Value;
                                WriteLog(Enum_AllOperaion.Login, "登录失败，用户已经被禁用", true, true);
                                result = Enum_Result.UserHadForbitude;
                            }
                        }
                        else
                        {
                            WriteLog(Enum_AllOperaion.Login, "登录失败，密码无效", true, false);
                            result = Enum_Result.PasswordError;
                        }
                    }
                    else
                    {
                        // More than one non-deleted user with the name is reported without
                        // checking the password.
                        return Enum_Result.UserNumGreaterThanOne;
                    }
                }
                return result;
            }
            finally
            {
                // When switching to school mode, any non-success outcome, including early returns
                // and exceptions from the try block, restores the database setting. On success,
                // the mode changes only if the user holds SelfStudyModeAccess; otherwise the
                // exception thrown here replaces the Success return. A group-admin login yields an
                // rUser with no Id, so has is false and that exception follows.
                if (switchToSchoolMode)
                {
                    if (result != Enum_Result.Success)
                    {
                        SystemBiz.SetUsingDB(false, false);
                    }
                    else
                    {
                        bool has = rUser.Id.HasValue && new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(rUser.Id.Value, Enum_Operations.SelfStudyModeAccess, false);
                        if (has)
                        {
                            SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.SchoolMode, null, null);
                        }
                        else
                        {
                            throw new ApplicationException("没有切换模式的权限");
                        }
                    }
                }
            }
        }

        public Enum_Result RetrieveAllOnlineStatus(out List<OnlineUser> result)
        {
            // result is whatever ReLoginManager.OnlineUsers returns. Entries matching a
            // non-deleted user get UserName and RealName filled in, and other entries are left
            // unchanged.
            result = ReLoginManager.OnlineUsers;
            if (result.Count > 0)
            {
                List<int> UserIDs = result.Select(x => x.UserID).ToList();
                Filter_UserInfo filter = new Filter_UserInfo();
                filter.Ids = UserIDs;
                List<UserInfo> users = new List<UserInfo>();
                // Users are loaded in one query and matched to entries in memory by UserID.
                this.Retrieve(filter, out users);
                result.ForEach((x) =>
                {
                    var user = users.SingleOrDefault(u => u.Id == x.UserID);
                    if (user == null)
                        return;
                    x.UserName = user.UserName;
                    x.RealName = user.RealName;
                });
            }
            return Enum_Result.Success;
        }

        public Enum_Result DeleteStatuByUserID(int UserID)
        {
            string outBrowserID = "";
            string outIP = "";
            // Logs out only when a session is recorded for UserID. The browser id and IP that are
            // read back are discarded.
            if (ReLoginManager.UserHasLogon(UserID, out outBrowserID, out outIP))
            {
                ReLoginManager.Logout(UserID);
                return Enum_Result.Success;
            }
            return Enum_Result.NoFindRow;
        }

        #region 经办范围

        /// <summary>
        /// 获取用户经止的辖区/区域
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result GetControldAreas(int UserId, out List<BaseCode> result)
        {
            // Every link in the chain must hold: the user exists, the user manages groups, some of
            // those groups have a GovernAreaCode, and those codes exist as BaseCode rows. Any
            // missing link returns NoFindRow with result empty.
            result = new List<BaseCode>();
            if (userInfoDAL.FindBy(UserId) == null)//用户不存在
                return Enum_Result.NoFindRow;
            List<ComGroup> comGroups;
            if (this.GetControldAreas(UserId, out comGroups) == Enum_Result.NoFindRow)
                return Enum_Result.NoFindRow;
            IEnumerable<string> govPlaceCodes = comGroups.Where(g => g.GovernAreaCode != null)
                .Select(g => g.GovernAreaCode);

            if (govPlaceCodes.Count() == 0)
                return Enum_Result.NoFindRow;

            Filter_BaseCode filterBaseCode = new Filter_BaseCode();
            filterBaseCode.Codes = govPlaceCodes.ToList();
            var temp = baseCodeDAL.FindBy(filterBaseCode.ConvertToQuery());
            if (temp.Count == 0)
                return Enum_Result.NoFindRow;

            result = temp.ToList();

            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取用户经办的机构
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result GetControldAreas(int UserId, out List<BELDARIO.Exam.Model.Entity.ComGroup> result,
            BELDARIO.Exam.Enum.Enum_GroupFlags? groupFlag = null)
        {
            result = new List<ComGroup>();
            if (userInfoDAL.FindBy(UserId) == null)//用户不存在
                return Enum_Result.NoFindRow;

            // Managed groups come from ComBaseRole rows for the user. groupFlag, when given,
            // narrows the groups by Group_Flag.
            Filter_ComBaseRole filterBaseRole = new Filter_ComBaseRole();
            filterBaseRole.User_id = UserId;
            var temp1 = comBaseRoleDal.FindBy(filterBaseRole.ConvertToQuery());
            if (temp1.Count() == 0)//独立考务中心不存在
                return Enum_Result.NoFindRow;

            List<int> Group_ids = temp1.ToList().ConvertAll<int>(x => x.Group_id.Value);
            Filter_ComGroup filterCom = new Filter_ComGroup();
            filterCom.Ids = Group_ids;
            filterCom.Group_Flag = groupFlag;
            var temp2 = comGroupDAL.FindBy(filterCom.ConvertToQuery());
            if (temp2.Count == 0)//机构不存在
                return Enum_Result.NoFindRow;

            result = temp2.ToList();

            return Enum_Result.Success;
        }

        private Enum_Result SetControldAreas(int UserId, int[] GroupIds)
        {
            // Checks run before any write: an empty array returns InvalidPostParams, a missing
            // user returns NoFindRow, and any unknown group id throws.
            if (GroupIds.Length == 0)
                return Enum_Result.InvalidPostParams;

            if (userInfoDAL.FindBy(UserId) == null)//用户不存在
                return Enum_Result.NoFindRow;

            foreach (var item in GroupIds)
            {
                if (comGroupDAL.FindBy(item) == null)//某个指定的机构不存在
                    throw new PropertyException("指定的机构（id=" + item + "）不存在");
            }

            // Each given group adds itself and its direct children, those with Parent_ID equal to
            // it, but not deeper levels. Union removes repeats. Example: GroupIds {5, 7}, where 5
            // has children 7 and 8 and 7 has none, gives 5, 7, 8 once each.
            List<int> AllGroupIds = new List<int>();
            foreach (var item in GroupIds)
            {
                AllGroupIds.Add(item);
                Filter_ComGroup filter = new Filter_ComGroup();
                filter.Parent_ID = item;
                var result = comGroupDAL.FindBy(filter.ConvertToQuery()).Select(c => c.Id.Value);
                AllGroupIds = AllGroupIds.Union(result).ToList();
            }

            // Adds one ComBaseRole row per collected group id. Existing bindings for the user are
            // left in place.
            foreach (var item in AllGroupIds)
            {
                ComBaseRole newComBaseRole = new ComBaseRole();
                newComBaseRole.User_id = UserId;
                newComBaseRole.Group_id = item;
                comBaseRoleDal.Add(newComBaseRole, true);
            }
            return Enum_Result.Success;
        }

        #endregion 经办范围
    }
}
