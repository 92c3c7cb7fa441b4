/*
 * Records a move between departments and then places the teacher in the new group. Transfer adds
 * the ComInterDepartmental row through a static DAL. In the same call it updates the teacher's
 * NGroup_ID through a TeacherUserBLL created for the same acting user.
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
    public class ComInterDepartmentalBLL : BLL_Root
    {
        #region 构造函数
        public ComInterDepartmentalBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
            // The helper is built here with the same user id, so Transfer can use it straight
            // away.
            this.teacherUserBLL = new TeacherUserBLL(this.CurrentUserId);
        }
        #endregion
        private TeacherUserBLL teacherUserBLL;
        #region 调任
        /// <summary>
        /// 调任
        /// </summary>
        /// <param name="InterDepartmentalData">调任数据</param>
        /// <returns>返回结果</returns>
        public Enum_Result Transfer(ComInterDepartmental InterDepartmentalData)
        {
            // 参数初始化区
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (InterDepartmentalData.UserID.HasValue)
            {
                // The history row is added before the group change. No transaction spans the two
                // writes, so an exception from Update leaves the added row in place.
                comInterDepartmentalDAL.Add(InterDepartmentalData);
                //----更新用户组信息----
                TeacherUser teacherUser = new TeacherUser();
                teacherUser.Id = InterDepartmentalData.UserID;
                teacherUser.NGroup_ID = InterDepartmentalData.NGroup_ID;
                // The status returned by Update is not checked; Success depends only on the UserID
                // check.
                this.teacherUserBLL.Update(teacherUser);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        private static ComInterDepartmentalDAL comInterDepartmentalDAL = new ComInterDepartmentalDAL();
    }
}
