/*
 * Business layer for dimission records, with the same shape as the departure logic. Add inserts a
 * record once it has a UserID. Retrive returns one page plus the total count. Retrieve returns all
 * records of one user. Queries come from a Filter_DimissionData's criterions combined with AND,
 * and all calls go through one ComDimissionDataDAL held statically for every instance.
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
    public class ComDimissionDataBLL : BLL_Root
    {
        #region 构造函数
        public ComDimissionDataBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region  Add
        /// <summary>
        /// UserID is the only required field. On success id holds the key returned by Add;
        /// otherwise id stays 0 and Fail is returned.
        /// </summary>
        public Enum_Result Add(ComDimissionData dimissionData, out int id)
        {
            // 参数初始化区
            id = 0;
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (dimissionData.UserID.HasValue)
            {
                id = comDimissionDataDAL.Add(dimissionData);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region 检索离任列表
        public Enum_Result Retrive(Filter_DimissionData fDimissionData, int RowsPerPage, int CurrentPageNo, out DataList<ComDimissionData> result)
        {
            Enum_Result enumResult = Enum_Result.Fail;

            result = new DataList<ComDimissionData>();
            Query query = new Query();

            // The filter's criterions are joined with AND into the query.
            query.AddAndCriterion(fDimissionData.GetCriterions());
            int totalCount = 0;

            // The first row passed to FindBy counts from 1: page 2 at 10 rows per page starts at
            // (2 - 1) * 10 + 1 = 11. totalCount is filled through ref and copied into
            // result.count.
            result.data.rows = comDimissionDataDAL.FindBy(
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
        /// The filter carries only the given UserID, so all of that user's dimission rows are
        /// returned in one list, without paging.
        /// </summary>
        public Enum_Result Retrieve(int UserID, out List<ComDimissionData> datas)
        {
            Filter_DimissionData fDimissionData = new Filter_DimissionData();
            fDimissionData.UserID = UserID;
            datas = new List<ComDimissionData>();
            Enum_Result result = Enum_Result.Fail;
            if (fDimissionData.UserID.HasValue)
            {
                Query query = new Query();
                query.AddAndCriterion(fDimissionData.GetCriterions());
                
                datas = comDimissionDataDAL.FindBy(query).ToList();
                result = Enum_Result.Success;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Static, shared by every ComDimissionDataBLL object.
        /// </summary>
        private static ComDimissionDataDAL comDimissionDataDAL = new ComDimissionDataDAL();
    }
}
