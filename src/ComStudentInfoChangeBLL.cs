/*
 * Sets up a StudentUserBLL bound to the acting user and two DALs shared statically by all
 * instances. The class declares no methods beyond its constructor.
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
    public class ComStudentInfoChangeBLL : BLL_Root
    {
        private StudentUserBLL studentUserBLL;

        #region 构造函数
        public ComStudentInfoChangeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
            // Built per instance with the same user id as this object.
            studentUserBLL = new StudentUserBLL(CurrentUserID);
        }
        #endregion

        /// <summary>
        /// Static, shared by every ComStudentInfoChangeBLL instance.
        /// </summary>
        private static ComStudentInfoChangeDAL comStudentInfoChangeDAL = new ComStudentInfoChangeDAL();
        private static _StudentInfoDAL _studentInfoDAL = new _StudentInfoDAL();
    }
}
