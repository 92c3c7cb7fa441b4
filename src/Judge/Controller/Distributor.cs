/*
 * Hands out answer-marking work to judgers from a static per-exam cache, where each answer is
 * marked twice and the claim filters keep one user from taking both markings of the same answer.
 * The static constructor loads the cache once through Init, which rebuilds each marking slot's
 * state from saved judge records. Retrieve then claims tasks for a user: it first resumes work the
 * user already holds and then fills up with unclaimed slots. Update marks a slot as judged and
 * drops the task once both slots are done, and Retrieve(int) counts tasks that still have an
 * unclaimed slot. All three lock the shared repository dictionary and raise their events with the
 * exam ID as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model;
using System.Transactions;
namespace BELDARIO.Exam.BLL.Judge.Controller
{
    /// <summary>
    /// 分配器
    /// </summary>
    public static class Distributor
    {

        /// <summary>
        /// 描述相关试题组包含的总任务数(即需要的评卷次数)
        /// </summary>
        private static Dictionary<int, int> _totalTaskCount;

        /// <summary>
        /// _totalTaskCount属性
        /// </summary>
        public static Dictionary<int, int> TotalTaskCount
        {
            // Gives direct access to the shared map of exam group to required marking count; the
            // getter hands back the live field and not a copy.
            get
            {
                return _totalTaskCount;
            }
            set
            {
                // Assigning replaces the whole map, including what the static constructor loaded
                // from JudgeExamBLL.
                _totalTaskCount = value;
            }
        }

        /// <summary>
        /// 初始化总任务数
        /// </summary>
        private static void InitTotalTaskCount()
        {
            // Runs after Init in the static constructor and overwrites the empty map created there
            // with whatever JudgeExamBLL returns.
            _totalTaskCount = JudgeExamBLL.InitTotalTaskCount();
        }

        /// <summary>
        /// 资源库
        /// </summary>
        private static Dictionary<int, List<Task>> _repository;

        /// <summary>
        /// 静态构造
        /// </summary>
        static Distributor()
        {
            // Both maps are created before loading, so an empty answer list still leaves a
            // non-null object for the lock statements and key lookups. An empty list makes Init
            // return without touching _repository.
            _totalTaskCount = new Dictionary<int, int>();
            _repository = new Dictionary<int, List<Task>>();
            // Any exception from these loads escapes the static constructor, so the type fails to
            // initialize and every later use of Distributor throws TypeInitializationException.
            Init(JudgeExamBLL.InitAnswerDetailList(), JudgeExamBLL.InitAnswerSheetDetailJudgeDetail());
            InitTotalTaskCount();
        }

        /// <summary>
        /// 初始化资源库
        /// </summary>
        /// <param name="answerDetails"></param>
        public static void Init(List<AnswerDetail> answerDetails, List<AnswerSheetDetailJudgeDetail> JudgeDetails)
        {
            // An empty answer list leaves the current repository as it is. A non-empty one
            // replaces it wholesale, so exams absent from the new list disappear from the cache.
            if (answerDetails.Count > 0)
            {
                Dictionary<int, List<Task>> DictionaryForInit = new Dictionary<int, List<Task>>();
                // Each exam ID gets one list holding a task per answer, in the order the answers
                // arrived; the fill steps in Retrieve take tasks in this order.
                IEnumerable<IGrouping<int, AnswerDetail>> GroupedByExamIDs = answerDetails.GroupBy(x => x.ExamID);
                foreach (var examIDGroup in GroupedByExamIDs)
                {
                    List<Task> forAdd = new List<Task>();
                    foreach (var answerDetail in examIDGroup)
                    {
                        Task task = new Task();
                        task.AnswerSheetID = answerDetail.AnswerSheetID;
                        task.ID = answerDetail.ID;
                        task.ProblemID = answerDetail.ProblemID;
                        // Both slots start unclaimed, and the loop below promotes them from saved
                        // judge records.
                        task.First_JudgeState = Enum_AnswerDetailJudgeState.Prepare;
                        task.Second_JudgeState = Enum_AnswerDetailJudgeState.Prepare;
                        forAdd.Add(task);
                    }
                    //初始化tasks的初始状态
                    if (JudgeDetails.Count > 0)
                    {
                        foreach (var task in forAdd)
                        {
                            // Judge records are matched to a task by answer ID; the whole record
                            // list is scanned once per task.
                            var JudgeDetailsByAnswerDetailID = JudgeDetails.Where(x => x.AnswerDetailID == task.ID);
                            if (JudgeDetailsByAnswerDetailID.Count() > 0)
                            {
                                foreach (var currentJudgeDetailOfCurrentAnswerDetail in JudgeDetailsByAnswerDetailID)
                                {
                                    // A record with no score means that judger claimed the slot
                                    // but has not finished, so the slot becomes Judging; a scored
                                    // record makes it Judged. If several records exist for the
                                    // same slot, the last one in the list decides the state and
                                    // the judger.
                                    if (currentJudgeDetailOfCurrentAnswerDetail.JudgeTimes == JudgeTimes_enum.First && currentJudgeDetailOfCurrentAnswerDetail.Score == null)
                                    {
                                        task.First_Judger = currentJudgeDetailOfCurrentAnswerDetail.Judger;
                                        task.First_JudgeState = Enum_AnswerDetailJudgeState.Judging;
                                    }
                                    else if (currentJudgeDetailOfCurrentAnswerDetail.JudgeTimes == JudgeTimes_enum.First && currentJudgeDetailOfCurrentAnswerDetail.Score != null)
                                    {
                                        task.First_Judger = currentJudgeDetailOfCurrentAnswerDetail.Judger;
                                        task.First_JudgeState = Enum_AnswerDetailJudgeState.Judged;
                                    }
                                    if (currentJudgeDetailOfCurrentAnswerDetail.JudgeTimes == JudgeTimes_enum.Second && currentJudgeDetailOfCurrentAnswerDetail.Score == null)
                                    {
                                        task.Second_Judger = currentJudgeDetailOfCurrentAnswerDetail.Judger;
                                        task.Second_JudgeState = Enum_AnswerDetailJudgeState.Judging;
                                    }
                                    else if (currentJudgeDetailOfCurrentAnswerDetail.JudgeTimes == JudgeTimes_enum.Second && currentJudgeDetailOfCurrentAnswerDetail.Score != null)
                                    {
                                        task.Second_Judger = currentJudgeDetailOfCurrentAnswerDetail.Judger;
                                        task.Second_JudgeState = Enum_AnswerDetailJudgeState.Judged;
                                    }
                                }
                            }
                        }
                    }
                    // Tasks whose two slots are both Judged are still kept here; only Update
                    // removes tasks from a list.
                    DictionaryForInit.Add(examIDGroup.Key, forAdd);
                }
                _repository = DictionaryForInit;
            }
        }

        #region 使用委托实现抽取函数解耦

        /// <summary>
        /// 评卷中事件
        /// </summary>
        public static event JudgingHandler OnJudging;

        /// <summary>
        /// 评卷结束事件
        /// </summary>
        public static event JudgedHandler OnJudged;

        /// <summary>
        /// 评卷中事件处理者委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void JudgingHandler(object sender, JudgingEventArgs e);

        /// <summary>
        /// 评卷结束事件处理者委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void JudgedHandler(object sender, JudgedEventArgs e);

        #endregion

        /// <summary>
        /// 检索
        /// </summary>
        /// <param name="Rows">需要获得的数量</param>
        /// <returns>获得List<AnswerDetail>列表</returns>
        public static IEnumerable<AnswerDetail> Retrieve(int ExamID, int CurrentUserID, int Rows, bool ProblemMustSame = true)
        {
            // An exam ID missing from the repository yields an empty list and raises no event.
            // AddToResult claims slots by changing task state in place, so the whole
            // read-and-claim pass runs inside the lock that Update and Retrieve(int) also take. A
            // Rows value of zero or less returns an empty list.
            lock (_repository)
            {
                List<AnswerDetail> result = new List<AnswerDetail>();
                if (_repository.Keys.Contains<int>(ExamID))
                {
                    //拿出该试题组的所有AnswerDetail列表
                    List<Task> _dataSources = _repository[ExamID];
                    //从当前考试的列表中，找出正在评卷中正在被我评的试题
                    var _tasksBeingJudgedByMine = _dataSources
                                        .Where(x => (x.First_Judger == CurrentUserID && x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging)
                                            || (x.Second_Judger == CurrentUserID && x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judging)
                                            );
                    // A task counts as held when the user is the recorded judger of a slot that is
                    // still Judging, whether from an earlier Retrieve or from an unscored record
                    // loaded by Init. Held work is handed out again before any new slot is
                    // claimed.
                    if (_tasksBeingJudgedByMine.Count() > 0)
                    {
                        // Keeps held tasks where the user is the first judger and does not hold
                        // the second slot. A Prepare slot or another judger's slot both pass the
                        // check.
                        var _firstTimeTasks = _tasksBeingJudgedByMine
                            .Where(x => x.First_Judger == CurrentUserID);
                        _firstTimeTasks = _firstTimeTasks.Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                     (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.Second_Judger != CurrentUserID) ||
                                                                     (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.Second_Judger != CurrentUserID));
                        //如果当前正在评的试题中,存在第一次评卷的任务
                        if (_firstTimeTasks.Count() > 0)
                        {
                            // Only the first problem group, in order of first appearance, is used,
                            // and the break stops after it. For example, held tasks for problems
                            // 7, 7, 3 with Rows 5 return the two problem-7 tasks here.
                            if (ProblemMustSame == true)
                            {
                                foreach (var items in _firstTimeTasks.GroupBy(x => x.ProblemID))
                                {
                                    var _resultS = items.Take(Rows);
                                    AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.First, _resultS);
                                    break;
                                }
                            }
                            else
                            {
                                // Without the restriction, held tasks are sorted by problem ID and
                                // the first Rows are taken across problems.
                                var _resultS = _firstTimeTasks.OrderBy(x => x.ProblemID).Take(Rows);
                                AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.First, _resultS);
                            }
                        }
                        else
                        {
                            // This branch is reached only when no first-slot task is held. A user
                            // holding both kinds gets the first-slot ones back now and the
                            // second-slot ones on a later call, once the first-slot ones are
                            // judged.
                            var _secondTimeTasks = _tasksBeingJudgedByMine
                            .Where(x => x.Second_Judger == CurrentUserID).ToList();
                            // Mirrors the first-slot filter: the user must not also be the first
                            // judger of the same answer.
                            _secondTimeTasks = _secondTimeTasks.Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                     (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.First_Judger != CurrentUserID) ||
                                                                     (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.First_Judger != CurrentUserID)).ToList();
                            if (_secondTimeTasks.Count > 0)
                            {
                                if (ProblemMustSame == true)
                                {
                                    foreach (var items in _secondTimeTasks.GroupBy(x => x.ProblemID))
                                    {

                                        var _resultS = items.Take(Rows);
                                        AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.Second, _resultS);
                                        break;
                                    }
                                }
                                else
                                {
                                    var _resultS = _secondTimeTasks.OrderBy(x => x.ProblemID).Take(Rows);
                                    AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.Second, _resultS);
                                }
                            }

                        }
                        // Tops the result up to Rows with unclaimed work; for example, Rows 10
                        // with 4 held tasks returned gives counted 6. The fill ignores
                        // ProblemMustSame and takes tasks in list order, so it can mix problems.
                        // Held tasks cannot be picked again, because their claimed slot is no
                        // longer Prepare and the other-slot filter excludes the user.
                        if (result.Count < Rows)
                        {
                            int counted = Rows - result.Count;
                            // New first markings take priority: any answer whose first slot is
                            // unclaimed and whose second slot is not the user's.
                            var firstTimePreparedTasks = _dataSources.Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare);
                            firstTimePreparedTasks = firstTimePreparedTasks.Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.Second_Judger != CurrentUserID) ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.Second_Judger != CurrentUserID));
                            if (firstTimePreparedTasks.Count() > 0)
                            {
                                var fillData = firstTimePreparedTasks.Take(counted);
                                AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.First, fillData);
                            }
                            else
                            {
                                // Second markings are handed out only when no first slot is free.
                                // SkipWhile drops just the leading run of tasks whose first slot
                                // is Judging; later tasks with a Judging first slot held by
                                // another judger still pass the next filter.
                                var secondTimePreparedTasks = _dataSources
                                    .Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare)
                                    .SkipWhile(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging);

                                secondTimePreparedTasks = secondTimePreparedTasks.Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                    (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.First_Judger != CurrentUserID) ||
                                                                    (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.First_Judger != CurrentUserID));
                                if (secondTimePreparedTasks.Count() > 0)
                                {
                                    var fillData = secondTimePreparedTasks.Take(counted);
                                    AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.Second, fillData);
                                }
                            }
                        }
                    }
                    else if (_tasksBeingJudgedByMine.Count() == 0)//如果没有正在评的试题
                    {

                        // With nothing held, first markings are claimed in problem ID order, up to
                        // Rows; ProblemMustSame is not applied in this branch.
                        IEnumerable<Task> firstTimePreparedTasks = _dataSources
                            .Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare)
                            .OrderBy(x => x.ProblemID);
                        firstTimePreparedTasks = firstTimePreparedTasks.Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.Second_Judger != CurrentUserID) ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.Second_Judger != CurrentUserID));
                        
                        if (firstTimePreparedTasks.Count() > 0)
                        {
                            var _resultS = firstTimePreparedTasks.Take(Rows);
                            AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.First, _resultS);
                        }
                        else
                        {
                            // Second markings are claimed here only if no first slot is open, and
                            // unlike the fill step there is no SkipWhile.
                            var secondTimePreparedTasks = _dataSources
                                .Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare)
                                .Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                            (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.First_Judger != CurrentUserID) ||
                                            (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.First_Judger != CurrentUserID)
                                            );
                                
                            if (secondTimePreparedTasks.Count() > 0)
                            {
                                var _resultS = secondTimePreparedTasks.Take(Rows);
                                AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.Second, _resultS);
                            }
                        }
                        // Trace: with 3 open first slots and Rows 5, the step above claims those 3
                        // and counted is 2. The first-slot query is now empty because those 3 are
                        // Judging, so the second-slot query runs. The user's own 3 tasks are
                        // excluded there because their first judger is the user.
                        if (result.Count < Rows)
                        {
                            int counted = Rows - result.Count;
                            firstTimePreparedTasks = _dataSources.Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare);
                            firstTimePreparedTasks = firstTimePreparedTasks.Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.Second_Judger != CurrentUserID) ||
                                                                    (x.Second_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.Second_Judger != CurrentUserID)); 
                            if (firstTimePreparedTasks.Count() > 0)
                            {
                                var fillData = firstTimePreparedTasks.Take(counted);
                                AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.First, fillData);
                            }
                            else
                            {
                                var secondTimePreparedTasks = _dataSources
                                    .Where(x => x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare)
                                    .SkipWhile(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging);

                                secondTimePreparedTasks = secondTimePreparedTasks.Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare ||
                                                                    (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judging && x.First_Judger != CurrentUserID) ||
                                                                    (x.First_JudgeState == Enum_AnswerDetailJudgeState.Judged && x.First_Judger != CurrentUserID));
                                if (secondTimePreparedTasks.Count() > 0)
                                {
                                    var fillData = secondTimePreparedTasks.Take(counted);
                                    AddToResult(result, ExamID, CurrentUserID, JudgeTimes_enum.Second, fillData);
                                }
                            }
                        }
                    }
                    // Prints the size of the exam's whole task list and how many tasks this call
                    // handed out.
                    System.Diagnostics.Debug.Print(string.Format("领取前数据列数: {0},领取后数据列数: {1}", _dataSources.Count(), result.Count()));
                    // The event fires whenever the exam exists, even if nothing was handed out. It
                    // runs inside the lock with the exam ID boxed as sender.
                    if (OnJudging != null)
                    {
                        //触发一个评卷中事件
                        JudgingEventArgs e = new JudgingEventArgs();
                        Console.WriteLine("方法内执行前");
                        OnJudging(ExamID, e);
                    }
                }
                // Each returned item's ExamID, ID and JudgeTimes are the three values Update needs
                // to close that marking.
                return result;
            }
        }

        /// <summary>
        /// One answer that is to be marked twice, where each marking slot has its own state and
        /// judger. Every claim path in Retrieve checks the other slot, so it never gives one user
        /// both slots of a task. Instances are shared and changed in place by Retrieve, AddToResult
        /// and Update.
        /// </summary>
        private class Task
        {
            /// <summary>
            /// Holds the same value as the AnswerDetail ID; Init matches judge records on it and
            /// Update finds tasks by it.
            /// </summary>
            public int ID { get; set; }

            public Enum_AnswerDetailJudgeState First_JudgeState { get; set; }    //第一阅卷状态

            public Enum_AnswerDetailJudgeState Second_JudgeState { get; set; }   //第二阅卷状态

            /// <summary>
            /// Stays null until a judger is set; the not-the-user checks in Retrieve treat null as
            /// someone else, since null never equals an int.
            /// </summary>
            public int? First_Judger { get; set; }//第一评卷人

            public int? Second_Judger { get; set; }//第二评卷人

            public int ProblemID { get; set; }   //该评卷任务的解答题ID

            public int AnswerSheetID { get; set; }//该评卷任务的答卷ID

        }

        /// <summary>
        /// 将task封装为AnswerDetail对象
        /// </summary>
        /// <param name="result">存放结果的对象</param>
        /// <param name="CurrentUserID">当前用户ID</param>
        /// <param name="judgeTimes">评卷次数</param>
        /// <param name="_resultS">task列表</param>
        private static void AddToResult(List<AnswerDetail> result, int ExamID, int CurrentUserID, JudgeTimes_enum judgeTimes, IEnumerable<Task> _resultS)
        {
            // Enumerating a lazy query here marks each task as it is yielded, and the Take count
            // fixes how many are claimed. For tasks the user already held, the first-slot branch
            // writes the same values again.
            foreach (var task in _resultS)
            {
                // A JudgeTimes value other than First or Second still produces an AnswerDetail but
                // claims no slot.
                if (judgeTimes == JudgeTimes_enum.First)
                {
                    task.First_JudgeState = Enum_AnswerDetailJudgeState.Judging;
                    task.First_Judger = CurrentUserID;
                }
                else if (judgeTimes == JudgeTimes_enum.Second)
                {
                    task.Second_JudgeState = Enum_AnswerDetailJudgeState.Judging;
                    task.Second_Judger = CurrentUserID;
                }
                // Only these fields are set; every other AnswerDetail field keeps its default.
                AnswerDetail answerDetail = new AnswerDetail();
                answerDetail.ID = task.ID;
                answerDetail.AnswerSheetID = task.AnswerSheetID;
                answerDetail.ProblemID = task.ProblemID;
                answerDetail.ExamID = ExamID;
                answerDetail.JudgeTimes = judgeTimes;
                result.Add(answerDetail);
            }
        }

        /// <summary>
        /// 该次评卷结束，将对应任务标记为已评，两次评卷都已完成时从数据源里移除
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <param name="AnswerDetailID">解答ID</param>
        /// <param name="JudgeTimes">评卷次数</param>
        public static void Update(int ExamID, int AnswerDetailID, JudgeTimes_enum JudgeTimes)
        {
            // An unknown exam or answer ID is ignored without error. It takes the same lock as
            // Retrieve, so a save never changes the list while a hand-out reads it.
            lock (_repository)
            {
                // The caller's identity is not part of the call, so the slot named by JudgeTimes
                // is set to Judged for that answer whoever claimed it.
                if (_repository.Keys.Contains<int>(ExamID))
                {
                    List<Task> _dataSources = _repository[ExamID];
                    if (JudgeTimes == JudgeTimes_enum.First)
                    {
                        // Find returns the first task with this answer ID, or null once the task
                        // has been removed or if the ID is unknown.
                        Task _task = _dataSources.Find(x => x.ID == AnswerDetailID);
                        if (_task != null)
                        {
                            _task.First_JudgeState = Enum_AnswerDetailJudgeState.Judged;
                            // Removal happens only once both slots are Judged, so a finished first
                            // marking keeps the task available for its second.
                            if (_task.Second_JudgeState == Enum_AnswerDetailJudgeState.Judged)
                            {
                                _dataSources.Remove(_task);
                            }
                        }

                    }
                    else if (JudgeTimes == JudgeTimes_enum.Second)
                    {
                        Task _task = _dataSources.Find(x => x.ID == AnswerDetailID);
                        if (_task != null)
                        {
                            _task.Second_JudgeState = Enum_AnswerDetailJudgeState.Judged;
                            if (_task.First_JudgeState == Enum_AnswerDetailJudgeState.Judged)
                            {
                                _dataSources.Remove(_task);
                            }
                        }
                    }
                    // Calls Retrieve(int) while this thread already holds the lock; Monitor locks
                    // are re-entrant for the same thread, so the call does not block. It prints
                    // the count of tasks that still have an open slot.
                    System.Diagnostics.Debug.Print(string.Format("保存完评分数据后,{0}剩余资源数{1}", ExamID, Distributor.Retrieve(ExamID)));
                    // OnJudged fires for any known exam ID, even when no task matched
                    // AnswerDetailID.
                    if (OnJudged != null)
                    {
                        JudgedEventArgs e = new JudgedEventArgs();
                        OnJudged(ExamID, e);
                    }
                }
            }
        }

        /// <summary>
        /// 查询该考试剩余解答题数量
        /// </summary>
        /// <param name="ExamID">考试ID</param>
        /// <returns>剩余解答题数量</returns>
        public static int Retrieve(int ExamID)
        {
            // -1 marks an unknown exam. That is distinct from 0, which means the exam exists but
            // every task has both slots claimed or judged.
            int leftNumber = -1;
            lock (_repository)
            {
                if (_repository.Keys.Contains<int>(ExamID))
                {
                    // Counts tasks with at least one unclaimed slot; for example, slots (Prepare,
                    // Prepare), (Judging, Prepare) and (Judged, Judging) give 2. Slots that are
                    // claimed but unfinished are not counted.
                    leftNumber = _repository[ExamID].Where(x => x.First_JudgeState == Enum_AnswerDetailJudgeState.Prepare || x.Second_JudgeState == Enum_AnswerDetailJudgeState.Prepare).Count();
                }
            }
            return leftNumber;
        }

    }
}
