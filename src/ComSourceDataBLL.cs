/*
 * Adds and updates source records through a ComSourceDataDAL shared statically by all instances.
 * When a required key is missing, Fail is reported without any write.
 */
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
    public class ComSourceDataBLL : BLL_Root
    {
        #region 构造函数
        public ComSourceDataBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region Add
        /// <summary>
        /// 来源
        /// </summary>
        /// <param name="SourceData">来源</param>
        /// <returns>返回结果</returns>
        public Enum_Result Add(ComSourceData SourceData)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            // UserID is required. The key returned by Add is not passed back to the caller.
            if (SourceData.UserID.HasValue)
            {
                comSourceDataDAL.Add(SourceData);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region Update
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="SourceData">来源</param>
        /// <returns>返回结果</returns>
        public Enum_Result Update(ComSourceData SourceData)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            // Update needs both Id and UserID; the nested checks give Fail if either is null.
            if (SourceData.Id.HasValue)
            {
                if (SourceData.UserID.HasValue)
                {
                    comSourceDataDAL.Save(SourceData);
                    enumResult = Enum_Result.Success;
                }
            }
            return enumResult;
        }
        #endregion

        /// <summary>
        /// Static, so one DAL instance serves all ComSourceDataBLL objects.
        /// </summary>
        private static ComSourceDataDAL comSourceDataDAL = new ComSourceDataDAL();
    }
}
