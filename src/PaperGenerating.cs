/*
 * Builds exam papers as lists of PaperProblem taken from the problem store, in one of three modes
 * chosen by the public Generate(int) from paperParam.ParamType. General mode queries the DAL for
 * each problem type and difficulty band through one shared filter, whose excluded-ID list keeps a
 * paper free of repeats. Quick mode converts per-type counts and a percentage difficulty split
 * into General-mode counts. Professional mode first loads candidate problems into one package per
 * type, once per instance through CheckCanGenerate, and splits the paper score into
 * per-knowledge-point and per-difficulty targets. Each professional paper is then drawn at random
 * from the packages and repaired by swapping problems between knowledge points or difficulty
 * bands, on up to three threads that add to a shared papers list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// One instance serves one paperParam: the difficulty ranges, the reusable filter and the
    /// professional packages and caches all live in fields and are reused by later calls.
    /// </summary>
    public class PaperGenerating
    {
        /// <summary>
        /// Supplies PaperScore, IsVague and ParamType, which every generation mode reads.
        /// </summary>
        private PaperParamBasic paperParam;
        /// <summary>
        /// The three ranges are loaded once in the constructor and serve both as query filters and
        /// as the bands used to sort drawn problems by difficulty.
        /// </summary>
        private Range<double> easy;
        private Range<double> hard;
        private Range<double> general;
        PaperProblemDAL paperProblemDal = new PaperProblemDAL();
        /// <summary>
        /// One filter object is mutated by every query method; its ID_NotIn list grows as problems
        /// are chosen, so callers reset it (Init, or the per-paper reset in GeneralGenerate) before
        /// a new paper.
        /// </summary>
        Filter_PaperProblem f_PaperProblem = new Filter_PaperProblem();
        KPDAL kpDal = new KPDAL();
        ProblemTypeDAL probTypeDal = new ProblemTypeDAL();

        /// <summary>
        /// One candidate list per problem type, in the same order as ProblemTypeAndValue, filled by
        /// Init_Knapsack.
        /// </summary>
        private List<PaperProblem>[] problemsPackage;

        /// <summary>
        /// Maps a problem type ID to the score each problem of that type is worth.
        /// </summary>
        private Hashtable problemType_Value;
        /// <summary>
        /// Problem type IDs ordered by descending value, walked by GetMaxAvailableProbTypeId to
        /// find the largest value that fits an excess.
        /// </summary>
        private List<int> problemTypeId_SortedByValue;
        /// <summary>
        /// Maps a problem type ID to its index in problemsPackage.
        /// </summary>
        private Hashtable probTypeId_problemsPackage;
        /// <summary>
        /// Receives finished professional papers; worker threads add to it under a lock while the
        /// calling thread polls its Count.
        /// </summary>
        private List<List<PaperProblem>> papers;
        
        /// <summary>
        /// Used only by Init_Knapsack, which clears its criteria before each query; FindProblems
        /// builds its own local Query instead.
        /// </summary>
        Query query = new Query(true);

        /// <summary>
        /// Cache of package subsets keyed "packageIndex,KPID", filled on first use and shared by
        /// all generating threads, hence the locks in Change.
        /// </summary>
        Hashtable problemsPackage_KP = new Hashtable();
        /// <summary>
        /// Cache of package subsets keyed "packageIndex,min,max" for a difficulty band, shared
        /// across threads in the same way.
        /// </summary>
        Hashtable problemsPackage_Diff = new Hashtable();

        /// <summary>
        /// Index 0 is easy, 1 general, 2 hard; an entry is true when the professional difficulty
        /// proportion for that band is above zero.
        /// </summary>
        bool[] diffExist = new bool[3];
        /// <summary>
        /// Cleared only after CheckCanGenerate has loaded the packages without throwing, so
        /// packages and score targets are built once per instance.
        /// </summary>
        bool isFirst = true;
        public PaperGenerating(PaperParamBasic paperParam)
        {
            this.paperParam = paperParam;
            // The three ranges come from system settings, not from paperParam.
            easy = SystemSettingsBLL.GetDegree(Enum_HardDegree.Easy);
            hard = SystemSettingsBLL.GetDegree(Enum_HardDegree.Hard);
            general = SystemSettingsBLL.GetDegree(Enum_HardDegree.General);
        }

        /// <summary>
        /// Drops the excluded-ID list and knowledge-point list left on the shared filter by an
        /// earlier run.
        /// </summary>
        private void Init()
        {
            f_PaperProblem.ID_NotIn = null;
            f_PaperProblem.KPIds = null;
        }

        /// <summary>
        /// Fetches problems of one type and difficulty range through the shared filter, whose
        /// ItemType, KPIds and ID_NotIn were set by the caller, and stamps each with the type's
        /// score value. When the full count is found, their IDs are added to ID_NotIn so later
        /// calls for the same paper exclude them. A shortfall throws unless IsVague is true, in
        /// which case the shorter list is returned and its IDs are not excluded.
        /// </summary>
        private IList<PaperProblem> FindProblems(int nowCreateCount, int problemTypeId, int value, Range<double> difficulty, int kpId = 0)
        {
            // 缺少的数量
            int count = 0;
            // 最终结果
            List<PaperProblem> probs = new List<PaperProblem>(nowCreateCount);

            // Difficulty and KPID are overwritten on every call, so a value left by a previous
            // call never leaks into this query; kpId 0 means no single knowledge point.
            f_PaperProblem.Difficulty = difficulty;
            if (kpId != 0)
            {
                f_PaperProblem.KPID = kpId;
            }
            else
            {
                f_PaperProblem.KPID = null;
            }

            // 生成查询条件
            Query query = new Query(true);
            // A fresh Query per call keeps criteria from earlier calls out of this one.
            query.AddAndCriterion(f_PaperProblem.GetCriterions());

            // Passes 1 and nowCreateCount to the DAL lookup; the number of rows it returns is
            // compared with nowCreateCount below.
            probs = paperProblemDal.FindBy(query, 1, nowCreateCount, ref count) as List<PaperProblem>;
            // Every problem of one type carries the same value from the parameters, whatever score
            // the stored problem had.
            probs.ForEach(prob => prob.Score = value);

            // 判断生成数量是否符合，如果不符合，根据模糊抽题判断是否抛出异常
            if (probs.Count != nowCreateCount)
            {
                // A null IsVague counts the same as false, so strict mode is the default.
                if ((paperParam.IsVague == null) || paperParam.IsVague == false)
                {
                    throw new PaperGeneratingException("组卷失败！\n" +
                        "失败原因：【" + probTypeDal.FindBy(problemTypeId).Name + "】试题数量不足。该题型下难度在" + difficulty.Min + "至" + difficulty.Max + "中至少需要" + nowCreateCount + "个题");
                }
            }
            else
            {
                // ID_NotIn may be null after Init or CheckID_NotIn, so it is created lazily before
                // appending.
                if (f_PaperProblem.ID_NotIn == null)
                {
                    f_PaperProblem.ID_NotIn = new List<int>();
                }
                probs.ForEach(p => { f_PaperProblem.ID_NotIn.Add(p.Id.Value); });
            }
            return probs;
        }

        /// <summary>
        /// Maps a difficulty code to a range: 0 is hard, 1 is general, and any other value,
        /// including negatives, is easy.
        /// </summary>
        private IList<PaperProblem> FindProblems(int nowCreateCount, int problemTypeId, int value, int difficulty, int kpId)
        {
            if (difficulty == 0)
            {
                return FindProblems(nowCreateCount, problemTypeId, value, hard, kpId);
            }
            else if (difficulty == 1)
            {
                return FindProblems(nowCreateCount, problemTypeId, value, general, kpId);
            }
            return FindProblems(nowCreateCount, problemTypeId, value, easy, kpId);
        }

        #region 常规组卷
        /// <summary>
        /// 常规组卷
        /// </summary>
        /// <returns></returns>
        private List<PaperProblem>[] GeneralGenerate(PaperParam_Normal normal, int papersCount)
        {
            // 生成试卷数组
            List<PaperProblem>[] papers = new List<PaperProblem>[papersCount];

            // 初始化过滤器
            Init();
            // All queries for every paper in this run are limited to the requested knowledge
            // points.
            f_PaperProblem.KPIds = normal.KPs; // 统一化知识点搜索条件

            // 配置试卷
            for (int i = 0; i < papersCount; i++)
            {
                papers[i] = new List<PaperProblem>();
                // Exclusions reset for each paper, so a problem can appear on two different papers
                // but only once on the same one.
                f_PaperProblem.ID_NotIn = null; // 清空已选试题

                foreach (ProblemTypeAndDifficulty v in normal.ProblemTypeAndDifficulty)
                {
                    // 判断是否为null；为0则置为null
                    CheckID_NotIn(f_PaperProblem);

                    // 根据题型进行筛选
                    f_PaperProblem.ItemType = v.ProblemTypeId;
                    // Four-argument calls resolve to the Range overload with kpId defaulting to 0,
                    // so no single knowledge point is imposed beyond KPIds; order is easy, then
                    // general, then hard for each type.
                    papers[i].AddRange(FindProblems(v.EasyProblemCount, v.ProblemTypeId, v.Value, easy));

                    // Between queries the excluded list is either null or non-empty, never an
                    // empty list.
                    CheckID_NotIn(f_PaperProblem);
                    papers[i].AddRange(FindProblems(v.GeneralProblemCount, v.ProblemTypeId, v.Value, general));

                    CheckID_NotIn(f_PaperProblem);
                    papers[i].AddRange(FindProblems(v.HardProblemsCount, v.ProblemTypeId, v.Value, hard));
                }
            }
            return papers;
        }

        /// <summary>
        /// Turns an empty ID_NotIn list into null and leaves a null or non-empty list as it is.
        /// </summary>
        private void CheckID_NotIn(Filter_PaperProblem filter)
        {
            if (filter.ID_NotIn != null && filter.ID_NotIn.Count == 0)
            {
                filter.ID_NotIn = null;
            }
        }
        #endregion

        #region 快速组卷
        /// <summary>
        /// 快速组卷
        /// </summary>
        /// <returns></returns>
        private List<PaperProblem>[] QuickGenerate(PaperParam_Quick quick, int papersCount)
        {
            // Quick mode only builds a General-mode parameter object and delegates to
            // GeneralGenerate, which calls Init again.
            Init();
            PaperParam_Normal normal = new PaperParam_Normal();
            normal.KPs = quick.KPs;
            normal.ProblemTypeAndDifficulty = new List<ProblemTypeAndDifficulty>();

            // Indices 1 to 3 hold the easy, general and hard percentages as fractions; dividing by
            // 100d keeps the division in floating point.
            double[] proportions = { 0,quick.DifficultyProportion.Easy / 100d, 
                       quick.DifficultyProportion.General / 100d,
                       quick.DifficultyProportion.Hard / 100d};

            int easyCount;
            int generalCount;
            int hardCount;
            foreach (ProblemTypeAndValue typeValue in quick.ProblemTypeAndValue)
            {
                // Easy and general counts are truncated and hard takes the remainder, so the three
                // always sum to ProblemsCount. With 5 problems, 25% easy and 50% general: easy
                // (int)1.25 = 1, general (int)2.5 = 2, hard 5 - 1 - 2 = 2.
                easyCount = (int)(typeValue.ProblemsCount * proportions[1]);
                generalCount = (int)(typeValue.ProblemsCount * proportions[2]);
                hardCount = typeValue.ProblemsCount - easyCount - generalCount;

                normal.ProblemTypeAndDifficulty.Add(new ProblemTypeAndDifficulty(typeValue.ProblemTypeID, easyCount, generalCount, hardCount, typeValue.Value));
            }
            return GeneralGenerate(normal, papersCount);
        }

        #endregion

        /// <summary>
        /// Records which difficulty bands have a positive proportion so Init_Knapsack queries only
        /// those bands and the shortage message lists only them.
        /// </summary>
        private void Init_DiffExist(PaperParam_Professional professional)
        {
            DifficultyProportion diff = professional.DifficultyProportion;

            if (diff.Easy > 0) diffExist[0] = true;
            else diffExist[0] = false;

            if (diff.General > 0) diffExist[1] = true;
            else diffExist[1] = false;

            if (diff.Hard > 0) diffExist[2] = true;
            else diffExist[2] = false;
        }

        #region 专业组卷
        /// <summary>
        /// Loads one package per problem type with every problem of that type, in the allowed
        /// knowledge points and the difficulty bands in use, and records each type's value and
        /// package index. Hashtable.Add throws on a repeated problem type ID, so each type may
        /// appear only once in ProblemTypeAndValue.
        /// </summary>
        private void Init_Knapsack(PaperParam_Professional professional)
        {
            // Package index i lines up with the position of the type in ProblemTypeAndValue;
            // CheckCanGenerate and Generate rely on this.
            int probTypeCount = professional.ProblemTypeAndValue.Count;
            problemsPackage = new List<PaperProblem>[probTypeCount];

            probTypeId_problemsPackage = new Hashtable();

            problemTypeId_SortedByValue = new List<int>();

            Init_DiffExist(professional);

            IEnumerable<PaperProblem> probs;

            int i = 0;
            problemType_Value = new Hashtable();
            foreach (ProblemTypeAndValue ptav in professional.ProblemTypeAndValue)
            {
                
                problemType_Value.Add(ptav.ProblemTypeID, ptav.Value);
                // 为每个题型储存它所对应的背包
                probTypeId_problemsPackage.Add(ptav.ProblemTypeID, i);

                // After the loop this list is reordered by descending type value for
                // GetMaxAvailableProbTypeId.
                problemTypeId_SortedByValue.Add(ptav.ProblemTypeID);

                problemsPackage[i] = new List<PaperProblem>();

                // 准备开始从考场题库中提取这个题型的所有题目，包括知识点

                // 下面是获取考场题库中，该题型的所有满足条件的题目
                f_PaperProblem.Clear();
                // Clear wipes everything left by the previous type, including Difficulty and
                // ID_NotIn, before the type is set.
                f_PaperProblem.ItemType = ptav.ProblemTypeID; // 题目类型

                // Only knowledge points whose allowed type list contains this type are searched
                // for it; if none qualify, the list stays empty.
                f_PaperProblem.KPIds = new List<int>();
                foreach (PaperParam_Professional.CKPAndProblemTypeRange kpAndProbTypeRange in professional.KPAndProblemTypeRange)
                {
                    if (kpAndProbTypeRange.ProblemTypeId.Contains(ptav.ProblemTypeID))
                        f_PaperProblem.KPIds.Add(kpAndProbTypeRange.KPId);
                }

                // 搜索简单题
                if (diffExist[0])
                {
                    // Each band is a separate query whose results are appended, so the package
                    // holds easy problems first, then general, then hard.
                    f_PaperProblem.Difficulty = easy;
                    query.AndCriterias.Clear();
                    query.AddAndCriterion(f_PaperProblem.GetCriterions());
                    // The shared query's criteria are cleared just above so each band's query
                    // carries only the current filter.
                    probs = paperProblemDal.FindBy(query, null, false);
                    problemsPackage[i].AddRange(probs);

                }
                // 搜索中等难度的题
                if (diffExist[1])
                {
                    f_PaperProblem.Difficulty = general;
                    query.AndCriterias.Clear();
                    query.AddAndCriterion(f_PaperProblem.GetCriterions());
                    probs = paperProblemDal.FindBy(query, null, false);
                    problemsPackage[i].AddRange(probs);
                }
                // 搜索难题
                if (diffExist[2])
                {
                    f_PaperProblem.Difficulty = hard;
                    query.AndCriterias.Clear();
                    query.AddAndCriterion(f_PaperProblem.GetCriterions());
                    probs = paperProblemDal.FindBy(query, null, false);
                    problemsPackage[i].AddRange(probs);
                }
                // Package problems carry the type value as their score, which the error
                // calculations later sum.
                problemsPackage[i].ForEach(item => item.Score = ptav.Value);
                ++i;
            }
            // 完成储存题库的行为
            problemTypeId_SortedByValue = problemTypeId_SortedByValue.OrderByDescending(problemTypeId => (int)problemType_Value[problemTypeId]).ToList();
        }

        /// <summary>
        /// Splits PaperScore among knowledge points by their Percentage with integer division,
        /// giving the last one whatever remains so the parts sum exactly to PaperScore. With
        /// PaperScore 10 and percentages 33, 33, 34: 330/100 = 3, 3, then the last gets 10 - 6 = 4.
        /// The results are written into the Score of each entry on the object passed in.
        /// </summary>
        private void Init_ScoreInKp(PaperParam_Professional professional)
        {
            int newKpScore;
            int avalibleScore = paperParam.PaperScore.Value;
            for (int i = 0; i < professional.KPAndProblemTypeRange.Count; ++i)
            {
                // 如果不是最后一个知识点
                if (i != professional.KPAndProblemTypeRange.Count - 1)
                {
                    newKpScore = professional.KPAndProblemTypeRange[i].Percentage * paperParam.PaperScore.Value / 100;
                    avalibleScore -= newKpScore;
                }
                // 是最后一个知识点的话，给可用分数余下的所有分
                else
                {
                    // The last entry ignores its own Percentage and absorbs all rounding loss.
                    newKpScore = avalibleScore;
                }
                professional.KPAndProblemTypeRange[i].Score = newKpScore;
            }
        }

        /// <summary>
        /// Turns the difficulty percentages into score targets in the EasyCount, GeneralCount and
        /// HardCount fields, with hard taking the remainder. With PaperScore 95, easy 30 and
        /// general 50: 2850/100 = 28, 4750/100 = 47, hard 95 - 28 - 47 = 20.
        /// </summary>
        private void Init_ScoreInDifficulty(PaperParam_Professional professional)
        {
            professional.DifficultyProportion.EasyCount = professional.DifficultyProportion.Easy * paperParam.PaperScore.Value / 100;
            professional.DifficultyProportion.GeneralCount = professional.DifficultyProportion.General * paperParam.PaperScore.Value / 100;
            professional.DifficultyProportion.HardCount = paperParam.PaperScore.Value - professional.DifficultyProportion.EasyCount - professional.DifficultyProportion.GeneralCount;
        }

        /// <summary>
        /// 检查是否能够满足试题的要求(暂时只考虑题型)
        /// </summary>
        public void CheckCanGenerate(PaperParam_Professional professional)
        {
            // Collects a message for the first problem type whose requested count exceeds its
            // package size.
            StringBuilder sb = new StringBuilder();

            // 生成背包只需要在第一次读取数据库
            if (isFirst)
            {
                // Packages and score targets must exist before any professional paper is drawn;
                // these three steps run in this order only on the first call.
                Init_Knapsack(professional);
                Init_ScoreInKp(professional);
                Init_ScoreInDifficulty(professional);

                // Indexes problemsPackage by the same position i as ProblemTypeAndValue, relying
                // on the order set in Init_Knapsack.
                for (int i = 0; i < professional.ProblemTypeAndValue.Count; i++)
                {
                    // The draw loop in Generate keeps retrying until it has this many distinct
                    // problems per type, so the count is checked against the package size here
                    // first.
                    if (professional.ProblemTypeAndValue[i].ProblemsCount > problemsPackage[i].Count)
                    {
                        sb.Append("组卷方案无法正常组卷,原因是所在知识点为：");
                        foreach (var kp in professional.KPAndProblemTypeRange.FindAll(item => item.ProblemTypeId.Contains(professional.ProblemTypeAndValue[i].ProblemTypeID)))
                        {
                            sb.Append("【" + kpDal.FindBy(kp.KPId).KPName + "】、");
                        }
                        // Drops the trailing separator character appended after the last knowledge
                        // point name; the same is done after the difficulty labels.
                        sb.Remove(sb.Length - 1, 1);
                        sb.Append("且难度为:");
                        if (diffExist[0])
                        {
                            sb.Append("易、");
                        }
                        if (diffExist[1])
                        {
                            sb.Append("中、");
                        }
                        if (diffExist[2])
                        {
                            sb.Append("难、");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        sb.Append("的 【" + probTypeDal.FindBy(professional.ProblemTypeAndValue[i].ProblemTypeID).Name + "】 缺少，至少需要"
                            + professional.ProblemTypeAndValue[i].ProblemsCount + "个题，目前实际存在" + problemsPackage[i].Count + "个题");
                        // Only the first short type is reported.
                        break;
                    }
                }

                // Throwing here skips the isFirst reset below, so a failed check runs again in
                // full on the next call.
                if (sb.Length != 0)
                {
                    throw new PaperGeneratingException(sb.ToString());
                }
            }

            // Reached only when no shortage was found, or when the check had already run.
            isFirst = false;
        }

        /// <summary>
        /// Builds a professional parameter object from paperParam and runs the same check on it.
        /// </summary>
        public void CheckCanGenerate()
        {
            CheckCanGenerate(new PaperParam<PaperParam_Professional>(paperParam).PaperParamConfigObj);
        }

        /// <summary>
        /// Draws papersCount professional papers, either one after another or split across worker
        /// threads that share the loaded packages and caches. In the threaded case the calling
        /// thread waits until the shared papers list holds exactly papersCount papers.
        /// </summary>
        private List<PaperProblem>[] ProfessionalGenerateBasedOnKnapsack(PaperParam_Professional professional, int papersCount, int threadCount=1)
        {
            // A new list per call, because worker threads add to this field and the wait below
            // compares its Count with papersCount.
            papers = new List<List<PaperProblem>>();
            
            // Loads the packages on the first call and throws if any type has too few candidates.
            CheckCanGenerate(professional);
            if (threadCount <= 1)
            {
                for (int i = 0; i < papersCount; ++i)
                    papers.Add(Generate(professional, professional.Accuracy, professional.IsKPPriority));
            }
            else
            {
                // Each thread gets papersCount / threadCount papers and the last takes the rest.
                // With 10 papers and 3 threads: 3, 3, then 10 - 3 * 2 = 4; with 2 papers the first
                // two threads get 0 and the last gets 2.
                int papersCountPerThread = papersCount / threadCount;
                for (int i = 0; i < threadCount; ++i)
                {
                    Thread thread = new Thread(new ParameterizedThreadStart(GenerateThread));
                    if (i == threadCount - 1)
                    {
                        papersCountPerThread = papersCount - papersCountPerThread * i;
                    }
                    thread.Start(new GenerateParameters { professional=professional, papersCount=papersCountPerThread});
                }
                // Polls every 500 ms; the threads are never joined, so completion is judged only
                // by the list size.
                while(papers.Count != papersCount)
                {
                    Thread.Sleep(500);
                }
            }
            return papers.ToArray();
        }

        /// <summary>
        /// Carries the parameters and paper count to one worker thread through the single object
        /// argument of ParameterizedThreadStart.
        /// </summary>
        struct GenerateParameters
        {
            public PaperParam_Professional professional;
            public int papersCount;
        }

        /// <summary>
        /// Worker body: generates its share of papers one at a time and appends each to the shared
        /// papers list.
        /// </summary>
        private void GenerateThread(object generateParameters)
        {
            GenerateParameters parameters = (GenerateParameters) generateParameters;
            int cnt = parameters.papersCount;
            while (cnt-- > 0)
            {
                List<PaperProblem> paper = Generate(parameters.professional, parameters.professional.Accuracy, parameters.professional.IsKPPriority);
                // Several workers add to the same List, so each Add is done under a lock on that
                // list.
                lock (papers)
                {
                    papers.Add(paper);
                }
            }
        }

        /// <summary>
        /// 生成单个试卷
        /// </summary>
        /// <param name="professional">专业组卷参数</param>
        /// <returns></returns>
        private List<PaperProblem> Generate(PaperParam_Professional professional, int accuracy, bool isKpPriority)
        {
            // Seeded from a new GUID's hash so Random instances created at the same moment, as in
            // parallel threads, get different seeds.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            IList<ProblemTypeAndValue> problemTypeAndValue = professional.ProblemTypeAndValue;
            int cnt, indexOfProbTypeIdAndValue;
            int problemTypeCount = 0;
            // One reusable list per problem type, indexed like problemsPackage.
            List<PaperProblem>[] newProblems = new List<PaperProblem>[problemTypeAndValue.Count];
            List<PaperProblem> paper = new List<PaperProblem>();
            // IDs already drawn for this attempt across all types, so no problem appears twice on
            // the paper.
            List<int> hasSelectedProble = new List<int>();

            PaperProblem newPaperProblem;
            // minErrorScore starts at Int32.MaxValue so the first attempt is always kept as the
            // best so far.
            int errorScore = 0, errorDifficulty = 0, minErrorScore = Int32.MaxValue;
            int generateCount = 0, generateLimit = 10;
            List<PaperProblem> minErrorScorePaper = null;

            // Tolerance in points: with accuracy 5 and PaperScore 100, overshoots of up to 5
            // points are accepted.
            int ignoreScore = accuracy * paperParam.PaperScore.Value / 100;
            int scoreForComp;
            do
            {
                ++generateCount;
                // Each attempt starts from an empty paper and redraws every type from scratch.
                paper.Clear();
                hasSelectedProble.Clear();
                problemTypeCount = 0;

                // 直接从背包中扔出相应数量、不重复的题目
                foreach (ProblemTypeAndValue probTypeIdAndValue in problemTypeAndValue)
                {
                    if (newProblems[problemTypeCount] == null)
                    {
                        newProblems[problemTypeCount] = new List<PaperProblem>();
                    }
                    else
                    {
                        newProblems[problemTypeCount].Clear();
                    }
                    cnt = probTypeIdAndValue.ProblemsCount;
                    while (cnt-- > 0)
                    {
                        // Picks a random package position; a duplicate ID restores the counter and
                        // draws again.
                        indexOfProbTypeIdAndValue = random.Next(problemsPackage[problemTypeCount].Count);
                        newPaperProblem = problemsPackage[problemTypeCount][indexOfProbTypeIdAndValue];

                        // 如果集合中存在这个id，表示有重复了，继续问下一个问题
                        if (hasSelectedProble.Exists(id => (id == newPaperProblem.Id)))
                        {
                            // The counter was already decremented by the loop test, so
                            // incrementing it repeats this draw without using up a slot.
                            ++cnt;
                            continue;
                        }
                        hasSelectedProble.Add(newPaperProblem.Id.Value);
                        newProblems[problemTypeCount].Add(newPaperProblem);
                    }
                    ++problemTypeCount;
                }

                // 合并所有题目 -> 将消耗内存
                foreach (List<PaperProblem> l in newProblems)
                {
                    // The merged paper lists types in ProblemTypeAndValue order.
                    paper.AddRange(l);
                }
                
                // The priority dimension is adjusted first with its own priority flag set, then
                // the other one is adjusted; only the priority dimension's error decides which
                // attempt is kept and whether to retry.
                if (isKpPriority)
                {
                    // Adjusting mutates paper in place, swapping entries for problems from the
                    // packages.
                    errorScore = AdjustKPProportion(paper, professional.KPAndProblemTypeRange, ignoreScore, true);
                    errorDifficulty = AdjustDifficultyProportion(paper, professional.DifficultyProportion, ignoreScore, false);
                    if (errorScore < minErrorScore)
                    {
                        minErrorScore = errorScore;
                        // Copied because paper is cleared at the start of the next attempt; the
                        // copy keeps the same PaperProblem objects.
                        minErrorScorePaper = new List<PaperProblem>(paper);
                    }
                    scoreForComp = errorScore;
                }
                else
                {
                    // Difficulty-first mode, with the difficulty error tracked as the attempt's
                    // score.
                    errorDifficulty = AdjustDifficultyProportion(paper, professional.DifficultyProportion, ignoreScore, true);
                    errorScore = AdjustKPProportion(paper, professional.KPAndProblemTypeRange, ignoreScore, false);
                    if (errorDifficulty < minErrorScore)
                    {
                        minErrorScorePaper = new List<PaperProblem>(paper);
                        minErrorScore = errorDifficulty;
                    }
                    scoreForComp = errorDifficulty;
                }
            } while (generateCount < generateLimit // 如果重试次数小于限定次数，继续重试
                && scoreForComp > ignoreScore);// 且还有严重问题存在 
            // Returns the best-scoring attempt, after at most ten attempts, even if its error is
            // still above the tolerance.
            return minErrorScorePaper;
        }

        /// <summary>
        /// Signed score error of one knowledge point (actual minus target), ordered by that error
        /// so Max and Min pick the most over-served and most under-served knowledge point.
        /// </summary>
        private class KP_Vaule_Error : IComparable
        {
            public int KPID { get; set; }
            public int ErrorScore { get; set; }

            public int CompareTo(object obj)
            {
                // Subtraction gives the ordering sign; a positive result means this entry has the
                // larger error.
                return ErrorScore - ((KP_Vaule_Error)obj).ErrorScore;
            }
        }

        /// <summary>
        /// Signed score error of one difficulty band, ordered the same way as the knowledge point
        /// errors.
        /// </summary>
        private class Difficulty_Value_Error : IComparable
        {
            public int ErrorScore { get; set; }
            public Enum_HardDegree HardDegree { get; set; }

            public int CompareTo(object obj)
            {
                return ErrorScore - ((Difficulty_Value_Error)obj).ErrorScore;
            }
        }

        /// <summary>
        /// 从高价值往下遍历，找到能用的价值的下标
        /// </summary>
        /// <param name="avaliableScore"></param>
        /// <param name="skipNum"></param>
        /// <returns></returns>
        private int GetMaxAvailableProbTypeId(int avaliableScore, int skipNum = 0)
        {
            // Stays -1 when no type fits, which callers treat as nothing left to swap.
            int probTypeId = -1;
            foreach (int i in problemTypeId_SortedByValue)
            {
                if (avaliableScore >= (int)problemType_Value[i])
                {
                    // Only types whose value fits the available score count toward skipNum. With
                    // values 10, 5 and 2 and an available score of 6: skip 0 returns the 5-point
                    // type, skip 1 the 2-point type, skip 2 gives -1.
                    if (skipNum-- == 0)
                    {
                        probTypeId = i;
                        break;
                    }
                }
            }
            // Returns a problem type ID, which callers use as a key into problemType_Value and
            // probTypeId_problemsPackage.
            return probTypeId;
        }

        /// <summary>
        /// 获得知识点的偏差值
        /// 返回与预期分数的偏离情况
        /// </summary>
        /// <param name="paper"></param>
        /// <param name="kpProportion"></param>
        /// <param name="kp_value_error"></param>
        /// <returns></returns>
        private int GetKpErrorScore(List<PaperProblem> paper, List<PaperParam_Professional.CKPAndProblemTypeRange> kpProportion, out List<KP_Vaule_Error> kp_value_error)
        {
            int totalErrorScore = 0;
            int socre = 0;
            kp_value_error = new List<KP_Vaule_Error>();
            int errorScore;
            foreach (PaperParam_Professional.CKPAndProblemTypeRange kppt in kpProportion)
            {
                socre = 0;
                // Sums the scores of all paper problems whose KPId matches; problems of knowledge
                // points not in the list are not counted anywhere.
                paper.FindAll(prob => { return prob.KPId == kppt.KPId; })
                    .ForEach(prob => socre += (int)prob.Score);

                // Only excess counts toward the total. With targets 30 and 70 and actual 40 and
                // 60, the per-point errors are +10 and -10 and the total is 10.
                errorScore = (socre - kppt.Score) >= 0 ? (socre - kppt.Score) : 0;

                totalErrorScore += errorScore;
                // The list keeps the signed error so the adjusters can tell surplus from shortage.
                kp_value_error.Add(new KP_Vaule_Error { ErrorScore = socre - kppt.Score, KPID = kppt.KPId });
            }
            return totalErrorScore;
        }

        /// <summary>
        /// 根据试卷与知识点配比，调整试卷(涉及对vs和null的操作)
        /// </summary>
        /// <param name="paper"></param>
        /// <param name="kp_value_error"></param>
        /// <param name="priority"></param>
        private bool ChangeProblemKP(List<PaperProblem> paper, List<KP_Vaule_Error> kp_value_error, bool priority)
        {
            // Swaps problems from the knowledge point with the largest surplus into under-served
            // ones while some point is over and another under. Each step tries the highest type
            // value that fits the surplus and falls back to smaller values after failures. Returns
            // whether any swap succeeded.
            KP_Vaule_Error max = kp_value_error.Max();
            KP_Vaule_Error min = kp_value_error.Min();
            int indexOfOriProb = -1;
            bool isChanged = false;
            int chnageScore, actualNewKPID;
            int skipNum = 0;// 逐渐跳过可能的分数
            // 如果最大值过大 并且 最小值过小
            while (max.ErrorScore > 0 && min.ErrorScore < 0 && skipNum < problemType_Value.Count)
            {
                // The returned value is a type ID whose problem value does not exceed the current
                // surplus, so one swap cannot push the donor below its target.
                indexOfOriProb = GetMaxAvailableProbTypeId(max.ErrorScore, skipNum);
                // 如果无题目可用
                if (indexOfOriProb == -1)
                {
                    break;
                }
                // The score that moves from the donor knowledge point to the receiver on a
                // successful swap.
                chnageScore = (int)problemType_Value[indexOfOriProb];
                
                // Candidates are all under-served knowledge points; Change reports which one
                // actually received the problem.
                bool ischange = Change(indexOfOriProb, max.KPID,
                    min.KPID,
                    kp_value_error.FindAll(kp_value => kp_value.ErrorScore < 0), 
                    paper, out actualNewKPID,priority);
                isChanged = ischange || isChanged;
                if (ischange)
                {
                    // Updates the errors in place instead of recomputing them. With surplus +10,
                    // shortage -8 and a 10-point type: donor becomes 0 and receiver +2.
                    max.ErrorScore -= chnageScore;
                    kp_value_error.Find(kp_value => kp_value.KPID == actualNewKPID).ErrorScore += chnageScore;
                }
                else
                {
                    // 如果更新失败，寻找下一个能用的价值
                    ++skipNum;
                }
                // Max and Min are taken again because the updates above may have changed which
                // entries are largest and smallest.
                max = kp_value_error.Max();
                min = kp_value_error.Min();
            }
            return isChanged;
        }

        /// <summary>
        /// Replaces one random problem of the given type and old knowledge point with an unused
        /// problem from the same type's package, chosen from the first candidate knowledge point
        /// whose subset is non-empty. In knowledge point priority mode the subset is that point's
        /// problems; otherwise it is the problems in the old problem's difficulty band, which does
        /// not depend on the knowledge point, so the first candidate is the one reported. The paper
        /// slot holds null only inside this method and is restored or refilled on every return
        /// path.
        /// </summary>
        private bool Change(int probTypeId, int oldKPId, int expectedKpId, List<KP_Vaule_Error> KPValues, List<PaperProblem> paper, out int actualNewKPID, bool priority)
        {
            actualNewKPID = -1;
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // 暂时用题型和知识点改变
            int indexOfOriPackage = (int)probTypeId_problemsPackage[probTypeId];
            // Only problems of this type and old knowledge point are swapped, so the paper's type
            // counts and scores per type stay the same.
            List<PaperProblem> canBeReplacedProb = paper.FindAll(prob => { return prob.KPId == oldKPId && prob.ProblemTypeId == probTypeId; });
            if (canBeReplacedProb.Count == 0)
                return false;
            // Picks the problem to replace at random, then finds its position in the paper by ID.
            int newProblemIndex = random.Next(canBeReplacedProb.Count);
            int indexOfOriProb = paper.FindIndex(prob => canBeReplacedProb[newProblemIndex].Id == prob.Id); // 寻找原题存放位置

            // 通过移除来增加效率
            PaperProblem oldProb = paper[indexOfOriProb];
            // Cleared so the duplicate check below ignores the outgoing problem.
            paper[indexOfOriProb] = null;
            // Bands are tested in order easy, general, hard: any difficulty at or above easy.Min
            // counts as easy, then the general range is tested, and anything else counts as hard.
            Range<double> diff;
            
            // 判断原题所在的难度区间
            if (oldProb.Difficulty >= System.Convert.ToDouble(easy.Min)) diff = easy;
            else if (oldProb.Difficulty >= System.Convert.ToDouble(general.Min) && oldProb.Difficulty <= System.Convert.ToDouble(general.Max))
                diff = general;
            else diff = hard;

            // Set when a non-empty candidate subset is found; fallBackProblems then holds it.
            bool find = false;
            List<PaperProblem> fallBackProblems = null;
            // 找到对应大小的知识点
            foreach (KP_Vaule_Error KP_Value in KPValues.OrderByDescending(item => item.ErrorScore))
            {
                // The candidates are visited in descending signed error, so the least under-served
                // knowledge point is tried first (for example -2 before -10).
                if (priority)
                { // 组卷优先知识点
                    // Package index plus knowledge point identifies the subset, so each subset is
                    // filtered once and reused by later calls and threads.
                    string key = indexOfOriPackage + "," + KP_Value.KPID; // 题型+知识点即可区分背包中的题目
                    // 如果尚未缓存，从背包中筛选题目
                    lock (problemsPackage_KP)
                    {
                        if (problemsPackage_KP[key] == null)
                        {
                            problemsPackage_KP[key] = problemsPackage[indexOfOriPackage].FindAll(
                                prob => prob.KPId == KP_Value.KPID);
                        }
                    }
                    fallBackProblems = problemsPackage_KP[key] as List<PaperProblem>;
                }
                else
                {// 组卷优先难度
                    // Package index plus band bounds identifies the subset in difficulty-priority
                    // mode.
                    string key = indexOfOriPackage + "," + diff.Min + "," + diff.Max; // 题型+难度即可区分背包中的题目
                    // 如果尚未缓存，从背包中筛选题目
                    lock (problemsPackage_Diff)
                    {
                        if (problemsPackage_Diff[key] == null)
                        {
                            problemsPackage_Diff[key] = problemsPackage[indexOfOriPackage].FindAll(
                                prob => prob.Difficulty >= Convert.ToDouble(diff.Min) && Convert.ToDouble(prob.Difficulty) <= Convert.ToDouble(diff.Max));
                        }
                    }
                    fallBackProblems = problemsPackage_Diff[key] as List<PaperProblem>;
                }
                // The first candidate with any problems is used even if all of them are already on
                // the paper; that case falls through to the restore below.
                if (fallBackProblems.Count != 0)
                {
                    find = true;
                    actualNewKPID = KP_Value.KPID;
                    break;
                }
            }

            // 没有找到
            if (find == false)
            {
                // No subset had problems, so the original problem goes back in its slot.
                paper[indexOfOriProb] = oldProb;
                return false;
            }

            // Shuffles the subset by random keys and takes the first problem not already on the
            // paper.
            foreach (PaperProblem prob in fallBackProblems.OrderBy(prob => random.Next()))
            {
                // 现在，从背包里得到了这个知识点下的所有题目，从中随机抽出一道即可替换
                if (!paper.Exists(item => item != null && item.Id == prob.Id))
                {
                    // The replacement takes the same slot, so the paper keeps its order.
                    paper[indexOfOriProb] = prob;
                    // 修改分数 
                    paper[indexOfOriProb].Score = (int)problemType_Value[probTypeId];
                    return true;
                }
            }
            // Every problem in the subset was already used, so the swap is undone.
            paper[indexOfOriProb] = oldProb;
            return false;
        }

        /// <summary>
        /// 根据设定的知识点与试卷价值比例、调整试卷的知识点与试卷价值比例
        /// </summary>
        /// <param name="paper">待分析的试卷</param>
        /// <param name="kpProportions">预期的知识点配比</param>
        /// <returns>返回知识点与满分的差值，0为满分</returns>
        private int AdjustKPProportion(List<PaperProblem> paper, List<PaperParam_Professional.CKPAndProblemTypeRange> kpProportions, int ignorScore, bool priority)
        {
            List<KP_Vaule_Error> kp_value_error;
            // The total counts only surpluses, while the loop below also checks the largest
            // surplus and the largest shortage against the tolerance.
            int errorScore = GetKpErrorScore(paper, kpProportions, out kp_value_error); // 获得这个试题所有知识点与预期的差值
            // Runs while any of the three measures exceeds the tolerance and each round lowers the
            // total error.
            while (errorScore > ignorScore 
                || kp_value_error.Max().ErrorScore > ignorScore 
                || Math.Abs(kp_value_error.Min().ErrorScore) > ignorScore)
            {
                // 如果改变失败，就直接退出循环
                if (ChangeProblemKP(paper, kp_value_error, priority) == false)
                {
                    break;
                }
                int lastErrorScore = errorScore;
                // Errors are recomputed from the paper after each round, replacing the in-place
                // estimates made by ChangeProblemKP.
                errorScore = GetKpErrorScore(paper, kpProportions, out kp_value_error);
                // 如果没有改善，就退出循环
                if (errorScore >= lastErrorScore)
                {
                    // A round that does not strictly lower the total ends the loop, so the loop
                    // cannot run forever.
                    break;
                }
            }
            return errorScore;
        }

        /// <summary>
        /// Difficulty counterpart of ChangeProblemKP: moves score from the most over-served band
        /// into under-served bands by swapping problems of the largest fitting type value, and
        /// returns whether any swap succeeded.
        /// </summary>
        private bool ChangeProblemDifficulty(List<PaperProblem> paper, List<Difficulty_Value_Error> difficulty_value_error, bool priority)
        {
            // Max and Min are taken once; they are objects in the list, so the in-place ErrorScore
            // updates below change what the loop condition reads.
            Difficulty_Value_Error max = difficulty_value_error.Max();
            Difficulty_Value_Error min = difficulty_value_error.Min();
            int indexOfOriProb = -1;
            bool isChanged = false;
            Enum_HardDegree? actualNewDifficulty = null;
            int chnageScore;
            int skipNum = 0;// 逐渐跳过可能的分数
            // 如果最大值过大 并且 最小值过小
            while (max.ErrorScore > 0 && min.ErrorScore < 0 && skipNum < problemType_Value.Count)
            {
                // Largest type value not above the band's surplus, skipping skipNum fitting types
                // after failed swaps.
                indexOfOriProb = GetMaxAvailableProbTypeId(max.ErrorScore, skipNum);
                // 如果无题目可用
                if (indexOfOriProb == -1)
                {
                    break;
                }
                chnageScore = (int)problemType_Value[indexOfOriProb];

                // Candidates are the bands with negative error, in the list order Hard, General,
                // Easy set by GetDiffErrorSocre.
                bool ischange = Change(indexOfOriProb, max.HardDegree,
                    difficulty_value_error.FindAll(kp_value => kp_value.ErrorScore < 0),
                             paper, out actualNewDifficulty, priority);
                isChanged = ischange || isChanged;
                if (ischange)
                {
                    // The donor band loses the moved score and the band reported by Change gains
                    // it.
                    max.ErrorScore -= chnageScore;
                    difficulty_value_error.Find(kp_value => kp_value.HardDegree == actualNewDifficulty)
                        .ErrorScore += chnageScore;
                }
                else
                {
                    // 如果更新失败，寻找下一个能用的价值
                    ++skipNum;
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Replaces a random problem of the given type lying in the old band's range with an unused
        /// package problem of the same type. In difficulty priority mode the candidates are those
        /// inside the first under-served band's range; otherwise they are the same-type problems
        /// sharing the old problem's knowledge point, and the first band in the list is reported.
        /// The emptied slot is restored whenever no replacement is made.
        /// </summary>
        private bool Change(int probTypeId, Enum_HardDegree old_hardDegree, List<Difficulty_Value_Error> DiffValues, List<PaperProblem> paper, out Enum_HardDegree? actualNewDifficulty, bool priority)
        {
            Random random = new Random(Guid.NewGuid().GetHashCode());
            Range<double> ori_diff;

            actualNewDifficulty = null;

            // Any degree other than Easy or General is treated as hard.
            if (old_hardDegree == Enum_HardDegree.Easy)
            {
                ori_diff = easy;
            }
            else if (old_hardDegree == Enum_HardDegree.General)
            {
                ori_diff = general;
            }
            else
            {
                ori_diff = hard;
            }
            // 暂时用题型和难度改变
            int indexOfOriPackage = (int)probTypeId_problemsPackage[probTypeId];
            // Only problems of this type inside the old band's range can be replaced, keeping the
            // type's score total the same.
            List<PaperProblem> canBeReplacedProb = paper.FindAll(prob => prob.ProblemTypeId == probTypeId && prob.Difficulty <= Convert.ToDouble(ori_diff.Max) && prob.Difficulty >= Convert.ToDouble(ori_diff.Min));
            if (canBeReplacedProb.Count == 0)
                return false;
            int newProblemIndex = random.Next(canBeReplacedProb.Count);
            int indexOfOriProb = paper.FindIndex(prob => canBeReplacedProb[newProblemIndex].Id == prob.Id); // 寻找原题存放位置

            // 通过移除来增加效率
            PaperProblem oldProb= paper[indexOfOriProb];
            // Cleared so the duplicate check ignores the outgoing problem; restored on every
            // failing path.
            paper[indexOfOriProb] = null;
            Range<double> new_diff;

            // Unlike the knowledge point version, subsets here are filtered from the package on
            // every call rather than cached.
            bool find = false;
            List<PaperProblem> fallBackProblems = null;
            // 找到对应大小的难易度
            foreach (Difficulty_Value_Error DiffValue in DiffValues)
            {
                if (DiffValue.HardDegree == Enum_HardDegree.Easy)
                {
                    new_diff = easy;
                }
                else if (DiffValue.HardDegree == Enum_HardDegree.General)
                {
                    new_diff = general;
                }
                else
                {
                    new_diff = hard;
                }
                // The priority flag here is the one passed by AdjustDifficultyProportion: true in
                // difficulty-first mode.
                if (priority)
                {
                    // 组卷优先难度
                    fallBackProblems = problemsPackage[indexOfOriPackage].FindAll(
                        prob => prob.Difficulty >= Convert.ToDouble(new_diff.Min)
                            && Convert.ToDouble(prob.Difficulty) <= Convert.ToDouble(new_diff.Max));
                }
                else
                {
                    // 组卷优先知识点
                    fallBackProblems = problemsPackage[indexOfOriPackage].FindAll(
                        prob => prob.KPId==oldProb.KPId);
                }
                
                // The first band whose subset has any problems is chosen, even if every one of
                // them is already on the paper.
                if (fallBackProblems.Count != 0)
                {
                    find = true;
                    actualNewDifficulty = DiffValue.HardDegree;
                    break;
                }
            }

            if (find == false)
            {
                paper[indexOfOriProb] = oldProb;
                return false;
            }

            // Random order via random sort keys; the first problem not already on the paper is
            // used.
            foreach (PaperProblem prob in fallBackProblems.OrderBy(prob => random.Next()))
            {
                // 现在，从背包里得到了这个难易度的所有题目，从中随机抽出一道即可替换
                if (!paper.Exists(item => item != null && item.Id == prob.Id))
                {
                    paper[indexOfOriProb] = prob;
                    // 修改分数 
                    paper[indexOfOriProb].Score = (int)problemType_Value[probTypeId];
                    return true;
                }
            }
            paper[indexOfOriProb] = oldProb;
            return false;
        }
        /// <summary>
        /// 获得难易度的偏差值
        /// </summary>
        /// <param name="paper"></param>
        /// <param name="difficultyProportion"></param>
        /// <returns></returns>
        private int GetDiffErrorSocre(List<PaperProblem> paper, DifficultyProportion difficultyProportion, out List<Difficulty_Value_Error> diff_value_error)
        {
            // Sum of the surpluses of the three bands; shortages add nothing.
            int errorScore = 0;
            diff_value_error = new List<Difficulty_Value_Error>();
            // Each band total sums the scores of the problems matched by its own filter: easy
            // takes difficulties at or above easy.Min, general those inside its range, and hard
            // those at or below hard.Max.
            int hardScore=0, easyScore=0, generalScore=0, errorScore_Every;
            // 易题
            paper.FindAll(prob => prob.Difficulty >= Convert.ToDouble(easy.Min)).ForEach(prob => easyScore += (int)prob.Score);
            // 中等难度题
            paper.FindAll(prob => prob.Difficulty <= Convert.ToDouble(general.Max) && prob.Difficulty >= Convert.ToDouble(general.Min)).ForEach(prob => generalScore += (int)prob.Score);
            // 难题
            paper.FindAll(prob => prob.Difficulty <= Convert.ToDouble(hard.Max)).ForEach(prob => hardScore += (int)prob.Score);
            
            // 计算全局偏移值
            errorScore_Every = hardScore - difficultyProportion.HardCount >= 0 ? hardScore - difficultyProportion.HardCount : 0;
            // Only surplus counts toward the total. With a hard target of 20 and a hard total of
            // 26, this adds 6.
            errorScore += errorScore_Every;
            // Entries are added in the order Hard, General, Easy, which sets the order Change
            // tries the bands in.
            diff_value_error.Add(new Difficulty_Value_Error { ErrorScore = hardScore - difficultyProportion.HardCount, HardDegree = Enum_HardDegree.Hard });

            errorScore_Every = generalScore - difficultyProportion.GeneralCount >= 0 ? generalScore - difficultyProportion.GeneralCount : 0;
            errorScore += errorScore_Every;
            diff_value_error.Add(new Difficulty_Value_Error { ErrorScore = generalScore - difficultyProportion.GeneralCount, HardDegree = Enum_HardDegree.General });

            errorScore_Every = easyScore - difficultyProportion.EasyCount >= 0 ? easyScore - difficultyProportion.EasyCount : 0;
            errorScore += errorScore_Every;
            diff_value_error.Add(new Difficulty_Value_Error { ErrorScore = easyScore - difficultyProportion.EasyCount, HardDegree = Enum_HardDegree.Easy });

            // Returns the total surplus; the signed per-band errors go out through
            // diff_value_error.
            return errorScore;
        }

        /// <summary>
        /// 根据设定的难度与试卷价值比例、调整试卷的难度与试卷价值比例
        /// </summary>
        /// <param name="paper">待分析的试卷</param>
        /// <param name="diffProportion">预期的难度配比</param>
        /// <returns>返回难度与满分的差值，0为满分</returns>
        private int AdjustDifficultyProportion(List<PaperProblem> paper, DifficultyProportion diffProportion, int ignorScore, bool priority)
        {
            List<Difficulty_Value_Error> diff_value_error;
            // Same loop as AdjustKPProportion, applied to the difficulty-band score targets from
            // Init_ScoreInDifficulty.
            int errorScore = GetDiffErrorSocre(paper, diffProportion, out diff_value_error); // 获得这个试题所有难度与预期的差值
            // Continues while the total, the largest band surplus or the largest band shortage
            // exceeds the tolerance.
            while (errorScore > ignorScore 
                || diff_value_error.Max().ErrorScore > ignorScore
                || Math.Abs(diff_value_error.Min().ErrorScore) > ignorScore)
            {
                // 如果改变失败，就直接退出循环
                if (ChangeProblemDifficulty(paper, diff_value_error, priority) == false)
                {
                    break;
                }
                int lastErrorScore = errorScore;
                // Recomputed from the paper; the loop stops unless the total strictly drops, which
                // bounds the number of rounds.
                errorScore = GetDiffErrorSocre(paper, diffProportion, out diff_value_error);
                // 如果没有改善，就退出循环
                if (errorScore >= lastErrorScore)
                {
                    break;
                }
            }
            return errorScore;
        }
        #endregion

        /// <summary>
        /// 生成试卷
        /// </summary>
        /// <param name="papersCount">要生成的问卷数量</param>
        /// <returns></returns>
        public List<PaperProblem>[] Generate(int papersCount)
        {
            // Clears leftovers on the shared filter from an earlier call on this instance.
            Init();
            List<PaperProblem>[] papers;
            // Parameter type General and Quick use direct queries; any other type goes to
            // professional mode.
            if (paperParam.ParamType == Enum_PaperParamType.General)
            {
                papers = GeneralGenerate(new PaperParam<PaperParam_Normal>(paperParam).PaperParamConfigObj, papersCount);
            }
            else if (paperParam.ParamType == Enum_PaperParamType.Quick)
            {
                papers = QuickGenerate(new PaperParam<PaperParam_Quick>(paperParam).PaperParamConfigObj, papersCount);
            }
            else
            {
                // Professional papers are generated on three threads.
                papers = ProfessionalGenerateBasedOnKnapsack(
                    new PaperParam<PaperParam_Professional>(paperParam).PaperParamConfigObj, papersCount, 3);
            }
            return papers;
        }
    }
}
