/*
 * Business layer for study resumes. The class creates, updates, lists by user and deletes entries
 * through a ComStudyResumeDAL shared statically by all instances. Writes check the nullable keys
 * first and return Fail without touching storage when one is missing. Reads and deletes always
 * report Success.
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
    public class ComStudyResumeBLL : BLL_Root
    {
        #region 构造函数
        public ComStudyResumeBLL()
            : base()
        {
        }
        public ComStudyResumeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region Create
        /// <summary>
        /// Requires UserID. On success id holds the key returned by Add; otherwise id stays 0 and
        /// Fail is returned.
        /// </summary>
        public Enum_Result Create(ComStudyResume StudyResume, out int id)
        {
            // 参数初始化区
            id = 0;
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (StudyResume.UserID.HasValue)
            {
                id = comStudyResumeDAL.Add(StudyResume);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        #region Update
        /// <summary>
        /// Id and UserID must both be set before Save runs; missing either gives Fail and no write.
        /// </summary>
        public Enum_Result Update(ComStudyResume StudyResume)
        {
            Enum_Result enumResult = Enum_Result.Fail;
            if (StudyResume.Id.HasValue)// 更新
            {
                if (StudyResume.UserID.HasValue)
                {
                    comStudyResumeDAL.Save(StudyResume);
                    enumResult = Enum_Result.Success;
                }
            }
            return enumResult;
        }

        #endregion

        #region 根据 userid 检索简历
        /// <summary>
        /// Returns every study resume whose filter criterion matches the given UserID. The status
        /// is always Success, whatever rows come back.
        /// </summary>
        public Enum_Result GetStudyResume(int UserID, out List<ComStudyResume> result)
        {
            result = new List<ComStudyResume>();

            Filter_ComStudyResume Filter_ComStudyResume = new Filter_ComStudyResume();
            Filter_ComStudyResume.UserID = UserID;

            Query query = new Query();
            // The filter's criterions are ANDed into a fresh query.
            query.AddAndCriterion(Filter_ComStudyResume.GetCriterions());
            result = comStudyResumeDAL.FindBy(query).ToList();
            return Enum_Result.Success;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Ids are removed one call at a time, with no transaction opened here. An empty array does
        /// nothing and still returns Success.
        /// </summary>
        public Enum_Result Delete(int[] ids)
        {
            foreach (var item in ids)
            {
                comStudyResumeDAL.Remove(item);
            }
            return Enum_Result.Success;
        }
        #endregion

        /// <summary>
        /// Static, so one DAL instance serves all ComStudyResumeBLL objects.
        /// </summary>
        private static ComStudyResumeDAL comStudyResumeDAL = new ComStudyResumeDAL();
    }
}
