/*
 * Records a personnel change and then moves the teacher into the new group. Transfer adds the
 * ComPersonnelChange row through a static DAL. It then updates the teacher's Group_ID through a
 * TeacherUserBLL bound to the same acting user.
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
    public class ComPersonnelChangeBLL : BLL_Root
    {
        #region 构造函数
        public ComPersonnelChangeBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
            // Created here with the same user id, so the group update runs for the same user as
            // this object.
            this.teacherUserBLL = new TeacherUserBLL(this.CurrentUserId);
        }
        #endregion
        private TeacherUserBLL teacherUserBLL;
        #region 调动
        /// <summary>
        /// 调动
        /// </summary>
        /// <param name="PersonnelChangeData">调动数据</param>
        /// <returns>返回结果</returns>
        public Enum_Result Transfer(ComPersonnelChange PersonnelChangeData)
        {
            // 参数初始化区
            Enum_Result enumResult = Enum_Result.Fail;

            // 实体检查
            if (PersonnelChangeData.UserID.HasValue)
            {
                // The change row is written first. No transaction covers this write and the later
                // group update, so an exception from Update keeps the added row.
                comPersonnelChangeDAL.Add(PersonnelChangeData);
                enumResult = Enum_Result.Success;
                //----更新用户组别信息----
                TeacherUser teacherUser = new TeacherUser();
                teacherUser.Id = PersonnelChangeData.UserID;
                // Only Id and Group_ID are set on the entity passed to Update.
                teacherUser.Group_ID = PersonnelChangeData.Group_ID;
                // The result of Update is not checked; the outcome rests on the UserID check
                // alone.
                this.teacherUserBLL.Update(teacherUser);
                enumResult = Enum_Result.Success;
            }
            return enumResult;
        }
        #endregion

        private static ComPersonnelChangeDAL comPersonnelChangeDAL = new ComPersonnelChangeDAL();
    }
}
