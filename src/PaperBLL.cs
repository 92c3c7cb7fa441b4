/*
 * Business logic for exam papers: paged queries, building papers by generation from a parameter
 * set, by teacher selection or from imported Word/Excel problems, editing their problems,
 * auditing, confirming or cancelling imports, and exporting to Word. It reads and writes through
 * two shared data-access objects plus several other BLL classes, and the acting user comes from
 * CurrentUserId. Operations that write several rows run inside a ReadCommitted TransactionScope so
 * the rows commit together. An import goes through ImportPaperToDB, then RetrieveImportedPapers to
 * review, then EnsureImportedPapers or CancelImportedPapers. A normal Word export runs
 * InitWordProcess, InsertTitle, InsertProblemContent and Save, and always closes the WordProcess
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Filter;
using SevenZip;
using System.Web;
using BELDARIO.Exam.Enum;
using Framework.Model;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// CurrentUserId, currentUserName, currentRealName and WriteLog are used throughout but are not
    /// declared in this class, so they come from BLL_Root.
    /// </summary>
    public class PaperBLL : BLL_Root
    {
        /// <summary>
        /// The private Retrieve maps these values to a sort column and direction: the Author values
        /// sort on "author", the Time values on "CreatedTime", and Asc or Desc sets the direction.
        /// </summary>
        public enum SortOrder { OrderByTimeAsc,OrderByTimeDesc,OrderByAuthorAsc,OrderByAuthorDesc}

        /// <summary>
        /// One swap request for changeProblem: ProblemIndex is matched against a detail row's
        /// InnerIndex within the paper, and NewProblemId is the problem that goes into that slot.
        /// </summary>
        public struct ProblemChangeContainer
        {
            public int ProblemIndex;
            public int NewProblemId;
        }

        /// <summary>
        /// One "id:score" pair parsed from the scores string in EnsureImportedPapers; Id is a
        /// problem id, and ReSortPaperProblemOrder looks the score up by that id.
        /// </summary>
        private class Id_Score
        {
            public int Id { get; set; }
            public double Socre { get; set; }
        }

        /// <summary>
        /// Each PaperBLL instance has its own generator, and only PaperRandomOrder draws from it.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Static, so every PaperBLL instance and every request shares this one data-access object
        /// and the paper-detail one below.
        /// </summary>
        static PaperDAL paperDal = new PaperDAL();
        static PaperDetailsDAL paperDetailDal = new PaperDetailsDAL();

        public PaperBLL()
        { }

        public PaperBLL(int curUserId)
            : base(curUserId)
        { }



        //得到题库中这些题目的使用过的次数+1
        private void UpdateProblemsUsedTimes(IEnumerable<int> problemIds)
        {
            // One scratch Problem is reused for every id and carries only Id and GenerateTimes
            // into SaveProperty. Each id costs one read and one write.
            Problem tempProblem = new Problem();
            Problem problem;
            ProblemDAL pDal = new ProblemDAL();
            foreach (var pid in problemIds)
            {
                problem = pDal.FindBy(pid);
                tempProblem.Id = pid;
                // A null GenerateTimes counts as 0, so null becomes 1 and 4 becomes 5.
                tempProblem.GenerateTimes = problem.GenerateTimes.GetValueOrDefault(0) + 1;
                pDal.SaveProperty(tempProblem);
            }

        }
        private bool CheckUsed(int paperId)
        {
            // A lifted comparison with a null UsedTimes is false, so a paper whose count was never
            // set is treated as unused.
            int? usedTimes = paperDal.FindBy(paperId).UsedTimes;
            if (usedTimes > 0)
                return true;
            else
                return false;
        }
        private void DeleteLogically(int paperId)
        {
            Paper paper = paperDal.FindBy(paperId);
            // The Save receives a fresh Paper that carries only the Id, the Delete state and the
            // marked name. The row is kept and only flagged, so anything that used the paper can
            // still find it.
            Paper tmpPaper=new Paper();
            tmpPaper.Id = paperId;
            tmpPaper.State = Enum_State.Delete;
            // Names shorter than 20 characters keep their full text. A 25-character name keeps its
            // first 20 characters, and the snapshot suffix is appended in both cases.
            tmpPaper.PaperName = (paper.PaperName.Length < 20 ? paper.PaperName : paper.PaperName.Substring(0, 20)) + "...(快照)";
            paperDal.Save(tmpPaper);
        }
        private Enum_Result Retrieve(Filter_Paper f_paper, int rowsPerPage, int pageNum, out DataAdapter.DataList<Paper> result,SortOrder sortOrder)
        {
            Framework.Model.Query query = new Query();
            // These starting values stay in effect only for a sortOrder outside the four enum
            // members, giving ascending order by id.
            string field = "id";
            bool asc = true;
            switch (sortOrder)
            {
                case SortOrder.OrderByAuthorAsc:
                    field = "author";
                    break;
                case SortOrder.OrderByAuthorDesc:
                    field = "author";
                    asc = false;
                    break;
                case SortOrder.OrderByTimeAsc:
                    field = "CreatedTime";
                    break;
                case SortOrder.OrderByTimeDesc:
                    field = "CreatedTime";
                    asc = false;
                    break;
            }
            query.AddOrderByClause(new OrderByClause(field, asc));
            f_paper.PaperType = Enum_UniPaperType.Fixed;
            if (f_paper == null) f_paper.State = Enum_State.Normal;
            // The filter's own criterions are ANDed into the query after the PaperType value has
            // been set on the filter, so that value is part of the criteria.
            query.AddAndCriterion((f_paper as Framework.Model.Filter).GetCriterions());
            result = new DataAdapter.DataList<Paper>();
            int count = 0;
            // The DAL takes a 1-based first row. With 20 rows per page and pageNum 3, reading
            // starts at row 41. The total number of matches comes back through count.
            result.data.rows = paperDal.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref count) as List<Paper>;
            result.count = count;
            return Enum_Result.操作成功;
        }
        private bool CheckPaperCanbeChangeProblem(Paper paper)
        {
            // Any type other than Fixed, including generated and teacher-prepared papers, counts
            // as changeable.
            if (paper.PaperType != Enum_UniPaperType.Fixed)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 检查某套卷中是否已经存在题目，存在返回false
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="problemId"></param>
        /// <returns>存在返回false</returns>
        private bool CheckProblemExist(int paperId, int problemId)
        {
            Filter_PaperDetail probeFilter = new Filter_PaperDetail();
            probeFilter.PaperID = paperId;
            probeFilter.ProblemId = problemId;
            // True means the problem is not yet in the paper. ChangeProb relies on this and throws
            // when the result is false.
            return paperDetailDal.FindBy(probeFilter.ConvertToQuery()).Count == 0;
        }
        private void changeProblem(int paperId, List<ProblemChangeContainer> problemChanges)
        {
            PaperDetails paperDetail;
            ProblemBLL problemBll = new ProblemBLL(CurrentUserId);
            Problem problem;
            Filter_PaperDetail filter_paperDetail = new Filter_PaperDetail();
            filter_paperDetail.PaperID = paperId;
            foreach (ProblemChangeContainer pc in problemChanges)
            {
                // The same filter object is reused on every pass. Only InnerIndex changes, and
                // PaperID stays fixed.
                filter_paperDetail.InnerIndex = pc.ProblemIndex;
                // If several detail rows share the index, the first one returned is the one
                // changed.
                int? paperId2 = paperDetailDal.FindBy(filter_paperDetail.ConvertToQuery())[0].Id;
                paperDetail = new PaperDetails(paperId2.Value);
                paperDetail.ProblemId = pc.NewProblemId;
                problemBll.RetrieveDetail(pc.NewProblemId, out problem);
                // The new problem's answer is copied onto the detail row, so objective grading
                // compares against the replacement's answer and not the old one.
                paperDetail.ObjectProbAnswer = problem.Answer;
                paperDetailDal.Save(paperDetail);
            }
        }
        private void CopyPaperProblemsToNonPaperProblems(int fixedPaperId)
        {
            Paper paper = paperDal.FindBy(fixedPaperId);
            if (paper == null)
                throw new ApplicationException("试题号" + fixedPaperId + "对应的试卷不存在");
            if (paper.PaperType == Enum_UniPaperType.GeneratedPaper)
                throw new ApplicationException("生成卷不允许复制试题");
            Filter_Problem paperProblemFilter = new Filter_Problem();
            paperProblemFilter.PaperID = fixedPaperId;
            ProblemDAL pdal = new ProblemDAL();
            ProblemBLL problemBll = new ProblemBLL(CurrentUserId);
            // Selects the problems whose PaperID points at this paper, then loads their full
            // details in one batch.
            List<int> paperProblemIds = pdal.FindBy(paperProblemFilter.ConvertToQuery()).ToList().ConvertAll<int>(prob => prob.Id.Value);
            DataAdapter.DataList<Problem> paperProblems;
            problemBll.RetrieveDetail(paperProblemIds.ToArray(), out paperProblems);
            paperProblems.data.rows.ForEach(delegate(Problem problem)
            {
                // Each problem is copied as a new bank problem with PaperID cleared and Normal
                // state. A DuplicateException for one problem is swallowed so the remaining
                // problems are still copied.
                try
                {
                    problem.PaperID = null;
                    problemBll.Create(problem,Enum_State.Normal);

                }
                catch (Model.DuplicateException)
                {
                }
            });
        }

        private void NewPaperInit(List<Paper> newPapers, int paperScore, string paperName, int papersCount,int paperParamSluId)
        {
            // The teacher's RealName becomes the Author of every new paper, so this lookup must
            // succeed before the loop.
            TeacherUserBLL userBll = new TeacherUserBLL();
            Model.Entity.TeacherUser teacher;
            userBll.Retrieve(CurrentUserId, out teacher);

            // Counts down, so with papersCount 3 the list holds names ending (卷3), (卷2), (卷1), and
            // newPapers[0] carries the highest number. CreatePaper pairs these by position with
            // the generated problem lists. A single paper keeps the plain name.
            for (int i = papersCount; i > 0; i--)
            {
                Paper paper = new Paper();
                paper.CreatedTime = DateTime.Now;
                paper.Author = teacher.RealName;
                if (papersCount > 1)
                    paper.PaperName = paperName + "(卷" + i.ToString() + ")";
                else
                    paper.PaperName = paperName;
                paper.UsedTimes = 0;
                paper.PaperType = Enum_UniPaperType.GeneratedPaper;
                paper.State = Enum_State.Normal;
                paper.PaperScore = paperScore;
                paper.PaperParamID = paperParamSluId;
                paper.CreaterID = CurrentUserId;
                newPapers.Add(paper);
            }
        }
        private void ReSortPaperProblemOrder(int paperId)
        {
            Filter_PaperDetail filter = new Filter_PaperDetail();
            filter.PaperID = paperId;
            // Renumbers InnerIndex 1..n with problem types in ascending ProbTypeID order. OrderBy
            // is stable, so problems of the same type keep the order the DAL returned them in.
            List<PaperDetails> paperDetails = paperDetailDal.FindBy(filter.ConvertToQuery()).ToList<PaperDetails>();
            // One scratch PaperDetails carries only Id and InnerIndex into each Save.
            PaperDetails pd = new PaperDetails();
            int i = 1;
            foreach (var item in paperDetails.OrderBy(delegate(PaperDetails item) { return item.ProbTypeID.Value; }))
            {
                pd.Id = item.Id;
                pd.InnerIndex = i++;
                paperDetailDal.Save(pd);
            }
        }

        private void ReSortPaperProblemOrder(int paperId, List<Id_Score> inndex_socres)
        {
            Filter_PaperDetail filter = new Filter_PaperDetail();
            filter.PaperID = paperId;
            // Same renumbering as the overload above, but each detail also receives the score
            // listed for its ProblemId. Every problem in the paper must appear in inndex_socres,
            // because Find returns null otherwise.
            List<PaperDetails> paperDetails = paperDetailDal.FindBy(filter.ConvertToQuery()).ToList<PaperDetails>();
            PaperDetails pd = new PaperDetails();
            int i = 1;
            foreach (var item in paperDetails.OrderBy(delegate(PaperDetails item) { return item.ProbTypeID.Value; }))
            {
                pd.Id = item.Id;
                pd.ProblemScore = inndex_socres.Find(tmp => tmp.Id == item.ProblemId.Value).Socre;
                pd.InnerIndex = i++;
                paperDetailDal.Save(pd);
            }
        }
        private IEnumerable<int> GetProblemIdsFromPaper(int paperId)
        {

            Paper paper = paperDal.FindBy(paperId);
            return GetProblemIdsFromPaper(paper);
        }

        private IEnumerable<int> GetProblemIdsFromPaper(Paper paper)
        {
            // Keeps the order of ProbsCollection, which InsertProblemContent uses as the printing
            // order.
            return paper.ProbsCollection.ConvertAll<int>(item => item.ProblemId.Value);
        }
        private WordProcess InitWordProcess(string headerText, WordProcess.WordFormat wordFormat, WordProcess.PrintStyle printStyle)
        {

            try
            {
                // Creating a WordProcess starts Word through COM. Failures that indicate Word is
                // unavailable become NotFoundOfficeException, and every other failure is rethrown
                // unchanged.
                return new WordProcess(headerText, wordFormat, printStyle);
            }
            catch (System.Runtime.InteropServices.COMException ex)//office未安装
            {
                // Only a COMException with exactly this ErrorCode is mapped. Other COM errors
                // propagate as they are.
                if (ex.ErrorCode == -2147221164)
                {
                    throw new Model.NotFoundOfficeException();
                }
                else
                    throw;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("12.0.0.0") && ex.Message.ToLower().Contains("office"))
                {
                    throw new Model.NotFoundOfficeException();
                }
                throw;
            }

        }
        private void InsertTitle(Paper paper, WordProcess wordProcess)
        {
            // The paper name is centred as the heading, followed by a centred line with a blank
            // exam time and the author. The two trailing newlines separate this header from the
            // first section.
            wordProcess.AddContent(paper.PaperName,"黑体", 18, Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter);
            wordProcess.AddContent("考试时间:  分钟; 命题人: " + paper.Author + "\n\n", "黑体", 11.5f, Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter);
        }
        private void InsertProblemContent(Paper paper, WordProcess wordProcess, string tempPath)
        {
            List<int> problemIds = GetProblemIdsFromPaper(paper).ToList();
            ProblemBLL problemBll = new ProblemBLL(CurrentUserId);
            // All problems are fetched in one call. Each is then found by id so the output follows
            // ProbsCollection order, not the order the lookup returned.
            List<Problem> problems = problemBll.RetrieveDetail(problemIds).ToList().ToList();
            // contextNumber numbers problems across the whole paper. contentMaxSymbol numbers the
            // type sections and starts at 1, so the first section heading gets the first numeral.
            int contextNumber = 1;
            int contentMaxSymbol = 1;
            int preProblemType = -1;
            Problem problem;
            foreach (var problemId in problemIds)
            {
                problem = problems.Find(delegate(Problem item) { return item.Id.Value == problemId; });
                // A section heading is written whenever the type differs from the previous
                // problem's. Types therefore need to be grouped in the paper, or the same type
                // gets a second heading.
                if (problem.ProbTypeID.Value != preProblemType)
                {
                    preProblemType = InsertProblemTypeInfo(paper, problem, wordProcess, contentMaxSymbol++);
                }
                // Each character with code 31 in the answer is printed as two spaces. An empty or
                // null answer prints a placeholder.
                string answerString = "【参考答案】：" + (string.IsNullOrEmpty(problem.Answer) ? "无" : problem.Answer.Replace(((char)31).ToString(), "  "));
                // ProContent is stored as bytes. It is decoded with the platform default encoding
                // and then HTML-decoded before being handed to Word together with the image temp
                // path, the running number and the answer line.
                wordProcess.AddContent(HttpUtility.HtmlDecode(Encoding.Default.GetString(problem.ProContent)), tempPath, contextNumber++ + "、", answerString, "宋体", 12, Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphLeft);
            }
        }
        /// <summary>
        /// 返回该试题的类型编号
        /// </summary>
        private int InsertProblemTypeInfo(Paper paper, Problem problem, WordProcess wordProcess, int inidex)
        {
            // A section heading is built from the numeral at position inidex-1, so the array
            // limits a paper to 18 sections. For example, the third section gets the third
            // numeral.
            string[] arry = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八" };
            // The per-question score shown is taken from the first detail row of this type. The
            // count covers every row of this type, e.g. 5 rows gives "共5题".
            double probleScore = paper.ProbsCollection.Find(tmp => tmp.ProbTypeID.Value == problem.ProbTypeID.Value).ProblemScore.Value;
            int count = paper.ProbsCollection.FindAll(temp => temp.ProbTypeID.Value == problem.ProbTypeID.Value).Count;
            wordProcess.AddContent(arry[inidex - 1] + "、" + problem.ProbTypeName + " (每题" + probleScore + "分，共" + count + "题)\n", "黑体", 12, Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphLeft);
            // The returned type id becomes preProblemType in the caller, so the next heading
            // appears only when the type changes.
            return problem.ProbTypeID.Value;
        }
        /// <summary>
        /// filePath刚开始该路径只是文件的所在的目录，xxxx.zip之前的，排除根目录．fix之后变为包括该文件的全路径地址
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="filePath">fix之后变为包括该文件的全路径地址,并保证该文件压缩文件</param>
        /// <param name="tempPath"></param>
        private void ExportEditableWord(int paperId, ref string filePath, string tempPath)
        {
            IEnumerable<int> problemIds = GetProblemIdsFromPaper(paperId) as IEnumerable<int>;

            // ProblemImportTool writes the editable document to filePath itself. This method only
            // decides whether to bundle it.
            ProblemImportTool fileTool = new ProblemImportTool(tempPath, ConnectionClass.ConnectionString,currentUserName);
            fileTool.ExportProblemsToWord(problemIds, filePath);
            string path = filePath;
            //排除掉扩展名
            string directoryPath = path.Remove(path.LastIndexOf('.'));
            // Only when a directory named like the file exists are the file and that directory
            // compressed together, and filePath then points at the archive, e.g. "out/p1.zip".
            // Otherwise the caller gets the document path unchanged.
            if (System.IO.Directory.Exists(directoryPath))
            {
                string tempFile = directoryPath + ".zip";
                Compressor.CompressFiles(tempFile, new string[] { filePath }, new string[] { directoryPath }, OutArchiveFormat.SevenZip);
                filePath = tempFile;
            }
        }

        private bool CheckPaperNameExist(string paperName)
        {
            Filter_Paper filter = new Filter_Paper
            {
                PaperName = paperName,
                State = Enum_State.Normal
            };
            // Only papers in Normal state count, so a deleted or unaudited paper with the same
            // name does not block a new one.
            return paperDal.Count(filter.ConvertToQuery()) > 0;
        }
        #region////////////////公共函数
        /// <summary>
        ///获取所有的套卷．Retriev()的简单包装
        /// </summary>
        /// <returns>Paper的State为Normal,PaperType为Fixed</returns>
        public Enum_Result RetrieveFixedPaper(Filter_Paper f_paper, int rowsPerPage, int pageNum, out DataAdapter.DataList<Paper> result,SortOrder sortOrder=SortOrder.OrderByTimeDesc)
        {
            // Overrides any PaperType or State the caller put on the filter, so this always lists
            // audited fixed papers.
            f_paper.PaperType = Enum_UniPaperType.Fixed;
            f_paper.State = Enum_State.Normal;
            return Retrieve(f_paper, rowsPerPage, pageNum, out result,sortOrder);
        }
        /// <summary>
        ///获取所有的未审核的套卷．Retriev()的简单包装
        /// </summary>
        /// <returns>Paper的State为UnExamined,PaperType为Fixed</returns>
        public Enum_Result RetrieveUnAuditFixedPaper(Filter_Paper f_paper, int rowsPerPage, int pageNum, out DataAdapter.DataList<Paper> result,SortOrder sortOrder=SortOrder.OrderByTimeDesc)
        {
            // Same as RetrieveFixedPaper except that the State forced onto the filter is
            // UnExamined.
            f_paper.PaperType = Enum_UniPaperType.Fixed;
            f_paper.State = Enum_State.UnExamined;
            return Retrieve(f_paper, rowsPerPage, pageNum, out result,sortOrder);
        }
        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <returns></returns>
        public Enum_Result RetrieveDetails(int paperId, out Paper result)
        {
            // The status is always success. A missing paper shows up only as whatever FindBy
            // returns.
            result = paperDal.FindBy(paperId);
            return Enum_Result.操作成功;
        }

        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <returns></returns>
        public Paper RetrieveDetails(int paperId)
        {
            return paperDal.FindBy(paperId);
        }
      
        public Enum_Result UpdateProperty(Paper paper)
        {
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            // The paper save and the optional standard-property save commit together or not at
            // all.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                paperDal.Save(paper);

                //适应旧数据：对于旧数据的Author属性的改变，检查StandardProperty中MetaID是否为空
                if (paper.MetaID == null)
                {
                    // For a paper without MetaID, the first standard-property row found for it
                    // supplies the MetaID, and that row is rewritten from the paper so the two
                    // stay in step. Papers with no such row are left as they are.
                    PaperStandardPropertyDAL psDal = new PaperStandardPropertyDAL();
                    Filter_PaperStandardProperty filter = new Filter_PaperStandardProperty();
                    filter.PaperID = paper.Id;
                    IList<PaperStandardProperty> psps = psDal.FindBy(filter.ConvertToQuery());
                    if (psps.Count > 0)
                    {
                        paper.MetaID = psps[0].Id;
                        PaperStandardProperty ps = new PaperStandardProperty(paper);
                        psDal.Save(ps);
                    }
                }
                scope.Complete();
            }
            return Enum_Result.操作成功;
        }

        /// <summary>
        /// 删除，若只影子删除，操作成功,检查是否被使用过，如果被使用过使用影子删除否则直接删除
        /// </summary>
        /// <param name="paperId"></param>
        /// <returns></returns>
        public Enum_Result Delete(int paperId)
        {
            // A used paper is only flagged and renamed, so records that point at it survive. An
            // unused one is removed outright.
            if (CheckUsed(paperId))
            {
                DeleteLogically(paperId);
            }
            else
            {
                paperDal.Remove(paperId);
            }
            return Enum_Result.操作成功;
        }
        /// <summary>
        /// 从试卷中删除一道试题，并且只删除此题本身（见数据库设计 p_index表的ProbId字段的定义）
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="problemId"></param>
        public void DeletePaperProblem(int paperId, int problemId)
        {
            Filter_PaperDetail probFilter = new Filter_PaperDetail();
            probFilter.PaperID = paperId;
            probFilter.ProblemId = problemId;
            ProblemBLL bll = new ProblemBLL();
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                // The problem itself is deleted along with the paper-detail row that links it. The
                // transaction keeps the two from being separated.
                bll.Delete(new int[] { problemId });
                paperDetailDal.Remove(probFilter.ConvertToQuery());
                scope.Complete();
            }
        }
        /// <summary>
        /// 对套卷进行换题，
        /// </summary>
        /// <param name="problemChange">需要换的考试项目.内部检查如果套卷被试用过(仅paper状态)便先创建副本，见esse系统设计文档</param>
        /// <param name="paperId">套卷号．传出值。如果需要对套卷copy，paperId为被copy的套卷号．该函数结束后，把ref的paperId改为新创建的副本的Id值</param>
        public Enum_Result ChangeProb(ref int paperId, ProblemChangeContainer problemChange)
        {
            // The changeability and duplicate checks run before any transaction opens, against the
            // original paper id.
            Paper paper = paperDal.FindBy(paperId);
            if (!CheckPaperCanbeChangeProblem(paper))
                throw new ApplicationException("套卷不能换题");
            if (!CheckProblemExist(paperId, problemChange.NewProblemId))
                throw new ApplicationException("该题在本套试卷中已经存在");
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                //处理试卷被使用过的情况
                if (paper.UsedTimes > 0)
                {
                    // Before the used paper is flagged deleted, its detail rows are loaded into
                    // ProbsCollection so the copy added below carries the same problems.
                    Filter_PaperDetail probeFilter = new Filter_PaperDetail();
                    probeFilter.PaperID = paperId;
                    paper.ProbsCollection = paperDetailDal.FindBy(probeFilter.ConvertToQuery()).ToList();
                    DeleteLogically(paperId);
                    paper.LastEditorID = CurrentUserId;
                    paper.LastEditTime = DateTime.Now;
                    paper.LastEditorName = null;
                    // The copy starts as unused, with the current user as last editor. Add is
                    // called with true and returns the new id.
                    paper.UsedTimes = 0;
                    paper.Id = paperDal.Add(paper, true);
                    // The caller's paperId now names the copy, and the swap below is applied to
                    // the copy instead of the used original.
                    paperId = paper.Id.Value;
                }
                List<ProblemChangeContainer> problemChanges = new List<ProblemChangeContainer>();
                problemChanges.Add(problemChange);
                // changeProblem takes a list, so the single request is wrapped in a one-element
                // list.
                changeProblem(paperId, problemChanges);
                scope.Complete();
            }
            return Enum_Result.操作成功;
        }
        public void SwitchProblemPosition(int paperId, int problemA_Id, int problemB_Id)
        {
            IList<PaperDetails> probeDetails;

            Filter_PaperDetail probFilter = new Filter_PaperDetail();
            probFilter.PaperID = paperId;
            // Both ids are fetched in one query. Passing the same id twice yields one row, which
            // fails the count check.
            probFilter.ProblemIds = new int[] { problemA_Id, problemB_Id };
            probeDetails = paperDetailDal.FindBy(probFilter.ConvertToQuery());
            if (probeDetails.Count != 2)
                throw new ApplicationException("在该卷中未找到其中的一个或两个试题");
            // Swapping only within one type keeps each type's block contiguous, which section
            // headings and random ordering depend on.
            if (probeDetails[0].ProbTypeID != probeDetails[1].ProbTypeID)
                throw new ApplicationException("只能交换同一类型试题的顺序");
            int tmpInnerIndex;
            // Only the two InnerIndex values are exchanged. For example, rows at 3 and 5 end at 5
            // and 3, and both are saved in one call.
            tmpInnerIndex = probeDetails[0].InnerIndex.Value;
            probeDetails[0].InnerIndex = probeDetails[1].InnerIndex;
            probeDetails[1].InnerIndex = tmpInnerIndex;
            paperDetailDal.Save(probeDetails);
        }
        public Enum_Result AuditFixedPaper(int[] fixedPaperIds, bool pass)
        {
            UserInfo userInfo;
            new TeacherUserBLL().Retrieve(CurrentUserId, out userInfo);
             // A failed audit sets NotPassed. Every paper gets the same state, audit time and
             // auditor name.
             Enum_State state = pass ? Enum_State.Normal : Enum_State.NotPassed;
            Paper[] papers = new Paper[fixedPaperIds.Length];
            for (int i = 0; i < papers.Length; i++)
            {
                papers[i] = new Paper();
                papers[i].Id = fixedPaperIds[i];
                papers[i].State = state;
                papers[i].AuditTime = DateTime.Now;
                papers[i].AuditorName = userInfo.RealName;
                // Each partial Paper carries only the audit fields and is saved one at a time.
                paperDal.Save(papers[i]);
            }
            if (pass)
            {
                // Every audited paper has its questions copied into the general question bank.
                foreach (Paper paper in papers)
                    CopyPaperProblemsToNonPaperProblems(paper.Id.Value);
            }
            return Enum_Result.操作成功;
        }
        /// <summary>
        /// 得到套卷，如果不够则循环利用原有的卷．
        /// </summary>
        /// <param name="paperIds"></param>
        /// <param name="isRandomOrder"></param>
        /// <param name="papersCount"></param>
        /// <returns></returns>
        public List<PaperProblem>[] GetPapers(IList<int> paperIds, bool isRandomOrder, int? papersCount = null)
        {
            // By default one problem list is built per paper id. A larger papersCount reuses the
            // ids cyclically.
            if (papersCount == null)
                papersCount = paperIds.Count;
            List<PaperDetails> paperDetails;
            List<PaperProblem>[] papers = new List<PaperProblem>[papersCount.Value];
            Filter_PaperDetail probFilter = new Filter_PaperDetail();
            Prob_KPBLL prob_kpBll = new Prob_KPBLL();
            // Keyed by paper id, so a paper reused cyclically is read from the database only once.
            Hashtable paperCache = new Hashtable();
            int paperId;
            for (int i = 0; i < papersCount; i++)
            {
                papers[i] = new List<PaperProblem>();
                List<ProblemTypeCount> probTypeCount = new List<ProblemTypeCount>();
                // With three ids and papersCount 5, the papers used are ids[0], ids[1], ids[2],
                // ids[0], ids[1].
                paperId = paperIds[i % (paperIds.Count)];
                if (paperCache.Contains(paperId))
                {
                    // The cache holds an array, so each use gets a fresh list. The PaperDetails
                    // objects inside it are shared between uses.
                    paperDetails = (paperCache[paperId] as PaperDetails[]).ToList();
                }
                else
                {
                    probFilter.PaperID = paperId;
                    Query query = probFilter.ConvertToQuery();
                    // The query sorts by InnerIndex, so problems within a type keep their printed
                    // order after the stable sort by type below.
                    query.AddOrderByClause(new OrderByClause("InnerIndex", true));//默认按照问题顺序排序．注意该字段和ProblemTypeId以及ProblemID个顺序可以不一致
                    paperDetails = paperDetailDal.FindBy(query) as List<PaperDetails>;
                    paperCache[paperId] = paperDetails.ToArray();
                }
                // Sorting by type makes every type one contiguous block, and probTypeCount is
                // built in the same block order, which PaperRandomOrder relies on.
                paperDetails = paperDetails.OrderBy(delegate(PaperDetails item) { return item.ProbTypeID.Value; }).ToList();
                paperDetails.ForEach(delegate(PaperDetails item)
                {
                    //统计试题类别
                    if (probTypeCount.Exists(prob => prob.ProblemTypeID == item.ProbTypeID))
                    {
                        // Counts problems per type in order of first appearance. A paper with
                        // types 1,1,2 gives [(1,2),(2,1)].
                        probTypeCount.First(prob => prob.ProblemTypeID == item.ProbTypeID).ProblemsCount++;
                    }
                    else
                    {
                        probTypeCount.Add(new ProblemTypeCount
                        {
                            ProblemTypeID = item.ProbTypeID.Value,
                            ProblemsCount = 1
                        });
                    }
                    //添加问题
                    papers[i].Add(new PaperProblem
                    {
                        ProblemID = item.ProblemId,
                        ProblemTypeId = item.ProbTypeID,
                        DefaultJudgeType = item.IsObject.Value ? Enum_JudgeType.Objective : Enum_JudgeType.Subjective,
                        Score = item.ProblemScore,
                        ObjectAnswer = item.ObjectProbAnswer,
                        Difficulty = item.Difficulty,
                        KPId = prob_kpBll.RetrieveByProblemId(item.ProblemId.Value).ToList()[0].KPId
                    });
                });
                // Shuffling happens only inside each type block, so sections stay in type order.
                if (isRandomOrder)
                    PaperRandomOrder(papers[i], probTypeCount);
            }
            return papers;
        }

        private void PaperRandomOrder(List<PaperProblem> paper, List<ProblemTypeCount> probTypeCount)
        {
            int newIndex;
            PaperProblem tmp;
            // index walks the whole list, while startIndex and endIndex bound the current type's
            // block, with endIndex exclusive.
            int j = 0;
            int index = 0;
            int startIndex = 0;
            int endIndex = 0;
            //打乱试题
            probTypeCount.ForEach(delegate(ProblemTypeCount ptc)
            {
                // With counts [3,2], the first block covers positions 0 to 2 (end 3) and the
                // second covers 3 to 4 (end 5).
                endIndex += ptc.ProblemsCount;//加上本试题类别的试题数目（即本试题类别的结束试题编号）
                //打乱顺序
                for (j = ptc.ProblemsCount; j > 0; j--)
                {
                    // Next's upper bound is exclusive, so the chosen position always stays inside
                    // the current block.
                    newIndex = rand.Next(startIndex, endIndex);//本试题类别的开始到结束试题编号中随机选择一个
                    tmp = paper[index];
                    // Every position in the block is swapped with a random position from the same
                    // block, so no problem moves into another type's section.
                    paper[index++] = paper[newIndex];
                    paper[newIndex] = tmp;
                }
                // Moves the block start up to where this type ends, ready for the next type.
                startIndex += ptc.ProblemsCount;
            });
        }
        public Enum_Result Retrieve(Filter_Paper filter_Paper, int rowsPerPage, int pageNum, out DataAdapter.DataList<Paper> result, bool onlyCreaterOwnPapers = false)
        {
            result = new DataAdapter.DataList<Paper>();
            int count = 0;
            if (onlyCreaterOwnPapers)
            {
                // Restricting to the creator overwrites any CreaterID the caller put on the
                // filter.
                filter_Paper.CreaterID = CurrentUserId;
            }
            Query query = filter_Paper.ConvertToQuery();
            // Newest first by id. Paging follows the same 1-based start-row formula as the private
            // Retrieve.
            query.AddOrderByClause(new OrderByClause("id", false));
            result.data.rows = paperDal.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref count) as List<Paper>;
            result.count = count;
            return Enum_Result.操作成功;
        }
        /// <summary>
        /// 根据参数智能生成试卷
        /// </summary>
        public void CreatePaper(int paperParamSluId, string paperName, int papersCount, out List<int> papersId)
        {
            // The name check counts only Normal papers, and a clash raises DuplicateException
            // before anything is generated or recorded.
            if (!CheckPaperNameExist(paperName))
            {
                PaperParamBLL paramBLL = new PaperParamBLL(CurrentUserId);
                BELDARIO.Exam.Model.Entity.PaperParamBasic paperParam;
                paramBLL.RetrieveBrief(paperParamSluId, out paperParam);

                // The parameter set is marked as used before generation and outside the
                // transaction below.
                paramBLL.AddUsed(paperParamSluId);

                papersId = new List<int>();
                PaperGenerating pGenerating = new PaperGenerating(paperParam);
                List<PaperProblem>[] papers;
                List<Paper> newPapers = new List<Paper>();
                // Generate must return papersCount lists, because they are paired by position with
                // the Paper objects NewPaperInit creates.
                papers = pGenerating.Generate(papersCount);
                int i = 0;
                NewPaperInit(newPapers, paperParam.PaperScore.Value, paperName, papersCount, paperParamSluId);
                TransactionOptions option;
                option = new TransactionOptions();
                option.IsolationLevel = IsolationLevel.ReadCommitted;
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
                {
                    foreach (List<PaperProblem> paperProblems in papers)
                    {
                        // A 0 is added as a placeholder and replaced by the new id, so papersId[i]
                        // always matches newPapers[i].
                        papersId.Add(0);
                        newPapers[i].ConvertToProbsCollectionFromPaperProblems(paperProblems);
                        papersId[i] = paperDal.Add(newPapers[i], true);
                        // Usage counts for the chosen problems are raised within the same
                        // transaction as the paper inserts.
                        UpdateProblemsUsedTimes(newPapers[i].ProbsCollection.ConvertAll<int>(item => item.ProblemId.Value));
                        i++;
                    }
                    scope.Complete();
                }
            }
            else
            {
                throw new Model.DuplicateException("已存在名为" + paperName + "的试卷");
            }
        }
        /// <summary>
        /// 根据选择的试题创建试卷
        /// </summary>
        /// <param name="paperName">试卷名称</param>
        /// <param name="problemId_Score">试题ID及每道题对应的分值</param>
        /// <param name="difficulty">试卷难度值</param>
        /// <param name="discrimination">试卷区分度值</param>
        public void CreatePaper(string paperName, Dictionary<int, double> problemId_Score, double difficulty, double discrimination)
        {
            Paper paper = new Paper()
            {
                State = Enum_State.Normal,
                Author = currentRealName,
                Difficulty = difficulty,
                Discrimination = discrimination,
                CreatedTime = DateTime.Now,
                PaperName = paperName,
                PaperType = Enum_UniPaperType.PreparedByTeacher,
                UsedTimes = 0
            };
            // InnerIndex follows the dictionary's key enumeration order. With {12:5, 30:10},
            // problem 12 gets index 1, problem 30 index 2, and PaperScore is 15.
            paper.ProbsCollection = new List<PaperDetails>();
            int InnerIndex = 1;
            double paperScore = 0;
            ProblemBLL probelemBll = new ProblemBLL(CurrentUserId);
            ProblemTypeBLL problemTypeBll = new ProblemTypeBLL();
            ProblemType type;
            foreach (var item in problemId_Score.Keys)
            {
                Problem problem;
                probelemBll.RetrieveDetail(item, out problem);
                // The type's default judge type decides IsObject, and the problem's answer is
                // stored on the detail row for objective grading.
                type = problemTypeBll.RetrieveById(problem.ProbTypeID.Value);
                paper.ProbsCollection.Add(new PaperDetails
                {
                    InnerIndex = InnerIndex++,
                    ProblemId = item,
                    ProblemScore = problemId_Score[item],
                    ProbTypeID = problem.ProbTypeID,
                    IsObject = type.DefaultJudgeType == Enum_JudgeType.Objective,
                    ObjectProbAnswer = problem.Answer
                });
                paperScore += problemId_Score[item];
            }
            paper.PaperScore = paperScore;
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                // Adding the paper and raising the problems' usage counts commit together.
                paperDal.Add(paper, true);
                UpdateProblemsUsedTimes(paper.ProbsCollection.ConvertAll<int>(item => item.ProblemId.Value));
                scope.Complete();
            }
        }
        /// <summary>
        /// 根据wordProblems创建套卷．ProblemIds的长度和score的Key数目可以不相同，call by ExcelProblemImportConnector，effective too WordPlusExcelProblemImportConnector
        /// </summary>
        /// <param name="wordProblems"></param>
        /// <param name="problemId_Score">Excel中的条目的顺序对应到sql默认的顺序，所有问题都用这个顺序插入</param>
        /// <returns></returns>
        public int CreatePaper(IList<WordProblem> wordProblems, List<KeyValuePair<int, double>> problemId_Score)
        {
            // Paper-level metadata is taken only from the first word problem, and a blank name
            // becomes "未命名" plus a timestamp.
            Paper paper = new Paper()
            {
                State = Enum_State.PreExaminded,
                Author = wordProblems[0].Author,
                AuditorName = wordProblems[0].Auditor,
                Discrimination = 0,
                CreatedTime = DateTime.Now,
                PaperName = wordProblems[0].PaperName.IsNullOrEmpty() ? ("未命名" + DateTime.Now.ToString("yyyyMMddHHmmss")) : wordProblems[0].PaperName.Trim(),
                PaperType = Enum_UniPaperType.Fixed,
                UsedTimes = 0,
                PaperScore=wordProblems[0].PaperScore
            };
            paper.ProbsCollection = new List<PaperDetails>();
            // An auditor name from the import marks the paper as already audited, so the audit
            // time is set.
            if (!string.IsNullOrEmpty(paper.AuditorName))
            {
                paper.AuditTime = DateTime.Now;
            }
            int InnerIndex = 1;
            double paperScore = 0;
            ProblemBLL probelemBll = new ProblemBLL(CurrentUserId);
            ProblemTypeBLL problemTypeBll = new ProblemTypeBLL();
            ProblemType type;
            int problemId;
            double diffcultrySum = 0;
            // Loops over wordProblems.Count and reads problemId_Score by the same position, so the
            // list needs at least that many entries, aligned with the word problems.
            for (int i = 0; i < wordProblems.Count; i++)
            {
                problemId = problemId_Score[i].Key;
                Problem problem;
                probelemBll.RetrieveDetail(problemId, out problem);
                type = problemTypeBll.RetrieveById(problem.ProbTypeID.Value);
                paper.ProbsCollection.Add(new PaperDetails
                {
                    InnerIndex = InnerIndex++,
                    ProblemId = problemId,
                    ProblemScore = problemId_Score[i].Value,
                    ProbTypeID = problem.ProbTypeID,
                    IsObject = type.DefaultJudgeType == Enum_JudgeType.Objective,
                    ObjectProbAnswer = problem.Answer
                });
                // Difficulty is score-weighted and a missing difficulty counts as 1. Scores 5 and
                // 10 with difficulties 0.4 and missing give (2+10)/15 = 0.8.
                diffcultrySum += problemId_Score[i].Value * (wordProblems[i].Difficulty.GetValueOrDefault(1d));
                paperScore += problemId_Score[i].Value;
            }
            paper.PaperScore = paperScore;
            // If every score is 0, this double division yields NaN.
            paper.Difficulty = diffcultrySum / (paperScore);

            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            int PaperId;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                // Add with true returns the new paper's id, which the import flow then links the
                // problems to.
                PaperId = paperDal.Add(paper, true);
                scope.Complete();
            }
            return PaperId;
        }

        public Enum_Result RetrieveProblemsInPaper(int paperId, out DataAdapter.DataList<PaperDetails> result)
        {
            // Covers every row: starting index 1 with int.MaxValue as the end gives a page size of
            // int.MaxValue.
            return RetrieveProblemsInPaper(paperId, 1, int.MaxValue, out result);
        }

        public Enum_Result RetrieveProblemsInPaper(int paperId, int innerIndex, out PaperDetails paperDetail)
        {
            DataAdapter.DataList<PaperDetails> result;
            // With start equal to end the page size is 1, so this returns the first row at or
            // after innerIndex. If that index is missing, the next one is returned, and null only
            // when none follow.
            Enum_Result resultEnum = RetrieveProblemsInPaper(paperId, innerIndex, innerIndex, out result);
            paperDetail = result.data.rows.Count == 0 ? null : result.data.rows[0];
            return resultEnum;
        }
        /// <summary>
        /// 只能用来检索问题类型为Fixed的卷
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="startInnerIndex"></param>
        /// <param name="endInnerIndex"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result RetrieveProblemsInPaper(int paperId, int startInnerIndex, int endInnerIndex, out DataAdapter.DataList<PaperDetails> result)
        {
            int count = 0;
            result = new DataAdapter.DataList<PaperDetails>();
            Filter_PaperDetail problemFilter = new Filter_PaperDetail();
            problemFilter.PaperID = paperId;
            // Only a lower bound is filtered. The end index limits the count through the page
            // size, so gaps in InnerIndex shift which rows are returned.
            problemFilter.GreaterOrEqualThanInnerIndex = startInnerIndex;
            Framework.Model.Query query = problemFilter.ConvertToQuery();
            query.AddOrderByClause(new OrderByClause("InnerIndex", true));
            result.data.rows = paperDetailDal.FindBy(query, 1, endInnerIndex - startInnerIndex + 1, ref count) as List<PaperDetails>;
            result.count = count;
            return Enum_Result.操作成功;
        }

        /// <summary>
        /// 充当UsedTimes属性中不允许出现另外调用Paper.Save()方法的需求．防止一个卷从套卷变为生成卷．另外写一个函数来做就行．通知套卷被创建
        /// </summary>
        /// <param name="paperId"></param>
        internal void AddUsedCount(int paperId)
        {
            Paper paper = paperDal.FindBy(paperId);
            Paper tmpPaper = new Paper(paperId);
            // A null count becomes 1, otherwise it goes up by one. Only Id and UsedTimes are set
            // on the Paper passed to Save.
            tmpPaper.UsedTimes = paper.UsedTimes == null ? 1 : paper.UsedTimes + 1;
            paperDal.Save(tmpPaper);
        }

        /// <summary>
        /// 根据ExcelProblemImport导入的试题创建套卷并插入数据库．
        /// </summary>
        public void ImportPaperToDB(int importInfoId, IEnumerable<WordProblem> wordProblems)
        {
            ProblemBLL problemBll = new ProblemBLL();
            List<Problem> problems = new List<Problem>();
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                // The conversion, the problem insert, the paper creation, the problem linking and
                // the import status update all share one transaction.
                List<Problem> insertProblems = new List<Problem>(problemBll.ConvertToProblem(importInfoId, wordProblems, false));
                // The returned ids are assumed to line up by position with insertProblems. A
                // missing score counts as 0.
                List<int> problemIds = new List<int>(problemBll.Import_Add_Update(importInfoId, insertProblems, true, true));
                List<KeyValuePair<int, double>> id_Scores = new List<KeyValuePair<int, double>>();
                for (int i = 0; i < insertProblems.Count; i++)
                {
                    id_Scores.Add(new KeyValuePair<int, double>(problemIds[i], insertProblems[i].Score.GetValueOrDefault(0)));
                }
                // The paper is created from the same word problems, so its metadata comes from the
                // first one.
                int paperId = CreatePaper(new List<WordProblem>(wordProblems), id_Scores);
                foreach (var probelmId in problemIds)
                {
                    problems.Add(new Problem
                    {
                        Id = probelmId,
                        PaperID = paperId
                    });
                }
                // Each new problem gets a PaperID pointing back at the paper.
                // CopyPaperProblemsToNonPaperProblems later selects by this link.
                problemBll.UpdateProperty(problems);
                ImportPaperBLL.Create(new ImportPaper()
                {
                    ImportInfoId = importInfoId,
                    PaperId = paperId
                });
                // The import moves to the submitted-for-review state, which RetrieveImportPaper
                // requires before it returns the paper.
                BELDARIO.Exam.BLL.ImportInfoBLL.Update(importInfoId, Enum_ImportResult.预审_已提交教师卷, "", false);
                scope.Complete();
            }
        }
        /// <summary>
        /// 检索导入的试卷．得到试卷的信息和所包含的试题简要信息
        /// </summary>
        public void RetrieveImportedPapers(out Paper paperInfo, out DataAdapter.DataList<Problem> problems, out ImportInfo importInfo)
        {
            paperInfo = RetrieveImportPaper(out importInfo);
            // Details are loaded only for an import in the submitted state. Otherwise problems is
            // an empty list and paperInfo is whatever was found.
            if (paperInfo != null && importInfo.Result == Enum_ImportResult.预审_已提交教师卷)
            {
                UserInfo user;
                new UserBLL(CurrentUserId).Retrieve(CurrentUserId, out user);
                // The displayed author is replaced by the current user's real name, or the user
                // name when that is empty. The stored paper is not changed here.
                string author = user.RealName.IsNullOrEmpty() ? currentUserName : user.RealName;
                paperInfo.Author = author;
                Filter_PaperDetail filter = new Filter_PaperDetail();
                filter.PaperID = paperInfo.Id.Value;
                int count = 0;
                paperInfo.ProbsCollection = paperDetailDal.FindBy(filter.ConvertToQuery(), 1, int.MaxValue, ref count) as List<PaperDetails>;
                List<int> problemIds = paperInfo.ProbsCollection.ConvertAll<int>(paperDetail => paperDetail.ProblemId.Value);
                ProblemBLL bll = new ProblemBLL();
                bll.RetrieveDetail(problemIds.ToArray(), out problems);
                problems.data.rows.ForEach(delegate(Problem prob)
                {
                    // Each problem's numeric difficulty is turned into a descriptive level through
                    // the system settings.
                    prob.DifficultyText = SystemSettingsBLL.GetDegreeEnum(prob.Difficulty.Value).ToDescription();
                });
            }
            else
            {
                // The empty list means callers never get a null problems value.
                problems = new DataAdapter.DataList<Problem>();
            }
        }
        /// <summary>
        /// 得到正在导入的试卷．注意是返回需要确认的试卷
        /// </summary>
        /// <param name="importInfo"></param>
        /// <param name="importInfoId"></param>
        /// <returns></returns>
        Paper RetrieveImportPaper(out ImportInfo importInfo, int? importInfoId = null)
        {
            importInfo = null;
            Paper paperInfo = null;

            // With an id, that exact import is loaded. Without one, the first of the current
            // user's paper imports is used.
            if (importInfoId != null)
            {
                importInfo = ImportInfoBLL.RetrieveImportInfo(importInfoId.Value);
            }
            else
            {
                IList<ImportInfo> importInfos = ImportInfoBLL.RetrieveImportInfo(CurrentUserId, Enum_ImportType.Paper, null, false);
                if (importInfos.Count > 0)
                {
                    importInfo = importInfos[0];
                }
            }
            // A paper is returned only for an import in the submitted state, so imports in any
            // other state give null.
            if (importInfo != null && importInfo.Result == Enum_ImportResult.预审_已提交教师卷)
            {
                ImportPaper ip = ImportPaperBLL.RetrieveByImportInfoId(importInfo.Id.Value);
                paperInfo = paperDal.FindBy(ip.PaperId.Value);
            }
            return paperInfo;
        }
        /// <summary>
        /// 确认将导入的卷加入正式试卷
        /// </summary>
        public void EnsureImportedPapers(string paperName, double discrimination, double difficulty, string author, string scores)
        {
            ImportInfo importInfo;
            Paper paperInfo = RetrieveImportPaper(out importInfo);
            if (paperInfo != null)
            {
                // A blank author falls back to the current user name.
                if (author.Trim().IsNullOrEmpty())
                {
                    author = currentUserName;
                }
                // scores has the form "id:score,id:score". "12:5,30:10" yields two entries and a
                // total of 15. Malformed parts make the Convert calls throw.
                string[] scoreArray = scores.Split(',');
                List<Id_Score> socres = new List<Id_Score>();
                foreach (var score in scoreArray)
                {
                    string[] idANdscore = score.Split(':');
                    socres.Add(new Id_Score { Id = Convert.ToInt32(idANdscore[0]), Socre = Convert.ToDouble(idANdscore[1]) });
                }
                double totalScore = socres.Sum(item => item.Socre);
                TransactionOptions option;
                option = new TransactionOptions();
                option.IsolationLevel = IsolationLevel.ReadCommitted;
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
                {
                    Paper paper = new Paper(paperInfo.Id.Value)
                    {
                        Author = author,
                        PaperName = paperName,
                        Difficulty = difficulty,
                        Discrimination = discrimination,
                        PaperScore = totalScore,
                        State = Enum_State.UnExamined
                    };
                    // A paper imported with an auditor name skips review and becomes Normal.
                    // Others wait in UnExamined.
                    if (!string.IsNullOrEmpty(paperInfo.AuditorName))
                    {
                        paper.State = Enum_State.Normal;
                    }
                    // UpdateProperty opens its own Required scope, which joins this one, so its
                    // writes commit or roll back with the rest.
                    UpdateProperty(paper);
                    // Renumbers the problems by type and applies the confirmed scores, so every
                    // problem id in the paper must appear in scores.
                    ReSortPaperProblemOrder(paperInfo.Id.Value, socres);
                    WriteLog(Enum_AllOperaion.导入套卷, "成功导入套卷【" + paperName + "】");
                    // The import is marked passed and its link is deleted, so RetrieveImportPaper
                    // no longer finds it.
                    ImportInfoBLL.Update(importInfo.Id.Value, Enum_ImportResult.预审_通过, "", true);
                    ImportPaperBLL.Delete(importInfo.Id.Value);
                    scope.Complete();
                }
            }
        }
        public DataAdapter.DataList<Log> RetrieveImportHistory(int maxLogNum)
        {
            UserLogBLL bll = new UserLogBLL(CurrentUserId);
            Filter_Log filter = new Filter_Log();
            // Only paper-import log entries of the current user name are returned, as the first
            // page of maxLogNum rows.
            filter.Operation = Enum_AllOperaion.导入套卷;
            filter.UserID = currentUserName;
            DataAdapter.DataList<Log> result;
            bll.Retrieve(filter, maxLogNum, 1, out result);
            return result;
        }
        /// <summary>
        /// 取消导入．删除已经导入的试卷和试题
        /// </summary>
        /// <param name="importInfoId"></param>
        public void CancelImportedPapers(int importInfoId)
        {
            ImportInfo importInfo;
            // Looks up the given import. The paper exists only while that import is in the
            // submitted state.
            Paper paperInfo = RetrieveImportPaper(out importInfo, importInfoId);
            TransactionOptions option;
            option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                // Removing the paper, logging, marking the import discarded and deleting the link
                // are one transaction.
                paperDal.Remove(paperInfo.Id.Value);
                WriteLog(Enum_AllOperaion.导入套卷, "成功取消导入套卷【" + paperInfo.PaperName + "】");
                ImportInfoBLL.Update(importInfoId, Enum_ImportResult.预审_废弃, "", true);
                ImportPaperBLL.Delete(importInfoId);
                scope.Complete();
            }
        }
        /// <summary>
        /// 把套卷导出为word
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="fileName">生成的文件路径，如果是导出为普通格式，没啥可说的，如果是导出为可编辑格式，该路径代表压缩文件的路径,为了和其他例程一致，还是把路径以ref类型传入，便于赋值</param>
        /// <param name="headerText">如果是students格式，该参数意义是页眉的内容．仅在WordFormat为Students时有效</param>
        /// <param name="printStyle"></param>
        /// <param name="wordFormat"></param>
        public void ConvertToWord(int paperId, ref string fileName, string tempPath, string headerText = "", WordProcess.WordFormat wordFormat = WordProcess.WordFormat.StudentTest, WordProcess.PrintStyle printStyle = WordProcess.PrintStyle.DoublePagePrint)
        {
            WordProcess wordProcess = null;
            try
            {
                // The editable format goes through ProblemImportTool and may replace fileName with
                // an archive path. Every other format is built here through Word.
                if (wordFormat == WordProcess.WordFormat.Edit)
                {
                    // A slash is appended to the temp path only for this branch. The Word branch
                    // passes tempPath unchanged.
                    ExportEditableWord(paperId, ref fileName, tempPath+"/");
                }
                else
                {
                    Paper paper;
                    RetrieveDetails(paperId, out paper);
                    // An empty header text falls back to the paper name.
                    wordProcess = InitWordProcess(headerText.IsNullOrEmpty()? paper.PaperName:headerText,wordFormat , printStyle);
                    InsertTitle(paper, wordProcess);
                    InsertProblemContent(paper, wordProcess, tempPath);
                    wordProcess.Save(fileName);
                }
            }
            catch
            {
                // The exception is rethrown unchanged. The finally block still releases Word.
                throw;
            }
            finally
            {
                // Closing even after a failure keeps the COM-started Word process from staying
                // open.
                if (wordProcess != null)
                    wordProcess.Close();
            }
        }

        /// <summary>
        /// 根据套卷编号获取组卷人(CreaterID)
        /// </summary>
        /// <param name="paperId"></param>
        /// <returns>若卷不存在，返回-1</returns>
        public int GetCreaterID(int paperId)
        {
            Paper paper = paperDal.FindBy(paperId);
            // -1 is returned both for a missing paper and for a paper whose CreaterID is null.
            if (paper != null)
                return paper.CreaterID ?? -1;
            return -1;
        }
        #endregion
    }
}
