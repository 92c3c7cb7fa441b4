/*
 * Runs the marking side of exams. It lists exams for markers, records which teachers mark each
 * exam and with what quota, and hands out batches of unscored subjective answers for marking.
 * Static Init_* methods load answer details from the database into shared in-memory lists on
 * ProfessionalTaskData: global tasks, expert queues and record statuses. The first
 * GetWillJudgeAnswerSheetDetailID overload reads and changes those lists, and reloads them once
 * when they yield nothing. The second overload asks Distributor for work, limits it by the
 * marker's quota and writes a JudgeDetail row for each answer it hands out. Quota methods measure
 * allocations against twice the number of submitted subjective answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
	/// <summary>
	/// Business logic for exam marking. The static DAL fields are shared by every instance and by
	/// the static loaders, while the BLL fields are built per instance for the current user.
	/// </summary>
	public class JudgeExamBLL : BLL_Root
	{
		#region Dal层变量

		/// <summary>
		/// Shared data-access objects, created once per type. The static Init_* methods can reach
		/// only these, not the per-instance fields.
		/// </summary>
		private static ExamDAL examDAL = new ExamDAL();
		private static AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
		private static JudgeDetailDAL judgeDetailDAL = new JudgeDetailDAL();
		private static ProblemTypeDAL problemTypeDAL = new ProblemTypeDAL();
		private static AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();
		private static JudgerAllocateDAL judgerAllocateDAL = new JudgerAllocateDAL();
		private static AnswerSheetDetailWithSheetAndExamInfoDAL answerSheetDetailWithSheetAndExamInfoDAL = new AnswerSheetDetailWithSheetAndExamInfoDAL();
		private static UserInfoDAL<UserInfo> userInfoDAL = new UserInfoDAL<UserInfo>();

		#endregion Dal层变量

		/// <summary>
		/// Per-user helpers built in the constructor with the current user id.
		/// AlterItemExtendProperty depends on answerSheetBLL for its detail counts.
		/// </summary>
		private AnswerSheetDetailsBLL answerSheetDetailBLL;
		private AnswerSheetBLL answerSheetBLL;
		/// <summary>
		/// Number of marking rounds, matching the First, Second and Third values of Enum_JudgeTimes
		/// used in this class.
		/// </summary>
		internal const int TotalJudgeTimes = 3;

		#region 默认构造函数

		/// <summary>
		/// The parameterless form passes user id 0 to the main constructor.
		/// </summary>
		public JudgeExamBLL():this(0)
		{}

		public JudgeExamBLL(int CurrentUserID):base(CurrentUserID)
		{
			// The helper BLLs below are given CurrentUserId, so it is assigned before they are
			// created.
			this.CurrentUserId = CurrentUserID;
			answerSheetDetailBLL = new AnswerSheetDetailsBLL(CurrentUserId);
			answerSheetBLL = new AnswerSheetBLL(CurrentUserId);
		}

		#endregion 默认构造函数

		#region 扩展属性

		/// <summary>
		/// 增加属性值
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		bool AlterItemExtendProperty(ref DataList<Exams> result)
		{
			// Fills per-exam marking statistics on each row of the page, in place. Exams that have
			// no answer sheet are skipped and keep their default values.
			AnswerSheetDAL sheetDAL = new AnswerSheetDAL();
			List<Exams> info = result.data.rows;
			for (int i = 0; i < info.Count; i++)
			{
				var filter = new Filter_AnswerSheet { ExamID = info[i].Id };
				var query = new Query(false, null);
				query.AddAndCriterion(filter.GetCriterions());
				// This first count only tests whether the exam has any sheet. The statistics below
				// are computed only in that case.
				if (sheetDAL.Count(query) > 0)
				{
					var sheetFilter = new Filter_AnswerSheet { ExamID = info[i].Id, ExamState_GE = Enum_ExamState.AnswerDone };
					info[i].AnsweredSheetCount = sheetDAL.Count(sheetFilter.ConvertToQuery());
					// Setting PaperJudgeState on the same filter narrows the answered-sheet query,
					// so the second count is sheets that are both answered and fully judged, e.g.
					// 40 answered and 25 judged.
					sheetFilter.PaperJudgeState = Enum_PaperJudgeState.JudgeDone;
					info[i].JudgedSheetCount = sheetDAL.Count(sheetFilter.ConvertToQuery());
					// JudgeHasOpened is true only when the exam's judge state is JudgeStarted.
					info[i].JudgeHasOpened = false;
					if (info[i].JudgeState == Enum_ExamJudgeState.JudgeStarted)
						info[i].JudgeHasOpened = true;

					var total = 0;
					// total and done come from AnswerSheetBLL.Count with the Total and DonePartial
					// scopes, and become DetailNeedJudgeCount and DetailJudgedCount.
					answerSheetBLL.Count(info[i].Id.Value, AnswerSheetBLL.StaticsScope.Total, out total);

					var done = 0;
					answerSheetBLL.Count(info[i].Id.Value, AnswerSheetBLL.StaticsScope.DonePartial, out done);

					info[i].DetailNeedJudgeCount = (total);
					info[i].DetailJudgedCount = (done);
				}
			}
            if (info.Count > 0)
            {
                GetShouldJudgeCount(info);
            }
			return true;
		}
        /// <summary>
        /// 获取应阅量
        /// </summary>
        /// <param name="exams"></param>
        private void GetShouldJudgeCount(List<Exams> exams)
        {
            var ids = exams.Select(e => e.Id.Value);
            var filter = new Filter_AnswerSheetDetailWithSheetAndExamInfo {ExamIDs = ids.ToList(),IsObject = false,ExamState_GE = Enum_ExamState.IsFinish,HasSubmit = true };
        }

		#endregion 扩展属性

		/// <summary>
		/// 获取当前用户被分配的考试
		/// </summary>
		/// <returns></returns>
		IList<JudgerAllocate> CurrentUserAllocate()
		{
			// Returns the current user's allocation rows across all exams and both judger types.
			return judgerAllocateDAL.FindBy(new Filter_JudgerAllocate { UserID = CurrentUserId }.ConvertToQuery());
		}

		/// <summary>
		/// 测试当前用户是否已经阅卷
		/// </summary>
		/// <returns></returns>
		bool CurrentUserHasJudgedSheet(int ExamID, out List<int> MySheetIDs)
		{
			// Only average-mode judge records made by the current user count. MySheetIDs is an
			// empty list, not null, when there are none.
			bool hasJudgedSheet = false;
			MySheetIDs = new List<int>();
			IList<JudgeDetail> details = judgeDetailDAL.FindBy(new Filter_JudgeDetail
																   {
																	   ExamID = ExamID,
																	   JudgeMode = Enum_JudgeMode.Averag,
																	   Judger = CurrentUserId
																   }.ConvertToQuery());
			if (details.Count > 0)
			{
				// Several answers on one sheet give several records, so Distinct leaves each sheet
				// id once.
				MySheetIDs = details.Select(x => x.AnswerSheetID.Value).Distinct().ToList();
				hasJudgedSheet = true;
			}
			return hasJudgedSheet;
		}

		/// <summary>
		/// 初始化分配任务用的json集合（指全体任务）——dostart service/mvc 二选一调用
		/// </summary>
		/// <returns></returns>
		public static List<AnswerDetail> InitAnswerDetailList()
		{
			// Builds the full list of submitted subjective answers that still have no score. The
			// DAL is asked for four columns only, so the mapping below reads just those.
			var result = new List<AnswerDetail>();
			IList<AnswerSheetDetail> details = answerSheetDetailDAL.FindBy(new Filter_AnswerSheetDetail
																			   {
																				   IsObject = false,
																				   HasSubmit = true,
																                   ScoreIsNull = true
																			   }.ConvertToQuery(), new[] { "Id", "ProbID", "AnswerSheetID", "ExamID" }, false);
			if (details.Count > 0)
			{
				foreach (var detail in details)
				{
					var ad = new AnswerDetail();
					ad.ID = detail.Id.Value;
					ad.ProblemID = detail.ProbID.Value;
					ad.AnswerSheetID = detail.AnswerSheetID.Value;
					ad.ExamID = detail.ExamID.Value;
					result.Add(ad);
				}
			}
			return result;
		}

		/// <summary>
		/// 初始化求各考试ID对应任务量的字典集合
		/// </summary>
		/// <returns></returns>
		public static Dictionary<int, int> InitTotalTaskCount()
		{
			// Maps each exam id to its number of submitted subjective answers, scored or not.
			// Example: exam 5 with three such answers and exam 9 with one give {5: 3, 9: 1}. No
			// answers gives an empty dictionary.
			Dictionary<int, int> ExamID_TaskSize = new Dictionary<int, int>();
			IList<AnswerSheetDetail> details = answerSheetDetailDAL.FindBy(new Filter_AnswerSheetDetail
																			   {
																				   IsObject = false,
																				   HasSubmit = true,
																			   }.ConvertToQuery(), new[] { "ExamID" }, false);
			if (details.Count > 0)
			{
				// GroupBy yields each exam id once, so Add never meets a duplicate key.
				var group = details.GroupBy(x => x.ExamID.Value);
				foreach (var _group in group)
				{
					ExamID_TaskSize.Add(_group.Key, _group.Count());
				}
			}
			return ExamID_TaskSize;
		}

		/// <summary>
		/// 初始化各详细信息的阅卷次数
		/// </summary>
		/// <returns></returns>
		public static List<AnswerSheetDetailJudgeDetail> InitAnswerSheetDetailJudgeDetail()
		{
			// Collects every judge record except third-round ones.
			var result = new List<AnswerSheetDetailJudgeDetail>();
			var details = judgeDetailDAL.FindBy(new Filter_JudgeDetail { JudgeTimes_NE = Enum_JudgeTimes.Third }.ConvertToQuery());
			if (details.Count > 0)
			{
				foreach (var detail in details)
				{
					var item = new AnswerSheetDetailJudgeDetail
								   {
									   AnswerDetailID = detail.AnswerSheetDetailID.Value,
									   Judger = detail.Judger.Value,
									   Score = detail.Score,
									   JudgeTimes = (JudgeTimes_enum) detail.JudgeTimes.Value
								   };
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Service/MVC调用
		/// </summary>
		public static void Init_GlobalTask()
		{
			// Rebuilds the global task list from every submitted subjective answer whose exam
			// state is at least AnswerDone. A missing judge state is read as NotJudged.
			var s_tasks = new List<GlobalTask>();
			var details = answerSheetDetailWithSheetAndExamInfoDAL.FindBy(new Filter_AnswerSheetDetailWithSheetAndExamInfo
										{
											IsObject = false,
											HasSubmit = true,
											ExamState_GE = Enum_ExamState.AnswerDone
										}.ConvertToQuery());
			if (details.Count > 0)
			{
				foreach (var x in details)
				{
					var item = new GlobalTask
							 {
								 DetailID = x.Id.Value,
								 ExamID = x.ExamID.Value,
								 ProbID = x.ProbId.Value,
								 SheetID = x.SheetId.Value,
								 AnswerSheetDetailJudgeState = x.DetailJudgeState ?? Enum_JudgeState.NotJudged
							 };
					s_tasks.Add(item);
				}
			}
			// Each load replaces the list, so entries loaded again are not added twice.
			ProfessionalTaskData.globalTask = s_tasks;
		}

		public static void Init_ExpertTask()
		{
			// Expert work is the answers whose state is ModifiedCompetedSecond and which still
			// have no score. They are grouped by exam into one queue each.
			var filter = new Filter_AnswerSheetDetailWithSheetAndExamInfo {ScoreIsNull = true, DetailJudgeState = Enum_JudgeState.ModifiedCompetedSecond};
			var expertDetailExam = answerSheetDetailWithSheetAndExamInfoDAL.FindBy(filter.ConvertToQuery()).GroupBy(x => x.ExamID.Value);
			var expertTasks = new List<ExpertTask>();
			foreach (var examDetail in expertDetailExam)
			{
				var expertTask = new ExpertTask{ExamID = examDetail.Key};
				// Distinct keeps an answer id from being queued twice for the same exam.
				var sqlIDList = examDetail.Select(g => g.Id.Value).Distinct();
				foreach (var id in sqlIDList)
					expertTask.DetailIDs.Enqueue(id);
				expertTasks.Add(expertTask);
			}

			// This follows the same rule as globalTask: a later load replaces the list, so an exam
			// keeps one expert task.
			ProfessionalTaskData.expertTask = expertTasks;
		}
		public static void Init_RecordStatus()
		{
			// Loads the answers of exams that are Allocated and not JudgeStoped as RecordStatus
			// entries. Marker and score are copied only when they are present.
			var filter = new Filter_AnswerSheetDetailWithSheetAndExamInfo
							 {
								 ExamState = Enum_ExamState.Allocated,
								 ExamJudgeState_NE = Enum_ExamJudgeState.JudgeStoped
							 };
			var details = answerSheetDetailWithSheetAndExamInfoDAL.FindBy(filter.ConvertToQuery());
			if (details.Count != 0)
			{
				var recordStatuses = new List<RecordStatus>();
				foreach (var detail in details)
				{
					var item = new RecordStatus();
					item.DetailID = detail.Id.Value;
					item.ExamID = detail.ExamID.Value;
					item.ProbID = detail.ProbId.Value;
					if (detail.Judger.HasValue)
						item.Judger = detail.Judger.Value;
					if (detail.Score.HasValue)
						item.Score = detail.Score.Value;
					recordStatuses.Add(item);
				}
				// When the list already exists, the new entries are appended to it, unlike the
				// global and expert loaders, which replace their lists.
				if (ProfessionalTaskData.recordStatus == null)
					ProfessionalTaskData.recordStatus = recordStatuses;
				else
					ProfessionalTaskData.recordStatus.AddRange(recordStatuses);
			}
		}

		#region service/mvc 调用

        /// <summary>
        /// 阅卷管理-考试列表
        /// </summary>
        /// <param name="f_exam"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <param name="sortOrder"></param>
        /// <param name="result"></param>
        /// <param name="studentid"></param>
        /// <param name="needCheckPermision"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_Exam f_exam, int rowsPerPage, int pageNum, ExamBLL.SortOrder sortOrder,
                                    out DataList<Exams> result, string studentid = "", bool needCheckPermision = true)
        {
            // One timestamp is used for ExamEndTime in both branches.
            DateTime currentTime = DateTime.Now;
            List<int> IWillJudgeExamID;

            #region 是否需要检查当前用户是否有可阅的考试，教研版会用到

            // For users without the special permission, the check can narrow f_exam.IDs to the
            // exams allocated to them.
            if (needCheckPermision)
            {
                CheckRetrievePermision(out IWillJudgeExamID, f_exam);
            }

            #endregion 是否需要检查当前用户是否有可阅的考试，教研版会用到

            var bll = new ExamBLL(CurrentUserId);

            #region 一般阅卷管理列表

            // An empty studentid lists exams in the normal way. Any other value is a person
            // number, and that student's answer sheets decide which exams are listed.
            if (studentid == "")
            {
                f_exam.ExamEndTime = currentTime;
                bll.RetrieveBrief(f_exam, rowsPerPage, pageNum, sortOrder, out result, forJudge: true);
                if (result.data.rows.Count > 0)
                {
                    // Only the general branch gets the per-exam marking statistics. The student
                    // branch returns the rows as RetrieveBrief gives them.
                    this.AlterItemExtendProperty(ref result);
                }
            }
            #endregion 一般阅卷管理列表

            #region 按考号查询的条件下

            else
            {
                //根据考号找到学生的用户ID
                StudentUserBLL studentUserBLL = new StudentUserBLL(CurrentUserId);
                Filter_StudentUsers filter_studentUsers = new Filter_StudentUsers();
                filter_studentUsers.PersonNumber = studentid;
                DataList<StudentUser> studentUserInfo;
                // Page 1 with one row, so at most one student is fetched for the number.
                studentUserBLL.Retrieve(filter_studentUsers, 1, 1, out studentUserInfo);
                if (studentUserInfo.data.rows.Count == 0)
                {
                    // When no student has that number, an empty list is returned, still with
                    // Succeed.
                    result = new DataList<Exams>();
                    return Enum_Result.Succeed;
                }

                //查询出该学生所对应的考卷
                Filter_AnswerSheet filter_answerSheet = new Filter_AnswerSheet();
                filter_answerSheet.LastContact = null;//必须将该项置为空
                // The page holds one row, so Single takes the one student found.
                filter_answerSheet.UserID = studentUserInfo.data.rows.Single().Id.Value;
                var answerSheets = answerSheetDAL.FindBy(filter_answerSheet.ConvertToQuery()).ToList();
                // The exam id of each of the student's sheets goes into the IDs filter used for
                // the listing below.
                var examIds = answerSheets.ConvertAll(e => e.ExamID.Value);

                //根据考卷查询对应的考试
                f_exam.IDs = examIds;
                f_exam.ExamEndTime = currentTime;
                bll.RetrieveBrief(f_exam, rowsPerPage, pageNum, sortOrder, out result, forJudge: true);
            }
            #endregion 按考号查询的条件下
            return Enum_Result.Succeed;
        }


		/// <summary>
		/// 当用户无角色时，使用该方法检查用户所要查看的考试
		/// </summary>
		/// <param name="IWillJudgeExamID"></param>
		/// <param name="f_exam"></param>
		private void CheckRetrievePermision(out List<int> IWillJudgeExamID, Filter_Exam f_exam)
		{
			// Users who hold the IW002 special permission see every exam. Others are limited to
			// the exams they are allocated to, and are left unfiltered when they have no
			// allocation at all.
			IWillJudgeExamID = new List<int>();
			{
				UserRoleRangeBindInfosBLL userRoleRangeBindInfosBLL = new UserRoleRangeBindInfosBLL();
				if (userRoleRangeBindInfosBLL.CheckSpecialPermisionOfUser(CurrentUserId, Enum_Operations.IW002, false) == false)
				{
					if (this.CurrentuserHasShouldJudgeExam(out IWillJudgeExamID))
					{
						f_exam.IDs = IWillJudgeExamID;
					}
				}
			}
		}

		public bool CurrentuserHasShouldJudgeExam(out List<int> IWillJudgeExamID)
		{
			// Returns false with an empty list when the user has no allocation. Otherwise it
			// returns the exam id of each allocation row, in the order the DAL gives them.
			IWillJudgeExamID = new List<int>();
			var tt = new Filter_JudgerAllocate {UserID = CurrentUserId};
			var allocationQuery = judgerAllocateDAL.FindBy(tt.ConvertToQuery());
			if (allocationQuery.Count == 0)
				return false;
			var IDs = from e in allocationQuery
					  select e.ExamId.Value;
			IWillJudgeExamID = (List<int>) IDs.ToList<int>();
			return true;
		}

		/// <summary>
		/// 获取所有要阅考试，教研版接受留用该方法
		/// </summary>
		/// <param name="IWillJudgeExam"></param>
		/// <returns></returns>
		public bool CurrentuserHasShouldJudgeExam(out List<JudgerAllocate> IWillJudgeExam)
		{
			// Runs the same test as the id-list overload but returns the whole allocation rows, so
			// callers can read JudgerType and TaskSize.
			IWillJudgeExam = new List<JudgerAllocate>();
			var tt = new Filter_JudgerAllocate {UserID = CurrentUserId};
			var allocationQuery = judgerAllocateDAL.FindBy(tt.ConvertToQuery());
			if (allocationQuery.Count == 0)
				return false;
			IWillJudgeExam = allocationQuery.ToList();
			return true;
		}

		public Enum_Result StartJudge(int[] ExamIDs)
		{
			// Marks each listed exam JudgeStarted by saving an Exams that carries only its id and
			// the new state. An empty array saves nothing.
			foreach (var id in ExamIDs)
			{
				var e = new Exams();
				e.Id = id;
				e.JudgeState = Enum_ExamJudgeState.JudgeStarted;
				examDAL.Save(e);
			}
			return Enum_Result.Succeed;
		}

		public Enum_Result SetJudger(int ExamID, int[] TeacherIDs, Enum_JudgerType JudgerType)
		{
			// Old rows of this judger type are removed and the new teachers added inside one
			// transaction, so both steps commit together or not at all. A null or empty TeacherIDs
			// just clears that type, and rows of the other type stay.
			using (var trans = new TransactionScope())
			{
				//清理以前设定的数据
				var filter = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = JudgerType };
				var queryResult = judgerAllocateDAL.FindBy(filter.ConvertToQuery());
				if (queryResult.Count > 0)
				{
					foreach (var item in queryResult)
					{
						judgerAllocateDAL.Remove(item.Id.Value);
					}
				}

				//将集合分派给当前考试
				if (TeacherIDs != null && TeacherIDs.Count() > 0)
				{
					foreach (int id in TeacherIDs)
					{
						var allocation = new JudgerAllocate();
						allocation.ExamId = ExamID;
						allocation.UserID = id;
						allocation.JudgerType = JudgerType;
						judgerAllocateDAL.Add(allocation);
					}
				}
				trans.Complete();
			}
			return Enum_Result.Succeed;
		}

        /// <summary>
        /// 学校版选取当前用户为当前考试的阅卷老师
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="UserID">用户ID</param>
        public void SetDefalutJudger(int ExamID, int UserID)
        {
            // Any build other than the School version throws. In the School version the user
            // becomes the only normal-group marker, because SetJudger first removes the other
            // normal-group rows.
            if (SystemInfo.Version != SystemInfo.VersionType.School)
                throw new ApplicationException("只有学校版才可以调用该方法");
            SetJudger(ExamID, new int[] { UserID }, Enum_JudgerType.NormalGroup);
        }


		public IEnumerable<int> GetExamIDByUserIDAndJudgerType(int UserID, params Enum_JudgerType[] JudgerTypes)
		{
			// With no JudgerTypes given, the filter gets an empty list. The result is projected
			// lazily from the DAL list.
			var filter = new  Filter_JudgerAllocate();
			filter.UserID = UserID;
			filter.JudgerTypes = JudgerTypes.ToList();
			var list = judgerAllocateDAL.FindBy(filter.ConvertToQuery());
			return list.Select(x => x.ExamId.Value);
		}

		/// <summary>
		/// 设置阅卷模式
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="judgeMode"></param>
		/// <returns></returns>
		public Enum_Result SetJudgeMode(int ExamID, Enum_JudgeMode judgeMode)
		{
			// Saves an Exams that holds just the id and the mode, the same as SaveJudgeMode does.
			var e = new Exams();
			e.Id = ExamID;
			e.JudgeMode = judgeMode;
			examDAL.Save(e);
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 判断指定的考试是否存在阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public bool JudgerHasSeted(int ExamID, out int[] UserIds)
		{
			// Allocations of any judger type count. UserIds stays null when none exist.
			UserIds = null;

			var f = new Filter_JudgerAllocate();
			f.ExamId = ExamID;
			var r = judgerAllocateDAL.FindBy(f.ConvertToQuery());
			if (r.Count > 0)
			{
				var ids = from tt in r
						  select tt.UserID.Value;
				UserIds = ids.ToArray<int>();
				return true;
			}
			return false;
		}

		/// <summary>
		/// 判断指定的考试是否存在阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public bool JudgerHasSeted(int ExamID)
		{
			// Delegates to the overload above and ignores the ids.
			int[] userIDs = null;
			return JudgerHasSeted(ExamID, out userIDs);
		}

		public bool JudgerHasSeted(int ExamID, out List<JudgerAllocate> JudgerAllocates)
		{
			// Returns an empty list, not null, when the exam has no marker.
			JudgerAllocates = new List<JudgerAllocate>();

			var filter = new Filter_JudgerAllocate { ExamId = ExamID };
			IList<JudgerAllocate> JudgerAllocateList = judgerAllocateDAL.FindBy(filter.ConvertToQuery());
			if (JudgerAllocateList.Count == 0)
				return false;
			JudgerAllocates = JudgerAllocateList.ToList();
			return true;
		}

		#endregion service/mvc 调用

		#region 开始用户的阅卷任务

		/// <summary>
		/// 获取预阅卷的试卷
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public AnswerSheet GetPreJudgePaper(int ExamID)
		{
			// Looks at the exam's answered sheets that are in the Judging state and whose UserID
			// is not -1. It returns a sheet that still has a submitted subjective answer with no
			// score, or null when no sheet has one.
			var filter = new Filter_AnswerSheet
			{
				ExamID = ExamID,
				UserID_NE = -1,
				PaperJudgeState = Enum_PaperJudgeState.Judging,
				ExamState_GE = Enum_ExamState.AnswerDone
			};
			var ss = answerSheetDAL.FindBy(filter.ConvertToQuery()).ToList();

			AnswerSheet preSheet = null;
			// One filter object is reused for every sheet, and its fields are set again on each
			// pass.
			var detailFilter = new Filter_AnswerSheetDetail();
			foreach (var sheet in ss)
			{
				detailFilter.AnswerSheetId = sheet.Id.Value;
				detailFilter.IsObject = false;
				detailFilter.HasSubmit = true;
				var details = answerSheetDetailDAL.FindBy(detailFilter.ConvertToQuery());
				if (details.Count > 0)
				{
					foreach (var detail in details)
					{
						if (!detail.Score.HasValue)
						{
							preSheet = sheet;
							break;
						}
					}
				}
			}
			return preSheet;
		}

		/// <summary>
		/// 老师开始常规阅卷
		/// </summary>
		/// <param name="ExamId">考试ID</param>
		/// <param name="MySheetIds">我已经判的卷子,可能为空</param>
		/// <param name="SheetID">预判定的卷子,可能为空</param>
		/// <returns></returns>
		public Enum_Result StartJudgeExamOnNormal(int ExamId, out List<int> MySheetIds, out int SheetID)
		{
			// An unknown exam id throws PropertyException.
			var e = examDAL.FindBy(ExamId);
			if (e == null)
				throw new Framework.Model.PropertyException("指定的考试不存在");

			// SheetID 0 tells the caller that no pre-judge sheet was chosen.
			SheetID = 0;
			// A marker who already has average-mode records gets those sheet ids back and no new
			// pre-judge sheet.
			bool ReJudge = CurrentUserHasJudgedSheet(ExamId, out MySheetIds);
			if (ReJudge == false)
			{
				// Pre-judge sheets are looked for only when the exam is in average mode.
				if (e.JudgeMode != null && e.JudgeMode == Enum_JudgeMode.Averag)
				{
					var pre = GetPreJudgePaper(e.Id.Value);
					if (pre != null)
					{
						if ((pre.Id.HasValue))
						{
							var filter = new Filter_AnswerSheetDetail { AnswerSheetId = pre.Id };
							var r = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).ToList();
							if (r.Count > 0)
							{
								// The sheet is offered only if it has at least one subjective
								// detail.
								if (r.Where(d => d.IsObject == false).Count() > 0)
								{
									SheetID = pre.Id.Value;
								}
							}
						}
					}
				}
			}
			return Enum_Result.Succeed;
		}

		#endregion

		#region 获取阅卷任务

		/// <summary>
		/// 重评考试
		/// </summary>
		/// <param name="examId"></param>
		public void SetRejudge(int examId)
		{
			// Resets an exam so it can be marked again. All its judge records and all its marker
			// allocations are deleted, and its judge state is set back to JudgeNotStarted.
			var exam = new Exams(examId)
			{
				JudgeState = Enum_ExamJudgeState.JudgeNotStarted
			};
			var judgeDetailFilter = new Filter_JudgeDetail
			{
				ExamID = examId
			};
			var judgerAllocateFilter = new Filter_JudgerAllocate
			{
				ExamId = examId
			};
			// The scope asks for ReadUncommitted isolation. The three writes commit together, and
			// only once Complete is reached.
			var options = new TransactionOptions
			{
				IsolationLevel = IsolationLevel.ReadUncommitted
			};
			using (var scope = new TransactionScope(TransactionScopeOption.Required, options))
			{
				judgeDetailDAL.Remove(judgeDetailFilter.ConvertToQuery());
				judgerAllocateDAL.Remove(judgerAllocateFilter.ConvertToQuery());
				examDAL.Save(exam);
				scope.Complete();
			}
		}

		/// <summary>
		/// 获取可以阅卷的详细信息ID
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="Rows"></param>
		/// <returns></returns>
		public Enum_Result GetWillJudgeAnswerSheetDetailID(int ExamID, int Rows, out Enum_JudgeTimes JudgeTimes, out List<int> AnswerSheetDetailIDs, out int ProbID)
		{
			// The out values start as 0 and an empty list, and that is what the caller sees on
			// every early return.
			ProbID = 0;
			AnswerSheetDetailIDs = new List<int>();
			JudgeTimes = 0;
			List<JudgerAllocate> IWillJudgeExam;
			JudgerAllocate finder = null;
			// A user with no allocation at all gets MutiUserConfict. A user with allocations, but
			// none for this exam, gets NotHaveEnoughTask.
			if (!CurrentuserHasShouldJudgeExam(out IWillJudgeExam))
				return Enum_Result.MutiUserConfict;

			var allocatesOfExam = IWillJudgeExam.Where(x => x.ExamId == ExamID);
			if (allocatesOfExam.Count() == 0)
				return Enum_Result.NotHaveEnoughTask;
			// Single throws if the user has more than one allocation row for this exam.
			finder = allocatesOfExam.Single();

			// Done counts reloads. The loop first tries the cached task lists and, if that yields
			// nothing, reloads the global list once and tries again.
			int Done = 0;
			while (true)
			{
				if (finder != null)
				{
					if (finder.JudgerType == Enum_JudgerType.NormalGroup)
					{
						// All global tasks of this exam. If this is empty after the reload, there
						// is no work to give.
						var myTasks = ProfessionalTaskData.GlobalTask.Where(x => x.ExamID == ExamID);

						if (myTasks.Count() == 0 && Done != 0)
							return Enum_Result.NotHaveEnoughTask;

						// Record statuses are the claims already made on this exam by any marker.
						var myCompletedTasks = ProfessionalTaskData.RecordStatus.Where(x => x.ExamID == ExamID);

						// Tasks are grouped by problem, so one batch holds answers to a single
						// problem.
						var ProbID_tasks = myTasks.GroupBy(x => x.ProbID);

						// When earlier claims exist, the problem groups are checked in turn. break
						// ends the foreach at the first group that yields ids, and continue moves
						// on to the next group when a pick comes back empty.
						if (myCompletedTasks.Count() > 0)
						{
							foreach (var _group in ProbID_tasks)
							{
								var theProbId_theExam_RecordStatus = myCompletedTasks.Where(x => x.ProbID == _group.Key);
								// A group whose answers are all NotJudged gets a first-round
								// batch.
								if (AllStateOfTasksIsSpecialState(_group, Enum_JudgeState.NotJudged))
								{
									JudgeTimes = Enum_JudgeTimes.First;
									GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
									if (AnswerSheetDetailIDs.Count == 0)
										continue;
									ProbID = _group.Key;
									break;
								}
								// When some answer in the group is Judging, a first-round batch is
								// given only if the current user's claims match those Judging
								// answers. Otherwise the group's modify states decide whether a
								// second-round batch is given.
								if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.Judging))
								{
									if (CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.Judging))
									{
										JudgeTimes = Enum_JudgeTimes.First;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.ModifyJudging))
									{
										if (!CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.ModifyJudging))
											continue;
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.ModifiedCompetedSecond))
									{
										if (!CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.ModifiedCompetedSecond))
											continue;
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else
									{
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
								}
								else if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.JudgeCompletedFirst))
								{
									if (CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.JudgeCompletedFirst))
									{
										JudgeTimes = Enum_JudgeTimes.First;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.ModifyJudging))
									{
										if (!CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.ModifyJudging))
											continue;
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else if (HasSpecialJudgeStateTask(_group, Enum_JudgeState.ModifiedCompetedSecond))
									{
										if (!CompletedTaskIsCurrentUserDone(_group, CurrentUserId, theProbId_theExam_RecordStatus, Enum_JudgeState.ModifiedCompetedSecond))
											continue;
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
									else
									{
										JudgeTimes = Enum_JudgeTimes.Second;
										GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
										if (AnswerSheetDetailIDs.Count == 0)
											continue;
										ProbID = _group.Key;
										break;
									}
								}
								else
								{
									JudgeTimes = Enum_JudgeTimes.First;
									GetAnswerSheetDetailId(_group, Rows, JudgeTimes, out AnswerSheetDetailIDs);
									if (AnswerSheetDetailIDs.Count == 0)
										continue;
									ProbID = _group.Key;
									break;
								}
							}
						}
						else if (myTasks.Count() > 0)
						{
							JudgeTimes = Enum_JudgeTimes.First;
							GetAnswerSheetDetailId(ProbID_tasks.First(), Rows, JudgeTimes, out AnswerSheetDetailIDs);//其实就是题型组第一个
							ProbID = ProbID_tasks.First().Key;
						}
					}
					else if (finder.JudgerType == Enum_JudgerType.ExpertGroup)
					{
						// Expert markers take up to Rows ids from the exam's shared queue.
						// Dequeued ids leave the queue for every other expert as well.
						if (ProfessionalTaskData.ExpertTask != null)
						{
							var myExpertTasks = ProfessionalTaskData.ExpertTask.Where(x => x.ExamID == ExamID);

							if (myExpertTasks.Count() == 0)
								return Enum_Result.NotHaveEnoughTask;

							// Each exam has at most one expert task.
							var myExperTask = myExpertTasks.SingleOrDefault();

							if (myExperTask != null)
							{
								if (myExperTask.DetailIDs.Count == 0)
									return Enum_Result.NotHaveEnoughTask;
								var CurrentAnswerSheetDetailIds = new List<int>();
								// Example: Rows 5 with 3 ids queued hands out those 3 and leaves
								// the queue empty.
								for (int i = 0; i < Rows; i++)
								{
									if (myExperTask.DetailIDs.Count > 0)
									{
										int FirstID = myExperTask.DetailIDs.Dequeue();
										CurrentAnswerSheetDetailIds.Add(FirstID);
									}
								}
								JudgeTimes = Enum_JudgeTimes.Third;
								AnswerSheetDetailIDs = CurrentAnswerSheetDetailIds;
							}
						}
					}
				}
				// The ids handed out are claimed for the current user in RecordStatus, and their
				// global tasks are moved to the in-progress state of the round.
				if (AnswerSheetDetailIDs.Count > 0)
				{
					ToJudging(CurrentUserId, AnswerSheetDetailIDs, ExamID, ProbID);
					var judgestate = MappingJudgeState_ING(JudgeTimes);
					var trg_ids = AnswerSheetDetailIDs;
					// Every global task whose detail id is in the batch gets the state from
					// MappingJudgeState_ING, e.g. round Second gives ModifyJudging.
					ProfessionalTaskData.GlobalTask.Where(x => trg_ids.Contains(x.DetailID)).ToList().ForEach(x => x.AnswerSheetDetailJudgeState = judgestate);
				}
				// Leaves the loop after a successful pick or after the single reload.
				if (AnswerSheetDetailIDs.Count != 0 || Done != 0)
					break;
				Done++;
				Init_GlobalTask();
			}

			// When both passes give nothing, a direct scan of the exam's tasks is tried.
			if (AnswerSheetDetailIDs.Count == 0)
			{
				if (finder.JudgerType == Enum_JudgerType.NormalGroup)
				{
					var tasks = ProfessionalTaskData.GlobalTask.Where(x => x.ExamID == ExamID);
					if (tasks.Count() == 0)
						return Enum_Result.NotHaveEnoughTask;
					// tasks_remain starts at the first task that is not in JudgeCompletedFirst or
					// ModifiedCompetedSecond. If nothing remains, the list is reloaded and the
					// same step repeated.
					var tasks_remain = tasks.SkipWhile(x => (x.AnswerSheetDetailJudgeState == Enum_JudgeState.JudgeCompletedFirst)
															  || (x.AnswerSheetDetailJudgeState == Enum_JudgeState.ModifiedCompetedSecond));
					if (tasks_remain.Count() == 0)
					{
						Init_GlobalTask();
						tasks = ProfessionalTaskData.GlobalTask.Where(x => x.ExamID == ExamID);
						tasks_remain = tasks.SkipWhile(x => (x.AnswerSheetDetailJudgeState == Enum_JudgeState.JudgeCompletedFirst)
																 || (x.AnswerSheetDetailJudgeState == Enum_JudgeState.ModifiedCompetedSecond));
					}

					if (tasks.Count() == 0)
						return Enum_Result.NotHaveEnoughTask;

					// Tasks below JudgeCompletedFirst in enum order are first-round candidates and
					// are preferred. Up to Rows of them are taken and marked Judging.
					var canJudgeTask_first = tasks_remain.Where(x => x.AnswerSheetDetailJudgeState < Enum_JudgeState.JudgeCompletedFirst);

					var canJudgeTask_second = tasks_remain.SkipWhile(x => canJudgeTask_first.Contains(x));
					if (canJudgeTask_first.Count() > 0)
					{
						var next = canJudgeTask_first.Select(x => x.DetailID).Take(Rows);
						AnswerSheetDetailIDs = next.ToList();

						JudgeTimes = Enum_JudgeTimes.First;
						ToJudging(canJudgeTask_first, Enum_JudgeState.Judging, AnswerSheetDetailIDs);
					}
					else if (canJudgeTask_second.Count() > 0)
					{
						// Otherwise the remaining tasks supply the batch, again up to Rows ids.
						var next = canJudgeTask_second.Select(x => x.DetailID).Take(Rows);
						AnswerSheetDetailIDs = next.ToList();

						///需进行二评题中，区分是已判二卷还是尚未判二卷

						var f = new Filter_JudgeDetail();
						f.AnswerSheetDetailIDs = AnswerSheetDetailIDs;
						var result = judgeDetailDAL.FindBy(f.ConvertToQuery());

						// The count covers JudgeDetail rows for all picked IDs together. Any row
						// means the pick is treated as a second round, and none means a first
						// round; CheckJudgeDetail then drops the IDs that have both rounds.
						if (result.Count > 0)
						{
							JudgeTimes = Enum_JudgeTimes.Second;
							ToJudging(canJudgeTask_second, Enum_JudgeState.ModifyJudging, AnswerSheetDetailIDs);
						}
						else if (result.Count == 0)
						{
							JudgeTimes = Enum_JudgeTimes.First;
							ToJudging(canJudgeTask_second, Enum_JudgeState.Judging, AnswerSheetDetailIDs);
						}
					}
				}
				else if (finder.JudgerType == Enum_JudgerType.ExpertGroup)
				{
					// The expert fallback first reloads the expert queues from the database,
					// replacing the in-memory ones, and then dequeues as above.
					Init_ExpertTask();
					var myExpertTasks = ProfessionalTaskData.ExpertTask.Where(x => x.ExamID == ExamID);

					if (myExpertTasks.Count() == 0)
						return Enum_Result.NotHaveEnoughTask;

					var myExperTask = myExpertTasks.SingleOrDefault();

					if (myExperTask != null)
					{
						if (myExperTask.DetailIDs.Count == 0)
							return Enum_Result.NotHaveEnoughTask;
						var CurrentAnswerSheetDetailIds = new List<int>();
						for (int i = 0; i < Rows; i++)
						{
							if (myExperTask.DetailIDs.Count > 0)
							{
								int FirstID = myExperTask.DetailIDs.Dequeue();
								CurrentAnswerSheetDetailIds.Add(FirstID);
							}
						}
						JudgeTimes = Enum_JudgeTimes.Third;
						AnswerSheetDetailIDs = CurrentAnswerSheetDetailIds;
					}
				}
			}

			// CheckJudgeDetail can drop ids that are already recorded and sets JudgeTimes to 0
			// when none are left.
			if (AnswerSheetDetailIDs.Count > 0)
			{
				this.CheckJudgeDetail(ref JudgeTimes, AnswerSheetDetailIDs);
			}
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 获取可以阅卷的详细信息，并登记评卷记录
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="Rows"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public Enum_Result GetWillJudgeAnswerSheetDetailID(int ExamID, int Rows, out List<AnswerDetail> result)
		{
			// Unlike the overload above, this one takes work from Distributor and the database,
			// and writes a JudgeDetail record for each answer it hands out.
			result = new List<AnswerDetail>();
			List<JudgerAllocate> IWillJudgeExam;
			JudgerAllocate finder = null;
			if (!CurrentuserHasShouldJudgeExam(out IWillJudgeExam))
				return Enum_Result.MutiUserConfict;

			var allocatesOfExam = IWillJudgeExam.Where(x => x.ExamId == ExamID);
			if (allocatesOfExam.Count() == 0)
				return Enum_Result.NotHaveEnoughTask;
			finder = allocatesOfExam.Single();

			if (finder != null)
			{
				if (finder.JudgerType == Enum_JudgerType.NormalGroup)
				{
					// The quota limits the batch. TaskSize 10 with 7 judged and Rows 5 lowers Rows
					// to 3. TaskSize 10 with 10 or more judged returns NotHaveEnoughTask. A
					// missing TaskSize counts as 0.
					int taskSize = finder.TaskSize ?? 0;
					int judgedCount = RetrieveMyJudgedCount(ExamID);
					if (taskSize > judgedCount)
					{
						if (taskSize - judgedCount < Rows)
							Rows = taskSize - judgedCount;
					}
					else if (taskSize <= judgedCount)
						return Enum_Result.NotHaveEnoughTask;

					// Distributor is asked first, and the database fallback below runs only when
					// it returns nothing.
					result = Distributor.Retrieve(ExamID, CurrentUserId, Rows, true).ToList();
					if (result.Count == 0 && Rows > 0)
					{
						var unJudgedDetails = new DataList<AnswerSheetDetail>();
						// The fallback reads page 1, up to Rows entries, of the exam's details;
						// the filter sets only ScoreIsNull and ExamID.
						answerSheetDetailBLL.Retrive(new Filter_AnswerSheetDetail { ScoreIsNull = true, ExamID = ExamID }, Rows, 1, out unJudgedDetails);
						if (unJudgedDetails.count > 0)
						{
							foreach (var detail in unJudgedDetails.data.rows)
							{
								// An answer whose first round this marker gave does not go back to him.
								if (detail.JudgeState == Enum_JudgeState.JudgeCompletedFirst && judgeDetailDAL.Count(new Filter_JudgeDetail { AnswerSheetDetailID = detail.Id, Judger = CurrentUserId }.ConvertToQuery()) > 0)
									continue;
								var ad = new AnswerDetail();
								ad.AnswerSheetID = detail.AnswerSheetID.Value;
								ad.ExamID = ExamID;
								ad.ID = detail.Id.Value;
								// A blank state or one before a completed first round means the
								// answer goes out for its first round. Any other state goes out as
								// the second round.
								ad.JudgeTimes = (!detail.JudgeState.HasValue || detail.JudgeState < Enum_JudgeState.JudgeCompletedFirst)
													? JudgeTimes_enum.First
													: JudgeTimes_enum.Second;
								ad.ProblemID = detail.ProbID.Value;
								result.Add(ad);
							}
						}
					}
				}
				else if (finder.JudgerType == Enum_JudgerType.ExpertGroup && ProfessionalTaskData.ExpertTask != null)
				{
					var myExpertTasks = ProfessionalTaskData.ExpertTask.Where(x => x.ExamID == ExamID);

					if (myExpertTasks.Count() == 0)
						return Enum_Result.NotHaveEnoughTask;

					var myExperTask = myExpertTasks.SingleOrDefault();

					if (myExperTask != null)
					{
						if (myExperTask.DetailIDs.Count == 0)
							return Enum_Result.NotHaveEnoughTask;
						var CurrentAnswerSheetDetailIds = new List<int>();
						for (int i = 0; i < Rows; i++)
						{
							if (myExperTask.DetailIDs.Count > 0)
							{
								int FirstID = myExperTask.DetailIDs.Dequeue();
								CurrentAnswerSheetDetailIds.Add(FirstID);
							}
						}
						// Expert entries carry only the detail id, round and exam, so ProblemID is
						// left unset for the record written below.
						foreach (var id in CurrentAnswerSheetDetailIds)
						{
							var ad = new AnswerDetail();
							ad.ID = id;
							ad.JudgeTimes = JudgeTimes_enum.Third;
							ad.ExamID = ExamID;
							result.Add(ad);
						}
					}
				}

				// Each answer gets at most one JudgeDetail per round. A record is added only if
				// none exists for that answer and round, so asking again does not duplicate it.
				if (result.Count > 0)
				{
					foreach (var ad in result)
					{
						var f = new Filter_JudgeDetail();
						f.AnswerSheetDetailID = ad.ID;
						f.JudgeTimes = (Enum_JudgeTimes) ad.JudgeTimes;
						if (judgeDetailDAL.FindBy(f.ConvertToQuery()).Count == 0)
						{
							var judgeDetail = new JudgeDetail
												  {
													  AnswerSheetDetailID = ad.ID,
													  Judger = CurrentUserId,
													  ExamID = ExamID,
													  ProbID = ad.ProblemID,
													  JudgeTimes = (Enum_JudgeTimes) ad.JudgeTimes
												  };
							judgeDetailDAL.Add(judgeDetail);
						}
					}
				}
			}
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 检查评卷记录表
		/// </summary>
		/// <param name="JudgeTimes"></param>
		/// <param name="AnswerSheetDetailIDs"></param>
		void CheckJudgeDetail(ref Enum_JudgeTimes JudgeTimes, List<int> AnswerSheetDetailIDs)
		{
			// For first-round batches, any answer that already has a judge record is dropped. For
			// first and second rounds, an answer with exactly two records is dropped. Example: ids
			// {3,4,5} in round First, where 4 has one record, leaves {3,5}. Third-round batches
			// pass unchanged.
			if ((JudgeTimes == Enum_JudgeTimes.First) || (JudgeTimes == Enum_JudgeTimes.Second))//一，二评情况需要检查评卷记录
			{
				if (JudgeTimes == Enum_JudgeTimes.First)
				{
					// ToList copies the ids, so removing from the original list inside the loop is
					// allowed.
					foreach (var id in AnswerSheetDetailIDs.ToList())
					{
						var f = new Filter_JudgeDetail { AnswerSheetDetailID = id };
						if (judgeDetailDAL.FindBy(f.ConvertToQuery()).Count > 0)
							AnswerSheetDetailIDs.Remove(id);
					}
				}

				foreach (var id in AnswerSheetDetailIDs.ToList())
				{
					var f = new Filter_JudgeDetail();
					f.AnswerSheetDetailID = id;
					var result = judgeDetailDAL.FindBy(f.ConvertToQuery());
					if (result.Count == 2)
						AnswerSheetDetailIDs.Remove(id);
				}

				// An emptied batch sets JudgeTimes to 0, so the caller sees no round.
				if (AnswerSheetDetailIDs.Count == 0)
					JudgeTimes = 0;
			}
		}

		/// <summary>
		/// 从拟阅任务列表中移除当前阅卷任务
		/// </summary>
		/// <param name="currentUserId"></param>
		/// <param name="AnswerSheetDetailIDs"></param>
		void ToJudging(int currentUserId, List<int> AnswerSheetDetailIDs, int examId, int probId)
		{
			// Adds one RecordStatus claim per id for the given user, without a score, to the
			// shared list that CompletedTaskIsCurrentUserDone reads.
			foreach (var item in AnswerSheetDetailIDs)
			{
				RecordStatus rs = new RecordStatus
							{
								Judger = currentUserId,
								DetailID = item,
								ExamID = examId,
								ProbID = probId
							};
				ProfessionalTaskData.RecordStatus.Add(rs);
			}
		}

		void ToJudging(IEnumerable<GlobalTask> canJudgeTask, Enum_JudgeState enum_JudgeState, List<int> AnswerSheetDetailIDs)
		{
			// Only the two in-progress states are written. Any other state leaves the tasks
			// unchanged.
			if (enum_JudgeState == Enum_JudgeState.Judging || enum_JudgeState == Enum_JudgeState.ModifyJudging)
				canJudgeTask.Where(x => AnswerSheetDetailIDs.Contains(x.DetailID)).ToList().ForEach(x => x.AnswerSheetDetailJudgeState = enum_JudgeState);
		}

		/// <summary>
		/// 判断在任务集中是否存在指定的状态名
		/// </summary>
		/// <param name="tasks"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		bool HasSpecialJudgeStateTask(IGrouping<int, GlobalTask> tasks, Enum_JudgeState state)
		{
			// Returns true as soon as one task has the state. An empty group gives false.
			foreach (var item in tasks)
			{
				if (item.AnswerSheetDetailJudgeState == state)
					return true;
			}
			return false;
		}

		/// <summary>
		/// 判断在任务集中是否都是指定状态的任务
		/// </summary>
		/// <param name="tasks"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		bool AllStateOfTasksIsSpecialState(IGrouping<int, GlobalTask> tasks, Enum_JudgeState state)
		{
			// Returns false at the first mismatch. An empty group gives true.
			foreach (var item in tasks)
			{
				if (item.AnswerSheetDetailJudgeState != state)
					return false;
			}
			return true;
		}
		/// <summary>
		/// 判断在拟阅任务集中，当前阅卷员是否完成了指定状态的任务
		/// </summary>
		/// <param name="tasks"></param>
		/// <param name="CurrentUserId"></param>
		/// <param name="theProbId_theExam_RecordStatus">当前阅卷员，指定ProbID和考试中所完成的任务集合</param>
		/// <param name="state"></param>
		/// <returns></returns>
		bool CompletedTaskIsCurrentUserDone(IGrouping<int, GlobalTask> tasks, int CurrentUserId, IEnumerable<RecordStatus> theProbId_theExam_RecordStatus, Enum_JudgeState state)
		{
			//获取当前阅卷员在指定ProbID和考试中所领会的任务
			var filtered_theProbId_theExam_RecordStatus = theProbId_theExam_RecordStatus.Where(x => x.Judger == CurrentUserId);
			// When this user has no claim in the group, the result is false.
			if (filtered_theProbId_theExam_RecordStatus.Count() == 0)
				return false;
			var candidate = filtered_theProbId_theExam_RecordStatus.Select(r => r.DetailID).OrderBy(x => x);

			//获取在指定ProbID和考试中所有符合指定任务状态的任务
			var tasks_by_conditions = tasks.Where(x => x.AnswerSheetDetailJudgeState == state);
			var FromTasks = tasks_by_conditions.Select(g => g.DetailID).OrderBy(x => x).Distinct();

			// Compares the user's claimed ids, sorted, with the sorted distinct ids of tasks in
			// the given state, position by position. Example: claims {4,7} against tasks {4,7,9}
			// give true. Claims {4,8}, or {4,7,9,11}, against {4,7,9} give false.
			for (var i = 0; i < candidate.Count(); i++)
				//如果没有找到，则
				if (i >= FromTasks.Count() || candidate.ElementAt(i) != FromTasks.ElementAt(i))
					return false;
			return true;
		}

		#endregion 获取阅卷任务

		#region 数据操作

		/// <summary>
		/// Finished states map to their round. Any other state, including the in-progress ones,
		/// gives NA.
		/// </summary>
		internal Enum_JudgeTimes MappingJudgeTimes(Enum_JudgeState state)
		{
			switch (state)
			{
				case Enum_JudgeState.JudgeCompletedFirst:
					return Enum_JudgeTimes.First;
				case Enum_JudgeState.ModifiedCompetedSecond:
					return Enum_JudgeTimes.Second;
				case Enum_JudgeState.JudgeCompletedThird:
					return Enum_JudgeTimes.Third;
				default:
					return Enum_JudgeTimes.NA;
			}
		}

		/// <summary>
		/// Gives the finished state of a round. GetAnswerSheetDetailId keeps only tasks below it,
		/// relying on the enum's numeric order. An unknown round gives the enum default.
		/// </summary>
		internal Enum_JudgeState GetJudgeStateWillJudge_LT(Enum_JudgeTimes JudgeTimes)
		{
			switch (JudgeTimes)
			{
				case Enum_JudgeTimes.First:
					return Enum_JudgeState.JudgeCompletedFirst;
				case Enum_JudgeTimes.Second:
					return Enum_JudgeState.ModifiedCompetedSecond;
				case Enum_JudgeTimes.Third:
					return Enum_JudgeState.JudgeCompletedThird;
				default:
					return default(Enum_JudgeState);
			}
		}

		/// <summary>
		/// Maps a round to its in-progress state, which is written to the global tasks once a batch
		/// is claimed.
		/// </summary>
		internal Enum_JudgeState MappingJudgeState_ING(Enum_JudgeTimes JudgeTimes)
		{
			switch (JudgeTimes)
			{
				case Enum_JudgeTimes.First:
					return Enum_JudgeState.Judging;
				case Enum_JudgeTimes.Second:
					return Enum_JudgeState.ModifyJudging;
				case Enum_JudgeTimes.Third:
					return Enum_JudgeState.JudgeCompletedSecond;//已经完成二评
				default:
					return default(Enum_JudgeState);
			}
		}

		/// <summary>
		/// Maps a round to its finished state, using the same table as GetJudgeStateWillJudge_LT.
		/// </summary>
		internal Enum_JudgeState MappingJudgeState_ED(Enum_JudgeTimes JudgeTimes)
		{
			switch (JudgeTimes)
			{
				case Enum_JudgeTimes.First:
					return Enum_JudgeState.JudgeCompletedFirst;
				case Enum_JudgeTimes.Second:
					return Enum_JudgeState.ModifiedCompetedSecond;
				case Enum_JudgeTimes.Third:
					return Enum_JudgeState.JudgeCompletedThird;
				default:
					return default(Enum_JudgeState);
			}
		}

		void GetAnswerSheetDetailId(IGrouping<int, GlobalTask> tasks, int Rows, Enum_JudgeTimes JudgeTimes, out List<int> AnswerSheetDetailId)
		{
			AnswerSheetDetailId = new List<int>();

			IEnumerable<int> detail_id;

			// Keeps tasks below the round's finished state and shuffles them by ordering on a new
			// Guid per task. The query is lazy, and ToList below runs it once, taking up to Rows
			// ids.
			IEnumerable<GlobalTask> g_tasks = tasks.Where(x => x.AnswerSheetDetailJudgeState < GetJudgeStateWillJudge_LT(JudgeTimes)).OrderBy(x => Guid.NewGuid());
			detail_id = g_tasks.Select(x => x.DetailID).Take(Rows);

			AnswerSheetDetailId = detail_id.ToList();
		}

		#endregion 数据操作

		public void SaveJudgeMode(int examid, Enum_JudgeMode judgeMode)
		{
			var exam = new Exams { Id = examid, JudgeMode = judgeMode };
			examDAL.Save(exam);
		}

		#region BLL－DAL 操作

		/// <summary>
		/// 获取指定的考试
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Exams Retrieve(int id)
		{
			return examDAL.FindBy(id, true, null);
		}

		#endregion BLL－DAL 操作

		#region 分配阅卷任务

		/// <summary>
		/// 判断指定的考试是否存在阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public bool Specified(int ExamID)
		{
			// Returns true when the exam has at least one normal-group marker. Experts are not
			// counted.
			var tt = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.NormalGroup };
			if (judgerAllocateDAL.FindBy(tt.ConvertToQuery()).Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 判断考试是否已经分配
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public bool Allocated(int ExamID)
		{
			// Returns true unless some normal-group row has a null or zero TaskSize. An exam with
			// no normal-group rows counts as allocated.
			bool HasAllocated = true;
			var tt = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.NormalGroup };
			var r = judgerAllocateDAL.FindBy(tt.ConvertToQuery());
			if (r.Count > 0)
			{
				foreach (var item in r)
				{
					if (item.TaskSize == null || item.TaskSize == 0)
					{
						HasAllocated = false;
						break;
					}
				}
			}
			return HasAllocated;
		}


		/// <summary>
		/// 自动分配阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public Enum_Result AutoAllocate(int ExamID)
		{
			// Without normal-group markers, the method returns TheSeletedExamNotExists and changes
			// nothing.
			if (Specified(ExamID))
			{
				int AllTask = new AnswerSheetDetailsBLL(CurrentUserId).Retrieve(ExamID)[AnswerSheetDetailsBLL.staticsScope.manual_total];

				var tt = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.NormalGroup };
				var r = judgerAllocateDAL.FindBy(tt.ConvertToQuery());

                // Each subjective answer is counted twice, for the first and second rounds, before
                // the quota is split.
                AllTask = AllTask * 2;

				// Splits the doubled total evenly and gives the remainder out one each to the
				// first markers. Example: 5 answers give 10 tasks. With 3 markers, the first gets
				// 4 and the others 3, which sums to 10.
				int everyTask = AllTask / r.Count;
				int trueSizeJuger = AllTask % r.Count;
				for (int i = 0; i < r.Count; i++)
				{
					int task = everyTask;
					if (i < trueSizeJuger)
						task += 1;
					// Saves an allocation that holds just the row id and the new TaskSize.
					var judgerAllocate = new JudgerAllocate
					{
						Id = r[i].Id.Value,
						TaskSize = task,
					};
					judgerAllocateDAL.Save(judgerAllocate);
				}
				return Enum_Result.Succeed;
			}
			else return Enum_Result.TheSeletedExamNotExists;
		}

		/// <summary>
		/// 手动分配阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="allocates">任务组，可能有序也可能无序</param>
		/// <param name="total">任务组的总数</param>
		/// <param name="CurrentPageNo">当前页面，为0表示不分页</param>
		/// <param name="RowsPerPage">每页条记录</param>
		/// <param name="OnlyGeneralGroup">是否只管普通阅卷老师</param>
		/// <returns></returns>
		public Enum_Result RetrieveAllocate(int ExamID, out List<JudgerAllocate> allocates, out int total, int CurrentPageNo = 0, int RowsPerPage = 0, bool OnlyGeneralGroup = true)
		{
			// total is set only by the paged query. The unpaged branch leaves it 0.
			total = 0;
			var tt = new Filter_JudgerAllocate { ExamId = ExamID };

			if (OnlyGeneralGroup)
				tt.JudgerType = Enum_JudgerType.NormalGroup;

			// Page 0 with 0 rows per page means no paging.
			if (CurrentPageNo == 0 && RowsPerPage == 0)
			{
				allocates = judgerAllocateDAL.FindBy(tt.ConvertToQuery()).ToList();
			}
			else
			{
				// Example: page 3 with 10 rows per page passes 21 as the first-row argument.
				allocates = judgerAllocateDAL.FindBy(tt.ConvertToQuery(), RowsPerPage * (CurrentPageNo - 1) + 1,
														RowsPerPage, ref total).ToList();
			}

			var userIDs = (from tt1 in allocates
						   select tt1.UserID.Value);

			var ulbll = new UserBLL(CurrentUserId);
			var ulfilter = new Filter_UserInfo
			{
				Ids = userIDs.ToList()

			};
			List<UserInfo> userInfos = null;
			ulbll.Retrieve(ulfilter, out userInfos);

			// Names are filled in per allocation. Rows with no matching user keep their names
			// unchanged.
			if (userInfos.Count > 0)
			{
				foreach (var item in allocates)
				{
					// SingleOrDefault throws if two user records share an id.
					UserInfo u = (userInfos.Where(x => x.Id == item.UserID)).SingleOrDefault();
					if (u != null)
					{
						item.Username = u.UserName;
						item.Realname = u.RealName;
					}
				}
			}
			return Enum_Result.Succeed;
		}
		/// <summary>
		/// 返回当前用户在指定考试中已经评卷的详细信息的数目
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int RetrieveMyJudgedCount(int ExamID)
		{
			// Counts every judge record of this user in the exam, scored or still open.
			var f = new Filter_JudgeDetail { ExamID = ExamID, Judger = CurrentUserId };
			return judgeDetailDAL.FindBy(f.ConvertToQuery()).Count;
		}

		/// <summary>
		/// 返回当前用户在指定考试中应该评卷的详细信息的数目
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int RetrieveMyShouldJudgeCount(int ExamID)
		{
			int my_should_sheet_count = 0;

			// The remaining quota is TaskSize minus the judged records, capped at the exam's
			// remaining work from Distributor. Example: TaskSize 20 with 8 judged and Distributor
			// 10 gives 10. Distributor 0 gives 0.
			int totalJudgeCount = BELDARIO.Exam.BLL.Judge.Controller.Distributor.Retrieve(ExamID);
			if (totalJudgeCount > 0)
			{
				var tt = new Filter_JudgerAllocate { UserID = CurrentUserId, ExamId = ExamID };
				IList<JudgerAllocate> r = judgerAllocateDAL.FindBy(tt.ConvertToQuery());
				// Exactly one allocation row is required. None or several leaves the count at 0.
				if (r.Count == 1)
				{
					var rr = r.SingleOrDefault();
					if (rr != null)
					{
						my_should_sheet_count = rr.TaskSize.GetValueOrDefault() - RetrieveMyJudgedCount(ExamID);
					}
				}

				if (my_should_sheet_count > totalJudgeCount)
				{
					my_should_sheet_count = totalJudgeCount;
				}
			}
			return my_should_sheet_count;
		}

		/// <summary>
		/// 获取所有阅卷老师的阅卷信息
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="allocates"></param>
		/// <param name="total"></param>
		/// <param name="CurrentPageNo"></param>
		/// <param name="RowsPerPage"></param>
		/// <returns></returns>
		public Enum_Result RetrieveJudgePercentForEveryJudger(int ExamID, out List<JudgerAllocate> allocates, out int total, int CurrentPageNo = 1, int RowsPerPage = 10)
		{
			total = 0;
			///获取分配老师信息
			this.RetrieveAllocate(ExamID, out allocates, out total, CurrentPageNo, RowsPerPage);

			if (allocates.Count > 0)
			{
				var UserIds = from t in allocates
							  select t.UserID.Value;
				///获取评卷老师评卷信息
				var filter = new Filter_JudgeDetail { ExamID = ExamID, Judgers = UserIds.ToList() };
				IList<JudgeDetail> ss = judgeDetailDAL.FindBy(filter.ConvertToQuery());
				Dictionary<int, int> users_doneSizes = new Dictionary<int, int>();
				foreach (var _group in ss.GroupBy(x => x.Judger))
				{
					users_doneSizes.Add(_group.Key.Value, _group.Count());
				}
				allocates.ForEach(x =>
				{
					// Markers with no record keep their DoneSize unchanged.
					if (users_doneSizes.Keys.Contains(x.UserID.Value))
						x.DoneSize = users_doneSizes[x.UserID.Value];
				});
			}
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 获取阅卷教师信息，供选取
		/// </summary>
		/// <param name="examid"></param>
		/// <param name="JudgerType"></param>
		/// <returns></returns>
		public List<TeacherUser> GetSelectingJudger(int examid, Enum_JudgerType JudgerType)
		{
            // School builds may not list or pick expert-group markers.
            if (SystemInfo.Version == SystemInfo.VersionType.School && JudgerType == Enum_JudgerType.ExpertGroup)
                throw new Exception("学校版不能获取或设置专家组老师");

			List<TeacherUser> results = new List<TeacherUser>();

			//从教研员处获取所有教师的信息
			var ids = new TeacherUserBLL(CurrentUserId);
			var TeacherUsers = ids.GetAllTeacher();

			TeacherUsers = TeacherUsers.OrderBy(x => x.RealName).ToList();

			//获取指定考试的评卷老师
			List<JudgerAllocate> judgerAllocates;
			int total = 0;
			// Fetches all allocations of the exam, of both types, as a single page of int.MaxValue
			// rows.
			RetrieveAllocate(examid, out judgerAllocates, out total, 1, int.MaxValue, false);

			//判断从教研员处取得的教师信息是否已经被指定为了阅卷老师
			if (judgerAllocates.Count == 0)
				return TeacherUsers;
			// Teachers with no allocation are offered. Those allocated as the requested type are
			// offered and flagged HasSettedJudger. Those allocated as the other type are left out.
			for (int i = 0; i < TeacherUsers.Count; i++)
			{
				var user = TeacherUsers[i];
				// SingleOrDefault throws if a teacher has two allocation rows for this exam.
				var ja = judgerAllocates.SingleOrDefault(x => x.UserID.Value == user.Id.Value);
				if (ja == null)
					results.Add(user);
				else
				{
					if (JudgerType == Enum_JudgerType.NormalGroup)
						if (ja.JudgerType == Enum_JudgerType.NormalGroup)
						{
							TeacherUsers[i].HasSettedJudger = true;
							results.Add(user);
							continue;
						}
					if (JudgerType == Enum_JudgerType.ExpertGroup)
						if (ja.JudgerType == Enum_JudgerType.ExpertGroup)
						{
							TeacherUsers[i].HasSettedJudger = true;
							results.Add(user);
						}
				}

			}
			return results;
		}

		/// <summary>
		/// 获取阅卷详情
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public List<ManualJudgingJudger> GetManualJudgingJudger(int ExamID)
		{
			// Builds one progress row per allocation, of either type, with online state, names,
			// quota and counts.
			List<ManualJudgingJudger> result = new List<ManualJudgingJudger>();

			var f = new Filter_JudgerAllocate { ExamId = ExamID };
			IList<JudgerAllocate> AllocateList = judgerAllocateDAL.FindBy(f.ConvertToQuery());

			IList<JudgeDetail> briefDetails = null;

			if (AllocateList.Count > 0)
			{
				briefDetails = GetJudgedAndJudgingDetail(ExamID);

				var OnlineJudgers = ReLoginManager.OnlineUsers;
				var userIds = from tt1 in AllocateList
							  select tt1.UserID.Value;

				var ulbll = new UserBLL(CurrentUserId);
				var userInfos = ulbll.Retrieve(userIds.ToList());

				foreach (var item in AllocateList)
				{
					var manualJudgingJudger = new ManualJudgingJudger();
					manualJudgingJudger.ID = item.UserID.Value;
					var matched = OnlineJudgers.Where(x => x.UserID == item.UserID.Value);
					// A marker counts as online when its user id appears in
					// ReLoginManager.OnlineUsers.
					manualJudgingJudger.IsOnline = matched.Count() == 0 ? false : true;

					// First throws if no user record matches the allocation.
					var user = userInfos.Where(x => x.Id == item.UserID.Value).First();
					manualJudgingJudger.UserName = user.UserName;
					manualJudgingJudger.RealName = user.RealName;

					manualJudgingJudger.JudgerType = item.JudgerType.Value;

					// Only normal-group markers get an AllocatedSize.
					if (item.JudgerType.Value == Enum_JudgerType.NormalGroup)
						manualJudgingJudger.AllocatedSize = item.TaskSize.Value;
					var mBriefDetails = from tt2 in briefDetails
										where tt2.Judger.Value == item.UserID.Value
										select tt2;

					// Judge records that have a score count as done, and the rest as in progress.
					manualJudgingJudger.DoneSize = mBriefDetails.Count(x => x.Score != null);
					manualJudgingJudger.JudgingSize = mBriefDetails.Count() - manualJudgingJudger.DoneSize;

					result.Add(manualJudgingJudger);
				}
			}
			return result;
		}

		/// <summary>
		///  获取在线用户ID
		/// </summary>
		/// <returns></returns>
		public IEnumerable<int> GetOnlineJudger()
		{
			// The projection is lazy and reads OnlineUsers when it is enumerated.
			return from r in ReLoginManager.OnlineUsers
				   select r.UserID;
		}

		/// <summary>
		/// 获取未分配的任务量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int GetUnAllocatedSize(int ExamID)
		{
			// Example: 30 submitted subjective answers give 60 tasks. Normal-group quotas of 25
			// and 20 leave 15. Expert quotas are not subtracted.
			int total = GetTotalManualJudgeTask(ExamID);

			int UnAllocate = total;
			var f = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.NormalGroup };
			IList<JudgerAllocate> myJudgers =
				judgerAllocateDAL.FindBy(f.ConvertToQuery(), new[] { "TaskSize" });
			if (myJudgers.Count > 0)
			{
				int size = myJudgers.Sum(x => x.TaskSize.Value);
				UnAllocate = total - size;
			}
			return UnAllocate;
		}

		/// <summary>
		/// 获取指定考试的阅卷任务量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int GetTotalManualJudgeTask(int ExamID)
		{
			var filter_did = new Filter_AnswerSheetDetail { ExamID = ExamID, IsObject = false, HasSubmit = true };
			// Counts two rounds per answer, matching the doubling in AutoAllocate.
			return answerSheetDetailDAL.Count(filter_did.ConvertToQuery()) * 2;
		}

		public IList<JudgeDetail> GetJudgedAndJudgingDetail(int ExamID)
		{
			var f = new Filter_JudgeDetail { ExamID = ExamID };
			IList<JudgeDetail> ss = judgeDetailDAL.FindBy(f.ConvertToQuery());
			return ss;
		}

		/// <summary>
		/// 获取已经评卷的任务总量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int GetManualJudgedTask(int ExamID)
		{
			var ss = GetJudgedAndJudgingDetail(ExamID);
			// Counts the exam's judge records that have a score.
			return ss.Count(x => x.Score != null);
		}

		/// <summary>
		/// 获取正在评定的任务总量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public int GetManualJudgingTask(int ExamID)
		{
			var ss = GetJudgedAndJudgingDetail(ExamID);
			// Counts the exam's judge records that still have no score.
			return (ss.Count(x => x.Score == null));
		}

		/// <summary>
		/// 增加用户的任务量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="UserID"></param>
		/// <param name="Size"></param>
		/// <returns></returns>
		public Enum_Result IncreaseSize(int ExamID, int UserID, int Size)
		{
			// Size may not exceed the unallocated total, or an ApplicationException is thrown. The
			// new quota is the old one plus Size. Example: unallocated 15, current 20 and Size 10
			// save 30.
			int max = GetUnAllocatedSize(ExamID);
			if (Size <= max)
			{
				int JudgerAllocateID;
				int CurrentSize = this.GetCurrentTaskSize(ExamID, UserID, out JudgerAllocateID);
				var j = new JudgerAllocate { Id = JudgerAllocateID, TaskSize = Size + CurrentSize };
				judgerAllocateDAL.Save(j);
			}
			else throw new ApplicationException("将为该用户增加的任务量大于可以分配的任务量");
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 获取当前用户的任务量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="UserID"></param>
		/// <returns></returns>
		int GetCurrentTaskSize(int ExamID, int UserID, out int JudgerAllocateID)
		{
			int CurrentSize = 0;
			JudgerAllocateID = 0;
			var f = new Filter_JudgerAllocate { ExamId = ExamID, UserID = UserID };
			IList<JudgerAllocate> myJudgers = judgerAllocateDAL.FindBy(f.ConvertToQuery(), new[] { "TaskSize", "Id" });
			// Exactly one allocation row gives its TaskSize and id. None or several gives 0 and id
			// 0.
			if (myJudgers.Count == 1)
			{
				CurrentSize = myJudgers.First().TaskSize.Value;
				JudgerAllocateID = myJudgers.First().Id.Value;
			}
			return CurrentSize;
		}

		/// <summary>
		/// 减少用户的任务量
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="UserID"></param>
		/// <param name="Size"></param>
		/// <returns></returns>
		public Enum_Result DecreaseSize(int ExamID, int UserID, int Size)
		{
			int JudgerAllocateID = 0;
			int CurrentSize = this.GetCurrentTaskSize(ExamID, UserID, out JudgerAllocateID);

			// A Size above the current quota throws. Otherwise, e.g., a quota of 30 minus 10 saves
			// 20.
			if (Size <= CurrentSize)
			{
				var j = new JudgerAllocate { Id = JudgerAllocateID, TaskSize = CurrentSize - Size };
				judgerAllocateDAL.Save(j);
			}
			else throw new ApplicationException("将要为该用户减少的任务量大于该用户当前的任务量");
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 添加阅卷老师
		/// </summary>
		/// <param name="ExamID"></param>
		/// <param name="UserID"></param>
		/// <param name="Size"></param>
		/// <returns></returns>
		public Enum_Result AddJudger(int ExamID, int UserID, int Size)
		{
			// Validation runs before any write. The user must exist, not be deleted and not
			// already be a normal-group marker, and Size must fit within the unallocated total.
			UserIDIsValid(ExamID, UserID);
			SizeIsValid(ExamID, Size);

			JudgerAllocate j = new JudgerAllocate
								   {
									   ExamId = ExamID,
									   JudgerType = Enum_JudgerType.NormalGroup,
									   TaskSize = Size,
									   UserID = UserID,
								   };
			judgerAllocateDAL.Add(j);
			return Enum_Result.Succeed;
		}

		/// <summary>
		/// 获取可以被添加的阅卷人
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public List<UserInfo> GetAddibleTeacher(int ExamID)
		{
			//获取指定考试的阅卷老师
			List<UserInfo> result = new List<UserInfo>();
			// Teachers already allocated to the exam in either group are excluded through Ids_NE.
			var f = new Filter_JudgerAllocate { ExamId = ExamID };
			IList<JudgerAllocate> myJudgers = judgerAllocateDAL.FindBy(f.ConvertToQuery(), new[] { "UserID" });

			//添加过滤条件
			var ulf = new Filter_UserInfo();

			ulf.Type_NE = Enum_UserType.Student;//不能是学生
			ulf.Type = Enum_UserType.Teacher;//必须是教师

			if (myJudgers.Count() > 0)
			{
				var ids = myJudgers.Select(x => x.UserID.Value).ToList();
				ulf.Ids_NE = ids;
			}

			var uinfobll = new UserBLL(CurrentUserId);
			uinfobll.Retrieve(ulf, out result);

			return result;
		}


		void SizeIsValid(int ExamID, int Size)
		{
			int max = GetUnAllocatedSize(ExamID);
			// Throws when Size exceeds the unallocated total, e.g. Size 20 with 15 unallocated.
			if (Size > max)
				throw new ApplicationException("指定的任务不能大于未分配任务数");
		}

		void UserIDIsValid(int ExamID, int UserID)
		{
			// Only the user id and the not-deleted condition filter the user. The user's type is
			// not checked here.
			var uif = new Filter_UserInfo();
			uif.Id = UserID;
			uif.Active_Flag_NE = Enum_ActiveFlag.Deleted;//老师必须是没删除的

			var uinfobll = new UserBLL(CurrentUserId);
			List<UserInfo> uifo;
			uinfobll.Retrieve(uif, out uifo);

			if (uifo.Count == 0)
				throw new ApplicationException("指定的用户不存在或者已经删除");

			var f = new Filter_JudgerAllocate { ExamId = ExamID, UserID = UserID, JudgerType = Enum_JudgerType.NormalGroup };
			if (judgerAllocateDAL.FindBy(f.ConvertToQuery()).Count > 0)
				throw new ApplicationException("该用户已经分配，不能重新分配");
		}

		/// <summary>
		/// 获取阅卷员信息
		/// </summary>
		/// <param name="ExamID"></param>
		/// <returns></returns>
		public List<ManualJudgingJudger> GetDoneSizes(int ExamID)
		{
			// Rows are built only when the exam has at least one judge record for its normal-group
			// markers. Otherwise the list is empty, even when markers are allocated.
			var result = new List<ManualJudgingJudger>();

			var f = new Filter_JudgerAllocate { ExamId = ExamID, JudgerType = Enum_JudgerType.NormalGroup };
			IList<JudgerAllocate> doneSize = judgerAllocateDAL.FindBy(f.ConvertToQuery());

			if (doneSize.Count > 0)
			{
				var UserIDs = from tt in doneSize
							  select tt.UserID == null ? 0 : tt.UserID.Value;
				var uaIDs = UserIDs.ToList();

				var fd = new Filter_JudgeDetail { ExamID = ExamID, Judgers = UserIDs.ToList() };
				IList<JudgeDetail> mJudgingTask = judgeDetailDAL.FindBy(fd.ConvertToQuery());

				if (mJudgingTask.Count > 0)
				{
					foreach (var tt in uaIDs)
					{
						var manualJudgingJudger = new ManualJudgingJudger();
						manualJudgingJudger.ID = tt;


						var mBriefDetails = from tt2 in mJudgingTask
											where tt2.Judger.Value == tt
											select tt2;

						var JudgingSize = mBriefDetails.Where(x => x.Score == null);
						var DoneSize = mBriefDetails.Where(x => x.Score != null);
						manualJudgingJudger.JudgingSize = JudgingSize.Count();
						manualJudgingJudger.DoneSize = DoneSize.Count();

						// Single throws unless exactly one allocation row has this user id.
						manualJudgingJudger.AllocatedSize = doneSize.Single(x => x.UserID == tt).TaskSize.Value;

						result.Add(manualJudgingJudger);
					}
				}
			}
			return result;
		}
		#endregion 分配阅卷任务

	}
}
