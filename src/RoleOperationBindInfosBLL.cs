/*
 * Static helpers that read, create and delete links between roles and operations through a shared
 * `RoleOperationBindInfosDAL`. Reads return only the operation IDs bound to one or more roles.
 * Before a single link is added, the role must exist, the operation must be in
 * `OperationsBLL.Operations`, and the same pair must not already be stored; any failed check
 * throws `ApplicationException`. The list overload of `Create` sends each operation through these
 * same checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    public class RoleOperationBindInfosBLL
    {
        #region 字段
        static RoleOperationBindInfosDAL roleOperationBindInfosDAL = new RoleOperationBindInfosDAL();
        #endregion

        public static List<int> Retrieve(int roleID)
        {
            List<int> l = new List<int>();

            Filter_RoleOperationBindInfos f_robind = new Filter_RoleOperationBindInfos();
            f_robind.RoleID = roleID;
            var list = roleOperationBindInfosDAL.FindBy(f_robind.ConvertToQuery());
            if (list.Count > 0)
            {
                // `OperationID.Value` throws if a stored binding has a null operation ID.
                l = list.Select(x => x.OperationID.Value).ToList();
            }

            return l;
        }

        public static List<int> Retrieve(List<int> roleIDs)
        {
            List<int> l = new List<int>();

            Filter_RoleOperationBindInfos f_robind = new Filter_RoleOperationBindInfos();
            f_robind.RoleIDs = roleIDs;

            var list = roleOperationBindInfosDAL.FindBy(f_robind.ConvertToQuery());
            if (list.Count > 0)
            {
                // Distinct merges operations shared across roles: roles bound to {1,2} and {2,3}
                // give {1,2,3}.
                l = list.Select(x => x.OperationID.Value).Distinct().ToList();
            }
            return l;
        }

        public static int Create(RoleOperationBindInfos ROBindInfos)
        {
            RoleInfosBLL rBll = new RoleInfosBLL();
            if (rBll.Retrieve(ROBindInfos.RoleID.Value) == null)
            {
                throw new ApplicationException("指定的角色ID:" + ROBindInfos.RoleID.Value + "无效");
            }

            // The operation must match the `Id` of an entry in the in-memory
            // `OperationsBLL.Operations` list.
            if (OperationsBLL.Operations.Where(x => ROBindInfos.OperationID == x.Id).Count() == 0)
            {
                throw new ApplicationException("指定的权限ID:" + ROBindInfos.OperationID.Value + "不是有效权限。目前有效权限编号为" + 1 + "到" + 20 + "的整数。");
            }

            Filter_RoleOperationBindInfos f_r = new Filter_RoleOperationBindInfos()
            {
                OperationID = ROBindInfos.OperationID,
                RoleID = ROBindInfos.RoleID
            };
            // Any existing row with the same role and operation blocks the insert, so a pair is
            // stored at most once through this method.
            if (roleOperationBindInfosDAL.FindBy(f_r.ConvertToQuery()).Count > 0)
            {
                throw new ApplicationException("指定的角色ID:" + ROBindInfos.RoleID + "与权限ID："
                    + ROBindInfos.OperationID + "的绑定关系已经存在");
            }

            // Returns the value produced by the DAL's `Add` once all three checks pass.
            return roleOperationBindInfosDAL.Add(ROBindInfos);
        }

        public static void Create(int roleID, List<int> OperationIDs)
        {
            // Operations are added one at a time, each with its own checks, so the first invalid
            // or duplicate ID stops the loop and the links already added stay in place.
            foreach (var oID in OperationIDs)
            {
                Create(new RoleOperationBindInfos()
                {
                    RoleID = roleID,
                    OperationID = oID
                });
            }
        }

        public static void Delete(Filter_RoleOperationBindInfos f_r)
        {
            // Removes every binding that matches the filter's query in one DAL call.
            roleOperationBindInfosDAL.Remove(f_r.ConvertToQuery());
        }
    }
}
