/*
 * Grades and reports on answer-sheet details for exams. Objective answers are scored by
 * GetScoreByGradingRule, either one detail at a time through CalculateObjectieveScore or in pages
 * of answer sheets handed to BulkJudgeObject. Subjective answers are scored by human judges
 * through Judge and JudgeOnProfessional_New0830. Each scoring path writes the detail's Score and
 * JudgeState, re-sums the owning AnswerSheet's objective or subjective total from its details, and
 * adds to the problem's RightCount and WrongCount. The static DAL instances and _lockObj are
 * shared by every instance, and the lock serialises the read-then-write updates of problem
 * counters within the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Enum;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Assist;
using System.Transactions;
using Framework;
using BELDARIO.Exam.BLL.Judge.Controller;
namespace BELDARIO.Exam.BLL
{
    public class AnswerSheetDetailsBLL : BLL_Root
    {
        #region  Field
        /// <summary>
        /// Shared by every instance and by the static helpers. Every detail read and write in this
        /// class except Retrieve(int) goes through this one object.
        /// </summary>
        static AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();
        //是否使用并行计算
        static bool NeedParallel = false;

        /// <summary>
        /// Filled once per instance in the constructor, so each new AnswerSheetDetailsBLL costs a
        /// full read of the problem types.
        /// </summary>
        List<ProblemType> probTypes;
        static ExamDAL examDAL = new ExamDAL();
        static AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
        static JudgeDetailDAL judgeDetailDAL = new JudgeDetailDAL();
        static ProblemTypeDAL problemTypeDAL = new ProblemTypeDAL();
        /// <summary>
        /// Assigned only in GetMRQFullScore, which builds a fresh instance to run its paged query.
        /// </summary>
        AnswerSheetDetailsBLL answerSheetDetailsBLL;
        static ProblemDAL problemDAL = new ProblemDAL();

        /// <summary>
        /// Static, so it serialises problem-counter updates across all instances in this process,
        /// but not across separate processes.
        /// </summary>
        static object _lockObj = new object();

        #endregion Field

        /// <summary>
        /// Keys of the dictionary returned by Retrieve(int). It holds totals and already-scored
        /// counts of submitted objective (auto) and subjective (manual) details.
        /// </summary>
        public enum staticsScope
        {
            auto_total = 1,
            auto_done = 2,
            manual_total = 3,
            manual_done = 4,
        }

        #region  Private Method

        //得到答卷问的分数
        double GetPaperScore(AnswerSheet answerSheet, AnswerSheetDetail answerSheetDetail)
        {
            // Loads details with FindAll and filters them in memory by AnswerSheetID before
            // summing Score. A matching detail whose Score is null makes Score.Value throw
            // InvalidOperationException.
            return answerSheetDetailDAL.FindAll().Where(ASD => ASD.AnswerSheetID == answerSheet.Id).Sum(ASD => (double)ASD.Score.Value);
        }

        double GetModifiedDifficulty(Problem problem)
        {
            return 0;
        }
        #endregion Private Method

        #region  ConstructionMethod



        public AnswerSheetDetailsBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            CurrentUserId = CurrentUserID;
            // All problem types are cached per instance right after the user id is stored.
            probTypes = problemTypeDAL.FindAll().ToList();
        }

        #endregion ConstructionMethod

        #region  PublicMethod

        /// <summary>
        ///  根据组合查询条件获取答卷情况，带分页，得到DataList，作为Data
        ///  无数据时返回null
        /// </summary>
        public Enum_Result Retrive(Filter_AnswerSheetDetail filter_AnswerSheetDetails, int rowsPerPage, int PageNo, out DataList<AnswerSheetDetail> result)
        {
            // The DataList is created before the query, so callers always receive a non-null
            // result object.
            result = new DataList<AnswerSheetDetail>();

            int totalCount = 0;

            // The first argument is the starting row number, (PageNo − 1) × rowsPerPage + 1, and
            // the second the page size.
            List<AnswerSheetDetail> answerSheetDetails = answerSheetDetailDAL.FindBy((int)((PageNo - 1) * rowsPerPage + 1), rowsPerPage, out totalCount, filter_AnswerSheetDetails.ConvertToQuery(), null).ToList();

            if (answerSheetDetails == null)
            {
                result.count = 0;
                return Enum_Result.NULL;
            }

            result.data.rows = answerSheetDetails;
            // count is the total number of matches reported by the DAL, not the length of this
            // page. For example, 45 matches with rowsPerPage 20 and PageNo 3 give rows 41 to 45 (5
            // rows) and count 45.
            result.count = totalCount;
            return Enum_Result.Success;
        }
        /// <summary>
        /// 根据主键ID获取答卷信息
        /// </summary>
        /// <param name="sheetDetailID"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public Enum_Result Retrive(int sheetDetailID, out AnswerSheetDetail detail)
        {
            // When no detail has this id, detail is left null and FindDataNotExsit is returned.
            detail = answerSheetDetailDAL.FindBy(sheetDetailID);
            if (detail != null)
                return Enum_Result.Success;
            return Enum_Result.FindDataNotExsit;

        }

        /// <summary>
        /// 得到基本统计项目
        /// </summary>
        /// <param name="examid"></param>
        /// <returns></returns>
        public Dictionary<staticsScope, int> Retrieve(int examid)
        {
            var _desktopInfosDAL = new AnswerSheetDetailDAL();
            // A separate DAL instance is created so that changing ReadType does not affect the
            // shared static answerSheetDetailDAL.
            _desktopInfosDAL.ReadType = Framework.SQL.Enum_ReadType.SQLTXN;
            var dic = new Dictionary<staticsScope, int>();
            // The same filter is mutated between the four counts, so the order of these steps
            // matters: each count inherits every criterion set before it.
            var filter = new Filter_AnswerSheetDetail();
            filter.ExamID = examid;
            filter.HasSubmit = true;
            filter.IsObject = true;
            filter.HasSubmit = true;
            // auto_total counts the submitted objective details of the exam.
            dic.Add(staticsScope.auto_total, _desktopInfosDAL.Count(filter.ConvertToQuery()));

            // Adding ScoreIsNull = false keeps only details that already have a score, which gives
            // auto_done.
            filter.ScoreIsNull = false;

            dic.Add(staticsScope.auto_done, _desktopInfosDAL.Count(filter.ConvertToQuery()));

            // ScoreIsNull is reset to null so that manual_total counts every submitted subjective
            // detail, scored or not.
            filter.ScoreIsNull = null;
            filter.IsObject = false;

            dic.Add(staticsScope.manual_total, _desktopInfosDAL.Count(filter.ConvertToQuery()));

            // manual_done counts the submitted subjective details that already have a score.
            filter.ScoreIsNull = false;

            dic.Add(staticsScope.manual_done, _desktopInfosDAL.Count(filter.ConvertToQuery()));


            return dic;
        }

        public static void SetSubjectAnswerFileDirectory(string directory)
        {
            // The directory is passed to a static member of the DAL type, so it is held there
            // rather than by this instance.
            AnswerSheetDetailDAL.SetSubjectAnswerFileDirectory(directory);
            
        }

        /// <summary>  
        /// 获取答卷中各题型的提交情况  
        /// </summary> 
        public SubmittedProblemInfos RetrieveSubmittedInfo(int answerSheetId)
        {
            var filter = new Filter_AnswerSheetDetail()
            {
                AnswerSheetId = answerSheetId
            };
            // Only the four listed columns are requested. InnerIndex and ProblemTypeID must be
            // non-null on every detail, because .Value is read on both below.
            var details = answerSheetDetailDAL.FindBy(filter.ConvertToQuery(), new string[] { "id", "HasSubmit", "InnerIndex", "ProblemTypeID" }).ToList();


            var submittedProblemsInProblemType = new List<SubmittedProblemsInProblemType>();
            // Sorting before GroupBy keeps each group in ascending InnerIndex, because GroupBy
            // preserves source order within a group.
            var groupedDetails = details.OrderBy((item) => { return item.InnerIndex.Value; }).GroupBy((item) => { return item.ProblemTypeID.Value; });
            ProblemTypeBLL problemTypeBLL = new ProblemTypeBLL();
            var problemTypes = problemTypeBLL.RetrieveAll().ToList();

            foreach (var temp in groupedDetails)
            {
                // One entry is added per problem type present on the sheet. It holds the
                // InnerIndex of each detail whose HasSubmit is true (null counts as not
                // submitted), the type's name, and the number of details of that type. For
                // example, indexes 1, 2 and 3 with only 1 and 3 submitted give [1, 3] and a total
                // of 3.
                submittedProblemsInProblemType.Add(new SubmittedProblemsInProblemType()
                {
                    SubmittedProblemIndexes = temp.ToList().FindAll(item => item.HasSubmit.GetValueOrDefault(false)).Select(item => item.InnerIndex.Value),
                    ProblemTypeName = problemTypes.Find(item => item.Id == temp.Key).Name,
                    TotalProblemCountInProblemType = temp.Count()
                });
            }

            return new SubmittedProblemInfos() { SubmittedProblemsInProblemType = submittedProblemsInProblemType };
        }

        public IEnumerable<AnswerSheetDetail> RetrieveByExamId(int examId, IEnumerable<string> propertyNames)
        {
            var filter = new Filter_AnswerSheetDetail()
            {
                ExamID = examId
            };

            // propertyNames is forwarded unchanged to FindBy together with the exam filter.
            return answerSheetDetailDAL.FindBy(filter.ConvertToQuery(), propertyNames);
        }

        /// <summary>
        /// 客观题自动判分
        /// </summary>
        /// <param name="filter_AnswerSheetDetail"></param>
        /// <param name="UpdateSheetScore"></param>
        /// <param name="exercise"></param>
        void JudgeObjectieves(Filter_AnswerSheetDetail filter_AnswerSheetDetail, bool UpdateSheetScore = true, bool exercise = false)
        {
            // The filter must carry ExamID; otherwise .Value throws before anything is logged.
            int ExamID = filter_AnswerSheetDetail.ExamID.Value;

            WriteLog(Enum_AllOperaion.Enum_AutoJudge, "已开启客观题的自动批阅", true, true);

            // A filter narrowed to problems but lacking ExamID is rejected here, before any
            // scoring.
            CheckFilter(filter_AnswerSheetDetail);

            Double MultiNotAllRightScore = 0;
            double DetailScore = 0;

            // These criteria are set before every later ConvertToQuery call, so the paged queries
            // see only submitted objective details.
            filter_AnswerSheetDetail.IsObject = true;
            filter_AnswerSheetDetail.HasSubmit = true;

            //多选部分作答得分
            if (!exercise)
                MultiNotAllRightScore = GetMultiNotAllRightScore(filter_AnswerSheetDetail);

            var Q = new Query();

            Q.AddAndCriterion(filter_AnswerSheetDetail.GetCriterions());
            // This restricts the paged detail queries below to single-choice and multiple-choice
            // problem types.
            filter_AnswerSheetDetail.ProblemTypeIDs = new List<int>() { (int)Enum_ProblemType.Multiple_Choice, (int)Enum_ProblemType.Single_Choice };




            int BulkSize = 0;

            // Exercise mode always takes the per-detail path because BulkSize stays 0. Otherwise
            // BulkJudgeObject supplies a page size in answer sheets, and a returned 0 also selects
            // the per-detail path.
            if (!exercise)
                BulkSize = BulkJudgeObject.GetBulkSize(filter_AnswerSheetDetail.ExamID.Value);
            if (BulkSize != 0)
                Q.AddOrderByClause(new OrderByClause("AnswerSheetID", true));
            else
                Q.AddOrderByClause(new OrderByClause("ID", true));


            IList<AnswerSheetDetail> details = null;
            if (BulkSize == 0)
            {
                // DataSize is the count reported by BulkJudgeObject.GetASD_Count for the exam.
                // Each page is read with the full filter, so a narrower filter, such as one detail
                // Id, simply returns fewer rows per page.
                var DataSize = BulkJudgeObject.GetASD_Count(ExamID, true);
                if (DataSize > 0)
                {
                    var maxPageSize = 500;
                    // Ranges start at 1 to match the DAL's 1-based start row. For example,
                    // DataSize 1203 gives ranges [1,501), [501,1001) and [1001,1204), and
                    // concurrentNum = 2 + 1 = 3.
                    var partitioner = Partitioner.Create(1, DataSize + 1, maxPageSize);

                    var concurrentNum = DataSize / maxPageSize;
                    if (DataSize % maxPageSize != 0)
                    {
                        concurrentNum++;
                    }

                    // The loop asks for exactly as many partitions as there are ranges and
                    // advances each enumerator once, so every range is taken once, on this thread.
                    // Item2 − Item1 is the page length: 500, or the 203 left over in the example.
                    foreach (var item in partitioner.GetPartitions(concurrentNum))
                    {
                        item.MoveNext();
                        int totalCount = 0;
                        details = answerSheetDetailDAL.FindBy(item.Current.Item1, item.Current.Item2 - item.Current.Item1, out totalCount, filter_AnswerSheetDetail.ConvertToQuery());

                        // Each detail is scored and saved on its own. UpdateSheetScore decides
                        // whether the sheet's objective total is re-summed after each changed
                        // detail.
                        if (details != null && details.Count > 0)
                            details.ToList().ForEach(x =>
                            CalculateObjectieveScore(x, MultiNotAllRightScore, out DetailScore, UpdateSheetScore)
                            );
                    }

                }
            }
            else
            {
                var sheetDetails = new List<AnswerSheetDetail>();
                //批量判分
                var DataSize = BulkJudgeObject.GetAS_Count(filter_AnswerSheetDetail.ExamID.Value);
                // Here the ranges run over answer sheets rather than details. DataSize comes from
                // GetAS_Count, and each range of up to BulkSize sheets is loaded by
                // RetrieveJudgeObjectByPagingSheet and judged as a batch by PartialJudgeObject
                // with the exam's partial score.
                var partitioner = Partitioner.Create(1, DataSize + 1, BulkSize);

                var concurrentNum = DataSize / BulkSize;
                if (DataSize % BulkSize != 0)
                {
                    concurrentNum++;
                }
                if (!NeedParallel)
                {
                    foreach (var item in partitioner.GetPartitions(concurrentNum))
                    {
                        item.MoveNext();
                        sheetDetails = answerSheetDetailDAL.RetrieveJudgeObjectByPagingSheet(filter_AnswerSheetDetail.ExamID.Value, item.Current.Item1, item.Current.Item2 - item.Current.Item1, BulkSize).ToList();
                        BulkJudgeObject.PartialJudgeObject(sheetDetails, MultiNotAllRightScore);
                    }
                }
                else
                {
                    ParallelOptions parallelOptions = new ParallelOptions();
                    parallelOptions.MaxDegreeOfParallelism = (int)(Environment.ProcessorCount * 0.5);
                    Parallel.ForEach(partitioner, x =>
                     {
                         sheetDetails = answerSheetDetailDAL.RetrieveJudgeObjectByPagingSheet(filter_AnswerSheetDetail.ExamID.Value, x.Item1, x.Item2 - x.Item1, BulkSize).ToList();
                         BulkJudgeObject.PartialJudgeObject(sheetDetails, MultiNotAllRightScore, true);
                     });
                }

            }

            WriteLog(Enum_AllOperaion.Enum_AutoJudge, "客观题的自动批阅已完成", true, true);
        }

        /// <summary>
        /// Scores one detail and writes only when the result differs from the stored score. A
        /// stored null compares unequal to any computed value, so the first run always saves. A
        /// rerun with an unchanged result saves nothing and does not count the problem again.
        /// </summary>
        private void CalculateObjectieveScore(AnswerSheetDetail answerSheetDetail, double MultiNotAllRightScore, out double Score, bool UpdateSheetScore = false)
        {
            Score = 0;

            var OriginalScore = answerSheetDetail.Score;
            Score = GetScoreByGradingRule(MultiNotAllRightScore, answerSheetDetail, false);
            //给批阅完的加个状态
            Enum_JudgeState NextState = GetNextJudgeState(answerSheetDetail.JudgeState);

            bool HasChanged = OriginalScore != Score;
            if (HasChanged)
            {
                //更新当前answerSheetDetail
                SaveScore(NextState, answerSheetDetail.Id.Value, Score);

                //更新完ASD Score 自动累加计算Sheet
                if (UpdateSheetScore)
                {
                    var sheet = new AnswerSheet();
                    sheet.Id = answerSheetDetail.AnswerSheetID.Value;
                    // The sheet's objective total is recomputed from all of its objective details
                    // rather than adjusted by the difference.
                    sheet.ObjectiveScore = GetTheSheetOfTotalObjectScore(answerSheetDetail.AnswerSheetID.Value);
                    answerSheetDAL.Save(sheet);
                }
                //更新问题的对错统计
                var Right = false;
                // Only a full score counts as right; a partial multiple-choice or typing score is
                // counted as wrong.
                if (Score == answerSheetDetail.ProblemScore)
                {
                    Right = true;
                }
                UpdateProblemRightOrWrongCount(answerSheetDetail.ProbID.Value, Right);
            }
        }

        internal static double GetScoreByGradingRule(double MultiNotAllRightScore, AnswerSheetDetail answerSheetDetail, bool IsParallel = false)
        {
            double _Score = 0;
            if (!IsParallel)
            {
                // IsParallel only chooses which ProblemTypeDic map supplies the InputType; the
                // detail's InputType is overwritten either way.
                answerSheetDetail.InputType = ProblemTypeDic.ProblemTypeDIC[answerSheetDetail.ProblemTypeID.Value];
            }
            else
            {
                answerSheetDetail.InputType = ProblemTypeDic.ProblemTypeDIC_ConCurrent[answerSheetDetail.ProblemTypeID.Value];
            }

            // An empty reference answer awards full marks without reading the student answer. A
            // null student answer scores 0.
            if (!String.IsNullOrEmpty(answerSheetDetail.ObjectProbAnswer))
            {
                if (answerSheetDetail.StudentObjectAnswer != null)
                {
                    // Radio, Judge and TfnChoice are the input types treated as single-answer.
                    bool IsSingleAnswer = answerSheetDetail.InputType == Enum_InputType.Radio || answerSheetDetail.InputType == Enum_InputType.Judge || answerSheetDetail.InputType == Enum_InputType.TfnChoice;
                    // Single-answer and multiple-choice input types need an exact match after
                    // trimming only the student's answer. The reference answer is not trimmed.
                    if ((IsSingleAnswer || answerSheetDetail.InputType == Enum_InputType.Mrq) && answerSheetDetail.StudentObjectAnswer.Trim() == answerSheetDetail.ObjectProbAnswer)
                    {
                        _Score = answerSheetDetail.ProblemScore.Value;
                    }
                    else if (answerSheetDetail.StudentObjectAnswer.Trim().Length > 0 && answerSheetDetail.StudentObjectAnswer.Trim().Length < answerSheetDetail.ObjectProbAnswer.Length)
                    {
                        //2012-09-10 修改多选题目部分作答的判断

                        _Score = MultiNotAllRightScore;
                        // This branch is reached by any input type whose non-empty trimmed answer
                        // is shorter than the reference and was not an exact match. The score
                        // starts at the exam's partial score and drops to 0 as soon as one entry
                        // of StudentObjectAnswerArr is not a substring of the reference. For
                        // example, reference "ABD" with trimmed answer "AB" has length 2 < 3, so
                        // the partial score stands unless an entry is missing from "ABD".
                        foreach (string EveryValue in answerSheetDetail.StudentObjectAnswerArr)
                        {
                            if (!answerSheetDetail.ObjectProbAnswer.Contains(EveryValue))
                            {
                                _Score = 0;
                                break;
                            }

                        }
                    }
                    else if (answerSheetDetail.InputType == Enum_InputType.TextInput)
                    {
                        string ObjectAnswer = answerSheetDetail.ObjectProbAnswer;
                        // A TextInput answer gets here only when its trimmed length is 0 or at
                        // least the reference length. The student answer holds two parts separated
                        // by CommonCharacter.IndentitySplitter_1F: the typed text and an integer.
                        // A missing second part makes the [1] index throw.
                        string StuObjectAnswer = answerSheetDetail.StudentObjectAnswer.Split(CommonCharacter.IndentitySplitter_1F)[0];

                        // If the integer part exceeds ObjectProbAnswer parsed as an integer, the
                        // score stays 0.
                        if (Convert.ToInt32(answerSheetDetail.StudentObjectAnswer.Split(CommonCharacter.IndentitySplitter_1F)[1]) <= Convert.ToInt32(ObjectAnswer))//强制结束的最大值i*50+rmork的数值
                        {
                            var filter = new Filter_ProContent();
                            filter.ProblemID = answerSheetDetail.ProbID;
                            var dataList = problemDAL.FindBy(filter.ConvertToQuery(), null);
                            if (dataList.Count == 0)
                            {
                                throw new ApplicationException("给打字题判分时指定的ProbID题目未找到");
                            }

                            // The text to be typed is the problem's ProContentText. Single throws
                            // if the query returns more than one row.
                            string trueObjectAnswer = dataList.Single().ProContentText;
                            int right = 0;
                            // Characters are compared position by position up to the shorter
                            // length. A single dropped character therefore shifts the text and can
                            // fail every later position.
                            for (int i = 0; i < StuObjectAnswer.Count() && i < trueObjectAnswer.Count(); i++)//错误字符统计
                            {
                                if (StuObjectAnswer[i] == trueObjectAnswer[i])
                                {
                                    right += 1;
                                }
                            }
                            // The ratio uses the reference length and is rounded to a whole number
                            // with Math.Round's default to-even rule. For example, 6 matches out
                            // of 8 with ProblemScore 5 gives 3.75, which rounds to 4; a value of
                            // 2.5 would round to 2.
                            _Score = Math.Round((double)right / (double)trueObjectAnswer.Count() * answerSheetDetail.ProblemScore.Value, 0);
                        }
                    }
                }
                else
                {
                    _Score = 0;
                }
            }
            else
            {
                _Score = answerSheetDetail.ProblemScore.Value;
            }

            // An answer that reaches none of the branches returns 0. For example, a single-choice
            // answer "AB" against reference "A" is not equal and not shorter.
            return _Score;
        }

        /// <summary>
        /// 计算答卷客观题总分
        /// </summary>
        /// <param name="AnswerSheetID"></param>
        /// <returns></returns>
        public double GetTheSheetOfTotalObjectScore(int AnswerSheetID)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = AnswerSheetID;
            filter.IsObject = true;


            // Unscored details count as 0. No HasSubmit criterion is applied, so every objective
            // detail of the sheet is summed.
            return answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).Sum(x => x.Score ?? 0);
        }

        private void SaveScore(Enum_JudgeState updated_JudgeState, int DetailId, Double score)
        {
            // Only Id, Score and JudgeState are set on the object passed to Save.
            var new_answerSheetDetail = new AnswerSheetDetail();
            new_answerSheetDetail.Id = DetailId;
            new_answerSheetDetail.Score = score;
            new_answerSheetDetail.JudgeState = updated_JudgeState;
            answerSheetDetailDAL.Save(new_answerSheetDetail);
        }

        internal static Enum_JudgeState GetNextJudgeState(Enum_JudgeState? judgeState)
        {
            // Null, and any state other than the three judged ones, become FirstJudged.
            // FirstJudged moves to SecondJudged, SecondJudged to ThirdJudged, and ThirdJudged
            // stays where it is.
            Enum_JudgeState NextState = Enum_JudgeState.FirstJudged;
            if (judgeState.HasValue)
            {
                switch (judgeState.Value)
                {
                    case Enum_JudgeState.FirstJudged:
                        NextState = Enum_JudgeState.SecondJudged;
                        break;
                    case Enum_JudgeState.SecondJudged:
                        NextState = Enum_JudgeState.ThirdJudged;
                        break;
                    case Enum_JudgeState.ThirdJudged:
                        NextState = Enum_JudgeState.ThirdJudged;
                        break;
                    default:
                        break;
                }
            }
            return NextState;
        }

        public static void UpdateProblemRightOrWrongCount(int ProblemID, bool IsRight)
        {
            var _problemDAL = new ProblemDAL();
            // The read and the write happen under _lockObj, so two callers in this process cannot
            // read the same old value and lose an increment.
            lock (_lockObj)
            {
                var old = _problemDAL.FindBy(ProblemID, new string[] { "RightCount", "WrongCount" }, true);

                Problem new_problem = new Problem();
                new_problem.Id = ProblemID;
                if (IsRight)
                {
                    // A null stored count starts from 0, and only the counter being changed plus
                    // LastModifyTime are set on the object handed to SaveProperty.
                    new_problem.RightCount = (old.RightCount ?? 0) + 1;
                }
                else
                {
                    new_problem.WrongCount = (old.WrongCount ?? 0) + 1;
                }
                new_problem.LastModifyTime = DateTime.Now;
                _problemDAL.SaveProperty(new_problem);
            }

        }

        private void CheckFilter(Filter_AnswerSheetDetail filter_AnswerSheetDetail)
        {

            // A ProbIDs list that is null or empty counts as no problem filter, so only a real
            // problem restriction demands an ExamID.
            if (filter_AnswerSheetDetail.ProbID.HasValue || (filter_AnswerSheetDetail.ProbIDs != null && filter_AnswerSheetDetail.ProbIDs.Count > 0))
            {
                if (!filter_AnswerSheetDetail.ExamID.HasValue)
                {
                    throw new PropertyException("如果提供答题ID参数，必须同时指定考试ID");
                }
            }
        }

        /// <summary>
        /// 答卷问选择题部分作答得分
        /// </summary>
        /// <param name="filter_AnswerSheetDetail"></param>
        /// <returns></returns>
        private Double GetMultiNotAllRightScore(Filter_AnswerSheetDetail filter_AnswerSheetDetail)
        {
            var ExamID = 0;

            ExamID = GetExamID(filter_AnswerSheetDetail);

            // Returns the exam's score for a partly correct multiple-choice answer, or 0 when the
            // exam has none set.
            var exam = examDAL.FindBy(ExamID, true, null);

            return exam.MultiNotAllRightScore.HasValue ? exam.MultiNotAllRightScore.Value : 0;
        }

        private int GetExamID(Filter_AnswerSheetDetail filter_AnswerSheetDetail)
        {
            // Resolves the exam in priority order: ExamID on the filter, then the exam of the
            // AnswerSheetId's sheet, then the exam of the detail with Id. With none of these set,
            // it returns 0.
            var ExamID = 0;
            if (filter_AnswerSheetDetail.ExamID.HasValue)
            {
                ExamID = filter_AnswerSheetDetail.ExamID.Value;
            }
            else if (filter_AnswerSheetDetail.AnswerSheetId.HasValue)
            {
                ExamID = answerSheetDAL.FindBy(filter_AnswerSheetDetail.AnswerSheetId.Value).ExamID.Value;
            }
            else if (filter_AnswerSheetDetail.Id.HasValue)
            {
                ExamID = answerSheetDetailDAL.FindBy(filter_AnswerSheetDetail.Id.Value).ExamID.Value;
            }
            return ExamID;
        }

        /// <summary>
        /// 主观题判题改状态
        /// </summary>
        /// <param name="AnswerSheetDetailID"></param>
        /// <param name="score"></param>
        /// <param name="nextState"></param>
        private void SaveAnswerSheetDetailChanges(int AnswerSheetDetailID, double score, Enum_JudgeState nextState)
        {
            var new_answerSheetDetail = new AnswerSheetDetail();
            new_answerSheetDetail.Id = AnswerSheetDetailID;
            new_answerSheetDetail.Score = score;
            new_answerSheetDetail.JudgeState = nextState;
            answerSheetDetailDAL.Save(new_answerSheetDetail);
        }
        /// <summary>
        /// 初判
        /// </summary>
        /// <param name="AnswerSheetDetailId"></param>
        /// <returns></returns>
        private bool IsFirstTime(int AnswerSheetDetailId)
        {

            var filter = new Filter_JudgeDetail();
            filter.AnswerSheetDetailID = AnswerSheetDetailId;
            // A detail counts as being judged for the first time when no JudgeDetail record exists
            // for it yet.
            if (judgeDetailDAL.FindBy(filter.ConvertToQuery()).Count == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新答卷的主观题和客观题分数
        /// </summary>
        /// <param name="SheetID"></param>
        private void SaveAnswerSheetChanges(int SheetID)
        {
            // Both sheet totals are recomputed from the details instead of adjusted, with unscored
            // details counted as 0. Each total is saved through its own AnswerSheet object that
            // carries only Id and that one score.
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = SheetID;

            filter.IsObject = false;
            double SubjectiveScoer = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).Sum(x => x.Score ?? 0);

            var sheet = new AnswerSheet();
            sheet.Id = SheetID;
            sheet.SubjectiveScore = SubjectiveScoer;
            answerSheetDAL.Save(sheet);

            // The same filter is reused; only IsObject changes for the objective sum.
            filter.AnswerSheetId = SheetID;
            filter.IsObject = true;
            double ObjectiveScore = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).Sum(x => x.Score ?? 0);
            sheet = new AnswerSheet();
            sheet.Id = SheetID;
            sheet.ObjectiveScore = ObjectiveScore;
            answerSheetDAL.Save(sheet);


        }
        /// <summary>
        /// 答卷中所有主观题都达到当前判次的状态后，更新试卷的批阅状态
        /// </summary>
        /// <param name="AnswerSheetID"></param>
        /// <param name="CurentDetailID"></param>
        /// <param name="JudgeTimes"></param>
        private void UpdatePaperJudgeStateAfterJudgeDetail(int AnswerSheetID, int CurentDetailID, Enum_JudgeTimes JudgeTimes)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = AnswerSheetID;
            filter.IsObject = false;

            // PaperJudgeState is written only when every subjective detail of the sheet is at the
            // state matching JudgeTimes. A sheet with no subjective details is left untouched.
            var DetailJudgeStateList = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).ToList();
            if (DetailJudgeStateList.Count > 0)
            {
                // A null JudgeState is read as NotJudge, so an unjudged detail blocks the sheet
                // update.
                IEnumerable<Enum_JudgeState> stateList = DetailJudgeStateList.Select(d => { if (d.JudgeState == null) { return Enum_JudgeState.NotJudge; } else { return d.JudgeState.Value; } });
                Enum_JudgeState PaperState = default(Enum_JudgeState);
                switch (JudgeTimes)
                {
                    case Enum_JudgeTimes.First: { PaperState = Enum_JudgeState.FirstJudged; break; }
                    case Enum_JudgeTimes.Second: { PaperState = Enum_JudgeState.SecondJudged; break; }
                    case Enum_JudgeTimes.Third: { PaperState = Enum_JudgeState.ThirdJudged; break; }
                }

                bool result = true;
                // For example, with JudgeTimes Second, three details at SecondJudged and one at
                // FirstJudged leave the sheet unchanged.
                foreach (var state in stateList)
                {
                    if (state != PaperState)
                    {
                        result = false;
                        break;
                    }
                }
                if (result)
                {
                    answerSheetDAL.Save(new AnswerSheet().FluentSetProperty(m => m.Id, AnswerSheetID).FluentSetProperty(m => m.PaperJudgeState, PaperState));
                }
            }
        }

        private double GetSubjectScoreIntheSheet(int AnswerSheetID)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetId = AnswerSheetID;
            filter.IsObject = false;
            // Only the Score column of the sheet's subjective details is loaded, and a null Score
            // counts as 0.
            double SubjectiveScoer = answerSheetDetailDAL.FindBy(filter.ConvertToQuery(), new string[] { "Score" }).Sum(x => x.Score ?? 0);
            return SubjectiveScoer;
        }

        /// <summary>
        /// 按得分比例累计题目的对错次数，每道答题只计一次
        /// </summary>
        /// <param name="ASD"></param>
        /// <param name="Score"></param>
        private void UpdateProblemRightOrWrongCount(AnswerSheetDetail ASD, double Score)
        {
            lock (_lockObj)
            {
                // HasCounted is read from the passed-in object and then saved as true, so a later
                // call with a freshly loaded detail skips counting.
                if (ASD.HasCounted != true)
                {
                    // The rate is rounded to one decimal and scaled to ten votes split between
                    // right and wrong. For example, 7 of 10 gives 0.7, so RightCount += 7 and
                    // WrongCount += 3; 2 of 3 (0.667) also rounds to 0.7.
                    double rate = Math.Round(Score / ASD.ProblemScore.Value, 1);
                    double rightCount = rate * 10;
                    double wrongCount = (1 - rate) * 10;
                    // The overload below takes _lockObj again on the same thread, which Monitor
                    // allows because it is re-entrant.
                    UpdateProblemRightOrWrongCount(ASD.ProbID.Value, Convert.ToInt32(rightCount), Convert.ToInt32(wrongCount));

                    var counted_answerSheetDetail = new AnswerSheetDetail();
                    counted_answerSheetDetail.Id = ASD.Id;
                    counted_answerSheetDetail.HasCounted = true;
                    answerSheetDetailDAL.Save(counted_answerSheetDetail);
                }
            }
        }

        private void UpdateProblemRightOrWrongCount(int ProblemID, int RightCount, int WrongCount)
        {
            var _problemDAL = new ProblemDAL();
            lock (_lockObj)
            {
                // Both counters are added in one read-modify-write under the shared lock, with
                // null stored counts starting from 0.
                var old = _problemDAL.FindBy(ProblemID, new string[] { "RightCount", "WrongCount" }, true);

                Problem new_problem = new Problem();
                new_problem.Id = ProblemID;
                new_problem.RightCount = (old.RightCount ?? 0) + RightCount;
                new_problem.WrongCount = (old.WrongCount ?? 0) + WrongCount;
                new_problem.LastModifyTime = DateTime.Now;
                _problemDAL.SaveProperty(new_problem);
            }
        }

        public void JudgeObjectieves(int ExamID)
        {
            // Whole-exam judging is delegated entirely to the DAL's JudgeRadio.
            answerSheetDetailDAL.JudgeRadio(ExamID, 120);
        }
        public void JudgeObjectieves(int ExamID, int AnswerSheetDetailID)
        {
            var filter = new Filter_AnswerSheetDetail();
            filter.ExamID = ExamID;
            filter.Id = AnswerSheetDetailID;
            // Judges one detail in exercise mode: it takes the per-detail path, gives no partial
            // multiple-choice credit, and does not re-sum the sheet's objective total.
            JudgeObjectieves(filter, false, true);

        }

        /// <summary>
        /// 获得单选的试卷满分
        /// </summary>
        /// <returns></returns>
        public double GetMRQFullScore(int examID, int problemType = 1)
        {
            double score = 0;
            // Reads the first detail of the given type in the exam through the paged Retrive (page
            // 1, size 1) and returns its ProblemScore. It returns 0 when the exam has no detail of
            // that type.
            var filter = new Filter_AnswerSheetDetail() { ExamID = examID, ProblemTypeID = problemType };
            answerSheetDetailsBLL = new AnswerSheetDetailsBLL(CurrentUserId);
            DataList<AnswerSheetDetail> details;
            answerSheetDetailsBLL.Retrive(filter, 1, 1, out details);
            if (details.count > 0)
            {
                score = details.data.rows.Single().ProblemScore.Value;
            }

            return score;
        }

        public bool TheExamJudgeCompleted(int ExamID)
        {
            // Returns true when no submitted detail of the exam, objective or subjective, is still
            // without a score.
            var filter = new Filter_AnswerSheetDetail()
            {
                ExamID = ExamID,
                HasSubmit = true,
                ScoreIsNull = true,
            };

            if (answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).Count == 0)
            {
                return true;
            }
            return false;
        }

        public Enum_Result SetZeroScoreOnNoAnswer(int examid)
        {
            // Passes only the exam id to examDAL.Save and reports Success unconditionally.
            examDAL.Save(examid);
            return Enum_Result.Success;
        }


        public void ReJudgeObject(int ExamID)
        {
            // Delegates entirely to the DAL's ReJudgeObject for this exam.
            answerSheetDetailDAL.ReJudgeObject(ExamID);
        }

        /// <summary>
        /// 获知试卷中的所有试题，带题目信息，用于判卷
        /// </summary>
        /// <param name="AnswerSheetIdOrProblrmID"></param>
        /// <param name="JudgeMode"></param>  试卷模式 or 题目模式
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result Retrive(int AnswerSheetIdOrProblrmID, Enum_JudgeMode JudgeMode, out DataList<AnswerSheetDetail> result, string FileDirectoryPath, int ExamID = 0)
        {
            if (AnswerSheetIdOrProblrmID == 0)
            {
                throw new PropertyException("必须指定答卷编号或者试题编号");
            }

            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();

            // Both modes select only submitted subjective details: WholePaper by answer sheet id,
            // CurrentProb by problem id.
            if (JudgeMode == Enum_JudgeMode.WholePaper)
            {
                filter.AnswerSheetId = AnswerSheetIdOrProblrmID;
                filter.IsObject = false;
                filter.HasSubmit = true;
            }
            if (JudgeMode == Enum_JudgeMode.CurrentProb)
            {
                filter.ProbID = AnswerSheetIdOrProblrmID;
                filter.IsObject = false;
                filter.HasSubmit = true;
            }

            result = new DataList<AnswerSheetDetail>();

            var AnswerSheetDetails = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).ToList(); ;

            var proBll = new ProblemBLL(CurrentUserId);
            // Each detail is enriched with one ProblemBLL.RetrieveDetail call, so the cost grows
            // with the number of details. JudgeStandardCount is copied from the loaded problem.
            Action<AnswerSheetDetail> Append = delegate(AnswerSheetDetail detail)
            {
                Problem problem = null;
                proBll.RetrieveDetail(detail.ProbID.Value, out problem, FileDirectoryPath);
                detail.ProblemInfo = problem;
                detail.JudgeStandardCount = problem.JudgeStandardCount;
            };

            AnswerSheetDetails.ForEach(Append);
            result.data.rows = AnswerSheetDetails;
            result.count = AnswerSheetDetails.Count;

            return Enum_Result.Success;
        }

        /// <summary>
        /// 判题
        /// </summary>
        /// <param name="_JudgeDetail"></param>
        /// <returns></returns>
        public Enum_Result Judge(JudgeDetail _JudgeDetail)
        {
            // The record is always stamped with the current time and user and marked WholePaper,
            // whatever the caller set.
            _JudgeDetail.JudgeTime = DateTime.Now;
            _JudgeDetail.Judger = CurrentUserId;
            _JudgeDetail.JudgeMode = Enum_JudgeMode.WholePaper;

            /*1.从题目答卷详情表，根据1步传过来的答卷详细编号，取出这一项
             * 2.从题目答卷表，根据1的主外键关联，
             * 得到考试id，从考试表中去，取得考试对象。
             * 根据题目编号，从题目表，取得题目对象*/
            var answerSheetDetail = answerSheetDetailDAL.FindBy(_JudgeDetail.AnswerSheetDetailID.Value);

            AnswerSheet answerSheet = answerSheetDAL.FindBy(answerSheetDetail.AnswerSheetID.Value);

            _JudgeDetail.AnswerSheetID = answerSheet.Id;
            var exam = examDAL.FindBy(answerSheet.ExamID.Value);

            _JudgeDetail.ExamID = exam.Id;

            // NextState is never changed in this method, so every call, first or repeat, saves the
            // detail as FirstJudged. The sheet totals are re-summed afterwards, and the problem
            // counters change only the first time this detail is counted.
            Enum_JudgeState NextState = Enum_JudgeState.FirstJudged;

            //如果是初判，则写明时间、评判人，对象类型
            //如果是复核，则更改状态即可
            //且评判人不同
            if (IsFirstTime(_JudgeDetail.AnswerSheetDetailID.Value))
            {
                // A first judgement inserts a JudgeDetail with JudgeTimes First and FinalScore
                // equal to Score.
                _JudgeDetail.JudgeTimes = Enum_JudgeTimes.First;
                _JudgeDetail.FinalScore = _JudgeDetail.Score;
                judgeDetailDAL.Add(_JudgeDetail, true);
            }
            else
            {
                var filter = new Filter_JudgeDetail();
                filter.AnswerSheetDetailID = _JudgeDetail.AnswerSheetDetailID.Value;
                // A repeat overwrites Score, FinalScore and JudgeTime on the single existing
                // record, so earlier scores are not kept. SingleOrDefault throws if more than one
                // record exists.
                var oldDetail = judgeDetailDAL.FindBy(filter.ConvertToQuery()).SingleOrDefault();
                var new_judgeDetail = new JudgeDetail();
                new_judgeDetail.Id = oldDetail.Id;
                new_judgeDetail.Score = _JudgeDetail.Score;
                new_judgeDetail.FinalScore = _JudgeDetail.Score;
                new_judgeDetail.JudgeTime = _JudgeDetail.JudgeTime;
                judgeDetailDAL.Save(new_judgeDetail);
            }
            //更新detail的情况

            SaveAnswerSheetDetailChanges(_JudgeDetail.AnswerSheetDetailID.Value, _JudgeDetail.Score.Value, NextState);
            //更新概况的情况
            SaveAnswerSheetChanges(_JudgeDetail.AnswerSheetID.Value);
            //问题的统计的改变
            UpdateProblemRightOrWrongCount(answerSheetDetail, _JudgeDetail.Score.Value);

            return Enum_Result.Success;
        }

        public Enum_Result RetrieveOnProfessional(List<AnswerDetail> AnswerDetails, out DataList<AnswerSheetDetail> result, string FileDirectoryPath)
        {
            var PBll = new JudgeExamBLL(CurrentUserId);
            result = new DataList<AnswerSheetDetail>();

            var filter = new Filter_AnswerSheetDetail();
            // Details are chosen by the ID of each AnswerDetail passed in and enriched the same
            // way as in the judging Retrive. The result follows the DAL's order, which need not
            // match AnswerDetails.
            filter.Ids = AnswerDetails.Select(x => x.ID).ToList();

            var AnswerSheetDetails = answerSheetDetailDAL.FindBy(filter.ConvertToQuery()).ToList(); ;

            var proBll = new ProblemBLL(CurrentUserId);
            Action<AnswerSheetDetail> Append = delegate(AnswerSheetDetail detail)
            {
                Problem problem = null;
                proBll.RetrieveDetail(detail.ProbID.Value, out problem, FileDirectoryPath);
                detail.ProblemInfo = problem;
                detail.JudgeStandardCount = problem.JudgeStandardCount;
            };

            AnswerSheetDetails.ForEach(Append);
            result.data.rows = AnswerSheetDetails;
            result.count = AnswerSheetDetails.Count;

            return Enum_Result.Success;
        }

        /// <summary>
        /// 专家终评、普通用户判题。
        /// 有流程控制，保证批次完整性和结果一致性。
        /// </summary>
        /// <param name="_JudgeDetail"></param>
        /// <returns></returns>
        public Enum_Result JudgeOnProfessional_New0830(JudgeDetail _JudgeDetail)
        {
            _JudgeDetail.JudgeMode = Enum_JudgeMode.CurrentProb;

            // AnswerSheetDetailID, Score and JudgeTimes are required. The JudgeDetail for this
            // pass must already exist in LstJD, because it is looked up with Single below rather
            // than inserted.
            if (_JudgeDetail.AnswerSheetDetailID == null || _JudgeDetail.Score == null || _JudgeDetail.JudgeTimes == null) { throw new PropertyException("答题ID，分数，当前次数为必填参数"); }
            Filter_JudgeDetail FdJD = new Filter_JudgeDetail(); FdJD.AnswerSheetDetailID = _JudgeDetail.AnswerSheetDetailID.Value;
            IList<JudgeDetail> LstJD = judgeDetailDAL.FindBy(FdJD.ConvertToQuery());
            bool isFindDuplicate = false; double reference_Score = 0;
            // The other pass's score becomes the reference only when exactly two judge records
            // exist and this is pass one or two. A null reference score leaves isFindDuplicate
            // false, so no comparison is made.
            if (LstJD.Count == 2)
            {
                if (_JudgeDetail.JudgeTimes == Enum_JudgeTimes.First)
                {
                    var temp = LstJD.Where(x => x.JudgeTimes == Enum_JudgeTimes.Second); if (temp.Single().Score.HasValue) { reference_Score = temp.Single().Score.Value; isFindDuplicate = true; }
                }
                else if (_JudgeDetail.JudgeTimes == Enum_JudgeTimes.Second)
                {
                    var temp = LstJD.Where(x => x.JudgeTimes == Enum_JudgeTimes.First); if (temp.Single().Score.HasValue) { reference_Score = temp.Single().Score.Value; isFindDuplicate = true; }
                }
            }
            var PBll = new JudgeExamBLL(CurrentUserId);
            // The detail's next state is mapped from this pass by
            // JudgeExamBLL.MappingJudgeState_ED.
            Enum_JudgeState NextState = PBll.MappingJudgeState_ED(_JudgeDetail.JudgeTimes.Value);

            // The detail and sheet are read before the transaction begins, so ProblemScore and
            // HasCounted reflect their state at that moment.
            var ASD = answerSheetDetailDAL.FindBy(_JudgeDetail.AnswerSheetDetailID.Value);
            var answerSheet = answerSheetDAL.FindBy(ASD.AnswerSheetID.Value);

            // The detail state, paper state, judge record and score writes below are committed
            // together by Complete. An exception before Complete leaves the work enlisted in this
            // scope uncommitted.
            using (var TXN = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                AnswerSheetDetail new_answerSheetDetail = new AnswerSheetDetail();
                new_answerSheetDetail.Id = _JudgeDetail.AnswerSheetDetailID.Value;
                new_answerSheetDetail.JudgeState = NextState;
                // The new detail state is saved before the paper check, so that
                // UpdatePaperJudgeStateAfterJudgeDetail, running in the same scope, counts this
                // detail at its new state.
                answerSheetDetailDAL.Save(new_answerSheetDetail);

                //更新试卷状态
                UpdatePaperJudgeStateAfterJudgeDetail(answerSheet.Id.Value, _JudgeDetail.AnswerSheetDetailID.Value, _JudgeDetail.JudgeTimes.Value);

                //之前要先获取数据
                JudgeDetail newJudgeDetail = LstJD.Where(x => x.AnswerSheetDetailID == _JudgeDetail.AnswerSheetDetailID && x.JudgeTimes.Value == _JudgeDetail.JudgeTimes.Value).Single();
                newJudgeDetail.JudgeTime = DateTime.Now;
                newJudgeDetail.Judger = CurrentUserId;
                newJudgeDetail.Score = _JudgeDetail.Score;
                judgeDetailDAL.Save(newJudgeDetail);
                // Only passes one and two are reported to Distributor.Update. The JudgeTimes value
                // is cast to JudgeTimes_enum by its numeric value.
                switch (_JudgeDetail.JudgeTimes.Value)
                {
                    case Enum_JudgeTimes.First:
                    case Enum_JudgeTimes.Second:
                        Distributor.Update(ASD.ExamID.Value, _JudgeDetail.AnswerSheetDetailID.Value, (JudgeTimes_enum)_JudgeDetail.JudgeTimes.Value); break;
                }

                if (isFindDuplicate)
                {
                    var exam = examDAL.FindBy(answerSheet.ExamID.Value);
                    object expReviewRate = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ThreSholdRateKey, true);//专家复核比例


                    // The two scores are sent for expert review when they differ by more than
                    // ProblemScore times the configured review rate. For example, ProblemScore 10
                    // and rate 0.2 give a limit of 2: scores 6 and 9 (difference 3) queue the
                    // detail, while 6 and 7 give a final score of 6.5.
                    if (Math.Abs(reference_Score - Convert.ToDouble(_JudgeDetail.Score.Value)) > Convert.ToDouble(ASD.ProblemScore.Value) * Convert.ToDouble(expReviewRate))
                    {
                        // Expert work is kept in the static ProfessionalTaskData.expertTask list,
                        // with one ExpertTask per exam whose DetailIDs queue receives this detail
                        // id.
                        if (ProfessionalTaskData.expertTask == null)
                        {
                            ProfessionalTaskData.expertTask = new List<ExpertTask>();
                        }
                        if (ProfessionalTaskData.expertTask.Where(x => x.ExamID == answerSheet.ExamID.Value).Count() > 0)
                        {
                            ProfessionalTaskData.expertTask.Where(x => x.ExamID == answerSheet.ExamID.Value).Single().DetailIDs.Enqueue(_JudgeDetail.AnswerSheetDetailID.Value);
                        }
                        else
                        {
                            ExpertTask temp = new ExpertTask();
                            temp.ExamID = answerSheet.ExamID.Value;
                            temp.DetailIDs.Enqueue(_JudgeDetail.AnswerSheetDetailID.Value);
                            ProfessionalTaskData.expertTask.Add(temp);
                        }
                    }
                    else//最终得分为两次的平均值
                    {
                        // The average becomes FinalScore and the detail's Score. It also feeds the
                        // problem counters and the sheet's re-summed subjective total.
                        double Score = (reference_Score + _JudgeDetail.Score.Value) / 2;

                        _JudgeDetail.Id = newJudgeDetail.Id;
                        _JudgeDetail.FinalScore = Score;
                        judgeDetailDAL.Save(_JudgeDetail);

                        AnswerSheetDetail sd = new AnswerSheetDetail(); sd.Id = _JudgeDetail.AnswerSheetDetailID.Value; sd.Score = Score; answerSheetDetailDAL.Save(sd);
                        UpdateProblemRightOrWrongCount(ASD, Score);
                        //更新试卷分数
                        AnswerSheet an = new AnswerSheet(); an.Id = answerSheet.Id; an.SubjectiveScore = GetSubjectScoreIntheSheet(answerSheet.Id.Value); answerSheetDAL.Save(an);
                    }
                }

                // A third pass is the expert's final score. It is applied as given, with the same
                // updates as the averaged case.
                if (_JudgeDetail.JudgeTimes != null && _JudgeDetail.JudgeTimes == Enum_JudgeTimes.Third)
                {
                    //专家打分需要更新到各种统计值中 存档、视作终判
                    var Score = _JudgeDetail.Score.Value;
                    _JudgeDetail.Id = newJudgeDetail.Id;
                    _JudgeDetail.FinalScore = Score;
                    judgeDetailDAL.Save(_JudgeDetail);

                    AnswerSheetDetail sd = new AnswerSheetDetail(); sd.Id = _JudgeDetail.AnswerSheetDetailID.Value; sd.Score = Score; answerSheetDetailDAL.Save(sd);

                    //更新题目的统计
                    UpdateProblemRightOrWrongCount(ASD, Score);
                    //更新试卷分数
                    AnswerSheet an = new AnswerSheet(); an.Id = answerSheet.Id; an.SubjectiveScore = GetSubjectScoreIntheSheet(answerSheet.Id.Value); answerSheetDAL.Save(an);
                }

                TXN.Complete();
                return Enum_Result.Success;
            }
        }

        /// <summary>
        /// 更新考试
        /// </summary>
        /// <param name="exam"></param>
        /// <returns></returns>
        public Enum_Result Update(Exams exam)
        {
            // The exam is saved as given, and Success is always returned.
            examDAL.Save(exam);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 获取考试中主观题的知识点ID
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public List<int> GetSubjectKPIDfromExam(int ExamID)
        {
            var filter = new Filter_AnswerSheetDetail() { IsObject = false, ExamID = ExamID };
            // Collects the KPId of the exam's subjective details. Each returned detail must carry
            // a KPId, since .Value is read, and an exam with none yields an empty list.
            var details = answerSheetDetailDAL.FindBy(filter.ConvertToQuery(), "KPId", true);
            var KPIDs = new List<int>();
            if (details.Count > 0)
            {
                KPIDs = details.Select(x => x.KPId.Value).ToList();
            }
            return KPIDs;
        }

        #endregion PublicMethod

    }
}
