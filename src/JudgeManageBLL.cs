/*
 * Sets up marking groups for an exam and runs three-stage marking on top of them. Creating a group
 * stores the group, binds its knowledge points (KpIDs) with their counts of subjective submitted
 * answer details, splits the task total across the teachers, and writes one JudgerAndASDBindInfo
 * task row per answer detail per required mark, all in one TransactionScope. Round-1 teachers
 * fetch work through GetJudingASDByJudger and score through JudgeScoreByJudger. Once an answer
 * detail has its required number of scores, an AmbiguousDetails row holds either a final score or
 * an open disagreement. Group leaders, then experts, claim and settle those rows. Every instance
 * shares the static DAL fields, and a UserID of -1 on a task row means the row belongs to no
 * teacher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Filter;
using Framework.SQL;
using System.Collections;
using Framework.Model;
using System.Transactions;
using BELDARIO.Exam.Enum;
using System.Data.SqlClient;
using BELDARIO.Exam.BLL.OtherComponents;

namespace BELDARIO.Exam.BLL
{
    public class JudgeManageBLL : BLL_Root
    {
        /// <summary>
        /// Serves two roles: the UserID stored on task rows that belong to no teacher
        /// (AddTaskForJudger and GetUnAllocatedTaskSize filter on it), and the "nothing found"
        /// return value of GetJGroupIDByGLeaderID and GetTop1JudgeDetailWhichUnfinishedOnRound1.
        /// </summary>
        private const int NoneAllocatedFlag = -1;
        /// <summary>
        /// 阅卷分组
        /// </summary>
        static JudgeGroupDAL judgeGroupDAL = new JudgeGroupDAL();

        /// <summary>
        /// 阅卷分组相关试题
        /// </summary>
        static JudgeGroupAndKpBindinfosDAL judgeGroupAndKpBindinfosDAL = new JudgeGroupAndKpBindinfosDAL();

        /// <summary>
        /// 阅卷分组相关阅卷老师信息
        /// </summary>
        static JudgeGroupAndUserBindinfosDAL judgeGroupAndUserBindinfosDAL = new JudgeGroupAndUserBindinfosDAL();

        /// <summary>
        ///分歧详情数据访问层对象
        /// </summary>
        static AmbiguousDetailsDAL ambiguousDetailsDAL = new AmbiguousDetailsDAL();

        /// <summary>
        ///答题卡数据访问层对象
        /// </summary>
        static AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();

        /// <summary>
        /// ASD(AnswerSheetDetail)数据访问层对象
        /// </summary>
        static AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();

        /// <summary>
        ///阅卷工作分配数据访问层对象
        /// </summary>
        static JudgerAllocateDAL judgerAllocateDAL = new JudgerAllocateDAL();

        /// <summary>
        ///考试数据访问层对象
        /// </summary>
        static ExamDAL examDAL = new ExamDAL();

        /// <summary>
        ///评分详情数据访问层对象
        /// </summary>
        static JudgeDetailDAL judgeDetailDAL = new JudgeDetailDAL();

        /// <summary>
        ///判卷工作分配数据访问层对象
        /// </summary>
        static JudgerAndASDBindInfoDAL judgerAndASDBindInfoDAL = new JudgerAndASDBindInfoDAL();

        /// <summary>
        /// 阅卷分组名称
        /// </summary>
        public enum EnumJGroupName
        {
            /// <summary>
            /// 一 is 1 and each later member is one higher, up to 二十 = 20, with N pinned at 21.
            /// GetEnumValueByName matches member names as text and GetJGroupName formats them into
            /// group names, so renaming a member changes how stored group names parse.
            /// </summary>
            一 = 1, 二, 三, 四, 五, 六, 七, 八, 九, 十,
            十一, 十二, 十三, 十四, 十五,
            十六, 十七, 十八, 十九, 二十,
            N = 21
        }

        /// <summary>
        /// Enum.GetNames returns names ordered by value, and the values here run 1, 2, …, 21 with
        /// no gaps, so enumNames[i] always pairs with enumValues[i] = i + 1. This field must stay
        /// above enumValues because static initializers run in textual order.
        /// </summary>
        public static string[] enumNames = System.Enum.GetNames(typeof(EnumJGroupName));

        /// <summary>
        /// Holds 1 through enumNames.Count(), i.e. 1..21, which is both the value lookup table for
        /// GetEnumValueByName and the candidate list scanned by GetDefaultJGroupNameOnCreate.
        /// </summary>
        public static int[] enumValues = GetArrayByCount(enumNames.Count());

        /// <summary>
        /// 阅卷组之间的比较器，组名从小到大排序
        /// </summary>
        public class JGroupNameComparer : IComparer<string>
        {
            /// <summary>
            /// Orders names by their parsed group number instead of by string, so 第三组 against 第十一组
            /// gives 3 - 11 = -8 and 三 sorts first. Names that do not parse count as 0 and sort
            /// ahead of 第一组.
            /// </summary>
            public int Compare(string n1, string n2)
            {
                int valueOfN2 = GetEnumValueByName(n2);
                int valueOfN1 = GetEnumValueByName(n1);
                return valueOfN1 - valueOfN2;
            }
        }

        #region 构造函数
        public JudgeManageBLL() { }
        public JudgeManageBLL(int UserID) : base(UserID) { }
        #endregion

        #region 阅卷分组查询
        /// <summary>
        /// 查看该阅卷组在某场考试中是否被用了
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        private bool IsOccupy(string groupName, int ExamID)
        {
            Filter_JudgeGroup filter = new Filter_JudgeGroup();
            filter.ExamID = ExamID;
            filter.Name = groupName;
            // Passes NeedKpAndUserInfo as true, so for any matching group the KP and teacher
            // details are also loaded before the count is checked.
            IList<JudgeGroup> groups = this.Retrieve(filter, true);
            if (groups.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// 获得阅卷分组(并让组名从小到大排序，即：从一组开始到N组)
        /// </summary>
        /// <param name="filter_JudgeGroup"></param>
        /// <param name="NeedKpAndUserInfo">是否需要试题信息（如：试题名 + 试题总量）和阅卷教师信息（如：名字 + 工号）</param>
        /// <returns></returns>
        public IList<JudgeGroup> Retrieve(Filter_JudgeGroup filter_JudgeGroup, bool NeedKpAndUserInfo = true)
        {
            // A null filter yields null rather than an empty list. A filter without an ExamID
            // throws, because the KP lookup that follows needs an exam.
            if (filter_JudgeGroup == null) return null;
            IList<JudgeGroup> judgeGroups;
            if (filter_JudgeGroup.ExamID == null)
                throw new ApplicationException("必须指定考试");
            judgeGroups = judgeGroupDAL.FindBy(filter_JudgeGroup.ConvertToQuery());
            if (judgeGroups.Count > 0)
            {
                JGroupNameComparer comparer = new JGroupNameComparer();
                // Sorting with JGroupNameComparer puts groups in numeric order (第二组 before 第十组),
                // and callers such as GetDefaultGroupIDByExamID rely on the first element being
                // the lowest-numbered group.
                judgeGroups = judgeGroups.OrderBy(x => x.Name, comparer).ToList();
                if (NeedKpAndUserInfo)
                {
                    // ExamID.Value cannot be null here because of the check above. The ref list is
                    // filled in place with KpInfos, UserInfos and the leader display name.
                    InitJGroupKPAndUserInfo(ref judgeGroups, filter_JudgeGroup.ExamID.Value);//添加所有的试题信息
                }
            }
            return judgeGroups;
        }

        /// <summary>
        /// 初始化每个阅卷组的试题信息与阅卷教师信息
        /// </summary>
        /// <param name="JGs"></param>
        /// <param name="ExamID"></param>
        private void InitJGroupKPAndUserInfo(ref IList<JudgeGroup> JGs, int ExamID)
        {
            // Instead of querying per group, this loads the KP bindings and user bindings for all
            // groups in one query each, plus the user records for members and leaders in one
            // UserBLL call, then matches them in memory per group.
            List<int> JGroupIDs = JGs.Select(x => x.Id.Value).ToList();

            Filter_JudgeGroupAndKpBindinfos f_JGKP = new Filter_JudgeGroupAndKpBindinfos();
            f_JGKP.JudgeGroupIDs = JGroupIDs;
            IList<JudgeGroupAndKpBindinfos> kpInfos_Ex = Retrieve(f_JGKP);

            // Supplies only the KP names used below; the totals shown per group come from the
            // stored TotalASDofKp, not from this fresh count.
            List<KPInfo_JG> kps = GetKPFromExam(ExamID);

            Filter_JudgeGroupAndUserBindinfos f_JGUse = new Filter_JudgeGroupAndUserBindinfos();
            f_JGUse.JudgeGroupIDs = JGroupIDs;
            IList<JudgeGroupAndUserBindinfos> users = Retrieve(f_JGUse);
            List<int> UserIds = users.Select(x => x.UserID.Value).ToList();

            // Every group must have GroupLeaderUserID set, otherwise .Value throws here.
            List<int> GLUserIDs = JGs.Select(x => x.GroupLeaderUserID.Value).ToList();

            // Leaders are appended to the member ids so that a single user query fetches display
            // names for both.
            UserIds.AddRange(GLUserIDs);

            string[] props_ds = new string[] { "Id", "UserName", "RealName" };

            List<UserInfo> userInfos_Ex = new UserBLL(this.CurrentUserId).Retrieve(UserIds, props_ds);


            foreach (JudgeGroup JG in JGs)
            {
                JG.KpInfos = new List<KPInfo_JG>();
                foreach (JudgeGroupAndKpBindinfos kp in kpInfos_Ex.Where(x => x.JudgeGroupID.Value == JG.Id.Value))
                {
                    KPInfo_JG item = new KPInfo_JG();
                    item.ID = kp.Id.Value;
                    item.Total = kp.TotalASDofKp.Value;
                    // Single throws when a bound KP is no longer among the exam's subjective KPs,
                    // or when it appears twice there.
                    item.Name = kps.Single(x => kp.KpID.Value == x.ID).Name;
                    JG.KpInfos.Add(item);
                }
                JG.UserInfos = new List<UserInfo_JG>();
                foreach (JudgeGroupAndUserBindinfos item in users.Where(x => x.JudgeGroupID.Value == JG.Id.Value))
                {
                    UserInfo_JG uItem = new UserInfo_JG();
                    uItem.UserID = item.UserID.Value;
                    uItem.Total = item.AllocatedTotalASD.Value;
                    // Requires exactly one user record per bound UserID; a missing user makes
                    // Single throw.
                    UserInfo userInfo = userInfos_Ex.Single(x => x.Id.Value == item.UserID.Value);
                    // Display text is the user name followed by the real name in full-width
                    // parentheses, e.g. "abc（Name）".
                    uItem.UserNameAndRealName = string.Format("{0}（{1}）", userInfo.UserName, userInfo.RealName);
                    JG.UserInfos.Add(uItem);
                }
                UserInfo gLeaderInfo = userInfos_Ex.Single(x => x.Id.Value == JG.GroupLeaderUserID.Value);
                JG.GroupLeaderUserNameAndRealName = string.Format("{0}（{1}）", gLeaderInfo.UserName, gLeaderInfo.RealName);
            }
        }

        #endregion

        #region 阅卷试题绑定查询
        /// <summary>
        /// 根据阅卷试题和阅卷组的绑定记录表的查询条件，返回JudgeGroupAndKpBindinfos列表
        /// </summary>
        /// <param name="f_JGKP">查询对象</param>
        /// <returns>阅卷试题和阅卷组的绑定记录表的集合</returns>
        public IList<JudgeGroupAndKpBindinfos> Retrieve(Filter_JudgeGroupAndKpBindinfos f_JGKP)
        {
            // Plain pass-through: the filter is turned into a query and every matching binding row
            // is returned.
            return judgeGroupAndKpBindinfosDAL.FindBy(f_JGKP.ConvertToQuery());
        } 

        #endregion

        #region 阅卷组成员查询
        /// <summary>
        /// 根据传入的阅卷组ID获取该阅卷组下的所有试题的ID
        /// </summary>
        /// <param name="JGroupID">阅卷组的ID</param>
        /// <returns>某阅卷组下的所有试题ID的集合</returns>
        public IEnumerable<int> GetKpIDsByJGroupID(int JGroupID)
        {
            Filter_JudgeGroupAndKpBindinfos filter = new Filter_JudgeGroupAndKpBindinfos { JudgeGroupID = JGroupID };

            // Retrieve runs the query at once, but the KpID projection is lazy and is evaluated
            // again on each enumeration of the result.
            return Retrieve(filter).Select(x => x.KpID.Value);
        }

        /// <summary>
        /// 根据考试ID和组长ID获取阅卷组ID
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="GLeaderID"></param>
        /// <returns>返回没有找到则返回-1，</returns>
        public int GetJGroupIDByGLeaderID(int ExamID, int GLeaderID)
        {
            // Loads only the Id column of groups led by this user in this exam.
            IList<JudgeGroup> jgs = judgeGroupDAL.FindBy(new Filter_JudgeGroup {
                ExamID = ExamID,
                GroupLeaderUserID = GLeaderID
            }.ConvertToQuery(), new string[] { "Id" });
            // Exactly one match gives its id; zero matches, or more than one, gives -1
            // (NoneAllocatedFlag).
            if (jgs.Count == 1)
                return jgs.Single().Id.Value;
            return NoneAllocatedFlag;
        }

        /// <summary>
        /// 获取某场考试中所有阅卷组中的阅卷老师的UserID（不包括阅卷组长）
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public IEnumerable<int> GetUserIDInAllCurrentJGroup(int ExamID)
        {
            // Collects every leader id and every member id bound to any group of the exam. Null
            // ids are mapped to 0 and dropped. Duplicates are kept, so a user appears once per
            // binding.
            Filter_JudgeGroup filter_jg = new Filter_JudgeGroup
            {
                ExamID = ExamID
            };
            string[] props_jg = new string[] { "GroupLeaderUserID" };
            IEnumerable<JudgeGroup> jgroup = judgeGroupDAL.FindBy(filter_jg.ConvertToQuery(), props_jg);
            IEnumerable<int> gLeaderID = jgroup.Select(x => x.GroupLeaderUserID ?? 0).Where(x => x != 0);

            Filter_JudgeGroupAndUserBindinfos filter_jguInfo = new Filter_JudgeGroupAndUserBindinfos
            {
                ExamID = ExamID
            };
            string[] props_jug = new string[] { "UserID" };
            IEnumerable<JudgeGroupAndUserBindinfos> jguInfo = judgeGroupAndUserBindinfosDAL.FindBy(filter_jguInfo.ConvertToQuery(), props_jug);
            IEnumerable<int> userIDinJguInfo = jguInfo.Select(x => x.UserID ?? 0).Where(x => x != 0);

            List<int> userIDsInAll = gLeaderID.ToList();
            userIDsInAll.AddRange(userIDinJguInfo);

            return userIDsInAll;
        }

        /// <summary>
        /// 除去指定阅卷组中的所有老师（因为老师还可以进行调整、修改，要求在某一阅卷组中设置老师时，排除其他阅卷组，但是不排除自身）
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="JGroupID"></param>
        /// <returns></returns>
        public IEnumerable<int> GetUserIDInAllCurrentJGroupButSpecialJGroup(int ExamID, int JGroupID)
        {
            // Works like GetUserIDInAllCurrentJGroup but skips the given group through Id_NE and
            // JudgeGroupID_NE, so the people already in the group being edited stay selectable.
            Filter_JudgeGroup filter_jg = new Filter_JudgeGroup
            {
                ExamID = ExamID,
                Id_NE = JGroupID
            };
            string[] props_jg = new string[] { "GroupLeaderUserID" };
            IEnumerable<JudgeGroup> jgroup = judgeGroupDAL.FindBy(filter_jg.ConvertToQuery(), props_jg);
            IEnumerable<int> gLeaderID = jgroup.Select(x => x.GroupLeaderUserID ?? 0).Where(x => x != 0);

            Filter_JudgeGroupAndUserBindinfos filter_jguInfo = new Filter_JudgeGroupAndUserBindinfos
            {
                ExamID = ExamID,
                JudgeGroupID_NE = JGroupID
            };
            string[] props_jug = new string[] { "UserID" };
            IEnumerable<JudgeGroupAndUserBindinfos> jguInfo = judgeGroupAndUserBindinfosDAL.FindBy(filter_jguInfo.ConvertToQuery(), props_jug);
            IEnumerable<int> userIDinJguInfo = jguInfo.Select(x => x.UserID ?? 0).Where(x => x != 0);

            List<int> userIDsInAll = gLeaderID.ToList();
            userIDsInAll.AddRange(userIDinJguInfo);

            return userIDsInAll;
        }

        /// <summary>
        /// 根据阅卷组ID获取阅卷组组长的UserID
        /// </summary>
        /// <param name="JGroupID"></param>
        /// <returns></returns>
        public int GetGLeaderIdByJGroupId(int JGroupID)
        {
            // Loads just the leader column of the group and returns 0 when no leader is set.
            int GLeaderId = judgeGroupDAL.FindBy(JGroupID, new string[] { "GroupLeaderUserID" }).GroupLeaderUserID ?? 0;
            return GLeaderId;
        }

        /// <summary>
        /// 根据阅卷组的ID获取该阅卷组下所有阅卷老师的UserID（但是不包括阅卷组长）
        /// </summary>
        /// <param name="JGRoupID"></param>
        /// <returns></returns>
        public IEnumerable<int> GetJGroupMemberByJGroupID(int JGRoupID)
        {
            Filter_JudgeGroupAndUserBindinfos filter = new Filter_JudgeGroupAndUserBindinfos
            {
                JudgeGroupID = JGRoupID
            };
            string[] props = new string[] { "UserID" };
            // Returns member ids only, because leaders live on the group row and not in the
            // binding table. Null UserIDs are dropped.
            return judgeGroupAndUserBindinfosDAL.FindBy(filter.ConvertToQuery(), props).Select(x => x.UserID ?? 0).Where(x => x != 0);
        }
        #endregion

        #region 阅卷老师绑定查询
        /// <summary>
        /// 根据Filter_JudgeGroupAndUserBindinfos条件中的信息，在JudgeGroupAndUserBindinfos中查询。
        /// </summary>
        /// <param name="f_JGUser">Filter_JudgeGroupAndUserBindinfos查询条件对象</param>
        /// <param name="props">查询结果中包含的属性集合</param>
        /// <returns>IList<JudgeGroupAndUserBindinfos>集合</returns>
        public IList<JudgeGroupAndUserBindinfos> Retrieve(Filter_JudgeGroupAndUserBindinfos f_JGUser, IEnumerable<string> props = null)
        {
            // When props is null, the choice of columns is left entirely to the DAL.
            return judgeGroupAndUserBindinfosDAL.FindBy(f_JGUser.ConvertToQuery(), props);
        } 
        #endregion

        #region 阅卷组维护
        /// <summary>
        /// 根据考试ID获取创建默认分组时的默认组名
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public int GetDefaultGroupIDByExamID(int ExamID)
        {
            // Retrieve sorts by group number, so this returns the id of the lowest-numbered group
            // of the exam, or 0 when the exam has no group.
            Filter_JudgeGroup filter = new Filter_JudgeGroup
            {
                ExamID = ExamID
            };
            IList<JudgeGroup> groups = Retrieve(filter, true);
            if (groups.Count <= 0) return 0;
            return groups.First().Id.Value;
        }

        /// <summary>
        /// 创建阅卷组
        /// </summary>
        /// <param name="judgeGroup">阅卷组信息</param>
        /// <returns>新的阅卷组ID</returns>
        public int Create(JudgeGroup judgeGroup)
        {
            int newJGroupID = 0;
            // The name check runs before the transaction, so a duplicate name throws before
            // anything is written.
            if (IsOccupy(judgeGroup.Name, judgeGroup.ExamID.Value))
                throw new ApplicationException("该组名已经被使用");
            using (TransactionScope transactionScope = new TransactionScope())
            {
                // Inserts the group first, because its new id is needed as JudgeGroupID on every
                // binding row that follows.
                newJGroupID = judgeGroupDAL.Add(judgeGroup);
                // The KP totals are counted now and frozen into TotalASDofKp. Single throws when a
                // requested KpID is not a subjective KP of the exam, and that rolls back the whole
                // scope.
                List<KPInfo_JG> kps = GetKPFromExam(judgeGroup.ExamID.Value);
                //保存试题信息
                List<JudgeGroupAndKpBindinfos> jgkps = new List<JudgeGroupAndKpBindinfos>();
                foreach (var kpID in judgeGroup.KpIDs)
                {
                    var item = new JudgeGroupAndKpBindinfos
                    {
                        ExamID = judgeGroup.ExamID.Value,
                        JudgeGroupID = newJGroupID,
                        KpID = kpID,
                        TotalASDofKp = kps.Single(x => x.ID == kpID).Total
                    };
                    jgkps.Add(item);
                }
                // Uses delete-then-insert; on a freshly created group the delete finds nothing to
                // remove.
                SaveKpIDsofJudgeGroup(newJGroupID, jgkps);

                //保存阅卷老师信息
                int TotalCountOfJudger = GetCountOfJudgerOnRounded1(judgeGroup.ExamID.Value) * jgkps.Sum(x => x.TotalASDofKp.Value);
                int CountOfTeacher = judgeGroup.UserIDs.Count;
                // The throw happens inside the scope, so disposing it without Complete discards
                // the group and KP rows already written.
                if (CountOfTeacher == 0)
                    throw new ApplicationException("未指定任何老师");
                // For example, 100 tasks over 3 teachers gives [34, 33, 33]. The order of UserIDs
                // therefore decides which teachers get the extra task.
                var average = ProbablyAverage(TotalCountOfJudger, CountOfTeacher);
                List<JudgeGroupAndUserBindinfos> jgInfoUsers = new List<JudgeGroupAndUserBindinfos>();
                for (int index = 0; index < CountOfTeacher; index++)
                {
                    var item = new JudgeGroupAndUserBindinfos
                    {
                        ExamID = judgeGroup.ExamID.Value,
                        JudgeGroupID = newJGroupID,
                        UserID = judgeGroup.UserIDs[index],
                        AllocatedTotalASD = average[index]
                    };
                    jgInfoUsers.Add(item);
                }
                // Writes each teacher's AllocatedTotalASD. DoneASD is not set, so later readers
                // treat it as 0.
                SaveUserOfJudgeGroup(newJGroupID, jgInfoUsers);

                //分配任务给阅卷老师
                var userIDAndSizes = jgInfoUsers.ConvertAll(x => Tuple.Create<int, int>(x.UserID.Value, x.AllocatedTotalASD.Value));
                // The sizes just computed drive ConvertToTask, which deals out the per-detail task
                // rows in the same teacher order.
                AllocateJudgerToASD(judgeGroup.ExamID.Value, judgeGroup.KpIDs, userIDAndSizes);
                // Every nested scope below joins this ambient transaction, so nothing commits
                // unless every step completes.
                transactionScope.Complete();
            }
            return newJGroupID;
        }

        /// <summary>
        /// 创建专家
        /// </summary>
        /// <param name="judgerAllocate">判卷工作分配信息</param>
        /// <returns>返回新的JudgerAllocateID</returns>
        public int Create(JudgerAllocate judgerAllocate)
        {
            // Inserts a single JudgerAllocate row and returns the id produced by the DAL; unlike
            // AddProficient, there is no duplicate check.
            return judgerAllocateDAL.Add(judgerAllocate);
        }

        //把Total分给copies份，平均分，余数逐份加1
        //如果Total<copies,则前Total份为1，其余为0
        private List<int> ProbablyAverage(int Total, int copies)
        {
            // Example: Total 7 over 3 copies gives average 2 and remainder 1, so [3, 2, 2]. Total
            // 2 over 5 copies gives [1, 1, 0, 0, 0]. Zero copies returns an empty list, which
            // avoids dividing by zero.
            List<int> r = new List<int>();
            if (copies == 0) return r;
            int average = Total / copies;
            int remainder = Total % copies;
            for (int index = 0; index < copies; index++)
            {
                int tmp = average;
                if (index < remainder)
                {
                    tmp++;
                }
                r.Add(tmp);
            }
            return r;
        }

        /// <summary>
        /// 更新阅卷组
        /// </summary>
        /// <param name="judgeGroup">阅卷组信息</param>
        public void Update(JudgeGroup judgeGroup)
        {
            // Only requires that an id is set.
            if (judgeGroup.Id == null)
                throw new ApplicationException("更新时必须提供ID");

        }

        /// <summary>
        /// 保存阅卷组里的阅卷老师信息
        /// </summary>
        /// <param name="JGroupID">阅卷组ID</param>
        /// <param name="JGUsers">要保存的信息</param>
        private void SaveUserOfJudgeGroup(int JGroupID, ICollection<JudgeGroupAndUserBindinfos> JGUsers)
        {
            // Replaces every teacher binding of the group: delete all, then insert. An empty
            // collection just clears the group. The inner scope joins any caller's transaction.
            using (TransactionScope tran = new TransactionScope())
            {
                DeleteBoundUserInfo(JGroupID);
                if (JGUsers.Count > 0)
                    judgeGroupAndUserBindinfosDAL.Add(JGUsers);
                tran.Complete();
            }
        }

        /// <summary>
        /// 删除指定阅卷组的阅卷老师信息
        /// </summary>
        /// <param name="JGroupID"></param>
        private void DeleteBoundUserInfo(int JGroupID)
        {
            // Deletes by group id alone, so bindings of that group are removed whichever exam they
            // carry.
            judgeGroupAndUserBindinfosDAL.Remove(new Filter_JudgeGroupAndUserBindinfos
            {
                JudgeGroupID = JGroupID
            }.ConvertToQuery());
        }

        /// <summary>
        /// 保存阅卷组里的试题信息
        /// </summary>
        /// <param name="JGroupID">阅卷组ID</param>
        /// <param name="JGKPs">要保存的信息</param>
        private void SaveKpIDsofJudgeGroup(int JGroupID, ICollection<JudgeGroupAndKpBindinfos> JGKPs)
        {
            // Same replace pattern as SaveUserOfJudgeGroup, applied to KP bindings.
            using (TransactionScope tran = new TransactionScope())
            {
                DeleteBoundKPInfo(JGroupID);
                if (JGKPs.Count() > 0)
                    judgeGroupAndKpBindinfosDAL.Add(JGKPs);
                tran.Complete();
            }
        }

        public void SaveJGroupUserInfo(JudgeGroupAndUserBindinfos userinfo, Filter_JudgeGroupAndUserBindinfos f_ju)
        {
            // A null filter is rejected before any write; the DAL then saves userinfo against the
            // binding rows the filter matches.
            if (f_ju == null)
                throw new ApplicationException("条件不能为null");
            judgeGroupAndUserBindinfosDAL.Save(userinfo, f_ju.ConvertToQuery());
        }

        /// <summary>
        /// 删除指定阅卷组的试题信息
        /// </summary>
        /// <param name="JGroupID"></param>
        private void DeleteBoundKPInfo(int JGroupID)
        {
            // Deletes every KP binding of the group, keyed only by group id.
            judgeGroupAndKpBindinfosDAL.Remove(new Filter_JudgeGroupAndKpBindinfos
            {
                JudgeGroupID = JGroupID
            }.ConvertToQuery());
        }

        /// <summary>
        /// 删除阅卷组
        /// </summary>
        /// <param name="JGroupID"></param>
        public void Delete(int JGroupID)
        {
            // Order matters: task rows are found through the group's KP bindings, so they must be
            // removed before DeleteBoundKPInfo erases those bindings. The group row goes last.
            using (TransactionScope tran = new TransactionScope())
            {
                //删除本组试题的任务
                List<int> kpIDs = GetKpIDsByJGroupID(JGroupID).ToList();
                // A group with no KPs has no task rows to remove, so the ASD lookup is skipped.
                if (kpIDs.Count > 0)
                {
                    int examID = judgeGroupDAL.FindBy(JGroupID).ExamID.Value;
                    // Removes every JudgerAndASDBindInfo row for the exam's subjective submitted
                    // details in these KPs, whatever their state or owner, scored ones included.
                    judgerAndASDBindInfoDAL.Remove(new Filter_JudgerAndASDBindInfo { ExamID = examID, ASDIDs = GetASDIDsByKpIDs(examID, kpIDs).ToList() }.ConvertToQuery());
                }
                DeleteBoundKPInfo(JGroupID);
                DeleteBoundUserInfo(JGroupID);

                judgeGroupDAL.Remove(JGroupID);

                tran.Complete();
            }
        }

        //返回1到f的整数数组
        private static int[] GetArrayByCount(int f)
        {
            // f = 21 yields 1..21; zero or negative f yields an empty array.
            List<int> list = new List<int>();
            for (int index = 0; index < f; index++)
            {
                list.Add(index + 1);
            }
            return list.ToArray();
        }

        /// <summary>
        /// 创建阅卷组时，获取默认使用的阅卷组名称
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public string GetDefaultJGroupNameOnCreate(int ExamID)
        {
            // Finds the first gap in 1..21. For example, existing 第一组, 第二组 and 第四组 give indexes
            // {1, 2, 4}; SkipWhile passes 1 and 2 and stops at 3, so the result is "第三组".
            IList<JudgeGroup> judgeGroups = this.Retrieve(new Filter_JudgeGroup { ExamID = ExamID });
            IEnumerable<int> indexes = GetEnumValuesByNames(judgeGroups.Select(x => x.Name));
            indexes = indexes.OrderBy(x => x);
            // SkipWhile stops at the first unused value, so later gaps do not matter. When all 21
            // values are used, the sequence is empty and First throws.
            IEnumerable<int> NotContains = enumValues.SkipWhile(x => indexes.Contains(x));
            return GetJGroupName(NotContains.First());
        }

        /// <summary>
        /// Turns group names into numbers and drops those that parse to 0, so names outside the 第…组
        /// pattern do not block any default.
        /// </summary>
        private IEnumerable<int> GetEnumValuesByNames(IEnumerable<string> names)
        {
            List<int> indexes = new List<int>();
            int value = 0;
            foreach (string n in names)
            {
                value = GetEnumValueByName(n);
                if (value != 0)
                {
                    indexes.Add(value);
                }
            }
            return indexes;
        }

        public static int GetEnumValueByName(string name)
        {
            int r = 0;
            // A name that is null or shorter than two characters yields 0. The first character is
            // skipped whatever it is.
            if (name != null && name.Length >= 2)
            {

                // The text after the first character is matched against the enum names, taking the
                // longest match, so 第一组 maps to 1 and 第十一组 maps to 11. An unmatched name gives 0.
                string rest = name.Substring(1);
                int matchedLength = 0;
                for (int index = 0; index < enumNames.Count(); index++)
                {
                    // Because only a strictly longer match replaces the current one, the result
                    // does not depend on enum order. For "第二十组", 二 matches first (2) and 二十 then
                    // overrides it (20).
                    if (enumNames[index].Length > matchedLength && rest.StartsWith(enumNames[index], StringComparison.Ordinal))
                    {
                        r = enumValues[index];
                        matchedLength = enumNames[index].Length;
                    }
                }
            }
            return r;
        }

        private string GetJGroupName(int count)
        {
            // Formatting the enum value yields the member name, so 3 becomes "第三组" and 21 becomes
            // "第N组". A value outside the enum formats as its number, for example "第22组".
            return string.Format("第{0}组", (EnumJGroupName)count);
        }
        #endregion

        #region 阅卷任务与专家管理
        /// <summary>
        /// 获取指定阅卷组里的阅卷老师信息列表
        /// </summary>
        /// <param name="JGroupID">阅卷组ID</param>
        /// <returns>阅卷老师信息列表</returns>
        public IList<JudgeGroupAndUserBindinfos> Retrieve(int JGroupID)
        {
            // Builds the per-teacher progress list of a group: binding rows enriched with user
            // names, the organisation group name, completion percentages and online state.
            Filter_JudgeGroupAndUserBindinfos f_jgUserinfo = new Filter_JudgeGroupAndUserBindinfos
            {
                JudgeGroupID = JGroupID
            };

            IList<JudgeGroupAndUserBindinfos> jgUserinfos = judgeGroupAndUserBindinfosDAL.FindBy(f_jgUserinfo.ConvertToQuery());
            //获得用户id
            List<int> ids = jgUserinfos.Select(x => x.UserID.Value).ToList();
            //查询出所有的用户
            string[] strs = new string[] { "Id", "UserName", "RealName", "Group_ID" };
            // A single query fetches the name and Group_ID of every bound user.
            List<UserInfo> userinfos = new UserBLL().Retrieve(ids, strs);

            // Only users with a Group_ID take part in the ComGroup lookup.
            var groupids = userinfos.Select(x => x.Group_ID).Where(x => x.HasValue).ToList();
            Filter_ComGroup comgroupf = new Filter_ComGroup
            {
                Ids = groupids.ConvertAll(x => x.Value).ToList()
            };
            ComGroupBLL bllcom = new ComGroupBLL();
            var ComGroups = bllcom.Retrieve(comgroupf);
            foreach (var item in jgUserinfos)
            {
                // Single requires exactly one user record per binding.
                var uinfo = userinfos.Single(x => x.Id.Value == item.UserID.Value);
                item.UserName = uinfo.UserName;
                item.RealName = uinfo.RealName;
                // ComGroupName stays unset when the user has no Group_ID, or when that group was
                // not found.
                if (uinfo.Group_ID != null && ComGroups.Count(x => x.Id.Value == uinfo.Group_ID.Value)>0)
                {
                    var comgroup = ComGroups.First(x => x.Id.Value == uinfo.Group_ID.Value);
                    item.ComGroupName = comgroup.Name;
                }

                // A missing DoneASD is written back as 0 on the returned item, so callers always
                // see a number.
                if (item.DoneASD == null)
                    item.DoneASD = 0;
                // With nothing allocated, progress is fixed at 0% done and 100% remaining, which
                // also avoids dividing by zero.
                if (item.AllocatedTotalASD == null || item.AllocatedTotalASD == 0)
                {
                    item.DonePercent = 0;
                    item.RemainderPercent = 100;
                    item.AllocatedTotalASD = 0;
                }
                else
                {
                    // Math.Round rounds halves to even. 7 of 9 gives 77.8, which becomes 78 with
                    // 22 remaining; 1 of 8 gives 12.5, which becomes 12 with 88 remaining.
                    item.DonePercent = Convert.ToInt32(Math.Round((item.DoneASD.Value * 100.0) / item.AllocatedTotalASD.Value));
                    item.RemainderPercent = 100 - item.DonePercent;
                }
                // A teacher counts as online when any entry in ReLoginManager.OnlineUsers carries
                // their UserID.
                item.IsOnline = ReLoginManager.OnlineUsers.Count(x => x.UserID == item.UserID.Value) != 0 ? true : false;
            }
            return jgUserinfos;
        }

        /// <summary>
        /// 增加阅卷老师任务的数量
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="JGRoupID">阅卷组ID</param>
        /// <param name="UserID">阅卷老师ID</param>
        /// <param name="Size">要增加的数量</param>
        public int IncreaseTaskSize(int ExamID, int JGRoupID, int UserID, int Size)
        {
            // Raises a teacher's share by handing over unassigned task rows, and returns how many
            // were actually moved.
            using (TransactionScope tran = new TransactionScope())
            {
                int datasaved = 0;

                Filter_JudgeGroupAndUserBindinfos f_j = new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, JudgeGroupID = JGRoupID, UserID = UserID };
                //查询可分配数量
                int CanAllo = GetCanAllocated(ExamID, JGRoupID);
                //保存基本信息
                if (Size <= CanAllo && Size > 0)
                {
                    // The moved count can be lower than Size, because at most one unassigned row
                    // per answer detail is taken and none where the teacher already has a row.
                    datasaved = AddTaskForJudger(ExamID, UserID, Size);
                    // The new allocation adds the moved count, not Size, to the stored total. For
                    // example, stored 40 with 5 rows moved gives 45.
                    JudgeGroupAndUserBindinfos JGInfo = new JudgeGroupAndUserBindinfos { AllocatedTotalASD = GetAllocatedOri(ExamID, JGRoupID, UserID) + datasaved };
                    SaveJGroupUserInfo(JGInfo, f_j);
                }
                // Complete also runs on the no-op path, so the scope always commits whatever was
                // written.
                tran.Complete();
                return datasaved;
            }
        }

        /// <summary>
        /// 获得数据库中保存的最初的“总题量”
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="JGRoupID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        private int GetAllocatedOri(int ExamID, int JGRoupID, int UserID)
        {
            Filter_JudgeGroupAndUserBindinfos filter_inrc = new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, JudgeGroupID = JGRoupID, UserID = UserID };
            IList<JudgeGroupAndUserBindinfos> results_inrc = this.Retrieve(filter_inrc);
            // Single requires exactly one binding row for this exam, group and user; otherwise it
            // throws.
            int allocated_oric = results_inrc.Single().AllocatedTotalASD.Value;
            return allocated_oric;
        }


        /// <summary>
        /// 获得剩余阅卷工作量
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="JGRoupID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public int GetRemainder(int ExamID, int JGRoupID, int UserID)
        {
            Filter_JudgeGroupAndUserBindinfos filter_inr = new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, JudgeGroupID = JGRoupID, UserID = UserID };
            var info = this.Retrieve(filter_inr).Single();
            // Remaining work = allocation minus done, with a missing done count read as 0. For
            // example, 45 allocated and 30 done gives 15.
            return info.AllocatedTotalASD.Value - (info.DoneASD ?? 0);
        }

        /// <summary>
        /// 减少阅卷老师任务的数量
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="JGRoupID">阅卷组ID</param>
        /// <param name="UserID">阅卷老师ID</param>
        /// <param name="Size">要减少的数量</param>
        public void ReduceTaskSize(int ExamID, int JGRoupID, int UserID, int Size)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                Filter_JudgeGroupAndUserBindinfos f_j = new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, JudgeGroupID = JGRoupID, UserID = UserID };
                //查询可减少数量
                int CanReduce = GetRemainder(ExamID, JGRoupID, UserID);
                //保存基本信息
                if (Size <= CanReduce && Size > 0)
                {
                    // The new total is computed from the stored value before the task rows change,
                    // for example 45 - 5 = 40.
                    JudgeGroupAndUserBindinfos JGInfo = new JudgeGroupAndUserBindinfos { Id = JGRoupID, AllocatedTotalASD = GetAllocatedOri(ExamID, JGRoupID, UserID) - Size };
                    // Throws when fewer than Size unclaimed rows remain, which rolls back the
                    // whole scope including the total.
                    DelTaskForJudger(ExamID, UserID, Size);
                    SaveJGroupUserInfo(JGInfo, f_j);
                }
                tran.Complete();
            }
        }

        /// <summary>
        /// 添加专家
        /// </summary>
        /// <param name="proficientUserIDs">专家userid列表</param>
        /// <param name="ExamID">考试ID</param>
        public void AddProficient(List<int> proficientUserIDs, int ExamID)
        {
            // Adds the given users as 专家 for the exam, skipping any user who already has a 专家 row
            // there, so repeating a call adds nothing new.
            List<JudgerAllocate> newproficients = new List<JudgerAllocate>();
            foreach (int userid in proficientUserIDs)
            {
                var filter = new Filter_JudgerAllocate { ExamId = ExamID, UserID = userid, JudgerType = Enum_JudgerType.专家 };
                if (judgerAllocateDAL.Count(filter.ConvertToQuery()) == 0)
                {
                    var item = new JudgerAllocate
                    {
                        ExamId = ExamID,
                        UserID = userid,
                        JudgerType = Enum_JudgerType.专家
                    };
                    newproficients.Add(item);
                }
            }
            // All new rows are inserted in one transaction.
            using (TransactionScope tran = new TransactionScope())
            {
                judgerAllocateDAL.Add(newproficients);
                tran.Complete();
            }
        }

        /// <summary>
        /// 获取当前考试已有的所有专家
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public IList<JudgerAllocate> RetrieveProficientByExamID(int ExamID)
        {
            // Lists the exam's 专家 rows (Id and UserID), then fills in names from a single user
            // query.
            var filter = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.专家 };
            string[] props = new string[] { "Id", "UserID" };
            IList<JudgerAllocate> lists = judgerAllocateDAL.FindBy(filter.ConvertToQuery(), props);
            var userids = lists.Select(x => x.UserID.Value).ToList();
            var userfilt = new Filter_UserInfo { Ids = userids };
            List<UserInfo> users;
            var props_ds = new string[] { "Id", "UserName", "RealName" };
            new UserBLL(this.CurrentUserId).Retrieve(userfilt, out users, props_ds);
            foreach (var item in lists)
            {
                var us = users.Where(x => x.Id.Value == item.UserID.Value);
                // Names are filled only when exactly one user record matches; otherwise Username
                // and Realname stay empty.
                if (us.Count() > 0 && us.Count() == 1)
                {
                    var uinfo = us.Single();
                    item.Username = uinfo.UserName;
                    item.Realname = uinfo.RealName;
                }
            }
            return lists;
        }

        /// <summary>
        /// 查询当前考试是否已经设置了专家
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public bool HasSettedProficient(int ExamID)
        {
            var filter = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.专家 };
            string[] props = new string[] { "Id" };
            // Loads only ids; any row means experts have been set for the exam.
            IList<JudgerAllocate> lists = judgerAllocateDAL.FindBy(filter.ConvertToQuery(), props);
            if (lists.Count <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 删除专家
        /// </summary>
        /// <param name="ID"></param>
        public void DeleteProficient(int ID)
        {
            // Expects the JudgerAllocate row id, not the user id.
            judgerAllocateDAL.Remove(ID);
        }

        /// <summary>
        /// 获取某场考试的试题信息
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public List<KPInfo_JG> GetKPFromExam(int ExamID)
        {
            // Builds one entry per subjective KP of the exam: each KP costs one query for its name
            // and one count of the answer details needing manual marking.
            AnswerSheetDetailsBLL asdBLL = new AnswerSheetDetailsBLL(this.CurrentUserId);
            List<int> kpids = asdBLL.GetSubjectKPIDfromExam(ExamID);
            List<KPInfo_JG> kpinfos = new List<KPInfo_JG>();
            // An exam without subjective KPs returns an empty list and skips the KP lookups.
            if (kpids.Count > 0)
            {
                KPDAL kPDAL = new KPDAL();
                foreach (int kpid in kpids)
                {
                    var kp = new KPInfo_JG { ID = kpid };
                    // FindBy must return a KP for each id; a missing KP would leave nothing to
                    // read KPName from.
                    kp.Name = kPDAL.FindBy(kpid).KPName;
                    kp.Total = this.CountTotalNeedManualJudge(ExamID, kpid);
                    kpinfos.Add(kp);
                }
            }
            return kpinfos;
        }

        /// <summary>
        /// 获得某场考试需要评分的答题详情的数量
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="KpId"></param>
        /// <returns></returns>
        public int CountTotalNeedManualJudge(int ExamID, int? KpId = null)
        {
            // Counts the answer details that need a person to mark them: subjective (IsObject
            // false) and submitted, for the exam and optionally one KP.
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail()
            {
                ExamID = ExamID,
                IsObject = false,
                KPId = KpId,
                HasSubmit = true
            };
            return answerSheetDetailDAL.Count(filter.ConvertToQuery());
        }

        public int CountTotalNeedManualJudge(int ExamID, List<int> KpIds)
        {
            // Same count as above, restricted to a set of KPs instead of one.
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail()
            {
                ExamID = ExamID,
                IsObject = false,
                KPIds = KpIds,
                HasSubmit = true
            };
            return answerSheetDetailDAL.Count(filter.ConvertToQuery());
        }

        public int CountTotalNeedManualJudgeByJGroupID(int ExamID, int JGroupID)
        {
            // The count covers every KP bound to the group in this exam; null KpIDs are mapped to
            // 0 and dropped.
            var kpbindinfos = this.Retrieve(new Filter_JudgeGroupAndKpBindinfos
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID
            });

            var kpIDs = kpbindinfos.Select(x => x.KpID ?? 0).Where(x => x != 0);
            return this.CountTotalNeedManualJudge(ExamID, kpIDs.ToList());
        }

        public List<int> GetAllocatedKP(int ExamID)
        {
            // Collects the KpID of every KP bound to any group of the exam; the result is empty
            // when there is none.
            var JGKPs = judgeGroupAndKpBindinfosDAL.FindBy(new Filter_JudgeGroupAndKpBindinfos
            {
                ExamID = ExamID
            }.ConvertToQuery(), "KpID", true);
            List<int> r = new List<int>();
            if (JGKPs.Count > 0)
            {
                r = JGKPs.Select(x => x.KpID.Value).ToList();
            }
            return r;
        }

        public List<KPInfo_JG> GetUnAllocatedKP(int ExamID)
        {
            // The result is the exam's subjective KPs that no group has claimed yet, used when
            // offering KPs for a new group.
            List<KPInfo_JG> kps = GetKPFromExam(ExamID);
            List<int> allocated = GetAllocatedKP(ExamID);
            return kps.Where(x => allocated.Contains(x.ID) == false).ToList();
        }

        /// <summary>
        /// 获取阅卷进度
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="JGroupID"></param>
        /// <returns></returns>
        public JudgeProgressSumaryViewModel RetrieveProgressSumary(int ExamID, int? JGroupID = null)
        {
            // Assembles progress counts for the whole exam or for one group; JGroupID, null
            // included, is handed unchanged to every AmbiguousDetailBLL count.
            var returns = new JudgeProgressSumaryViewModel();
            var abdBLL = new AmbiguousDetailBLL();

            returns.CoundOfJudging_NomalJGroup = abdBLL.CountJudgingOfRound1(ExamID, JGroupID);
            returns.CoundOfJudging_JGroupLeader = abdBLL.CountJudgingOfRound2(ExamID, JGroupID);
            returns.CoundOfJudging_Proficient = abdBLL.CountJudgingOfRound3(ExamID, JGroupID);

            returns.CoundOfJudged_NomalJGroup = abdBLL.CountJudgedAndHasnotAmbiguousOfRound1(ExamID, JGroupID);
            returns.CoundOfJudged_JGroupLeader = abdBLL.CountJudgedAndHasnotAmbiguousOfRound2(ExamID, JGroupID);
            returns.CoundOfJudged_Proficient = abdBLL.CountJudgedOfRound3(ExamID, JGroupID);

            var CountOfHasAmbiguousOfRound2 = abdBLL.CountJudgedAndHasAmbiguousOfRound2(ExamID, JGroupID);
            // Open first-trial disagreements = round-1 disagreements not yet taken up by leaders.
            // For example, 50 - 5 in progress - 30 settled - 10 still disputed at round 2 = 5.
            returns.CountOfAmbiguous_FirstTrial =
                abdBLL.CountJudgedAndHasAmbiguousOfRound1(ExamID, JGroupID)
                - returns.CoundOfJudging_JGroupLeader
                - returns.CoundOfJudged_JGroupLeader
                - CountOfHasAmbiguousOfRound2;
            // Clamped at zero so that mismatched counts never show a negative figure.
            if (returns.CountOfAmbiguous_FirstTrial < 0)
                returns.CountOfAmbiguous_FirstTrial = 0;
            // Open retrial disagreements = round-2 disagreements minus those experts are working
            // on or have finished. For example, 10 - 2 - 6 = 2, also clamped at zero.
            returns.CountOfAmbiguous_ReTrial = CountOfHasAmbiguousOfRound2
                - returns.CoundOfJudging_Proficient
                - returns.CoundOfJudged_Proficient;
            if (returns.CountOfAmbiguous_ReTrial < 0)
                returns.CountOfAmbiguous_ReTrial = 0;
            returns.Remainder = abdBLL.CountRemainderOfRound1(ExamID, JGroupID);
            returns.TotalASDByTeacher = abdBLL.CountTotalOfRound1(ExamID, JGroupID);
            // With a group, the names shown are its leader's. Without one, they are the names of
            // the exam's 阅卷管理员 users.
            if (JGroupID != null)
            {
                // The group must have a leader, otherwise .Value throws here.
                int UserID = judgeGroupDAL.FindBy(JGroupID.Value, new string[] { "GroupLeaderUserID" }).GroupLeaderUserID.Value;
                UserInfo UInfo = new UserInfoDAL<UserInfo>().FindBy(UserID, new string[] { "UserName", "RealName" });
                if (UInfo != null)
                {
                    returns.UserNames = new List<string> { UInfo.UserName };
                    returns.RealNames = new List<string> { UInfo.RealName };
                }
            }
            else
            {
                returns.UserNameAndRealNames = new ExamIdentityUserBindInfosBLL().GetJudgeManagerNamesByExamID(ExamID, Enum_ExamIdentityType.阅卷管理员);
            }



            // KpNames keeps the exam's KPs whose ids appear in the bindings matched by this
            // filter, in the order GetKPFromExam returns them.
            var KpIDs_theJGroup = this.Retrieve(new Filter_JudgeGroupAndKpBindinfos { ExamID = ExamID, JudgeGroupID = JGroupID }).Select(x => x.KpID.Value);
            var allKPInfos = this.GetKPFromExam(ExamID);
            returns.KpNames = allKPInfos.Where(x => KpIDs_theJGroup.Contains(x.ID)).Select(x => x.Name).ToList();

            return returns;
        }

        /// <summary>
        /// 获取某场考试阅卷的总和
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public int GetDoneForExam(int ExamID)
        {
            var abdBLL = new AmbiguousDetailBLL();
            // The exam total is the sum of the three stage counts: group teachers, group leaders
            // and experts.
            int r = abdBLL.CountJudgedForGroups(ExamID);
            int jgl = abdBLL.CountJudgedForGroupLeaders(ExamID);
            int pro = abdBLL.CountJudgedForProficient(ExamID);
            return r + jgl + pro;
        }

        public static string GetUserNameAndRealNameString(List<string> UserName, List<string> RealName, string format = "{0}（{1}）,")
        {
            // No names gives an empty string.
            if (UserName.Count == 0)
            {
                return string.Empty;
            }
            // When the two lists differ in length, the real names are dropped and only the user
            // names are joined, through the GetString extension.
            if (UserName.Count != RealName.Count)
            {
                return UserName.GetString();
            }
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < UserName.Count; index++)
            {
                // With the default format, ["a","b"] and ["A","B"] build "a（A）,b（B）,", and TrimEnd
                // then removes the trailing comma.
                builder.AppendFormat(format, UserName[index], RealName[index]);
            }
            return builder.ToString().TrimEnd(',');
        }

        public int GetCanAllocated(int ExamID, int JGroupID)
        {
            // Capacity = the group's answer details × marks per detail, minus what
            // AmbiguousDetailBLL already counts as allocated to the group. For example, 60 × 2 -
            // 100 = 20.
            int CountOfJudgerOnRounded1 = GetCountOfJudgerOnRounded1(ExamID);

            int TotalTask = CountTotalNeedManualJudgeByJGroupID(ExamID, JGroupID) * CountOfJudgerOnRounded1;
            //查询已分配的任务
            var abdBLL = new AmbiguousDetailBLL();
            int allocated = abdBLL.CountTotalTaskForGroups(ExamID, JGroupID);
            return TotalTask - allocated;
        }
        #endregion

        #region 阅卷老师评分
        /// <summary>
        /// 根据考生ID查询到达到当前考生时总行数。
        /// </summary>
        /// <param name="CurrentUserID">当前考生ID。</param>
        /// <param name="RowsPerPage">每页行数。</param>
        /// <param name="PageNo">页码。</param>
        /// <returns>考试实体对象列表</returns>
        public IList<Exams> RetrieveExamsByJudger(int CurrentUserID, int RowsPerPage, int PageNo)
        {
            // Lists the exams the user marks in, one page at a time, each with the user's
            // allocation and done count from the binding table.
            var infosbindjuging = this.Retrieve(new Filter_JudgeGroupAndUserBindinfos { UserID = CurrentUserID });
            var examIDs = infosbindjuging.Select(x => x.ExamID.Value);

            Filter_Exam filter = new Filter_Exam
            {
                IDs = examIDs.ToList()
            };

            int recordcount = 0;
            // The DAL takes a 1-based start row: page 3 at 10 rows per page starts at row 21.
            IList<Exams> exams = examDAL.FindBy(filter.ConvertToQuery(), RowsPerPage * (PageNo - 1) + 1, RowsPerPage, out recordcount, true);
            JudgeGroupAndUserBindinfos info = null;
            foreach (var item in exams)
            {
                // Single requires one binding per exam for this user; someone bound to two groups
                // of the same exam makes it throw.
                info = infosbindjuging.Single(x => x.ExamID.Value == item.Id.Value);
                item.DetailNeedJudgeCount = info.AllocatedTotalASD;
                item.DetailJudgedCount = info.DoneASD ?? 0;
            }
            return exams;
        }

        /// <summary>
        /// 普通老师获取评分信息
        /// </summary>
        /// <param name="CurrentUserID">当前用户ID。</param>
        /// <param name="ExamID">考试ID。</param>
        /// <returns>获取评分实体对象</returns>
        public JGroupMemberJudingASD GetJudgingASDByJudger(int CurrentUserID, int ExamID)
        {
            // Gives a round-1 teacher their next answer detail. It resumes the detail they already
            // hold, or claims one of their unclaimed tasks. It returns null when the user has no
            // binding, has finished the allocation, or has no open task.
            JGroupMemberJudingASD judingData = null;
            //先判断自己做了几个了
            var infos = judgeGroupAndUserBindinfosDAL.FindBy(new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, UserID = CurrentUserID }.ConvertToQuery(), 1);

            if (infos.Count > 0)
            {
                JudgeGroupAndUserBindinfos info = infos.First();
                if (info.DoneASD.HasValue)
                {
                    // The teacher has already completed their allocation, so no further task is
                    // handed out.
                    if (info.DoneASD.Value == info.AllocatedTotalASD.Value)//如果完成量是已分配量，不再获取任务
                    {
                        return judingData;
                    }
                }
            }
            else
            {
                return judingData;
            }

            // Picks one of the user's task rows that is not yet 评分结束.
            JudgerAndASDBindInfo asd = GetMyASD(ExamID, CurrentUserID);
            if (asd != null)
            {
                judingData = new JGroupMemberJudingASD
                {
                    ASDID = asd.ASDID.Value,
                    ExamID = ExamID,
                    CurrentJudgeTimesOnJudging = (int)asd.JudgeTimes.Value,
                    UserID = CurrentUserID,
                    JudgerType = Enum_JudgerType.阅卷老师
                };
                // Passed along so the page can tell JudgeScoreByJudger how many marks complete a
                // detail; the value defaults to 2.
                judingData.TotalTimesOfJudgeOnRound1 = this.GetCountOfJudgerOnRounded1(ExamID);
                judingData.JGroupID = this.Retrieve(new Filter_JudgeGroupAndUserBindinfos
                {
                    ExamID = ExamID,
                    UserID = CurrentUserID
                }, new string[] { "JudgeGroupID" }).First().JudgeGroupID.Value;

                using (TransactionScope scope = new TransactionScope())
                {
                    // 分配未抢标 means the teacher already took this task, so the existing unscored
                    // JudgeDetail is reused instead of creating a second one.
                    if (asd.JudgeState == Enum_JudgerJudgeState.分配未抢标)
                    {
                        judingData.GotOnLast = true;
                        JudgeDetail detail = this.GetUnJudgedJudgeDetailByJudger(CurrentUserID, ExamID);
                        judingData.JudgeDetailID = detail.Id.Value;
                    }
                    else if (asd.JudgeState == Enum_JudgerJudgeState.未分配抢标)//如果是未分配的，此处做的就是抢标处理
                    {
                        judingData.GotOnLast = false;
                        var tmp = answerSheetDetailDAL.FindByWithoutSubjectAnswer(judingData.ASDID, new string[] { "KPId", "ProbID", "AnswerSheetID" });
                        int kpid = tmp.KPId.Value; int probid = tmp.ProbID.Value; int answersheetid = tmp.AnswerSheetID.Value;
                        var detail = new JudgeDetail
                        {
                            JudgeTimes = (Enum_JudgeTimes)judingData.CurrentJudgeTimesOnJudging,
                            ExamID = ExamID,
                            JGroupID = judingData.JGroupID,
                            Judger = CurrentUserID,
                            AnswerSheetDetailID = judingData.ASDID,
                            KpID = kpid,
                            ProbID = probid,
                            AnswerSheetID = answersheetid,
                            JudgeMode = Enum_JudgeMode.第一轮评分,
                            StartTime = DateTime.Now
                        };
                        judingData.JudgeDetailID = judgeDetailDAL.Add(detail);
                    }
                    // Both branches leave the task in 分配未抢标. A repeat call therefore takes the
                    // resume branch and returns the same JudgeDetail.
                    var JAAInfo = new JudgerAndASDBindInfo
                    {
                        Id = asd.Id.Value,
                        JudgeState = Enum_JudgerJudgeState.分配未抢标
                    };
                    judgerAndASDBindInfoDAL.Save(JAAInfo);

                    // Flags the answer detail as being marked; the claim query in
                    // GetTop1ASDIDFromASDs skips details with this flag set.
                    var ASDInfo = new AnswerSheetDetail
                    {
                        Id = judingData.ASDID,
                        IsProcessingJudge = true
                    };
                    answerSheetDetailDAL.Save(ASDInfo);
                    scope.Complete();
                }
            }
            return judingData;
        }

        /// <summary>
        /// 抢标获取ASDID
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="KpIDs">试题ID。</param>
        /// <returns>Top1ASDID</returns>
        private int GetTop1ASDIDFromASDs(int ExamID, List<int> KpIDs)
        {
            // Picks the first subjective, submitted, unscored and unflagged answer detail among
            // the KPs. The KPs are joined into the IN list through GetString.
            string sqlTop1 = string.Format(@"SELECT TOP 1 [ID]     FROM .[dbo].[AnswerSheetDetail]   where ExamId={0} and IsObject=0 and hasSubmit=1 and Score is null and IsProcessingJudge is null  and KPId in ({1})   order by proid",
            ExamID, KpIDs.GetString());

            int? ASDID = (int?)Framework.SQL.SqlHelper.ExecuteScalar(ConnectionClass.ConnectionString, System.Data.CommandType.Text, sqlTop1);
            // Returns -2 when no answer detail qualifies.
            if (ASDID == null)
                return -2;
            return ASDID ?? 0;
        }

        /// <summary>
        /// 获取top1尚未完成评分详情。
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="CurrentUserID">当前用户ID。</param> 
        /// <param name="TotalTimesOfJudgeOnRound1">Round1阅卷老师总人数。</param>
        /// <param name="KpIDs">试题ID。</param>
        /// <param name="CountOfTheDetail">打分总数。</param>
        /// <returns>打分总数</returns>
        private int GetTop1JudgeDetailWhichUnfinishedOnRound1(int ExamID, int CurrentUserID, int TotalTimesOfJudgeOnRound1, List<int> KpIDs, out int CountOfTheDetail)
        {
            // Returns -1, with CountOfTheDetail left at -1, when no answer detail is found.
            CountOfTheDetail = NoneAllocatedFlag;
            string sql = string.Empty;
            // For two marks per detail: find a detail in these KPs with fewer than 2 JudgeDetails
            // that has a row from some other judger, ordered by detail id.
            if (TotalTimesOfJudgeOnRound1 == 2)
            {
                StringBuilder sbsql = new StringBuilder();
                sbsql.Append(@"SELECT  top 1  [AnswerSheetDetailID]  from [dbo].[JudgeDetails] where ");
                sbsql.Append(@" Judger!={3} and [AnswerSheetDetailID] in  ");
                sbsql.Append(@"( SELECT    [AnswerSheetDetailID] FROM [dbo].[JudgeDetails]  where ExamId={0} and kpid in ({2}) group by [AnswerSheetDetailID] having COUNT([AnswerSheetDetailID])<{1} ) ");
                sbsql.Append(@"  order by AnswerSheetDetailID");
                sql = string.Format(sbsql.ToString(), ExamID, TotalTimesOfJudgeOnRound1, KpIDs.GetString(), CurrentUserID);
            }
            else if (TotalTimesOfJudgeOnRound1 == 3)
            {
                // For three marks per detail, a cursor walks the details with fewer than 3
                // JudgeDetails in ascending id and selects the first one this judger has not yet
                // marked.
                StringBuilder sbsql = new StringBuilder();
                sbsql.Append(@"declare @ASDID_out int=null;");
                sbsql.Append(@"declare a cursor   for SELECT    [AnswerSheetDetailID]  FROM [dbo].[JudgeDetails] where  ExamId={0} and kpid in ({2})");
                sbsql.Append(@"group by [AnswerSheetDetailID]   having COUNT([AnswerSheetDetailID])<{1}   order by [AnswerSheetDetailID] asc;");
                sbsql.Append(@"open a;");
                sbsql.Append(@"fetch next from a into @ASDID_out;");
                sbsql.Append(@"while @@FETCH_STATUS =0");
                sbsql.Append("\r\nbegin\r\n");
                sbsql.Append(@"if not exists ( select [AnswerSheetDetailID] from JudgeDetails where  ExamId={0} and kpid in ({2}) and [AnswerSheetDetailID]=@ASDID_out and Judger={3})");
                sbsql.Append("\r\nbegin\r\n");
                sbsql.Append(@"select @ASDID_out as ASDID;");
                sbsql.Append(@"break;");
                sbsql.Append(@"end;");
                sbsql.Append(@"fetch next from a into @ASDID_out;");
                sbsql.Append(@"end;");
                sbsql.Append(@"close a;");
                sbsql.Append(@"deallocate a;");
                sql = string.Format(sbsql.ToString(), ExamID, TotalTimesOfJudgeOnRound1, KpIDs.GetString(), CurrentUserID);
            }

            int? top1ASDID = (int?)Framework.SQL.SqlHelper.ExecuteScalar(ConnectionClass.ConnectionString, System.Data.CommandType.Text, sql);
            if (top1ASDID != null)
            {
                // Counts every JudgeDetail of the chosen answer detail and reports the count
                // through the out parameter.
                string sqlCount = string.Format(@"select count([AnswerSheetDetailID]) from [dbo].[JudgeDetails] where ExamId={0} and [AnswerSheetDetailID]={1}", ExamID, top1ASDID.Value);
                int? count = (int?)Framework.SQL.SqlHelper.ExecuteScalar(ConnectionClass.ConnectionString, System.Data.CommandType.Text, sqlCount);
                CountOfTheDetail = count ?? 0;
            }
            if (top1ASDID == null)
                return NoneAllocatedFlag;
            return top1ASDID ?? 0;
        }

        /// <summary>
        /// 获取本场考试的某評分老師未做完的评分详情(正在判却未判完的)
        /// </summary>
        /// <param name="UserID">用户ID。</param>
        /// <param name="ExamID">考试ID。</param>
        /// <returns></returns>
        private JudgeDetail GetUnJudgedJudgeDetailByJudger(int UserID, int ExamID)
        {
            // Returns the user's first JudgeDetail in this exam that has no score yet, or null
            // when there is none.
            var filter = new Filter_JudgeDetail { Judger = UserID, ExamID = ExamID, ScoreIsNull = true };
            IList<JudgeDetail> lists = judgeDetailDAL.FindBy(filter.ConvertToQuery());
            if (lists.Count == 0)
                return null;
            return lists.First();
        }

        /// <summary>
        /// 通过考试ID获得某评分老师做过的某一题的评分详情
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="CurrentUserID">当前用户ID。</param>
        /// <param name="ASDID">试题ID。</param>
        /// <param name="JudgeDetailID">评分详情Id。</param>
        /// <param name="Score">分数。</param>
        /// <param name="TotalTimesOfJudgeOnRound1">Round1阅卷老师总人数。</param>
        /// <returns></returns>
        public void JudgeScoreByJudger(int ExamID, int CurrentUserID, int ASDID, int JudgeDetailID, double Score, int TotalTimesOfJudgeOnRound1)
        {
            // Stores a round-1 score and updates the teacher's progress. When the detail has all
            // its required marks, it tries to settle a final score or records the disagreement.
            // Everything happens in one transaction.
            using (TransactionScope scope = new TransactionScope())
            {
                //更新JudgeDetail,保存AnswerSheetDetail表，更新JudgerAllocates和更新JudgeDetail表
                JudgeDetail jgd = new JudgeDetail
                {
                    Id = JudgeDetailID,
                    Score = Score,
                    JudgeTime = DateTime.Now
                };
                judgeDetailDAL.Save(jgd);

                // Done is recounted from all scored JudgeDetails of the user in the exam rather
                // than incremented, so a repeated save gives the same figure.
                int CurrentDoneSize = judgeDetailDAL.Count(new Filter_JudgeDetail { Judger = CurrentUserID, ExamID = ExamID, ScoreIsNull = false }.ConvertToQuery());

                DoneTaskSizePlus1(ExamID, CurrentUserID, CurrentDoneSize);

                // First throws when the user has no task row for this answer detail.
                JudgerAndASDBindInfo Allo = GetScoringJudgerAndASDBindInfo(ExamID, CurrentUserID, ASDID);
                JudgerAndASDBindInfo Allo2 = new JudgerAndASDBindInfo
                {
                    Id = Allo.Id,
                    JudgeState = Enum_JudgerJudgeState.评分结束
                };
                judgerAndASDBindInfoDAL.Save(Allo2);

                //如果是对一个試題進行了題量打分，則將它加入到當前表，並獲得最终評分
                var details = judgeDetailDAL.FindBy(new Filter_JudgeDetail { ExamID = ExamID, AnswerSheetDetailID = ASDID, ScoreIsNull = false }.ConvertToQuery());
                int count = details.Count;
                // Disagreement handling starts only once the score count equals the required
                // number of marks and that number exceeds 1. A detail needing a single mark never
                // gets an AmbiguousDetails row here.
                if (TotalTimesOfJudgeOnRound1 == count && TotalTimesOfJudgeOnRound1 > 1)
                {
                    var scores = details.Select(x => x.Score.Value);

                    // The allowed spread is the problem score times the rate; a 10-point problem
                    // at rate 0.2 allows 2.
                    double ProbScore; double thre = GetAllowDiff(ExamID, ASDID, out ProbScore);//查询ASDID获得题目总评分,审卷比例
                    AmbiguousDetails AmbigDetail = new AmbiguousDetails
                    {
                        ASDID = ASDID,
                        ProbID = details.First().ProbID.Value,
                        ExamID = ExamID,
                        JudgeGroupID = details.First().JGroupID.Value,
                        GeneratedTime = DateTime.Now,
                        ProcessPhase = Enum_ASDJudgePhase.一轮阅卷结束流程,
                        Score = Convert.ToInt32(ProbScore),
                        ThresholdValue = thre //审卷比例
                    };
                    // On success, the final score goes to the answer detail and the row is marked
                    // NoAmbiguous and Disposed. On failure, NoAmbiguous stays null, which is the
                    // marker the group-leader queries look for through NoAmbiguousIsNull.
                    if (new AmbiguousDetailBLL().TryGetFinalScore(scores, thre, ref AmbigDetail, null))//如果有，取最终评分
                    {
                        AnswerSheetDetail asd = new AnswerSheetDetail
                        {
                            Score = AmbigDetail.FinalScore.Value,
                            Id = ASDID
                        };
                        answerSheetDetailDAL.Save(asd);
                        JudgeDetail jd = new JudgeDetail
                        {
                            Id = JudgeDetailID,
                            Disposed = true
                        };
                        // Only the JudgeDetail of the judger who gave the last mark is marked
                        // Disposed.
                        judgeDetailDAL.Save(jd);
                        AmbigDetail.NoAmbiguous = true;
                        AmbigDetail.Disposed = true;
                    }
                    else
                    {
                        AmbigDetail.NoAmbiguous = default(bool?);
                    }

                    // The first three scores, in the order returned, fill slots 1–3 together with
                    // their judgers; any further scores are not copied.
                    for (int index = 0; index < details.Count; index++)
                    {
                        if (index == 0)
                        {
                            AmbigDetail.Score_1 = details[index].Score.Value;
                            AmbigDetail.Judger_1 = details[index].Judger.Value;
                        }
                        if (index == 1)
                        {
                            AmbigDetail.Score_2 = details[index].Score.Value;
                            AmbigDetail.Judger_2 = details[index].Judger.Value;
                        }
                        if (index == 2)
                        {
                            AmbigDetail.Score_3 = details[index].Score.Value;
                            AmbigDetail.Judger_3 = details[index].Judger.Value;
                        }
                    }

                    // Inserts or updates by ASDID, so rescoring a detail updates its existing
                    // disagreement row instead of adding a second one.
                    SaveOrAddAmbiguousDetails(ASDID, AmbigDetail);
                }
                scope.Complete();
            }
        }

        /// <summary>
        /// 获得根据ASDID，保存到AmbigunousDetails
        /// </summary>
        /// <param name="ASDID">ASDID。</param>
        /// <param name="AmbigDetail">分歧详情实体。</param>
        private void SaveOrAddAmbiguousDetails(int ASDID, AmbiguousDetails AmbigDetail)
        {
            var filter = new Filter_AmbiguousDetails { ASDID = ASDID };
            // Matches on ASDID alone. When several rows exist, the first one found takes the
            // update.
            if (ambiguousDetailsDAL.Count(filter.ConvertToQuery()) == 0)//如果没有此试题的话（从数据库中查找判断）
            {
                //添加
                ambiguousDetailsDAL.Add(AmbigDetail);
                return;
            }
            var item = ambiguousDetailsDAL.FindBy(filter.ConvertToQuery(), 1, new string[] { "Id" });
            AmbigDetail.Id = item.First().Id.Value;
            ambiguousDetailsDAL.Save(AmbigDetail);
        }

        /// <summary>
        /// 获得评分阅卷老师的详情实体。
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="CurrentUserID">当前用户ID。</param>
        /// <param name="ASDID">试题ID。</param>
        /// <returns>评分信息详情实体</returns>
        private JudgerAndASDBindInfo GetScoringJudgerAndASDBindInfo(int ExamID, int CurrentUserID, int ASDID)
        {
            // First throws when no task row matches this exam, answer detail and user.
            return judgerAndASDBindInfoDAL.FindBy(new Filter_JudgerAndASDBindInfo { ExamID = ExamID, ASDID = ASDID, UserID = CurrentUserID }.ConvertToQuery()).First();
        }

        /// <summary>
        /// 完成评分后更新当前阅卷老师的记录信息表。
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="UserID">用户ID。</param>
        /// <param name="CurrentDoneSize">当前完成数。</param>
        private void DoneTaskSizePlus1(int ExamID, int UserID, int CurrentDoneSize)
        {
            // Writes the given count as DoneASD on every binding of the user in the exam. Despite
            // the method name, this is an absolute value, not a +1.
            string sql = @"update [dbo].[JudgeGroupAndUserBindinfos]  set [DoneASD]=" + CurrentDoneSize + "  where ExamID={0} and UserID={1}";
            sql = string.Format(sql, ExamID, UserID);
            Framework.SQL.SqlHelper.ExecuteNonQuery(ConnectionClass.ConnectionString, System.Data.CommandType.Text, sql);
        }

        /// <summary>
        /// 計算答案偏差閥值==== PE = E × f % ，断定无分歧试题
        /// </summary>
        /// <param name="ExamID">考试ID。</param>
        /// <param name="ASDID">答题详情ID。</param>
        /// <param name="ProbScore">题目分值。</param>
        /// <returns>答案偏差閥值</returns>
        private double GetAllowDiff(int ExamID, int ASDID, out double ProbScore)
        {
            // The rate comes from the exam's ThreSholdRate, or from the ThreSholdRateKey system
            // setting when the exam has none. For example, a 10-point problem at 0.15 gives 1.5.
            ProbScore = 0;
            var aa = answerSheetDetailDAL.FindBy(ASDID).ProblemScore.Value;
            ProbScore = aa;
            double? precent = null;
            //查询
            Exams entity;
            // RetrieveDetails must supply an exam entity, because it is read right away.
            new ExamBLL().RetrieveDetails(ExamID, out entity);
            if (entity.ThreSholdRate.HasValue)
            {
                precent = entity.ThreSholdRate.Value;
            }
            else
            {
                precent = Convert.ToDouble(SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.ThreSholdRateKey));
            }

            return ProbScore * precent.Value;
        }
        #endregion
        #region 组长与专家评分
        /// <summary>
        /// 获取组长考试列表
        /// </summary>
        /// <param name="CurrentUserID">用户ID</param>
        /// <param name="RowsPerPage">每页行数</param>
        /// <param name="PageNo">页码</param>
        /// <returns>考试实体集合</returns>
        public IList<Exams> RetrieveExamsByJGroupLeader(int CurrentUserID, int RowsPerPage, int PageNo)
        {
            // Lists exams for a group leader, one page at a time, with counts of disputed details,
            // the details the leader has settled, and what still waits.
            IEnumerable<int> JGroupUDs;
            var examIDs = GetExamIDByJGroupLeader(CurrentUserID, out JGroupUDs);

            Filter_Exam filter = new Filter_Exam
            {
                IDs = examIDs.ToList()
            };

            int recordcount = 0;
            // Uses the same 1-based start row as the other paging methods: RowsPerPage × (PageNo -
            // 1) + 1.
            IList<Exams> exams = examDAL.FindBy(filter.ConvertToQuery(), RowsPerPage * (PageNo - 1) + 1, RowsPerPage, out recordcount, true);

            List<int> examIDList = examIDs.ToList();
            AmbiguousDetailBLL ambiBLL = new AmbiguousDetailBLL();
            for (int index = 0; index < exams.Count; index++)
            {
                // The group id is looked up by the exam's position in the leader's exam list,
                // which lines up with the leader's group list.
                int jgroupID = JGroupUDs.ElementAt(examIDList.IndexOf(exams[index].Id.Value));
                exams[index].DetailNeedJudgeCount = ambiBLL.CountJudgedButHasAmbiguousForGroups(exams.ElementAt(index).Id.Value, jgroupID);
                exams[index].DetailJudgedCount = ambiBLL.CountJudgedForGroupLeaders(exams.ElementAt(index).Id.Value, jgroupID);
                // Waiting = disputed minus settled. For example, 12 disputed with 9 settled leaves
                // 3.
                exams[index].DetailWaitJudgeCount = exams[index].DetailNeedJudgeCount - exams[index].DetailJudgedCount;
            }
            return exams;
        }

        /// <summary>
        /// 根据用户ID获取阅卷组ID列表
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="JGroupUDs">阅卷组ID列表</param>
        /// <returns>考试ID列表</returns>
        private IEnumerable<int> GetExamIDByJGroupLeader(int UserID, out IEnumerable<int> JGroupUDs)
        {
            // Both projections come from the same list, so positions line up: the n-th exam id
            // goes with the n-th group id.
            IList<JudgeGroup> judgeGroups = judgeGroupDAL.FindBy(new Filter_JudgeGroup { GroupLeaderUserID = UserID }.ConvertToQuery(), new string[] { "Id", "ExamID" });  //用户信息集合
            JGroupUDs = judgeGroups.Select(x => x.Id.Value);
            return judgeGroups.Select(x => x.ExamID.Value);
        }

        /// <summary>
        /// 抢标，获取组长评分信息
        /// </summary>
        /// <param name="CurrentUserID">用户ID</param>
        /// <param name="ExamID">考试ID</param>
        /// <param name="AmbiguousDetailsID">分歧详情ID</param>
        /// <returns>组长判卷实体</returns>
        public JGroupLeaderJudingASD GetJudingASDByJGroupLeader(int CurrentUserID, int ExamID, int? AmbiguousDetailsID = null)
        {
            // Gives a group leader one disputed detail: the one asked for, the one they already
            // hold, or a newly claimed one. The claim is saved before returning.
            JGroupLeaderJudingASD judingData = null;
            using (TransactionScope tran = new TransactionScope())
            {
                var judingGroupFilter = new Filter_JudgeGroup
                {
                    GroupLeaderUserID = CurrentUserID,
                    ExamID = ExamID

                };
                IList<JudgeGroup> judgeGroups = this.Retrieve(judingGroupFilter, false);
                // Returning inside the using block skips Complete; nothing has been written at
                // this point.
                if (judgeGroups.Count == 0)
                { return null; }
                // Single assumes the user leads exactly one group in this exam.
                int JGroupID = judgeGroups.Single().Id.Value;
                judingData = new JGroupLeaderJudingASD
                {
                    UserID = CurrentUserID,
                    ExamID = ExamID,
                    JudgerType = Enum_JudgerType.阅卷组长,
                    JGroupID = JGroupID
                };
                var examBLL = new ExamBLL();
                var resultsOfSomeProps = examBLL.Retrieve(ExamID, new string[] { "ProficientIsArbiter" });
                // The leader is the arbiter exactly when the exam's ProficientIsArbiter is false;
                // a null setting throws.
                judingData.IamArbiter = resultsOfSomeProps.ProficientIsArbiter.Value ? false : true;
                AmbiguousDetailBLL ambiguousDetailBLL = new AmbiguousDetailBLL();
                // A requested detail must still be in 一轮阅卷结束流程 with NoAmbiguous null. GotOnLast
                // tells whether this leader is already recorded on it.
                if (AmbiguousDetailsID != null)//如果当前做的是重审的分歧详情
                {
                    var f_AD = new Filter_AmbiguousDetails
                    {
                        ExamID = ExamID,
                        Id = AmbiguousDetailsID.Value,
                        ProcessPhase = Enum_ASDJudgePhase.一轮阅卷结束流程,
                        NoAmbiguousIsNull = true
                    };
                    var query = new Query(false);
                    query.AddAndCriterion(f_AD.GetCriterions());
                    query.AddOrderByClause(new OrderByClause("ProbID", true));
                    var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                    if (tmpAD.Count == 0)
                    {
                        return null;
                    }
                    if (tmpAD.First().GroupLeaderUserID != null && tmpAD.First().GroupLeaderUserID.Value == CurrentUserID)
                    {
                        judingData.GotOnLast = true;
                    }
                    else
                    {
                        judingData.GotOnLast = false;
                    }

                    judingData.ASDID = tmpAD.First().ASDID.Value;
                    judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                }
                else if (ambiguousDetailBLL.CountJudingForGroupLeaders(ExamID, null, CurrentUserID) > 0)//如果详情没有分歧，则查询当前用户是否已经获取过题目，如果获取过，直接取出
                {
                    judingData.GotOnLast = true;
                    var f_AD = new Filter_AmbiguousDetails
                    {
                        ExamID = ExamID,
                        GroupLeaderUserID = CurrentUserID,
                        ProcessPhase = Enum_ASDJudgePhase.阅卷组长判定,
                        NoAmbiguousIsNull = true
                    };
                    var query = new Query(false);
                    query.AddAndCriterion(f_AD.GetCriterions());
                    query.AddOrderByClause(new OrderByClause("ProbID", true));
                    var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                    if (tmpAD.Count == 0)
                        return null;

                    judingData.ASDID = tmpAD.First().ASDID.Value;
                    judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                }
                else//如果当前用户没有未完成的，则抢一个分歧ASD
                {
                    // Otherwise a new claim is made only when the group still has unclaimed
                    // disputes; the one taken is the lowest ProbID in 一轮阅卷结束流程 for this group.
                    if (ambiguousDetailBLL.CountRemainderForGroupLeaders(ExamID, JGroupID) <= 0)
                        return null;
                    judingData.GotOnLast = false;
                    var f_AD = new Filter_AmbiguousDetails
                    {
                        ExamID = ExamID,
                        JudgeGroupID = JGroupID,
                        ProcessPhase = Enum_ASDJudgePhase.一轮阅卷结束流程,
                        NoAmbiguousIsNull = true
                    };
                    var query = new Query(false);
                    query.AddAndCriterion(f_AD.GetCriterions());
                    query.AddOrderByClause(new OrderByClause("ProbID", true));
                    var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                    if (tmpAD.Count == 0)
                        return null;
                    judingData.ASDID = tmpAD.First().ASDID.Value;
                    judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                }

                if (judingData != null)
                {
                    // The claim records the leader and moves the row to 阅卷组长判定. A later call
                    // therefore finds it through the resume branch, and other leaders no longer
                    // see it as open.
                    AmbiguousDetails ad = new AmbiguousDetails
                    {
                        Id = judingData.AmbiguousDetailsID.Value,
                        GroupLeaderUserID = CurrentUserID,
                        ProcessPhase = Enum_ASDJudgePhase.阅卷组长判定
                    };
                    ambiguousDetailsDAL.Save(ad);
                }
                    tran.Complete();
            }
            return judingData;
        }

        /// <summary>
        /// 组长判分
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="CurrentUserID">用户ID</param>
        /// <param name="ASDID">答案详细ID</param>
        /// <param name="AmbiguousDetailsID">分歧详情ID</param>
        /// <param name="Score">分数</param>
        /// <param name="IamArbiter">是否可以发送到专家流程</param>
        public void JudgeScoreByJGroupLeader(int ExamID, int CurrentUserID, int ASDID, int AmbiguousDetailsID, double Score, bool IamArbiter)
        {
            // Records the leader's score. When the leader is not the arbiter, the score joins the
            // round-1 scores: if they now agree, the detail is settled, otherwise it goes to the
            // expert pool. When the leader is the arbiter, the score is final.
            using (TransactionScope tran = new TransactionScope())
            {
                AmbiguousDetails ambigF = new AmbiguousDetails
                {
                    Id = AmbiguousDetailsID,
                    FirstReviewScore = Score,
                    ProcessPhase = Enum_ASDJudgePhase.阅卷组长判定完毕
                };
                if (IamArbiter == false)
                {
                    var ambigDetail = ambiguousDetailsDAL.FindBy(AmbiguousDetailsID);
                    List<double> joined = new List<double>();
                    // Score_1 must be set; slots 2 and 3 are added only when present.
                    joined.Add(ambigDetail.Score_1.Value);
                    if (ambigDetail.Score_2 != null)
                    {
                        joined.Add(ambigDetail.Score_2.Value);
                    }
                    if (ambigDetail.Score_3 != null)
                    {
                        joined.Add(ambigDetail.Score_3.Value);
                    }
                    double ProbScore;
                    double thre = GetAllowDiff(ExamID, ASDID, out ProbScore);//查询ASDID获得题目总评分,审卷比例
                    // The leader's score is passed in with the joined list. Success means
                    // TryGetFinalScore filled FinalScore on ambigF, which is saved as the answer
                    // score.
                    if (new AmbiguousDetailBLL().TryGetFinalScore(joined, thre, ref ambigF, Score))     //如果合并表中的都在他们的差值范围内
                    {
                        ambigF.Disposed = true;
                        AnswerSheetDetail asdinfo = new AnswerSheetDetail
                        {
                            Id = ASDID,
                            Score = ambigF.FinalScore.Value
                        };
                        answerSheetDetailDAL.Save(asdinfo);
                    }
                    else
                    {
                        // Flagged for experts. Disposed stays unset, and that combined with phase
                        // 阅卷组长判定完毕 is what the expert queries select.
                        ambigF.IsInExpertPool = true;
                    }
                }
                else
                {
                    ambigF.Disposed = true;
                    AnswerSheetDetail asdinfo = new AnswerSheetDetail
                    {
                        Id = ASDID,
                        Score = Score
                    };
                    answerSheetDetailDAL.Save(asdinfo);
                    ambigF.ProcessedTime = DateTime.Now;
                    ambigF.FinalScore = Score;
                    // The arbiter path fills in the processed time, the final score and the
                    // 判卷中_阅卷组长力排众议 cause by itself, without calling TryGetFinalScore.
                    ambigF.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.判卷中_阅卷组长力排众议;
                }
                ambiguousDetailsDAL.Save(ambigF);
                tran.Complete();
            }
        }

        /// <summary>
        /// 获取专家的考试列表
        /// </summary>
        /// <param name="CurrentUserID">用户ID</param>
        /// <param name="RowsPerPage">每页行数</param>
        /// <param name="PageNo">页码</param>
        /// <returns>专家考试集合</returns>
        public IList<Exams> RetrieveExamsByProficietn(int CurrentUserID, int RowsPerPage, int PageNo)
        {
            // Exams come from the user's 专家 JudgerAllocate rows. Each page item carries the exam's
            // total for experts, this expert's done count, and the difference.
            var props = new string[] { "ExamId" };
            var UserFilter = new Filter_JudgerAllocate { UserID = CurrentUserID, JudgerType = Enum_JudgerType.专家 };
            var examIDs = judgerAllocateDAL.FindBy(UserFilter.ConvertToQuery(), props).Select(x => x.ExamId.Value);

            Filter_Exam filter = new Filter_Exam
            {
                IDs = examIDs.ToList()
            };
            int recordcount = 0;
            IList<Exams> exams = examDAL.FindBy(filter.ConvertToQuery(), RowsPerPage * (PageNo - 1) + 1, RowsPerPage, out recordcount, true);

            AmbiguousDetailBLL ambiBLL = new AmbiguousDetailBLL();
            for (int index = 0; index < exams.Count; index++)
            {
                exams[index].DetailNeedJudgeCount = ambiBLL.CountTotalForProficient(exams.ElementAt(index).Id.Value);
                exams[index].DetailJudgedCount = ambiBLL.CountJudgedForProficient(exams.ElementAt(index).Id.Value, ProficientUserID: CurrentUserID);
                exams[index].DetailWaitJudgeCount = exams[index].DetailNeedJudgeCount - exams[index].DetailJudgedCount;
            }
            return exams;
        }

        /// <summary>
        /// 根据用户ID获取专家待评分信息
        /// </summary>
        /// <param name="CurrentUserID">用户ID</param>
        /// <param name="ExamID">考试ID</param>
        /// <param name="AmbiguousDetailsID">分歧详情ID</param>
        /// <returns>专家判卷信息实体</returns>
        public ProficientJudingASD GetJudingASDByProficient(int CurrentUserID, int ExamID, int? AmbiguousDetailsID = null)
        {
            // Gives an expert one disputed detail, chosen the same three ways as for leaders. The
            // pool consists of rows in phase 阅卷组长判定完毕 that are not Disposed.
            using (TransactionScope tran = new TransactionScope())
            {
                ProficientJudingASD judingData = new ProficientJudingASD
                {
                    UserID = CurrentUserID,
                    ExamID = ExamID,
                    JudgerType = Enum_JudgerType.专家
                };

                AmbiguousDetailBLL ambiguousDetailBLL = new AmbiguousDetailBLL();
                // A requested row must still be in the pool. GotOnLast is true when this expert is
                // already its Specialist.
                if (AmbiguousDetailsID != null)//如果当前做的是专家重审的分歧详情
                {
                    //查询分歧准备去做的试题
                    var f_AD = new Filter_AmbiguousDetails
                    {
                        ExamID = ExamID,
                        Id = AmbiguousDetailsID,
                        ProcessPhase = Enum_ASDJudgePhase.阅卷组长判定完毕,
                        DisposedIsNull = true
                    };
                    var query = new Query(false);
                    query.AddAndCriterion(f_AD.GetCriterions());
                    query.AddOrderByClause(new OrderByClause("ProbID", true));
                    var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                    if (tmpAD.Count == 0)
                    {
                        return null;
                    }
                    if (tmpAD.First().Specialist != null && tmpAD.First().Specialist.Value == CurrentUserID)
                    {
                        judingData.GotOnLast = true;
                    }
                    else
                    {
                        judingData.GotOnLast = false;
                    }
                    judingData.ASDID = tmpAD.First().ASDID.Value;
                    judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                }
                else if (ambiguousDetailBLL.CountJudgingForProficient(ExamID, null, CurrentUserID) > 0)//如果AmbiguousDetailsID为null，当前做的不是分歧的，查询当前用户是否已经获取过了
                {
                    //取出了这个未判完卷子
                    judingData.GotOnLast = true;
                    //查询分歧准备去做的试题
                    var f_AD = new Filter_AmbiguousDetails
                    {
                        ExamID = ExamID,
                        Id = AmbiguousDetailsID,
                        Specialist = CurrentUserID,
                        ProcessPhase = Enum_ASDJudgePhase.专家重新判定,
                        NoAmbiguousIsNull = true
                    };
                    var query = new Query(false);
                    query.AddAndCriterion(f_AD.GetCriterions());
                    query.AddOrderByClause(new OrderByClause("ProbID", true));
                    var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                    if (tmpAD.Count == 0)
                    {
                        return null;
                    }
                    judingData.ASDID = tmpAD.First().ASDID.Value;
                    judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                }
                else//如果当前用户没有未完成的，则抢一个分歧ASD
                {
                    // A zero pool count returns null before any query; leaving the scope without
                    // Complete writes nothing.
                    if (ambiguousDetailBLL.CountRemainderForProficient(ExamID) == 0)
                    {
                        return null;
                    }
                    else
                    {
                        judingData.GotOnLast = false;
                        var f_AD = new Filter_AmbiguousDetails
                        {
                            ExamID = ExamID,
                            Id = AmbiguousDetailsID,
                            ProcessPhase = Enum_ASDJudgePhase.阅卷组长判定完毕,
                            DisposedIsNull = true
                        };
                        var query = new Query(false);
                        query.AddAndCriterion(f_AD.GetCriterions());
                        query.AddOrderByClause(new OrderByClause("ProbID", true));
                        var tmpAD = ambiguousDetailsDAL.FindBy(query, 1);
                        if (tmpAD.Count == 0)
                        {
                            return null;
                        }
                        judingData.ASDID = tmpAD.First().ASDID.Value;
                        judingData.AmbiguousDetailsID = tmpAD.First().Id.Value;
                    }
                }
                // The claim records the expert as Specialist and moves the row to 专家重新判定, which is
                // what the resume branch looks for next time.
                AmbiguousDetails ad = new AmbiguousDetails
                {
                    Id = judingData.AmbiguousDetailsID,
                    Specialist = CurrentUserID,
                    ProcessPhase = Enum_ASDJudgePhase.专家重新判定
                };
                ambiguousDetailsDAL.Save(ad);
                tran.Complete();
                return judingData;
            }
        }

        /// <summary>
        /// 专家判分
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="ProficientUserID">用户ID</param>
        /// <param name="AmbiguousDetailsID">分歧详情ID</param>
        /// <param name="ASDID">答案详细ID</param>
        /// <param name="Score">分数</param>
        public void JudgeScoreByProficient(int ExamID, int ProficientUserID, int AmbiguousDetailsID, int ASDID, double Score)
        {
            // The expert's score is final with no agreement check. The disagreement row and the
            // answer detail are both updated in one transaction.
            using (TransactionScope tran = new TransactionScope())
            {
                var ambigf = new AmbiguousDetails
                {
                    Id = AmbiguousDetailsID,
                    Disposed = true,
                    ProcessPhase = Enum_ASDJudgePhase.专家判定完毕,
                    SpecialisticScore = Score,
                    ProcessedTime = DateTime.Now,
                    FinalScore = Score,
                    AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.组长判卷后_专家力排众议
                };
                ambiguousDetailsDAL.Save(ambigf);
                var asdinfo = new AnswerSheetDetail
                {
                    Id = ASDID,
                    Score = Score
                };
                answerSheetDetailDAL.Save(asdinfo);
                tran.Complete();
            }
        }
        /// <summary>
        /// 根据分歧详情查询某一试题的详情
        /// </summary>
        /// <param name="ASDID">试题ID</param>
        /// <param name="FileDirectoryPath">包含文件名的路径</param>
        /// <returns>答案详情实体</returns>
        public AnswerSheetDetail RetrieveAnswerSheetDetail(int ASDID, string FileDirectoryPath)
        {
            // Loads the answer detail and attaches its problem, loaded with FileDirectoryPath,
            // together with the problem's JudgeStandardCount.
            AnswerSheetDetail asd = answerSheetDetailDAL.FindBy(ASDID);
            ProblemBLL b = new ProblemBLL(CurrentUserId);
            Problem result = null;
            b.RetrieveDetail(asd.ProbID.Value, out result, FileDirectoryPath);
            asd.ProblemInfo = result;
            asd.JudgeStandardCount = result.JudgeStandardCount;
            return asd;
        }
        #endregion

        #region 综合
        /// <summary>
        /// 获取用户是否有该场考试的未完成任务
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        private JudgerAndASDBindInfo GetMyASD(int ExamID, int UserID)
        {
            // Returns one of the user's task rows that is not 评分结束, ordered by JudgeState; null
            // when none remains.
            var filter = new Filter_JudgerAndASDBindInfo
            {
                ExamID = ExamID,
                UserID = UserID,
                JudgeState_NE = Enum_JudgerJudgeState.评分结束
            };
            //设置查询条件和查询列
            Query q = new Query();
            q.AddAndCriterion(filter.GetCriterions());
            //设置排序
            q.AddOrderByClause(new OrderByClause("JudgeState", false));

            var lists = judgerAndASDBindInfoDAL.FindBy(q, 1);
            if (lists.Count <= 0)
                return null;
            return lists.First();
        }

        public int GetCountOfJudgerOnRounded1(int ExamID)
        {
            // Marks needed per answer detail come from the exam's LeastNumberOfJudgersPerASD, or 2
            // when it is unset. The same figure sizes tasks in Create, GetCanAllocated and
            // ConvertToTask.
            int? LeastNumberOfJudgersPerASD = new ExamBLL().Retrieve(ExamID, new string[] { "LeastNumberOfJudgersPerASD" }).LeastNumberOfJudgersPerASD;
            if (LeastNumberOfJudgersPerASD == null)
                return 2;
            return LeastNumberOfJudgersPerASD.Value;
        }

        /// <summary>
        /// 根据考试ID和试题ID获取ASD的ID列表
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="KpIDs"></param>
        /// <returns></returns>
        private IEnumerable<int> GetASDIDsByKpIDs(int ExamID, List<int> KpIDs)
        {
            // Returns the exam's subjective, submitted answer details in these KPs, ordered by
            // ProbID; this order is the dealing order used by ConvertToTask.
            var filter = new Filter_AnswerSheetDetail
            {
                KPIds = KpIDs,
                IsObject = false,
                HasSubmit = true,
                ExamID = ExamID
            };
            string[] props = new string[] { "Id" };
            //设置查询条件和查询列
            Query q = new Query();
            q.AddOrderByClause(new OrderByClause("ProbID", true));
            q.AddAndCriterion(filter.GetCriterions());

            // The query runs now, but the Id projection is lazy and is re-evaluated on each
            // enumeration.
            var aIDs = answerSheetDetailDAL.FindBy(q, props).Select(x => x.Id.Value);
            return aIDs;
        }

        /// <summary>
        /// 把评分老师分配到试题上去
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="KpIDs"></param>
        /// <param name="UserIDAndSizes"></param>
        private void AllocateJudgerToASD(int ExamID, List<int> KpIDs, List<Tuple<int, int>> UserIDAndSizes)
        {
            // Creates all task rows for the chosen KPs in one batch, dealt according to the
            // teacher sizes.
            IEnumerable<int> allASDID = GetASDIDsByKpIDs(ExamID, KpIDs);
            int countOfJudgers = GetCountOfJudgerOnRounded1(ExamID);
            List<JudgerAndASDBindInfo> JAASDs = ConvertToTask(ExamID, allASDID, countOfJudgers, UserIDAndSizes);
            judgerAndASDBindInfoDAL.Add(JAASDs);
        }

        /// <summary>
        /// 通过试题 + 阅卷老师列表生成任务列表
        /// </summary>
        /// <param name="allASDID">试题</param>
        /// <param name="CountOfJudgerOnRounded1">Round1有几个阅卷老师</param>
        /// <param name="UserIDAndSizes">阅卷老师</param>
        /// <returns>阅卷计划</returns>
        private List<JudgerAndASDBindInfo> ConvertToTask(int ExamID, IEnumerable<int> allASDID, int CountOfJudgerOnRounded1, List<Tuple<int, int>> UserIDAndSizes)
        {
            //最小任务数量
            int minTaskSizePerUser = UserIDAndSizes.Min(x => x.Item2);

            #region checkcode
            // Task n = marks × detail index + k, so each detail's k-th mark gets JudgeTimes k + 1.
            // For example, with 2 marks, detail 1 holds tasks 2 and 3.
            int CountOfJudgers = UserIDAndSizes.Count;
            #endregion
            // Counts how many leftover tasks have been handed out so far in the second phase
            // below.
            int index_new = 0;

            List<JudgerAndASDBindInfo> JAAss = new List<JudgerAndASDBindInfo>();
            for (int index = 0; index < allASDID.Count(); index++)
            {
                for (int k = 0; k < CountOfJudgerOnRounded1; k++)
                {
                    var item = new JudgerAndASDBindInfo
                    {
                        ASDID = allASDID.ElementAt(index),
                        ExamID = ExamID,
                        JudgeState = Enum_JudgerJudgeState.未分配抢标,
                        JudgeTimes = (Enum_JudgeTimes)(k + 1)
                    };
                    int NumberOfTask = CountOfJudgerOnRounded1 * index + k;

                    //--最小任务数量因为有136和20这样的数据，而且在UserIDAndSizes是排序的，所以先执行分配任务量为（136--20）*N个（遵循所有老师相同任务量）
                    if (NumberOfTask < minTaskSizePerUser * CountOfJudgers)
                    {
                        if (NumberOfTask < CountOfJudgers)
                        {
                            item.UserID = UserIDAndSizes[NumberOfTask].Item1;
                        }
                        else
                        {
                            item.UserID = UserIDAndSizes[NumberOfTask % (CountOfJudgers)].Item1;
                        }
                    }
                    else//然后执行分配余出任务(20份)
                    {
                        // Leftover tasks go one each, in list order, to the teachers above the
                        // minimum. In the example, task 6 goes to A, giving A 3, B 2 and C 2.
                        // Sizes from ProbablyAverage differ by at most one, so there are exactly
                        // as many leftovers as such teachers.
                        var tmp = UserIDAndSizes.Where(x => x.Item2 != minTaskSizePerUser);

                        item.UserID = tmp.ElementAt(index_new++).Item1;
                    }


                    JAAss.Add(item);
                }
            }
            return JAAss;
        }

        /// <summary>
        /// 減少某個判卷老師的任務量
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <param name="Size"></param>
        /// <returns></returns>
        public void DelTaskForJudger(int ExamID, int UserID, int Size)
        {
            // Only this user's unclaimed (未分配抢标) tasks can be taken away.
            Filter_JudgerAndASDBindInfo filter = new Filter_JudgerAndASDBindInfo
            {
                ExamID = ExamID,
                UserID = UserID,
                JudgeState = Enum_JudgerJudgeState.未分配抢标
            };
            IList<JudgerAndASDBindInfo> results = judgerAndASDBindInfoDAL.FindBy(filter.ConvertToQuery(), "Id", false);
            // Throws when fewer than Size unclaimed rows exist, before anything is changed.
            if (results.Count < Size)
                throw new ApplicationException("没有这么多任务可减少");
            List<JudgerAndASDBindInfo> ReducedJAASDs = new List<JudgerAndASDBindInfo>();
            for (int index = 0; index < Size; index++)
            {
                // Setting UserID to -1 returns the row to the unassigned pool that
                // AddTaskForJudger and GetUnAllocatedTaskSize read.
                var item = new JudgerAndASDBindInfo
                {
                    Id = results[index].Id,
                    UserID = -1
                };
                ReducedJAASDs.Add(item);
            }
            judgerAndASDBindInfoDAL.Save(ReducedJAASDs);
        }

        /// <summary>
        /// 增加某個判卷老師的任務量
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="UserID"></param>
        /// <param name="Size"></param>
        /// <returns></returns>
        public int AddTaskForJudger(int ExamID, int UserID, int Size)
        {
            Filter_JudgerAndASDBindInfo filter = new Filter_JudgerAndASDBindInfo
            {
                ExamID = ExamID,
                UserID = NoneAllocatedFlag

            };
            // Starts from every unassigned task row in the exam.
            IList<JudgerAndASDBindInfo> results = judgerAndASDBindInfoDAL.FindBy(filter.ConvertToQuery());
            var binds = this.Retrieve(new Filter_JudgeGroupAndUserBindinfos { ExamID = ExamID, UserID = UserID }, new string[] { "JudgeGroupID" });
            // When the user belongs to a group, the candidates are narrowed to answer details in
            // that group's KPs; a group without KPs leaves no candidates.
            if (binds.Count > 0)
            {
                List<int> groupKpIDs = GetKpIDsByJGroupID(binds.First().JudgeGroupID.Value).ToList();
                HashSet<int> groupASDIDs = groupKpIDs.Count > 0 ? new HashSet<int>(GetASDIDsByKpIDs(ExamID, groupKpIDs)) : new HashSet<int>();
                results = results.Where(x => groupASDIDs.Contains(x.ASDID.Value)).ToList();
            }
            int t = 0;
            // Throws when fewer candidates exist than requested. Enough candidates still does not
            // guarantee Size rows, because of the per-detail rule below.
            if (results.Count < Size)
            {
                throw new ApplicationException("没有这么多任务可增加");
            }
            List<JudgerAndASDBindInfo> AddedJAASDs = GetCanReAllocatedJudgerAndASDBindInfos(results, UserID, Size);
            // Returns the number of rows actually reassigned, which IncreaseTaskSize adds to the
            // stored total.
            t = AddedJAASDs.Count;
            judgerAndASDBindInfoDAL.Save(AddedJAASDs);
            return t;
        }

        /// <summary>
        /// 把未分配任务但不是未抢标的判卷分配信息重新返回
        /// </summary>
        /// <param name="maybeCanAllocated"></param>
        /// <param name="UserID"></param>
        /// <param name="Size"></param>
        private List<JudgerAndASDBindInfo> GetCanReAllocatedJudgerAndASDBindInfos(
            IEnumerable<JudgerAndASDBindInfo> maybeCanAllocated,
            int UserID,
            int Size)
        {
            // Loads every task row, of any owner, for the candidate answer details and groups them
            // by detail, so each detail's full set of marks is visible.
            var ASDIDs = maybeCanAllocated.Select(x => x.ASDID.Value);

            Filter_JudgerAndASDBindInfo filter = new Filter_JudgerAndASDBindInfo
            {
                ASDIDs = ASDIDs.ToList()
            };
            #region merge
            var rs = judgerAndASDBindInfoDAL.FindBy(filter.ConvertToQuery()).GroupBy(x => x.ASDID);
            List<JudgerAndASDBindInfo> result = new List<JudgerAndASDBindInfo>();
            foreach (var item in rs)
            {
                var sometask = item.Where(x => x.UserID == UserID);
                var ungotTask = item.Where(x => x.UserID == NoneAllocatedFlag);
                // Per detail, one unassigned row is taken only when the user has no row there, so
                // a teacher never marks the same detail twice. For example, with Size 3 and
                // candidates X (already held), Y and Z, the result is Y and Z.
                if (sometask.Count() <= 0 && ungotTask.Count() > 0)//该老师在此题上没有任务，且有未分配的任务
                {
                    // Stops once Size rows have been collected.
                    if (result.Count >= Size)
                        break;
                    var tmp = ungotTask.First();
                    var tf = new JudgerAndASDBindInfo
                    {
                        Id = tmp.Id,
                        UserID = UserID
                    };
                    result.Add(tf);
                }
            }
            return result;
            #endregion
        }

        /// <summary>
        /// 获得某場考試所有的未分配老師的任務量，用來决定是否有未分配任務費來增加老師的任務
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public int GetUnAllocatedTaskSize(int ExamID)
        {
            // The count of task rows in the exam held by no teacher (UserID -1), i.e. the pool
            // available for raising teachers' shares.
            Filter_JudgerAndASDBindInfo filter = new Filter_JudgerAndASDBindInfo
            {
                ExamID = ExamID,
                UserID = NoneAllocatedFlag
            };
            return judgerAndASDBindInfoDAL.Count(filter.ConvertToQuery());
        }
        #endregion
    }
}
