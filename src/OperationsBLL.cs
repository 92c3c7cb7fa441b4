/*
 * Operation records are cached in static fields shared across the process. AllOperations loads
 * every row from OperationsDAL on first access, or again whenever the cached list is empty, and
 * Operations takes the leaf subset from it. The two checks look up the given ids only in these
 * cached lists, so they see only what was loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    public class OperationsBLL
    {
        /// <summary>
        /// 叶子节点
        /// </summary>
        public static List<Model.Entity.Operations> Operations
        {
            get
            {
                if (_operations == null|| _allOperations.Count == 0)
                {
                    // An operation whose IsLeaf is null is left out of the leaf list.
                    _operations = AllOperations.Where(x => x.IsLeaf.HasValue && x.IsLeaf.Value).ToList();
                }
                return _operations;
            }
        }
        /// <summary>
        /// 所有节点,但是没有用户组的信息，没有ParentName
        /// </summary>
        public static List<Model.Entity.Operations> AllOperations
        {
            get
            {
                if (_allOperations == null || _allOperations.Count == 0)
                {
                    _allOperations = operationsDAL.FindAll().ToList();
                }
                return _allOperations;
            }
        }

        private static SQLServerDAL.OperationsDAL operationsDAL = new SQLServerDAL.OperationsDAL();
        private static List<Model.Entity.Operations> _operations=null;
        private static List<Model.Entity.Operations> _allOperations = null;

        /// <summary>
        /// 权限中部分是叶子点部分不是叶子节点
        /// </summary>
        /// <param name="OperationsIDs"></param>
        /// <returns></returns>
        public static bool ContainsPartialOperation(List<int> OperationsIDs)
        {
            Boolean ret = false;
            // Only leaf operations are searched, and the loop stops at the first match whose
            // IsPartial is true. A null IsPartial counts as false, so an empty or unmatched id
            // list returns false.
            foreach (var item in Operations.Where(x => OperationsIDs.Contains(x.Id.Value)).ToList())
            {
                if (item.IsPartial.HasValue)
                {
                    if (item.IsPartial.Value)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 权限是否全部是叶子节点
        /// </summary>
        /// <param name="OperationsIDs"></param>
        /// <returns></returns>
        public static bool AllOperationsIsLeaf(List<int> OperationsIDs)
        {
            bool ret = true;
            // All operations are searched, and the method returns false at the first matched one
            // whose IsLeaf is false. A null IsLeaf passes here, unlike in Operations, so ids [5]
            // where operation 5 has a null IsLeaf give true, as does an empty list.
            foreach (var item in AllOperations.Where(x => OperationsIDs.Contains(x.Id.Value)).ToList())
            {
                if (item.IsLeaf.HasValue)
                {
                    if (!item.IsLeaf.Value)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
