/*
 * Manages exam paper schemes through one static PaperParamDAL: it creates them with a computed
 * full score, updates them, deletes them, and lists or loads them. Create checks the name, sets
 * the author, state, GUID and counters, and then sums the score in a way chosen by its generic
 * type argument. Update sends a scheme through ReCreate when its solution changes. Delete removes
 * a scheme for good or sends it to the recycle bin, depending on the usage count that AddUsed
 * raises.
 */
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model;
using Framework.Model;

using DataAdapter;
using System.Collections.Generic;
using System;
using Framework;

namespace BELDARIO.Exam.BLL
{
    public class PaperParamBLL : BLL_Root
    {
        /// <summary>
        /// Sort choices for the list query; GetSortOrder maps each member to a column name and a
        /// direction.
        /// </summary>
        public enum SortOrder
        {
           
            UsedTimesAsc,
            UsedTimesDesc,
            AuthorAsc,
            AuthorDesc,

            ParamTypeAsc,
            ParamTypeDesc,

            CreatedTimeDesc,
            CreatedTimeAsc,
           
        }

        /// <summary>
        /// Static, so every PaperParamBLL instance shares this one data-access object.
        /// </summary>
        private static PaperParamDAL paperParamDal = new PaperParamDAL();
        public PaperParamBLL()
        {

        }

        public PaperParamBLL(int curUserID) : base(curUserID)
        {
        }

        /// <summary>
        /// 试卷方案是否已被使用
        /// </summary>
        /// <param name="paperParamId"></param>
        /// <returns></returns>
        private bool CheckUsed(int paperParamId) {
            // Starts as true, so a scheme that FindBy cannot find counts as used, and Delete then
            // takes the recycle-bin path for that id.
            bool used = true;
            var oriParam = paperParamDal.FindBy(paperParamId);
            if (oriParam != null)
            {
                // A null UsedTimes compares false with 0, so it counts as unused; 0 is unused and
                // 1 or more is used.
                used = oriParam.UsedTimes > 0 ? true : false;
            }
            return used;
        }
        /// <summary>
        /// 放入回收站(逻辑删除试卷方案)
        /// </summary>
        /// <param name="paperParam"></param>
        /// <returns></returns>
        private bool DeleteLogically(int paperParamId) {
            // Builds a fresh entity that carries only the id and the new state, and saves that;
            // the method returns true whenever Save does not throw.
            PaperParamBasic paramBasicLogic = new PaperParamBasic(paperParamId);
            paramBasicLogic.State = Enum_State.InRecycleBin;
            paperParamDal.Save(paramBasicLogic);
            return true;
        }
        /// <summary>
        /// 删除原方案试卷，并新建保存试卷方案
        /// </summary>
        /// <param name="oriParam"></param>
        /// <param name="newParam"></param>
        /// <param name="newId"></param>
        private void ReCreate(PaperParamBasic oriParam, PaperParamBasic newParam, out int newId) {

            // Delete runs before Create so the old row is disabled or gone, and the unchanged name
            // no longer collides in CheckPaperParamNameExist, which only looks at enabled rows.
            // Both run in one transaction, so a Create that throws leaves the old scheme in place.
            using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope())
            {
                Delete(oriParam.Id.Value);
                #region 重新保存试卷方案
                // Any ParamType that is neither Professional nor Normal is saved as a Quick
                // scheme.
                if (newParam.ParamType == Enum_PaperParamType.Professional)
                {
                    PaperParam<PaperParam_Professional> paperParam = new PaperParam<PaperParam_Professional>(newParam);
                    this.Create(paperParam, out newId);
                }
                else if (newParam.ParamType == Enum_PaperParamType.Normal)
                {
                    PaperParam<PaperParam_Normal> paperParam = new PaperParam<PaperParam_Normal>(newParam);
                    this.Create(paperParam, out newId);
                }
                else
                {
                    PaperParam<PaperParam_Quick> paperParam = new PaperParam<PaperParam_Quick>(newParam);
                    this.Create(paperParam, out newId);
                }

                #endregion
                scope.Complete();
            }
        }

        /// <summary>
        /// 检查试卷方案的合法性。如果出现不合法的清洁，抛出异常。
        /// </summary>
        /// <param name="paperParam"></param>
        /// <returns></returns>
        private void CheckEntity(PaperParamBasic paperParam)
        {
            // The name must not be empty; the duplicate check then skips the scheme's own Id, so
            // an update that keeps its name is not flagged.
            if (paperParam.Name == null || paperParam.Name == "")
            {
                throw new PropertyException("属性 方案名称(Name) 不能为空");
            }
            if (CheckPaperParamNameExist(paperParam.Name, paperParam.Id))
            {
                throw new PropertyException("方案名称" + paperParam.Name + "已经存在");
            }
        }
        /// <summary>
        /// 检查paperParamName是否已经存在
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paperParamId"></param>
        /// <returns></returns>
        public bool CheckPaperParamNameExist(String name, int? paperParamId = null) {
            // An empty name reports "exists", so a caller that only checks names also rejects it.
            if (name.IsNullOrEmpty()) {
                return true;
            }
            Filter_PaperParam filter = new Filter_PaperParam();
            filter.Name = name;
            // IdIsNot leaves out the scheme being edited, and only enabled rows are compared, so
            // names in the recycle bin can be reused.
            filter.IdIsNot = paperParamId;
            filter.State = Enum_State.Enabled;
            int count = 0;
            // Asks for one row starting at row 1, because only the total in count matters here.
            paperParamDal.FindBy(filter.ConvertToQuery(), 1, 1, out count);
           return count > 0;
        }

