/*
 * Business layer for campus records. Each method checks one or two nullable keys on the entity and
 * then hands the work to a single ComCampusBaseInfoDAL shared by every instance of the class.
 * Create and Update return Fail without touching storage when a key check fails, while Delete and
 * Retrieve always return Success. Retrieve turns the filter's criterions into an AND query before
 * calling FindBy.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.SQLServerDAL;
namespace BELDARIO.Exam.BLL
{
    public class ComCampusBaseInfoBLL : BLL_Root
    {
        #region 构造函数
        public ComCampusBaseInfoBLL()
            : base()
        {
        }
        public ComCampusBaseInfoBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region Create
        /// <summary>
        /// Requires SchoolID. On success id holds the key returned by Add; otherwise id stays 0,
        /// nothing is written and Fail is returned.
        /// </summary>
        public Enum_Result Create(ComCampusBaseInfo CampusInfo, out int id)
        {
            // 参数初始化区
            id = 0;
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (CampusInfo.SchoolID.HasValue)
            {
                id = comCampusBaseInfoDAL.Add(CampusInfo);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region Update
        /// <summary>
        /// Both SchoolID and Id must be set before Save runs. If either is missing the result is
        /// Fail and nothing is written.
        /// </summary>
        public Enum_Result Update(ComCampusBaseInfo CampusInfo)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            if (CampusInfo.SchoolID.HasValue)// 更新
            {
                if (CampusInfo.Id.HasValue)
                {
                    comCampusBaseInfoDAL.Save(CampusInfo);
                    enumResult = Enum_Result.Success;
                }
            }
            return enumResult;
        }

        #endregion

        #region Delete
        /// <summary>
        /// Each id is removed by its own call, with no transaction opened here. An empty array
        /// removes nothing and still returns Success.
        /// </summary>
        public Enum_Result Delete(int[] ids)
        {
            foreach (var item in ids)
            {
                comCampusBaseInfoDAL.Remove(item);
            }
            return Enum_Result.Success;
        }
        #endregion

        #region Retrieve
        public Enum_Result Retrieve(Filter_ComCampusBaseInfo fCampusBaseInfo, out List<ComCampusBaseInfo> result)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            result = new List<ComCampusBaseInfo>();
            Query query = new Query();

            // Every criterion produced by the filter is combined with AND into one query.
            query.AddAndCriterion(fCampusBaseInfo.GetCriterions());

            result = comCampusBaseInfoDAL.FindBy(query).ToList();
            enumResult = Enum_Result.Success;
            return enumResult;
        }
        #endregion

        /// <summary>
        /// Static, so one DAL instance serves all ComCampusBaseInfoBLL objects.
        /// </summary>
        private static ComCampusBaseInfoDAL comCampusBaseInfoDAL = new ComCampusBaseInfoDAL();
    }
}
