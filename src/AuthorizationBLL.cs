using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Web.Security;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Permission checks and the operation list; the DAL instance is static and shared by every
    /// AuthorizationBLL.
    /// </summary>
    public class AuthorizationBLL : BLL_Root
    {
        /// <summary>
        /// 注入实例
        /// </summary>
        private readonly static OperationDAL operationDAL = new OperationDAL();

        #region 构造函数
        public AuthorizationBLL()
            : base()
        {
        }

        public AuthorizationBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            // The base constructor already sets CurrentUserId, so this assignment runs the
            // user-name lookup a second time.
            CurrentUserId = CurrentUserID;
        }

        #endregion

        /// <summary>
        /// 根据角色返回权限列表
        /// </summary>
        /// <param name="operations">返回的权限列表</param>
        /// <returns></returns>
        public Enum.Enum_Result Retrieve(out List<Operation> operations)
        {
            operations = new List<Operation>();
            // The list created above is discarded; the result is whatever FindAll returns, and the
            // cast throws if that is not a List<Operation>.
            operations = (List<Operation>)operationDAL.FindAll();

            return BELDARIO.Exam.Enum.Enum_Result.Success;
        }

        /// <summary>
        /// 根据角色返回权限ID数,不设置返回的是全部权限
        /// </summary>
        /// <param name="OperationId">权限ID</param>
        /// <returns></returns>
        public string[] Retrieve(params int[] OperationId)
        {
            // Returns null for every input: null or empty ids return early, and otherwise roles is
            // never assigned.
            string[] roles = null;
            if (OperationId == null || OperationId.Count() == 0)
            {
                return null;
            }
            return roles;
        }

        /// <summary>
        /// 当前用户操作权限认证
        /// </summary>
        /// <param name="CurrentOperation">要操作OperationID</param>
        /// <returns></returns>
        public static bool Authenticate(Enum.Enum_AllOperaion CurrentOperation, int currentUserId, Enum_PurviewScope currentOperation = 0)
        {
            // The third parameter is never read; only the mapped operation is passed on.
            UserRoleRangeBindInfosBLL userRoleRangeBind = new UserRoleRangeBindInfosBLL();
            Enum_Operations mappedOperation = MapOperation(CurrentOperation);

            // Operations that MapOperation does not list map to 0, so they are checked against the
            // zero value of Enum_Operations.
            if (!userRoleRangeBind.CheckSpecialPermisionOfUser(currentUserId, mappedOperation, false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 权限对应
        /// </summary>
        /// <param name="Operation"></param>
        /// <returns></returns>
        private static Enum.Enum_Operations MapOperation(Enum.Enum_AllOperaion Operation)
        {
            // Zero is the result for any operation not listed below.
            Enum_Operations CurrentOperation = 0;
            switch (Operation)
            {
                // Both monitoring operations share one permission, so granting it opens the
                // session detail and the single-session query together.
                case Enum_AllOperaion.查看考场分配界面: CurrentOperation = Enum_Operations.管理考场及考场分配; break;
                case Enum_AllOperaion.考试监控_场次详情: CurrentOperation = Enum_Operations.监控考试及管理试卷; break;
                case Enum_AllOperaion.考试监控_单场次查询: CurrentOperation = Enum_Operations.监控考试及管理试卷; break;
            }
            return CurrentOperation;
        }
    }
}
