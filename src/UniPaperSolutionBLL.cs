/*
 * Creates, loads and deletes UniPaper plans through a static DAL shared by all instances. Creating
 * a plan first parses its comma-separated PapersCollection into paper ids, stores the count on the
 * entity and raises each listed paper's used count through PaperBLL; only then is the plan
 * inserted. Deletion removes plans one id at a time.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class UniPaperSolutionBLL:BLL_Root
    {
        private static UniPaperSolutionDAL uniPaperSluDal = new UniPaperSolutionDAL();

        #region 试卷相关方法

        /// <summary>
        /// 通过id获取试卷参数信息
        /// </summary>
        /// <param name="id">试卷参数id</param>
        private PaperParamBasic GetPaperParamFromId(int id)
        {
            PaperParamDAL dal = new PaperParamDAL();
            return dal.FindBy(id);
        }
        #endregion
        #region 基本属性相关

        /// <summary>
        /// 无参构造
        /// </summary>
        public UniPaperSolutionBLL() : base() { }

        /// <summary>
        /// 有参构造并设置操作者id
        /// </summary>
        /// <param name="currentUserId">操作者id</param>
        public UniPaperSolutionBLL(int currentUserId) : base(currentUserId) { }
        #endregion

        /// <summary>
        /// 初始化试卷组的数量
        /// </summary>
        /// <param name="uniPaperSlu">组卷方案</param>
        private void UnipaperInit(UniPaper uniPaperSlu)
        {
            // Split always returns at least one part, so an empty PapersCollection counts as 1 and
            // then fails in Convert.ToInt32(""), as a trailing comma does.
            uniPaperSlu.PapersCount = uniPaperSlu.PapersCollection.Split(',').Count();
            
            int[] papers = new int[uniPaperSlu.PapersCount.Value];
            string[] ids = uniPaperSlu.PapersCollection.Split(',');
            // Example: "3,7,7" gives PapersCount 3 and ids [3,7,7], so paper 7's used count is
            // raised twice.
            for (int i = 0; i < uniPaperSlu.PapersCount; i++)
            {
                papers[i] = Convert.ToInt32(ids[i]);
            }
            UpdatePaperUsedCount(papers);
        }

        /// <summary>
        /// 修改试卷使用次数
        /// </summary>
        /// <param name="paperIds">试卷id</param>
        private void UpdatePaperUsedCount(int[] paperIds)
        {
            PaperBLL paperBll = new PaperBLL();
            foreach (var paperId in paperIds)
            {
                // Each id is updated with its own call; a failure partway leaves the earlier
                // counts already raised.
                paperBll.AddUsedCount(paperId);
            }
        }
        /// <summary>
        /// 创建组卷方案
        /// </summary>
        /// <param name="uniPaperSlu">组卷方案</param>
        /// <param name="newUniPaperID">新方案id</param>
        public Enum_Result Create(UniPaper uniPaperSlu, out int newUniPaperID)
        {
            // Used counts are raised before the insert, so they have already changed if Add
            // throws.
            UnipaperInit(uniPaperSlu);
            // The id returned by Add is written both to the entity and to the out parameter.
            uniPaperSlu.Id = newUniPaperID = uniPaperSluDal.Add(uniPaperSlu);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取指定的UniPaperSolution entity
        /// </summary>
        /// <param name="uniPaperSluId">UniPaperSolutionID</param>
        /// <param name="uniPaper">UniPaperSolutionEntity</param>
        public UniPaper RetrieveDetails(int uniPaperSluId, out UniPaper uniPaper)
        {
            // The same instance is assigned to the out parameter and returned.
            uniPaper = uniPaperSluDal.FindBy(uniPaperSluId);
            return uniPaper;
        }
        public Enum_Result DeleteById(int id)
        {
            uniPaperSluDal.Remove(id);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        public Enum_Result DeleteByIds(int[] ids)
        {
            // Ids are removed in order; an exception stops at that id, leaving earlier ones
            // removed and later ones untouched.
            foreach (int id in ids)
            {
                DeleteById(id);
            }
            return Enum_Result.Success;
        }
    }
}