        /// <summary>
        /// 保存试卷
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="paperParam"></param>
        /// <param name="newId"></param>
        /// <returns></returns>
        public Enum_Result Create<T>(PaperParam<T> paperParam, out int newId) where T:PaperParamType,new ()
        {
            CheckSoftDog();
            // Set before any check runs, so a caller that catches an exception still sees -1.
            newId = -1;
            CheckEntity(paperParam);
            // These fields are always set on the server side, overwriting whatever the caller put
            // in them.
            paperParam.CreatedTime = DateTime.Now;
            paperParam.AuthorID = CurrentUserId;//加入创建方案的用户ID
            paperParam.State = Enum_State.Enabled;
            paperParam.GUID = Guid.NewGuid().ToString();
            paperParam.UsedTimes = 0;
            paperParam.UseageID = 1;

            #region 计算试卷满分
            // The ParamType is set from T, not from the caller's value, so the stored type always
            // matches the config class that was used.
            if (typeof(T) == typeof(PaperParam_Normal)) {
                paperParam.ParamType = Enum_PaperParamType.Normal;
                PaperParam<PaperParam_Normal> paper = new PaperParam<PaperParam_Normal>(paperParam);
                paperParam.PaperScore = 0;
                // Adds up every problem type and difficulty: 2 easy, 3 general and 1 hard at Value
                // 5 give (2+3+1)*5 = 30 points.
                paper.PaperParamConfigObj.ProblemTypeAndDifficulty.ForEach(item => {
                    paperParam.PaperScore += (item.EasyProblemCount + item.GeneralProblemCount + item.HardProblemsCount) * item.Value; //某类题型的分数=(some难度*数量）=难度*(难度数量)
                });
            }
            else if (typeof(T) == typeof(PaperParam_Professional)) {
                paperParam.ParamType = Enum_PaperParamType.Professional;
                PaperParam<PaperParam_Professional> paper = new PaperParam<PaperParam_Professional>(paperParam);
                paperParam.PaperScore = 0;
                // Adds Value times count for each problem type: 10 problems at 4 points give 40.
                paper.PaperParamConfigObj.ProblemTypeAndValue.ForEach(item => {
                    paperParam.PaperScore += item.Value * item.ProblemsCount; //某类题型的分数=某类题型分数*题目数量
                });
                // Runs only for Professional schemes, and before Add, so an exception thrown by
                // CheckCanGenerate stops the row from being stored.
                new PaperGenerating(paperParam).CheckCanGenerate();
            }
            else if (typeof(T) == typeof(PaperParam_Quick)) {
                paperParam.ParamType = Enum_PaperParamType.Quick;
                PaperParam<PaperParam_Quick> paper = new PaperParam<PaperParam_Quick>(paperParam);
                paperParam.PaperScore = 0;
                paper.PaperParamConfigObj.ProblemTypeAndValue.ForEach(item => {
                    paperParam.PaperScore += item.Value * item.ProblemsCount; //某类题型的分数=某类题型分数*题目数量
                });
            }
            #endregion


            // The id that Add returns is the caller's newId; this method always reports Success
            // once it gets this far.
            newId = paperParamDal.Add(paperParam, true);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 更新试卷参数，更新时应该重新生成新的试卷
        /// </summary>
        /// <param name="paperParam"></param>
        /// <param name="updatedId"></param>
        /// <returns></returns>
        public Enum_Result Update(PaperParamBasic paperParam, out int updatedId)
        {
            // Stays as the original id unless ReCreate replaces it with the id of the newly
            // created scheme.
            updatedId = paperParam.Id.Value;
            var oriParam = paperParamDal.FindBy(paperParam.Id.Value);
            // A different solution means the scheme is removed (or sent to the recycle bin) and a
            // new one is created; any other change is saved in place under the same id.
            if (oriParam.PaperParamSolution != paperParam.PaperParamSolution) {
                ReCreate(oriParam, paperParam, out updatedId);
            }
            else {
                paperParamDal.Save(paperParam);
            }
            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取创建者ID
        /// </summary>
        /// <param name="paperParamId"></param>
        /// <returns></returns>
        public int GetCreaterID(int paperParamId) {
            var paperParam = paperParamDal.FindBy(paperParamId);
            if (paperParam != null)
            {
                // Returns -1 when the row is missing or has no author.
                return paperParam.AuthorID.GetValueOrDefault(-1);
            }
            return -1;
        }

        /// <summary>
        /// 根据排序字段进行排序
        /// </summary>
        private OrderByClause GetSortOrder(SortOrder sortOrder)
        {
            OrderByClause order = null;
            switch (sortOrder)
            {
                // Each Asc member passes true and each Desc member passes false.
                case SortOrder.AuthorAsc:
                    order = new OrderByClause("AuthorName", true);
                    break;
                case SortOrder.AuthorDesc:
                    order = new OrderByClause("AuthorName", false);
                    break;
                case SortOrder.CreatedTimeAsc:
                    order = new OrderByClause("CreatedTime", true);
                    break;
                case SortOrder.CreatedTimeDesc:
                    order = new OrderByClause("CreatedTime", false);
                    break;
                case SortOrder.ParamTypeAsc:
                    order = new OrderByClause("ParamType", true);
                    break;
                case SortOrder.ParamTypeDesc:
                    order = new OrderByClause("ParamType", false);
                    break;
                case SortOrder.UsedTimesAsc:
                    order = new OrderByClause("UsedTimes", true);
                    break;
                case SortOrder.UsedTimesDesc:
                    order = new OrderByClause("UsedTimes", false);
                    break;
            }
            return order;
        }

        /// <summary>
        /// 根据试卷参数信息查询所有试卷方案信息
        /// </summary>
        /// <param name="paperParam"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <param name="out"></param>
        /// <returns></returns>
        public Enum_Result RetrieveBrief(Filter_PaperParam paperParam, int rowsPerPage, int pageNum, SortOrder sortOrder, out DataList<PaperParamBasic> result, bool onlyCreaterOwnPaperParams = false)
        {
            // Writes into the caller's filter object: it forces enabled state and, when asked,
            // limits rows to the current user's schemes.
            paperParam.State = Enum_State.Enabled;
            if (onlyCreaterOwnPaperParams)
            {
                paperParam.AuthorID = CurrentUserId;
            }
            Query query = new Query();
            query.AddAndCriterion(paperParam.GetCriterions());
            query.AddOrderByClause(GetSortOrder(sortOrder));
            int count = 0;
            result = new DataList<PaperParamBasic>();
            // The DAL start row is 1-based: page 3 with 20 rows per page starts at row 41; count
            // receives the total before paging.
            result.data.rows = paperParamDal.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, out count) as List<PaperParamBasic>;
            result.count = count;
            return Enum_Result.Success;
        }


        public Enum_Result RetrieveBrief(int id, out PaperParamBasic paperParamBasic)
        {
            paperParamBasic = paperParamDal.FindBy(id);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 搜索试卷方案
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="paperParamId"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result RetrieveDetail<T>(int paperParamId, out DataList<PaperParam<T>> result) where T : PaperParamType, new()
        {
            result = new DataList<PaperParam<T>>();
            // Wraps the stored basic row in the typed PaperParam<T>; the list always holds this
            // one entity, so count is fixed at 1.
            PaperParam<T> entity = new PaperParam<T>(paperParamDal.FindBy(paperParamId)); 
            result.data.rows.Add(entity);
            result.count = 1;

            return Enum_Result.Success;
        }


        /// <summary>
        /// 删除试卷生成参数；如果被用过，则被放入回收站(逻辑删除)；如果没被用过，则直接删除
        /// </summary>
        /// <param name="paperParam"></param>
        /// <returns></returns>
        public Enum_Result Delete(int paperParamId)
        {
            // A scheme with no recorded use is removed physically; a used one is kept in the
            // recycle bin, so papers built from it can still point to it.
            if (!CheckUsed(paperParamId))
            {
                paperParamDal.Remove(paperParamId);
            }
            else
            {
                DeleteLogically(paperParamId);
            }
            return Enum_Result.Success;
        }

        /// <summary>
        /// 批量删除试卷生成参数
        /// </summary>
        /// <param name="paperParamIds"></param>
        /// <returns></returns>
        public Enum_Result Delete(int[] paperParamIds)
        {
            // Each id is deleted on its own with no shared transaction, so an exception partway
            // through leaves the earlier ids already deleted.
            for (int i = 0; i < paperParamIds.Length; i++)
            {
                Delete(paperParamIds[i]);
            }
            return Enum_Result.Success;
        }

        /// <summary>
        /// 使用过一次,次数加一
        /// </summary>
        /// <param name="paperParamId"></param>
        internal void AddUsed(int paperParamId) {
            var oriParam = paperParamDal.FindBy(paperParamId);
            PaperParamBasic newParam = new PaperParamBasic(paperParamId);
            // A null count becomes 1, and 3 becomes 4; only the id and the new count are put into
            // the saved entity.
            newParam.UsedTimes = !oriParam.UsedTimes.HasValue ? 1 : ++oriParam.UsedTimes;
            paperParamDal.Save(newParam);
        }

    }
}
