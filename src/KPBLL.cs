/*
 * Manages a tree of knowledge points stored through a shared KPDAL. It creates, updates and
 * deletes points, looks them up by code, lists them and exports the tree to an Excel stream. Each
 * point stores its parent id, with 0 marking a top-level point, and two comma-separated paths that
 * Init_FullPath rebuilds for the point and its whole subtree after each create or update.
 * RetrieveAllChildren gathers a point and its used descendants breadth-first. Delete uses that
 * list to choose a soft delete when problems still link to any of those points, and physical
 * removal otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model;
using DataAdapter;
using Framework.Model;

using BELDARIO.Exam;
using BELDARIO.Exam.Enum;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using IO = System.IO;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 知识点业务逻辑类
    /// </summary>
    public class KPBLL : BLL_Root
    {
        public KPBLL()
        {
        }

        /// <summary>
        /// 构造函数
        /// <param name="curUserId">当前操作人编号</param>
        /// </summary>
        public KPBLL(int curUserId)
            : base(curUserId)
        {
        }

        /// <summary>
        /// One DAL instance is shared by all KPBLL instances and used by every method here.
        /// </summary>
        private static KPDAL kpDal = new KPDAL();

        /// <summary>
        /// 根据父知识点编号检查知识点名称是否存在
        /// </summary>
        /// <param name="KpName">知识点名称</param>
        /// <param name="parentId">父知识点编号</param>
        /// <returns>true, 表示存在 false, 表示不存在</returns>
        private bool CheckExist(string KpName, int parentId)
        {
            bool flag;
            Filter_KP filter = new Filter_KP();
            filter.ParentKPID = parentId;
            filter.KPName = KpName;
            filter.State = Enum_State.Used;

            // Only Used points under the same parent count, so the name of a deleted point can be
            // reused.
            if (kpDal.FindBy(filter.ConvertToQuery()).Count == 0)
            {
                flag = false;
            }
            else
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 校验知识点代码是否存在
        /// </summary>
        private bool CheckKPCodeExist(string kpCode, int? excludeId = null)
        {
            // ExcludeID lets Update leave the edited point out of the count, and Create passes
            // null. Only Used points count.
            Filter_KP filter = new Filter_KP() { KPCode = kpCode, ExcludeID = excludeId ,State = Enum_State.Used};
            return kpDal.Count(filter.ConvertToQuery()) > 0;
        }

        /// <summary>
        /// 检查知识点是否已被使用
        /// </summary>
        /// <param name="kpId">知识点编号</param>
        /// <returns>true, 表示已被使用 false, 表示没有被使用过</returns>
        private bool CheckUsed(int kpId)
        {
            Prob_KPDAL dal = new Prob_KPDAL();

            // The list holds kpId and all its used descendants, so a problem linked to any point
            // of the subtree counts as use.
            List<int> tmpKpIds = RetrieveAllChildren(kpId);

            Filter_Prob_KP filter = new Filter_Prob_KP()
            {
                KPID = kpId,
                KPIds = tmpKpIds
            };

            return dal.Count(filter.ConvertToQuery()) > 0;
        }

        /// <summary>
        /// 逻辑删除知识点
        /// </summary>
        /// <param name="kpId">知识点编号</param>
        /// <returns>true:删除成功 false:删除失败</returns>
        private bool LogicalDelete(int kpId)
        {
            List<int> allChildrenKpIds = RetrieveAllChildren(kpId);
            // One KP object is reused for every id, and only its Id and State are set before each
            // save.
            KP newKp = new KP();
            allChildrenKpIds.ForEach(kpid =>
            {
                newKp.Id = kpid;
                newKp.State = Enum_State.Deleted;
                kpDal.Save(newKp);
            });

            return true;
        }

        /// <summary>
        /// 物理删除知识点
        /// </summary>
        /// <param name="kpId">知识点编号</param>
        /// <returns>true:删除成功 false:删除失败</returns>
        private bool PhisicalDelete(int kpId)
        {
            // Ids come parent first in breadth-first order, so the point is removed before its
            // descendants.
            List<int> allChildrenKpIds = RetrieveAllChildren(kpId);

            allChildrenKpIds.ForEach(kpid => kpDal.Remove(kpid));

            return true;
        }

        /// <summary>
        /// 初始化知识点全路径
        /// </summary>
        /// <param name="kp">知识点</param>
        private void Init_FullPath(KP kp)
        {
            // Each path extends the parent's stored path by this point. Example: top-level point 5
            // gets FullPath "0,5", and its child 9 gets "0,5,9".
            if (kp.ParentKPID != 0)
            {
                // The parent is read back from the DAL, so its stored paths must already be
                // current.
                var parentNode = kpDal.FindBy(kp.ParentKPID.Value);
                kp.FullPath = parentNode.FullPath + "," + kp.Id;
                kp.FullPathWithName = parentNode.FullPathWithName + "," + kp.KPName;
            }
            else
            {
                kp.FullPathWithName = "根知识点," + kp.KPName;
                kp.FullPath = "0," + kp.Id;
            }

            // The save must come before the loop, because each child's call reads this point back
            // from the DAL to build its own path.
            kpDal.Save(kp);

            // 初始化其下面的知识点
            var filter = new Filter_KP();
            // No state is set on this filter, so children in any state are rewritten.
            filter.ParentKPID = kp.Id;

            foreach (var child in kpDal.FindBy(filter.ConvertToQuery()))
            {
                Init_FullPath(child);
            }
        }

        /// <summary>
        /// 是否存在子知识点
        /// </summary>
        /// <param name="kpId">知识点编号</param>
        /// <returns>true:是 false:否</returns>
        private bool CheckHasChildKP(int kpId)
        {
            Filter_KP filter = new Filter_KP() { ParentKPID = kpId };
            return kpDal.Count(filter.ConvertToQuery()) > 0;
        }

        /// <summary>
        /// 根据知识编码查询知识点节点
        /// </summary>
        /// <param name="kpCode">知识点代码</param>
        /// <returns></returns>
        public KP RetrieveKPByKPCode(string kpCode)
        {

            // Only Used points are searched. The first match is returned, or null when none
            // exists.
            Filter_KP filter = new Filter_KP() { KPCode = kpCode, State = Enum_State.Used };

            var kpList = kpDal.FindBy(filter.ConvertToQuery());

            KP kp = null;
            if (kpList.Count > 0)
            {
                kp = kpList[0];
            }
            return kp;
        }

        /// <summary>
        /// 根据知识点代码查询知识点节点
        /// <param name="kpCodes"></param>
        /// </summary>
        public IEnumerable<KP> RetrieveKPByKPCode(IEnumerable<string> kpCodes)
        {

            // All codes are looked up in a single query.
            Filter_KP filter = new Filter_KP() { KPCodes = kpCodes, State = Enum_State.Used };
            var kpList = kpDal.FindBy(filter.ConvertToQuery());
            return kpList;
        }

        /// <summary>
        /// 根据知识点代码查询知识点编号
        /// <param name="kpCodesString"></param>
        /// </summary>
        public IEnumerable<int> RetrieveKPIdByCode(string kpCodesString, char separator)
        {
            // Codes without a matching Used point add no id, so the result can be shorter than the
            // code list. The ids come in the order the DAL returns them.
            var kpCodes = kpCodesString.Split(separator);

            var kpList = RetrieveKPByKPCode(kpCodes);

            IList<int> kpIds = new List<int>();
            foreach (var kp in kpList)
            {
                kpIds.Add(kp.Id.Value);
            }

            return kpIds;
        }

        /// <summary>
        /// 根据知识点代码查询知识点编号字符串
        /// <param name="kpCodesString"></param>
        /// </summary>
        public string RetrieveKPIdStringByCode(string kpCodesString, char separator)
        {
            // The value "-1" is passed through unchanged, without any lookup.
            if (kpCodesString == "-1")
            {
                return kpCodesString;
            }

            var kpList = RetrieveKPIdByCode(kpCodesString, separator);

            // Example: codes that resolve to ids 3 and 7 build "3,7,", and removing the trailing
            // comma gives "3,7". With no matches the result is an empty string.
            StringBuilder builder = new StringBuilder();
            foreach (var kId in kpList)
            {
                builder.Append(kId + ",");
            }

            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }

            return builder.ToString();
        }

        /// <summary>
        /// 创建知识点
        /// </summary>
        /// <param name="kp">知识点对象</param>
        /// <returns></returns>
        public Enum_Result Create(KP kp, out int newId)
        {
            // newId stays 0 when a validation exception is thrown before the insert.
            newId = 0;

            // 验证 知识点名称不能为空
            if (kp.KPName.IsNullOrEmpty())
            {
                throw new ApplicationException("知识点名称不能为空");
            }

            // 验证 知识点名称不能全为空格
            if (kp.KPName.Trim().IsNullOrEmpty())
            {
                throw new ApplicationException("知识点名称不能为全为空格");
            }

            // 验证 知识点编码不能为空
            if (string.IsNullOrEmpty(kp.KPCode.Trim()))
            {
                throw new ApplicationException("知识点编码不能为空");
            }

            // 验证 同一级不能有相同的知识点名称
            if (CheckExist(kp.KPName, kp.ParentKPID ?? 0))
            {
                throw new ApplicationException("同一级中已存在名称为“" + kp.KPName + "”的知识点");
            }

            // 验证 不能有相同的知识点编码
            if (CheckKPCodeExist(kp.KPCode))
            {
                throw new ApplicationException("已存在编码为“" + kp.KPCode + "”的知识点");
            }

            #region 创建知识点信息
            // 数据有效性处理 & 添加基础数据
            kp.Id = null;
            // Id is cleared above so the DAL assigns a new one, and a missing parent becomes 0,
            // the top level.
            if (kp.ParentKPID == null)
            {
                kp.ParentKPID = 0;
            }

            // The point is read back and its paths are built only after the insert, because both
            // paths end with the new id, which exists only once the row is added.
            kp.Id = newId = kpDal.Add(kp, true);
            kp = kpDal.FindBy(newId);
            Init_FullPath(kp);

            //设置题目数据需要重新统计
            ProblemBLL.SetProblemCountNeedRefresh();
            #endregion

            return Enum_Result.Success;
        }

        /// <summary>
        /// 根据科目编号获取所有知识点节点
        /// </summary>
        /// <param name="subjectId">科目编号</param>
        /// <returns></returns>
        public Enum_Result RetrieveAllKPNodes(int subjectId, out DataList<KP> result)
        {
            // Returns only Used points of the given subject, and count equals the number of rows.
            result = new DataList<KP>();

            Filter_KP filter = new Filter_KP();
            filter.State = Enum_State.Used;
            filter.SubjectId = subjectId;

            result.data.rows = kpDal.FindBy(filter.ConvertToQuery()).ToList();
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }



        /// <summary>
        /// 获取所有知识点节点
        /// </summary>
      
        public Enum_Result RetrieveAllKPNodes(out DataList<KP> result)
        {
            result = new DataList<KP>();

            Filter_KP filter = new Filter_KP();
            filter.State = Enum_State.Used;
          
            result.data.rows = kpDal.FindBy(filter.ConvertToQuery()).ToList();
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }


        /// <summary>
        /// Unlike the overloads above, the caller chooses the state, and the DAL result is returned
        /// as it is.
        /// </summary>
        public IEnumerable<KP> RetrieveAllKPNodes(Enum_State kpState = Enum_State.Used)
        {
            Filter_KP filter = new Filter_KP() { State = kpState };

            return kpDal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 获取kpParentId知识点下的所有子节点
        /// </summary>
        /// <param name="kpParentId">父知识点编号</param>
        /// <returns></returns>
        public List<KP> RetrieveChildren(int kpParentId)
        {
            Filter_KP filter = new Filter_KP();
            filter.ParentKPID = kpParentId;
            filter.State = Enum_State.Used;

            Query query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            // Returns only direct children in the Used state.
            return kpDal.FindBy(query) as List<KP>;
        }

        /// <summary>
        /// 获得知识点详细信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="kp"></param>
        /// <returns></returns>
        public Enum_Result RetrieveDetail(int id, out KP kp)
        {
            // Success is returned whatever FindBy finds for this id.
            kp = kpDal.FindBy(id);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 更新知识点
        /// </summary>
        /// <param name="kp">知识点对象</param>
        /// <returns></returns>
        public Enum_Result Update(KP kp)
        {
            // Returns NotExist when the id has no stored point. Otherwise it validates, saves and
            // rebuilds the paths.
            var oldKP = kpDal.FindBy(kp.Id.Value);
            if (oldKP != null)
            {
                #region 检查知识点名称是否存在
                if (oldKP.KPName != kp.KPName)
                {
                    // The name must be free under the new parent if one is given, and otherwise
                    // under the current parent.
                    if (CheckExist(kp.KPName, kp.ParentKPID == null ? oldKP.ParentKPID.Value : kp.ParentKPID.Value))
                    {
                        throw new ApplicationException("同一级中已存在名称为“" + kp.KPName + "”的知识点");
                    }
                }
                #endregion

                #region 检查知识点代码是否存在
                if (oldKP.KPCode != kp.KPCode)
                {
                    // The edited point itself is excluded, so only another Used point with that
                    // code blocks the change.
                    if (CheckKPCodeExist(kp.KPCode, kp.Id.Value))
                    {
                        throw new ApplicationException("已存在编码为“" + kp.KPCode + "”的知识点");
                    }
                }
                #endregion

                #region 修改知识点信息
                kpDal.Save(kp);
                // The point is re-read after saving, and its paths are rebuilt for it and every
                // descendant, since a new name or parent changes them.
                kp = kpDal.FindBy(kp.Id.Value);
                Init_FullPath(kp);
       
                //设置题目数据需要重新统计
       
                ProblemBLL.SetProblemCountNeedRefresh();

               
                #endregion
            }
            else
            {
                return Enum_Result.NotExist;
            }

            return Enum_Result.Success;
        }

        /// <summary>
        /// 删除知识点
        /// </summary>
        /// <param name="kpId">知识点编号</param>
        /// <returns></returns>
        public Enum_Result Delete(int kpId)
        {
            #region 检查知识点是否被使用过
            // When any problem links to the point or a descendant, the whole subtree is kept and
            // marked Deleted; otherwise the whole subtree is removed.
            if (CheckUsed(kpId))
            {
                LogicalDelete(kpId);
            }
            else
            {
                PhisicalDelete(kpId);
            }
            #endregion

            //设置题目数据需要重新统计
            ProblemBLL.SetProblemCountNeedRefresh();

            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取一个知识点下的所有孩子ID
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public List<int> RetrieveAllChildren(int parentId)
        {
            // The result starts with parentId itself, so it holds the point followed by its
            // descendants.
            List<int> ret = new List<int>() { parentId };

            Queue<int> queue = new Queue<int>();
            queue.Enqueue(parentId);

            // Breadth-first walk. RetrieveChildren returns only Used children, so the subtree of a
            // deleted point is not followed.
            while (queue.Count > 0)
            {
                int zdid = queue.Dequeue();
                //获取孩子List
                List<KP> childlist = RetrieveChildren(zdid);

                foreach (var kp_tmp in childlist)
                {
                    queue.Enqueue(kp_tmp.Id.Value);
                    // An id is listed only once, even if it is reached twice.
                    if (!ret.Exists(tmp => tmp.Equals(kp_tmp.Id)))  // 防止重复添加同一知识点
                    {
                        ret.Add(kp_tmp.Id.Value);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 导出知识点
        /// </summary>
        /// <returns></returns>
        public System.IO.MemoryStream ExportKPTreeToExcel()
        {
            // Starts with two unnamed columns for the top-level name and code. dfs_KP adds more
            // columns as the tree deepens, starting from parent id 0.
            var kpList = this.RetrieveAllKPNodes(Enum_State.Used);
            DataTable dt = new DataTable();
            dt.Columns.Add();
            dt.Columns.Add();
            dfs_KP(dt, 0, kpList, 0);

            // The table is handed to WriteExcel.ExportToExcel with a title string, and the stream
            // it produces is returned.
            return WriteExcel.ExportToExcel(dt, @"知识点列表");
        }
        /// <summary>
        /// 深度优先搜索
        /// </summary>
        /// <param name="dt">导出的数据表</param>
        /// <param name="kpId">开始的结点</param>
        /// <param name="kps">所有知识点</param>
        /// <param name="deep">当前深度</param>
        private void dfs_KP(DataTable dt, int kpId, IEnumerable<KP> kps, int deep)
        {
            // Children are found by scanning the full in-memory list, not by querying the DAL.
            var neighbors = kps.Where(item => item.ParentKPID == kpId); //获取kpId知识点的所有子知识点
            // A row at depth d writes its name and code to columns d and d+1, so the table needs
            // at least d+2 columns. Example: a top-level point uses columns 0 and 1, and its child
            // uses columns 1 and 2.
            if (dt.Columns.Count <= deep + 1)
            {
                dt.Columns.Add();
            }
            for (int i = 0; i < neighbors.Count(); i++)
            {
                DataRow dr = dt.NewRow();
                dr[0 + deep] = neighbors.ElementAt(i).KPName;
                dr[1 + deep] = neighbors.ElementAt(i).KPCode;
                // Each row is added before recursing, so every point is followed by its whole
                // subtree in pre-order.
                dt.Rows.Add(dr);
                //临接子知识点
                dfs_KP(dt, neighbors.ElementAt(i).Id.Value, kps, deep + 1);
            }
        }

    }

}
