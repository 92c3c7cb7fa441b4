/*
 * Business layer for departure records. Departure inserts a record once it has a UserID. Retrive
 * returns one page of matches together with a total count. Retrieve lists every record for one
 * user. Both reads build an AND query from a Filter_DepartureData's criterions and pass it to a
 * ComDepartureDataDAL shared statically by all instances.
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
using DataAdapter;
namespace BELDARIO.Exam.BLL
{
    public class ComDepartureDataBLL : BLL_Root
    {
        #region 构造函数
        public ComDepartureDataBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region  出行
        /// <summary>
        /// Needs UserID. id receives the new key from Add, or stays 0 with Fail when UserID is
        /// missing.
        /// </summary>
        public Enum_Result Departure(ComDepartureData DepartureData, out int id)
        {
            // 参数初始化区
            id = 0;
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (DepartureData.UserID.HasValue)
            {
                id = comDepartureDataDAL.Add(DepartureData);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region 检索出行列表
        public Enum_Result Retrive(Filter_DepartureData fDepartureData, int RowsPerPage, int CurrentPageNo, out DataList<ComDepartureData> result)
        {
            Enum_Result enumResult = Enum_Result.Fail;

            result = new DataList<ComDepartureData>();
            Query query = new Query();

            // The filter's criterions are ANDed into the query before paging is applied.
            query.AddAndCriterion(fDepartureData.GetCriterions());
            int totalCount = 0;

            // The start row is 1-based: page 3 with 20 rows per page gives (3 - 1) * 20 + 1 = 41.
            // FindBy writes totalCount through ref, and that value becomes result.count.
            result.data.rows = comDepartureDataDAL.FindBy(
                query,
                (CurrentPageNo - 1) * RowsPerPage + 1,
                RowsPerPage,
                ref totalCount).ToList();
            result.count = totalCount;
            enumResult = Enum_Result.Success;
            return enumResult;
        }
        #endregion

        #region 检索
        /// <summary>
        /// Builds a filter that sets only UserID, so the query is narrowed by that user alone.
        /// Every matching row is returned, without paging.
        /// </summary>
        public Enum_Result Retrieve(int UserID, out List<ComDepartureData> datas)
        {
            Filter_DepartureData fDepartureData = new Filter_DepartureData();
            fDepartureData.UserID = UserID;
            datas = new List<ComDepartureData>();
            Enum_Result result = Enum_Result.Fail;
            if (fDepartureData.UserID.HasValue)
            {
                Query query = new Query();
                query.AddAndCriterion(fDepartureData.GetCriterions());

                datas = comDepartureDataDAL.FindBy(query).ToList();
                result = Enum_Result.Success;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Static, so one DAL instance serves every ComDepartureDataBLL object.
        /// </summary>
        private static ComDepartureDataDAL comDepartureDataDAL = new ComDepartureDataDAL();
    }
}
