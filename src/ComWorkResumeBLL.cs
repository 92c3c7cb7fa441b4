/*
 * Business layer for work resumes, mirroring the study-resume logic. Create, Update, GetWorkResume
 * and Delete all go through one ComWorkResumeDAL held statically for every instance. Writes return
 * Fail without any write when a required key is null, and reads and deletes always return Success.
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
    public class ComWorkResumeBLL : BLL_Root
    {
        #region 构造函数
        public ComWorkResumeBLL()
            : base()
        {
        }
        public ComWorkResumeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region Create
        /// <summary>
        /// UserID is required. id receives the key returned by Add, or stays 0 when the check
        /// fails.
        /// </summary>
        public Enum_Result Create(ComWorkResume WorkResume, out int id)
        {
            // 参数初始化区
            id = 0;
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (WorkResume.UserID.HasValue)
            {
                id = comWorkResumeDAL.Add(WorkResume);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region Update
        /// <summary>
        /// Save runs only when both Id and UserID are present; otherwise Fail is returned.
        /// </summary>
        public Enum_Result Update(ComWorkResume WorkResume)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            if (WorkResume.Id.HasValue)// 更新
            {
                if (WorkResume.UserID.HasValue)
                {
                    comWorkResumeDAL.Save(WorkResume);
                    enumResult = Enum_Result.Success;
                }
            }
            return enumResult;
        }

        #endregion

        #region 根据 userid 检索简历
        /// <summary>
        /// Lists all work resumes of one user. The status is always Success.
        /// </summary>
        public Enum_Result GetWorkResume(int UserID, out List<ComWorkResume> result)
        {
            result = new List<ComWorkResume>();

            Filter_ComWorkResume Filter_ComWorkResume = new Filter_ComWorkResume();
            Filter_ComWorkResume.UserID = UserID;

            // Here the filter builds the query itself through ConvertToQuery, instead of
            // criterions being added to a new Query.
            result = comWorkResumeDAL.FindBy(Filter_ComWorkResume.ConvertToQuery()).ToList();
            return Enum_Result.Success;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Each id is removed by a separate call, with no transaction opened here. An empty array
        /// removes nothing and still returns Success.
        /// </summary>
        public Enum_Result Delete(int[] ids)
        {
            foreach (var item in ids)
            {
                comWorkResumeDAL.Remove(item);
            }
            return Enum_Result.Success;
        }
        #endregion

        /// <summary>
        /// Static, shared by every ComWorkResumeBLL instance.
        /// </summary>
        private static ComWorkResumeDAL comWorkResumeDAL = new ComWorkResumeDAL();
    }
}
