/*
 * Manages the records that bind a user to an exam under an identity type, all through one static
 * DAL. Create checks the exam, user, type and uniqueness before inserting. The batch Create and
 * Reset repeat single creates inside a TransactionScope, so a failed check in the middle discards
 * the whole batch. GetIdentityType is the core lookup: it returns the bound types and adds the
 * exam-manager type for users holding that permission. IsManagerOfExam, IsOneOfExamsManager and
 * HasJudgeOfPermision all build on it, and both Deletes report whether anything matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ExamIdentityUserBindInfosBLL : BLL_Root
    {
        public ExamIdentityUserBindInfosBLL() { }
        /// <summary>
        /// Passes the current user ID to BLL_Root, where the two-argument IsManagerOfExam reads it
        /// back as base.CurrentUserId.
        /// </summary>
        public ExamIdentityUserBindInfosBLL(int CurrentUserID) :
            base(CurrentUserID)
        {
        }
        #region "Data Access Layer"
        /// <summary>
        /// Static, so it is shared by every instance, including the ones the batch methods create.
        /// </summary>
        private static ExamIdentityUserBindInfosDAL examIdentityUserBindInfosDAL = new ExamIdentityUserBindInfosDAL();
        #endregion

        #region "Create"
        /// <summary>
        /// 创建考试身份绑定信息
        /// </summary>
        /// <param name="examIdentityUserBindInfos"></param>
        /// <returns></returns>
        public int Create(ExamIdentityUserBindInfos examIdentityUserBindInfos)
        {
            /* check */
            #region "check"
            if (examIdentityUserBindInfos.Id.HasValue)
            {
                // The ID is produced by the insert, so an entity that already carries one is
                // rejected.
                throw new ApplicationException("该方法不能指定实体ID");
            }
            if (!examIdentityUserBindInfos.IdentityType.HasValue)
            {
                throw new ApplicationException("必须指定老师在考试中的身份类型");
            }
            // The exam ID must be set and must resolve to an existing exam; the || short-circuits,
            // so Retrieve is only called with a value.
            if (!examIdentityUserBindInfos.ExamID.HasValue || new ExamBLL().Retrieve(examIdentityUserBindInfos.ExamID.Value) == null)
            {
                throw new ApplicationException("指定的考试ID无效");
            }
            UserInfo userInfo = null;
            // The user is looked up with only the ID column loaded, and a null out value means no
            // such user.
            new UserBLL().Retrieve(examIdentityUserBindInfos.UserID.Value, out userInfo, "ID");
            if (userInfo == null)
            {
                throw new ApplicationException("指定的用户ID无效");
            }
            // Uniqueness covers the exam, identity type and user together, so one user may hold
            // several types in the same exam.
            Filter_ExamIdentityUserBindInfos filter_ExamIdentityUserBindInfos = new Filter_ExamIdentityUserBindInfos()
            {
                ExamID = examIdentityUserBindInfos.ExamID,
                IdentityType = examIdentityUserBindInfos.IdentityType,
                UserID = examIdentityUserBindInfos.UserID
            };
            // Only the ID column is fetched, because only the count matters.
            if (examIdentityUserBindInfosDAL.FindBy(filter_ExamIdentityUserBindInfos.ConvertToQuery(), "ID").Count > 0)
            {
                throw new ApplicationException("指定的记录已经存在，无需重新添加");
            }
            #endregion

            /* execute */
            #region "execute"
            var id = examIdentityUserBindInfosDAL.Add(examIdentityUserBindInfos);
            // Returns the ID the DAL gives the new record.
            return id;
            #endregion
        }

        /// <summary>
        /// 批量为指定考试中指定身份的用户绑定配置信息
        /// </summary>
        /// <param name="UserIDs">用户的ID集合</param>
        /// <param name="ExamID">指定考试的ID</param>
        /// <param name="IdentityType">该用户在考试中的身份几个</param>
        /// <returns></returns>
        public bool Create(List<int> UserIDs, int ExamID, Enum_ExamIdentityType IdentityType)
        {
            // Every single Create runs inside this scope. An exception from any check leaves
            // Complete uncalled, so the inserts already made for earlier users in the list are
            // rolled back with it.
            using (TransactionScope scope = new TransactionScope())
            {
                // Created without a current user, because Create does not read it.
                var examIdentityUserBindInfosBLL = new ExamIdentityUserBindInfosBLL();
                UserIDs.ForEach(p =>
                {
                    var ExamIdentityUserBindInfos = new ExamIdentityUserBindInfos()
                    {
                        ExamID = ExamID,
                        IdentityType = IdentityType,
                        UserID = p
                    };
                    examIdentityUserBindInfosBLL.Create(ExamIdentityUserBindInfos);
                });
                scope.Complete();
                // Failures surface as exceptions, never as false.
                return true;
            }
        }
        #endregion

        #region "Retrieve"
        /// <summary>
        /// 获取指定用户在指定考试的身份
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public IEnumerable<Enum_ExamIdentityType> GetIdentityType(int ExamID, int UserID)
        {
            // Starts empty, so a user with no bindings and no permission gets an empty list rather
            // than null.
            var result = new List<Enum_ExamIdentityType>();
            var Filter_ExamIdentityUserBindInfos = new Filter_ExamIdentityUserBindInfos() { ExamID = ExamID, UserID = UserID };
            IList<ExamIdentityUserBindInfos> examIdentityUserBindInfosEntities =
                examIdentityUserBindInfosDAL.FindBy(Filter_ExamIdentityUserBindInfos.ConvertToQuery(), "IdentityType");
            if (examIdentityUserBindInfosEntities.Count > 0)
            {
                // Distinct collapses repeated bindings of the same type.
                result = examIdentityUserBindInfosEntities.Select(
                    x => x.IdentityType.Value).Distinct().ToList();
            }

            //将拥有管理指定考试权限的管理员加入到改用户的考试身份中
            if (!result.Contains(Enum_ExamIdentityType.管理指定考试的管理员) &&
                new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(UserID, Enum_Operations.管理指定考试, false))
            {
                // A user holding the 管理指定考试 operation counts as 管理指定考试的管理员 in every exam, whether
                // bound or not. The Contains check keeps the type from appearing twice.
                result.Add(Enum_ExamIdentityType.管理指定考试的管理员);
            }
            return result;
        }

        /// <summary>
        /// 获取含有模式的ExamID
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Enum_ExamIdentityTypes"></param>
        /// <returns></returns>
        public IEnumerable<int> GetExamIDByIdentityTypeAndUserID(int UserID, IEnumerable<Enum_ExamIdentityType> Enum_ExamIdentityTypes)
        {
            var result = new List<int>();
            // A null or empty type list is rejected before any query is built.
            if (Enum_ExamIdentityTypes == null || Enum_ExamIdentityTypes.Count() == 0)
            {
                throw new ApplicationException("需要指定至少一个身份类型");
            }
            var query = new Query();
            var Filter_ExamIdentityUserBindInfos_1 = new Filter_ExamIdentityUserBindInfos() { UserID = UserID };
            var Filter_ExamIdentityUserBindInfos_2 = new Filter_ExamIdentityUserBindInfos() { IdentityTypes = Enum_ExamIdentityTypes.ToList() };
            // The query uses the and operator; the user criteria are added as AND criteria and the
            // type criteria as OR criteria.
            query.QueryOperator = Query.Enum_QueryOperator.and;
            query.AddAndCriterion(Filter_ExamIdentityUserBindInfos_1.GetCriterions());
            query.AddOrCriterion(Filter_ExamIdentityUserBindInfos_2.GetCriterions());
            // Only ExamID is loaded, and no Distinct is applied, so an exam bound under several of
            // the types appears once per binding.
            var examIdentityUserBindInfosEntities = examIdentityUserBindInfosDAL.FindBy(query, "ExamID");
            if (examIdentityUserBindInfosEntities.Count > 0)
            {
                result = examIdentityUserBindInfosEntities.Select(x => x.ExamID.Value).ToList();
            }
            return result;
        }

        /// <summary>
        /// 通用查询。
        /// </summary>
        /// <param name="f_e"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public IList<ExamIdentityUserBindInfos> Retrieve(Filter_ExamIdentityUserBindInfos f_e, IEnumerable<string> prop = null)
        {
            // prop limits the loaded columns; a null prop is passed straight to the DAL.
            var entities = examIdentityUserBindInfosDAL.FindBy(f_e.ConvertToQuery(), prop);
            return entities;
        }


        /// <summary>
        /// 根据指定用户ID和考试身份集合获得该用户有该考试权限的考试ID列表
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="IdentityTypes"></param>
        /// <returns></returns>
        public IEnumerable<int> GetExamIDByPermision(int UserID, params Enum_ExamIdentityType[] IdentityTypes)
        {
            // Matches the user's bindings under any of the given types.
            var f_eibib = new Filter_ExamIdentityUserBindInfos() { UserID = UserID, IdentityTypes = IdentityTypes.ToList() };
            IEnumerable<ExamIdentityUserBindInfos> ExamIdentityUserBindInfosEntities = Retrieve(f_eibib);
            // Select is deferred, so ExamID.Value is read only when the caller enumerates, and
            // repeated exam IDs are kept.
            var examIds = ExamIdentityUserBindInfosEntities.Select(x => x.ExamID.Value);
            return examIds;
        }

        public string GetJudgeManagerNamesByExamID(int ExamID, Enum_ExamIdentityType IdentityType)
        {
            // Only UserID is loaded, since only the list of users is needed.
            var props = new string[] { "UserID" };
            var filter = new Filter_ExamIdentityUserBindInfos() { ExamID = ExamID, IdentityType = IdentityType };
            var ExamIdentityUserBindInfosEntities = Retrieve(filter, props);
            var userIDs = ExamIdentityUserBindInfosEntities.Select(p => p.UserID.Value).ToList();
            // User names and real names are taken from the same users sequence in the same order,
            // so the entries at each index belong to one user.
            var users = new UserBLL().Retrieve(userIDs);
            var userNames = users.Select(x => x.UserName).ToList();
            var realNames = users.Select(x => x.RealName).ToList();
            // The format puts each user's real name in full-width brackets after the user name,
            // followed by a comma.
            var result = JudgeManageBLL.GetUserNameAndRealNameString(userNames, realNames, "{0}（{1}）,");
            return result;
        }

        #endregion

        #region "Auxiliary Methods"

        #region IsManagerOfExam
        /// <summary>
        /// 指定用户是否是某考试的哪种身份的管理者
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <param name="ExamIdentityType"></param>
        /// <returns></returns>
        public bool IsManagerOfExam(int ExamID, int UserID, Enum_ExamIdentityType ExamIdentityType)
        {
            // Goes through GetIdentityType, so the permission-derived manager type also counts
            // here.
            var IdentityTypes = (IEnumerable<Enum_ExamIdentityType>)GetIdentityType(ExamID, UserID);

            bool result = false;
            if (IdentityTypes.Contains(ExamIdentityType))
            {
                result = true;
            }
            return result;

        }

        /// <summary>
        /// 用当前用户作为指定用户的仿真
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="ExamIdentityType"></param>
        /// <returns></returns>
        public bool IsManagerOfExam(int ExamID, Enum_ExamIdentityType ExamIdentityType)
        {
            // Checks the user this BLL was constructed with.
            return IsManagerOfExam(ExamID, base.CurrentUserId, ExamIdentityType);
        }

        /// <summary>
        /// 判断一组钟考试中是否有一个符合的。
        /// </summary>
        /// <param name="ExamIDs"></param>
        /// <param name="UserID"></param>
        /// <param name="ExamIdentityType"></param>
        /// <returns></returns>
        public bool IsOneOfExamsManager(List<int> ExamIDs, int UserID, Enum_ExamIdentityType ExamIdentityType)
        {
            bool result = false;
            // Stops at the first matching exam, and an empty list yields false. Each pass repeats
            // the binding query and the permission check.
            for (int i = 0; i < ExamIDs.Count; i++)
            {
                if (IsManagerOfExam(ExamIDs[i], UserID, ExamIdentityType))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion

        #region "Delete"
        /// <summary>
        /// 根据实体ID删除一个记录
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public bool Delete(int ID)
        {
            // Looks the record up first, so a missing ID returns false instead of reaching Remove.
            if (examIdentityUserBindInfosDAL.FindBy(ID) == null)
            {
                return false;
            }
            examIdentityUserBindInfosDAL.Remove(ID);
            return true;
        }

        /// <summary>
        /// 根据筛选条件删除对应记录
        /// </summary>
        /// <param name="filter_ExamIdentityUserBindInfos"></param>
        /// <returns></returns>
        public bool Delete(Filter_ExamIdentityUserBindInfos filter_ExamIdentityUserBindInfos)
        {
            // The existence check and the removal build their queries from the same filter.
            if (examIdentityUserBindInfosDAL.FindBy(filter_ExamIdentityUserBindInfos.ConvertToQuery()).Count == 0)
            {
                return false;
            }
            examIdentityUserBindInfosDAL.Remove(filter_ExamIdentityUserBindInfos.ConvertToQuery());
            return true;
        }
        #endregion

        #region "Update"
        /// <summary>
        /// 重置指定考试的一种类型的用户配置
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examIdentityType"></param>
        /// <param name="userIds"></param>
        public void Reset(IEnumerable<int> userIds, int examId, Enum_ExamIdentityType examIdentityType)
        {
            var filter = new Filter_ExamIdentityUserBindInfos() { ExamID = examId, IdentityType = examIdentityType };
            // Delete and recreate share one scope. If any Create throws, for example on an unknown
            // user ID, Complete is never reached and the removal is undone too.
            using (var transScope = new TransactionScope())
            {
                //首先删掉所有
                examIdentityUserBindInfosDAL.Remove(filter.ConvertToQuery());
                foreach (var userId in userIds)
                {
                    // this.Create applies all the single-record checks again for each user.
                    this.Create(new ExamIdentityUserBindInfos() { ExamID = examId, IdentityType = examIdentityType, UserID = userId });
                }

                transScope.Complete();
            }
        }


        #endregion

        public bool HasJudgeOfPermision(int UserID)
        {
            // Starts true and becomes false only when none of the four checks holds.
            bool Result = true;
            UserRoleRangeBindInfosBLL userRoleRangeBindInfosBLL = new UserRoleRangeBindInfosBLL();
            ExamBLL examBLL = new ExamBLL();
            // Every exam ID is scanned, so the number of lookups grows with the number of exams.
            List<int> ExamIDs = examBLL.GetAllExamIDs();

            //UserID是第三、第五类的管理管理者
            bool IsManager_3 = IsOneOfExamsManager(ExamIDs, UserID, Enum_ExamIdentityType.阅卷管理员);
            bool IsManager_5 = IsOneOfExamsManager(ExamIDs, UserID, Enum_ExamIdentityType.管理指定考试的管理员);

            //或者是创建考试的老师，或者是管理员
            bool IsExamCreator = new ExamBLL(UserID).IHaveCreateSomeExam();
            // This is the same permission GetIdentityType already checks, so IsManager_5 is also
            // true for such a user whenever at least one exam exists.
            bool IsAdmin = userRoleRangeBindInfosBLL.CheckSpecialPermisionOfUser(UserID,
                    Enum_Operations.管理指定考试, false);

            // Any one of the four conditions is enough to keep the result true.
            if (!IsManager_3 && !IsManager_5 && !IsExamCreator && !IsAdmin)
            {
                Result = false;
            }
            return Result;
        }
        #endregion
    }
}
