/*
 * Business layer for organizations, working through a ComOrganizationDAL shared statically by all
 * instances. Update saves an entity that has both an Id and a non-empty Name. GetOrganization
 * loads one organization by id.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;
namespace BELDARIO.Exam.BLL
{
    public class ComOrganizationBLL : BLL_Root
    {
        #region construct method
        public ComOrganizationBLL()
            : base()
        {
        }
        public ComOrganizationBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion

        #region  Update
        public Enum_Result Update(ComOrganization Organization)
        {
            Enum_Result enumReuslt = Enum_Result.Fail;
            // Both conditions must hold; otherwise Fail is returned and nothing is saved.
            if (Organization.Id.HasValue && Organization.Name.Length > 0)// 更新
            {
                comOrganizationDAL.Save(Organization);
                enumReuslt = Enum_Result.Success;
            }
            return enumReuslt;
        }
        #endregion

        #region 根据 ID 获取单位
        public Enum_Result GetOrganization(int id, out ComOrganization result)
        {
            // Success is returned whatever FindBy yields, so the status does not tell whether a
            // row was found.
            result = comOrganizationDAL.FindBy(id);
            return Enum_Result.Success;
        }
        #endregion

        private static ComOrganizationDAL comOrganizationDAL = new ComOrganizationDAL();
    }
}
