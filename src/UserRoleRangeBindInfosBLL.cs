/*
 * Stores which roles a user holds and turns those roles into a permission code. The code is a
 * string with one '1' or '0' per operation, where position i stands for operation ID i + 1. Save
 * replaces a user's bindings inside one transaction, always with the global range, and GetRoleIDs
 * reads them back. GetPermisionCode maps roles to operation IDs, takes every ID on each
 * operation's '>'-separated path, and builds the string, or gives all '1's for certain system
 * versions and user types. CheckSpecialPermisionOfUser reads single positions of that string, and
 * an optional trailing character records whether the user may judge papers.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using NPOI.HSSF.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 用户角色范围绑定信息（如果系统是市考试院版，那么可以手动设定范围【范围如何设定还需考虑】（如果是考点或学校版，那么只可以设定特定范围））
    /// </summary>
    public class UserRoleRangeBindInfosBLL : BLL_Root
    {
        #region 操作树分隔符
        /// <summary>
        /// Splits an operation code such as "1&gt;3&gt;7" into the IDs along its path;
        /// DefaultRangePath also joins it after the root ID.
        /// </summary>
        private const char OperationTreeSeparator = '>';
        #endregion

        #region 操作树根Id
        /// <summary>
        /// As an ID the root is 0, which no position of the permission code stands for, because
        /// positions start at ID 1.
        /// </summary>
        private const char OperationTreeRootID = '0';
        #endregion

        #region 无权限码,构造权限码时使用
        /// <summary>
        /// These two characters are the only ones written into a permission code, and
        /// CheckSpecialPermisionOfUser compares against HasPermisionChar.
        /// </summary>
        private const string NoPermisionChar = "0";
        #endregion

        #region 有权限码,构造权限码时使用
        private const string HasPermisionChar = "1";
        #endregion
        #region 联合DAL对象

        /// <summary>
        /// A single DAL instance is held in a static field and shared by every BLL instance and by
        /// the static GetRoleIDs.
        /// </summary>
        private static UserRoleRangeBindInfosDAL userRoleRangeBindInfosDAL = new UserRoleRangeBindInfosDAL(); 
        #endregion
        #region 构造方法
        /// <summary>
        /// 实例化
        /// </summary>
        public UserRoleRangeBindInfosBLL() : base() { }
        /// <summary>
        /// 用于避免和无参构造函数的重复
        /// </summary>
        /// <param name="x"></param>
        public UserRoleRangeBindInfosBLL(int x) : base(x) { }
        #endregion
        #region 属性

        /// <summary>
        /// 操作总数量
        /// </summary>
        private static int AllOperationCount
        {
            // Every full permission code is this long, so adding operations lengthens the codes
            // and moves the position of the optional judging character.
            get { return OperationsBLL.AllOperations.Count; }
        }
        #endregion
        #region 方法
        #region 保存用户与角色和“范围”绑定信息
        /// <summary>
        /// 保存用户与角色和“范围”绑定信息
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="RoleIDs"></param>
        /// <param name="RangeID"></param>
        public void Save(int UserID, List<int> RoleIDs, int RangeID = 0)
        {
            // All checks run before any write. Invalid roles, a missing user or a non-zero RangeID
            // each throw ApplicationException and leave the existing bindings as they are.
            if (new RoleInfosBLL().RoleIDsIsValid(RoleIDs) == false)
            {
                throw new ApplicationException("指定的一个或多个角色ID无效");
            }
            UserInfo user = null;
            new UserBLL().Retrieve(UserID, out user, "ID");
            if (user == null)
            {
                throw new ApplicationException("指定的用户ID无效");
            }
            if (RangeID != 0)
            {
                throw new ApplicationException("当前不能指定其他的范围。此参数为预留参数。");
            }
            if (RangeID == 0)
            {
                // One entity object is reused for every role, with only RoleID changing between
                // Add calls. All bindings share RangeID 0, the path "0>" and the ALL range type.
                UserRoleRangeBindInfos of = new UserRoleRangeBindInfos();
                of.UserID = UserID;
                of.RangeID = RangeID;
                of.RangePath = DefaultRangePath;
                of.RangeType = Enum_RangeType.ALL;//当前只设定为全局，为所有预留
                // Remove and every Add share one TransactionScope, so the old bindings are deleted
                // and the new ones inserted together. If an Add throws, Complete is never called
                // and disposing the scope rolls the delete back.
                using (TransactionScope scope = new TransactionScope())
                {
                    userRoleRangeBindInfosDAL.Remove(new Filter_UserRoleRangeBindInfos()
                    {
                        UserID = UserID
                    }.ConvertToQuery());
                    foreach (int roleId in RoleIDs)
                    {
                        of.RoleID = roleId;
                        userRoleRangeBindInfosDAL.Add(of, true);
                    }
                    scope.Complete();
                }
            }
        }
        #endregion
        #region 通过用户ID获取该ID所绑定的角色范围
        public static List<int> GetRoleIDs(int UserID)
        {
            List<int> RoleIDs = new List<int>();
            // Reads the user's role IDs across all ranges and returns an empty list when there are
            // none. A row with a null RoleID makes Value throw InvalidOperationException.
            IList<UserRoleRangeBindInfos> list = userRoleRangeBindInfosDAL.FindBy(new Filter_UserRoleRangeBindInfos()
            {
                UserID = UserID
            }.ConvertToQuery());
            if (list.Count > 0)
            {
                RoleIDs = list.Select(x => x.RoleID.Value).ToList();
            }
            return RoleIDs; 
        }
        #endregion
        #region 通过用户ID获取该用户的权限码(限后台)
        /// <summary>
        /// 通过用户ID获取当前登录用户的权限码
        /// </summary>
        /// <param name="NeedJudgePermison">是否需要拼接判卷员是否拥有评卷权限</param>
        /// <returns></returns>
        public string GetPermisionCode(bool NeedJudgePermison=false)
        {
            // Uses CurrentUserId from BLL_Root and the global range 0.
            return GetPermisionCode(CurrentUserId, 0, NeedJudgePermison);
        }
        #endregion
        #region 判断用户是否拥有特定权限
        /// <summary>
        /// 判断用户是否拥有特定权限
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="operations"></param>
        /// <param name="throwUnauthorizedException"></param>
        /// <returns></returns>
        public bool CheckSpecialPermisionOfUser(int UserID, Enum_Operations operations,bool throwUnauthorizedException=false)
        {
            bool flag = false;
            string permisionCodes = GetPermisionCode(UserID);
            if (permisionCodes.Length > 0)
            {
                int permisionCodeIndex = (int)operations;
                // An operation's enum value is its 1-based position in the code, hence the - 1.
                // For the code "0110" and an operation valued 2, Substring(1, 1) is "1" and the
                // result is true. An empty code means no permission, and a value past the end of
                // the code makes Substring throw.
                if (permisionCodes.Substring(permisionCodeIndex-1, 1) == HasPermisionChar)//权限码为1则代表有此项权限
                {
                    flag = true;
                }
            }
            // When throwUnauthorizedException is set, a denied check throws UnauthorizedException
            // naming the operation's description instead of returning false.
            if (throwUnauthorizedException && flag == false)
            {
                throw new Model.UnauthorizedException("用户没有" + operations.ToDescription() + "的权限");
            }
            return flag;
        }
        /// <summary>
        /// 判断是都拥有多项权限中的某一项
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="operations"></param>
        /// <param name="OneOfThemThenTrue"></param>
        /// <returns></returns>
        public bool CheckSpecialPermisionOfUser(int UserID, IEnumerable<Enum_Operations> operations, bool OneOfThemThenTrue = true)
        {
            // Chooses "any" (stop at the first granted operation) or "all" (stop at the first
            // denied one). An empty sequence gives false for "any" and true for "all", and each
            // single check rebuilds the user's permission code.
            if (OneOfThemThenTrue == true)
            {
                bool flag = false;
                foreach (Enum_Operations operation in operations)
                {
                    if (CheckSpecialPermisionOfUser(UserID, operation) == true)
                    {
                        flag = true;
                        break;
                    }
                }
                return flag;
            }
            else
            {
                bool flag = true;
                foreach (Enum_Operations operation in operations)
                {
                    if (CheckSpecialPermisionOfUser(UserID, operation) == false)
                    {
                        flag = false;
                        break;
                    }
                }
                return flag;
            }
        }
        #region 判断当前登录用户是否拥有特定权限
        public bool CheckSpecialPermisionOfUser(Enum_Operations operations)
        {
            return CheckSpecialPermisionOfUser(CurrentUserId, operations);
        } 
        #endregion
        #endregion
        /// <summary>
        /// 通过用户ID获取该用户的权限码（ID和范围ID为预留,权限码为[是否有操作编码对应的操作权限]）
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="RangeID"></param>
        /// <param name="NeedJudgePermison">是否需要拼接判卷员是否拥有评卷权限</param>
        /// <returns>人员的权限码 000111011011...</returns>
        public string GetPermisionCode(int UserID,int RangeID=0,bool NeedJudgePermison = false)
        {
            string permisionCodes = string.Empty;
            UserInfo user = null;
            new UserBLL().Retrieve(UserID, out user);
            #region 如果是平台版或者是考点版且为考点考务，拥有全部权限
            // In these cases every operation is granted: a School install not running in
            // SchoolMode grants it to everyone, and a Center install grants it to ExamSite users.
            // The Center test reads user.Type, so the user must exist there.
            if ((SystemInfo.Version == SystemInfo.VersionType.School && SystemInfo.SchoolMode != SystemInfo.SchoolExamMode.SchoolMode) || (SystemInfo.Version == SystemInfo.VersionType.Center && user.Type.Value == Enum_UserType.ExamSite))
            {
                for (int i = 0; i < AllOperationCount; i++)
                {
                    permisionCodes += HasPermisionChar;
                }
                if (NeedJudgePermison)//是否需要拼接判卷员是否拥有评卷权限
                {
                    // The judging character goes after the last operation position, making the
                    // code one character longer than AllOperationCount.
                    permisionCodes += new ExamIdentityUserBindInfosBLL().HasJudgeOfPermision(UserID) ? HasPermisionChar : NoPermisionChar;
                }
            } 
            #endregion
            else if (RangeID == 0)
            {
                // A non-zero RangeID, a user without roles or roles without operations all leave
                // the code empty, and then no judging character is appended either.
                List<int> roleIDs = GetRoleIDs(UserID);
                if (roleIDs.Count > 0)
                {
                    List<int> operationIds = RoleOperationBindInfosBLL.Retrieve(roleIDs);
                    if (operationIds.Count > 0)
                    {
                        // Takes every ID on every OperationCode path, so holding a child operation
                        // also sets the bits of its ancestors. For example, with 5 operations and
                        // the paths "1>3" and "1>4", IDs {1, 3, 4} give "10110".
                        var operationPathes = OperationsBLL.Operations.Where(x => operationIds.Contains(x.Id.Value)).ToList().Select(x=>x.OperationCode);
                        permisionCodes = GetPermisionCode(GetIdFromOperationPathes(operationPathes));
                        ExamIdentityUserBindInfosBLL bll = new ExamIdentityUserBindInfosBLL();
                        if (NeedJudgePermison)//是否需要拼接判卷员是否拥有评卷权限
                        {
                            permisionCodes += bll.HasJudgeOfPermision(UserID)?HasPermisionChar:NoPermisionChar;
                        }
                    }
                }
            }
            return permisionCodes.ToString();
        }
        private List<int> GetIdFromOperationPathes(IEnumerable<string> operationPathes)
        {
            List<int> AllValidOperationIDs = new List<int>();
            if (operationPathes.Count() > 0)
            {
                foreach (string operationPath in operationPathes)
                {
                    string[] idStrs = operationPath.Split(OperationTreeSeparator);
                    foreach (var idStr in idStrs)
                    {
                        // Each segment must parse as an integer, or Convert.ToInt32 throws
                        // FormatException; the Contains check below keeps each ID once.
                        int id = Convert.ToInt32(idStr);
                        if (!AllValidOperationIDs.Contains(id))
                            AllValidOperationIDs.Add(id);
                    }
                }
            }
            return AllValidOperationIDs;
        }
        private string GetPermisionCode(List<int> AllValidOperationIDs)
        {
            StringBuilder PermisionCodes = new StringBuilder();
            for (int i = 0; i < AllOperationCount; i++)
            {
                // Position i is set when ID i + 1 is present, so only IDs 1 to AllOperationCount
                // show; the root ID 0 and larger IDs are dropped.
                if (AllValidOperationIDs.Contains(i + 1))
                {
                    PermisionCodes.Append(HasPermisionChar);
                }
                else
                {
                    PermisionCodes.Append(NoPermisionChar);
                }
            }
            return PermisionCodes.ToString();
        } 
        #endregion
        #region 默认范围
        /// <summary>
        /// Evaluates to "0&gt;", the path of the tree root, which Save writes as the RangePath of
        /// every binding.
        /// </summary>
        private static string DefaultRangePath = string.Format("{0}{1}", OperationTreeRootID, OperationTreeSeparator);
        #endregion

    }
}
