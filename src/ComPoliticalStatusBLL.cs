/*
 * Only the user-bound constructor is defined; the class has no operations of its own on political
 * status records.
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
    public class ComPoliticalStatusBLL : BLL_Root
    {
        #region 构造函数
        public ComPoliticalStatusBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        #endregion
    }
}
