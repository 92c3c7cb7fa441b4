/*
 * Manages exam problem records. ImportProblems queues requests that one background worker per
 * instance drains: it analyses the Word file and, for a problem import, converts each WordProblem
 * and stages the results as add, update or delete rows tied to an ImportInfo, which
 * EnSureImportProblems applies to the audited originals or CancelImportProblems removes. Editing
 * and deleting choose between replacing or physically removing a row and marking it
 * DeletedButKept, by whether it has been used. Rendered HTML file names live in a static cache
 * that a background sweep expires, count lists are recomputed when a shared dirty flag is set, and
 * duplicate checks use fingerprints and edit distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;
using System.Transactions;
using System.IO;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Filter;
using System.Threading;
using PGZYluckjALL;
using System.Text.RegularExpressions;
using Framework;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    public class ProblemBLL : BLL_Root
    {
        /// <summary>
        /// Worker thread of this instance. ImportProblems starts a new one only when this is null
        /// or the previous thread has finished, so one instance never runs two workers at once. The
        /// queue it drains is static, so workers of different instances can take items from the
        /// same queue.
        /// </summary>
        private Thread importProblemThread;
        /// <summary>
        /// 60000 * 10 ms is 600,000 ms, ten minutes. ClearCacheThread uses it both as the sleep
        /// between sweeps and as the idle age after which a problem's rendered files are deleted,
        /// so files can remain from ten up to about twenty minutes after their last use.
        /// </summary>
        private const int clearInterVal = 60000 * 10;
        /// <summary>
        /// Data access objects shared by every instance of this class; most problem and Prob_KP
        /// queries here go through these two, though some methods create their own DAL locally.
        /// </summary>
        private static ProblemDAL probDal = new ProblemDAL();
        private static Prob_KPDAL probKpDal = new Prob_KPDAL();
        /// <summary>
        /// Maps a problem id to the ProblemFileName of its rendered files. A null value and a
        /// missing key both mean the files must be rendered again: GetFile fills entries, while
        /// Update and ClearCacheThread reset them to null. Hashtable.Synchronized makes single
        /// reads and writes thread-safe but not enumeration, which is why the sweep copies the
        /// values first.
        /// </summary>
        private static Hashtable problemIDAndFileName = Hashtable.Synchronized(new Hashtable());//保存文件的文件名
        
        /// <summary>
        /// Dirty flag for the two cached count lists below. Deletes, updates, audits and confirmed
        /// imports set it, and RetrieveProblemCountInType and RetrieveProblemCountInKP rebuild the
        /// lists through RefreshProblemCountInfo when they find it set. It is a plain static bool
        /// shared by all instances and threads.
        /// </summary>
        private static bool problemCountNeedRefresh = false;
        /// <summary>
        /// Cached totals per audited problem type, and per audited KP and type, handed to callers
        /// by reference; RefreshProblemCountInfo replaces the first list with a new object but
        /// clears and refills the second in place.
        /// </summary>
        private static List<ProblemTypeCount> problemTypeCountList_ForPaperParam_Pro = new List<ProblemTypeCount>();
        private static List<KPTypeProblemCount> kpTypeProbCountList_ForPaperParam_Pro = new List<KPTypeProblemCount>();

        /// <summary>
        /// Pending import requests in arrival order. Every Enqueue and Dequeue happens inside a
        /// lock on this queue; the worker reads Count outside the lock only as its loop condition
        /// and checks it again under the lock before dequeuing.
        /// </summary>
        private static Queue<ImportQueueStruct> ProcessWaitingQueue = new Queue<ImportQueueStruct>();

        /// <summary>
        /// Set only after CheckImportEnviroment finds the import tool file, so a failed check
        /// throws and is repeated on the next import; once true it stays true for the life of the
        /// process.
        /// </summary>
        private static bool hasCheckedImportEnviroment = false;

        /// <summary>
        /// Cache entry for one problem's rendered files. GetFile creates it after TransferToFiles
        /// writes the files and refreshes LastUseTime on every cache hit; ClearCacheThread reads
        /// the file names to delete the files and compares LastUseTime with clearInterVal.
        /// </summary>
        private class ProblemFileName
        {
            public int ProblemID { get; set; }
            public string FileName { get; set; }
            public string AttachFileName { get; set; }
            public DateTime LastUseTime { get; set; }
            public string JudgeStandardFileName { get; set; }
        }

        /// <summary>
        /// One queued import. It carries the requesting user's id and the ImportInfo id because the
        /// worker thread handles it later, outside the call that queued it, and one worker may
        /// handle items queued by different users.
        /// </summary>
        private class ImportQueueStruct
        {
            /// <summary>
            /// 导入用户IP
            /// </summary>
            public string ClientIp { get; set; }
            /// <summary>
            /// Word文件的文件名
            /// </summary>
            public string WordFileName { get; set; }
            /// <summary>
            /// 是导入试卷还是导入试题
            /// </summary>
            public bool IsPaper { get; set; }
            /// <summary>
            /// 当前用户Id
            /// </summary>
            public int CurrentUserId { get; set; }
            public string CurrentUsername { get; set; }
            /// <summary>
            /// Id of the ImportInfo record created when the item was queued; progress text, the
            /// final result and the staged ImportProblems links of this item are all written
            /// against it.
            /// </summary>
            public int ImportInfoId { get; set; }
        }

        public ProblemBLL()
        {
        }

        /// <summary>
        /// Passes the acting user's id to BLL_Root; methods here read it as CurrentUserId and also
        /// use the base class's currentUserName and currentRealName.
        /// </summary>
        public ProblemBLL(int currentUserId)
            : base(currentUserId)
        {
        }

        #region 导入信息
        /// <summary>
        /// 导入试题、卷到临时数据库
        /// </summary>
        /// <param name="webDir">Web目录</param>
        /// <param name="wordFileName">Word文件名</param>
        /// <param name="clientIP">导入用户的IP</param>
        /// <param name="isPaper">是否导入试卷</param>
        public void ImportProblems(string webDir, string wordFileName, string clientIP, bool isPaper)
        {
            // The tool check runs until it first succeeds. It comes before the ImportInfo record
            // is created, so a missing tool throws FileExistException to the caller and nothing is
            // queued.
            if (!hasCheckedImportEnviroment)
            {
                CheckImportEnviroment(webDir);
            }
            // The ImportInfo record is created synchronously, before queuing, so it already exists
            // while the item waits; Create(...).Id.Value requires the returned record to carry an
            // id.
            ImportQueueStruct queueItem = new ImportQueueStruct()
            {
                ClientIp = clientIP,
                ImportInfoId = ImportInfoBLL.Create(CurrentUserId, isPaper ? Enum_ImportType.Paper : Enum_ImportType.Problem).Id.Value,
                CurrentUsername = currentUserName,
                CurrentUserId = CurrentUserId,
                WordFileName = wordFileName,
                IsPaper = isPaper
            };
            // Pairs with the lock in StartImportProblems; Queue<T> is not thread-safe and the
            // worker may be dequeuing at this moment.
            lock (ProcessWaitingQueue)
            {
                ProcessWaitingQueue.Enqueue(queueItem);
            }
            // A worker that has emptied the queue ends, so IsAlive is false and a new thread is
            // started for this item; a running worker reaches the new item in its own loop. webDir
            // is handed over as the thread's object argument.
            if (importProblemThread == null || !importProblemThread.IsAlive)
            {
                ParameterizedThreadStart start = new ParameterizedThreadStart(StartImportProblems);
                importProblemThread = new Thread(start);
                importProblemThread.Start(webDir);
            }
        }

        /// <summary>
        /// 开始试题导入线程
        /// </summary>
        /// <param name="webDirectory"></param>
        private void StartImportProblems(object webDirectory)
        {
            // Runs SystemBiz.GetThreadPermission on the new thread before any import work is done
            // on it.
            SystemBiz.GetThreadPermission();
            // exMessage is reset to "" for every item; the finally block treats "" as success and
            // any other text as the failure message stored for the user.
            string exMessage;
            string webDir = Convert.ToString(webDirectory);
            // The loop ends when the queue is empty and the thread then exits; the next
            // ImportProblems call starts a fresh worker.
            while (ProcessWaitingQueue.Count > 0)
            {
                exMessage = "";
                // Another instance's worker may have taken the last item since the check above.
                ImportQueueStruct queueItem;
                lock (ProcessWaitingQueue)
                {
                    if (ProcessWaitingQueue.Count == 0) break;
                    queueItem = ProcessWaitingQueue.Dequeue();
                }
                try
                {
                    // Progress written for an item: 0 here, 10 before analysis, 50 before
                    // conversion, then rising toward 95 while problems are converted.
                    ImportInfoBLL.WriteImportProgressInfo(queueItem.ImportInfoId, 0, "已上传");

                    // The item is imported as the user who queued it.
                    CurrentUserId = queueItem.CurrentUserId;
                    // The temp directory is webDir plus "temp" with no separator added, so webDir
                    // must end with one: for "D:\site\" the analyser works in "D:\site\temp".
                    // CheckImportEnviroment builds its path the same way.
                    ImportProblems_Problems(queueItem.ImportInfoId, webDir + "temp", queueItem.ClientIp, queueItem.WordFileName, queueItem.IsPaper);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // One specific COM error code is replaced by a fixed message; every other COM
                    // error keeps its own message.
                    if (ex.ErrorCode == -2147221164)
                    {
                        exMessage = "服务器上未安装Office,请联系管理员安装Office2007";
                    }
                    else
                    {
                        exMessage = ex.Message;
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("12.0.0.0") && ex.Message.ToLower().Contains("office"))
                    {
                        exMessage = "服务器上未安装Office,请联系管理员安装Office2007";
                    }
                    else
                    {
                        exMessage = ex.Message;
                    }
                }
                finally
                {
                    // Success leaves the import in Processing, which means staged and waiting for
                    // the user to confirm or cancel. It is not Ended. A paper keeps the state
                    // ImportPaperToDB gave it, in which RetrieveImportedPapers finds it.
                    if (exMessage == "")
                    {
                        ImportInfoBLL.Update(queueItem.ImportInfoId, queueItem.IsPaper ? Enum_ImportResult.预审_已提交教师卷 : Enum_ImportResult.Processing, "");//更新导入结果为“正在获取结果”
                    }
                    else
                    {
                        // When the failure came from conversion or staging,
                        // ImportProblems_Problems has already written Failure with the raw
                        // message; this later write replaces it with exMessage, which may be the
                        // substituted fixed text.
                        ImportInfoBLL.Update(queueItem.ImportInfoId, Enum_ImportResult.Failure, exMessage);//更新导入结果为“失败”
                    }
                }
            }
        }

        /// <summary>
        /// 导入Word试题文件
        /// </summary>
        /// <param name="importInfoId">导入信息Id</param>
        /// <param name="tempPath">导入临时目录</param>
        /// <param name="clientIP">用户IP</param>
        /// <param name="wordFileName">Word文件名</param>
        /// <param name="isPaper">是否导入试卷</param>
        private void ImportProblems_Problems(int importInfoId, string tempPath, string clientIP, string wordFileName, bool isPaper = false)
        {
            // ProblemImport analyses the Word file in tempPath and returns a string: null or empty
            // means success, and only then does this method go on to read WordProblem rows. Any
            // other text is the analysis error and is thrown as ProblemImportAnalyseException, so
            // the worker stores it as the failure message.
            IProblemImport problemImport = new ProblemImport(tempPath);
            ImportInfoBLL.WriteImportProgressInfo(importInfoId, 10, "正在分析");
            string result;
            if (isPaper)
            {
                result = problemImport.ImportPaper(clientIP, CurrentUserId, wordFileName);
            }
            else
            {
                result = problemImport.ImportProblem(clientIP, CurrentUserId, wordFileName);
            }
            if (string.IsNullOrEmpty(result))
            {
                ImportInfoBLL.WriteImportProgressInfo(importInfoId, 50, "正在转换");
                // Stays null if RetrieveAllProblems throws, so the finally block deletes
                // WordProblem rows only when they were read.
                IEnumerable<WordProblem> wordProblems = null;
                WordImportBLL wordImportBll = new WordImportBLL();
                try
                {
                    // Reads the WordProblem rows returned for CurrentUserId, which the worker has
                    // set to the user who queued this item.
                    wordProblems = wordImportBll.RetrieveAllProblems(CurrentUserId);

                    if (!isPaper)
                    {
                        // allowDeletedProblem is true here so rows whose KP codes resolve to "-1"
                        // still convert; FindImportMode then files such rows that carry a GUID as
                        // deletions.
                        IEnumerable<Problem> problems = ConvertToProblem(importInfoId, wordProblems,true);
                        ImportInfoBLL.WriteImportProgressInfo(importInfoId, 95, "已完成转换");
                        ImportProblemsToDB(importInfoId, problems);
                    }
                    else//是试卷
                    {
                        PaperBLL paperBll = new PaperBLL(CurrentUserId);
                        // For a paper the raw WordProblems go to PaperBLL.ImportPaperToDB
                        // unconverted, and this method makes no ImportProblems links for them.
                        paperBll.ImportPaperToDB(importInfoId, wordProblems);
                    }
                }
                catch (Exception ex)
                {
                    // Records Failure with the raw message and rethrows, so the worker's finally
                    // block writes the result a second time with its own exMessage.
                    ImportInfoBLL.Update(importInfoId, Enum_ImportResult.Failure, ex.Message);//更新导入结果为“失败”
                    throw;
                }
                finally
                {
                    if (wordProblems != null)
                    {
                        // The WordProblem rows are deleted whether conversion and staging
                        // succeeded or failed, so this user's next import does not read them
                        // again.
                        wordImportBll.Delete(wordProblems);
                    }
                }
            }
            else
            {
                throw new ProblemImportAnalyseException(result);
            }
        }

        #region 转换试题

        /// <summary>
        /// 将试题从WordProblem转换成Problem
        /// </summary>
        /// <param name="wordProblems">要转换的WordProblem对象</param>
        /// <returns>返回转换后的结果集</returns>
        public IEnumerable<Problem> ConvertToProblem(int importInfoId, IEnumerable<WordProblem> wordProblems, bool allowDeletedProblem)
        {
            //将试题对象序列逐个转换加入结果集中
            ICollection<Problem> tempRange = new List<Problem>();
            // tempInt is the 1-based position of the problem being converted; it numbers the error
            // message and drives the progress value.
            int tempInt = 0;
            int beginPercent = 50;
            // Spreads 45 progress points over the problems: with 9 problems each adds 5, giving
            // 55, 60, ... up to 95. For an empty sequence 45.0 / 0 is positive infinity in double
            // arithmetic, the loop does not run and an empty list is returned. Count() enumerates
            // the sequence once more before the loop.
            double perPercent = 45.0 / wordProblems.Count();
            //将每一个WordProblem对象转换之后存入tempRange
            foreach (var wordProblem in wordProblems)
            {
                try
                {
                    // Incremented before the conversion, so when the third problem fails the
                    // message reads "第3题有错误:" followed by the inner message. Only
                    // ProblemConvertException is wrapped this way; other exceptions pass up
                    // unchanged and without a position.
                    tempInt++;
                    tempRange.Add(ConvertToProblem(wordProblem, allowDeletedProblem));
                    ImportInfoBLL.WriteImportProgressInfo(importInfoId, beginPercent + tempInt * perPercent, "正在转换");
                }
                catch (ProblemConvertException ex)
                {
                    //如果某一个试题出错则直接抛出异常跳出循环，提示错误发生位置
                    throw new ProblemConvertException("第" + tempInt + "题有错误:" + ex.Message);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // The list is filled eagerly, so every problem is converted, with all its lookups,
            // before ImportProblemsToDB starts.
            return tempRange;
        }

        /// <summary>
        /// Builds one unsaved Problem from a WordProblem: copies content, answer and file fields,
        /// resolves the KP codes and the type name against the database, and reads numbers from the
        /// extend info. Validation failures are thrown as ProblemConvertException naming the bad
        /// value. The result has State NotAudited, which the import path keeps because
        /// Import_Add_Update passes item.State back into GetDefaultProperty.
        /// </summary>
        public Problem ConvertToProblem(WordProblem wordProblem, bool allowDeletedProblem)
        {
            //创建试题对象，并将属性逐个复制
            Problem tmpProblem = new Problem();
            //试题答案
            if (!string.IsNullOrEmpty(wordProblem.AnswerText))
                tmpProblem.Answer = wordProblem.AnswerText.Trim();
            //创建人ID
            tmpProblem.CreaterID = wordProblem.ImporterId;
            //试题题面
            tmpProblem.ProContent = wordProblem.ProContent;
            //试题题面文本
            if (!string.IsNullOrEmpty(wordProblem.ProContentText))
                tmpProblem.ProContentText = wordProblem.ProContentText.Trim();
            //试题标记
            tmpProblem.FingerPrintCode = wordProblem.FingerPrintCode;
            //试题难度
            tmpProblem.Difficulty = wordProblem.Difficulty;
            //试题知识点
            string knowledgeIds = new KPBLL().RetrieveKPIdStringByCode(wordProblem.KPCodes, ',');
            // An empty id string is always rejected. "-1" is accepted only when
            // allowDeletedProblem is true, and FindImportMode treats KPIDs "-1" on a problem with
            // a GUID as a deletion.
            if (!string.IsNullOrEmpty(knowledgeIds) && (knowledgeIds != "-1" || allowDeletedProblem))
            {
                tmpProblem.KPIDs = knowledgeIds;
            }
            else
            {
                throw new ProblemConvertException("未找到" + wordProblem.KPCodes + "对应的知识点");
            }
            //试题题型id
            ProblemType problemType = new ProblemTypeBLL().RetrieveByName(wordProblem.ProTypeName);
            // The type is looked up by name, so the type name in the document must match a stored
            // ProblemType as RetrieveByName compares it.
            if (problemType != null)
            {
                tmpProblem.ProbTypeID = problemType.Id;
            }
            else
            {
                throw new ProblemConvertException("未找到" + wordProblem.ProTypeName + "对应的题型");
            }
            //评分标准
            tmpProblem.JudgeStandard = wordProblem.JudgeStandard;
            //试题附件
            tmpProblem.AttachData = wordProblem.ProAttach;
            //作者（若无作者则为null）
            tmpProblem.Author = string.IsNullOrEmpty(wordProblem.Author) ? null : wordProblem.Author;
            //下载文件扩展类型
            tmpProblem.DownLoadFileExtensionName = wordProblem.DownloadFileEx;
            //上传文件扩展类型
            tmpProblem.UploadFileExtensionName = wordProblem.UploadFileEx;
            //下载文件和上传文件是否同名
            tmpProblem.IsUploadFileSameWithDownloadFile = wordProblem.FileDownUpSame;
            //试题答案
            tmpProblem.AnswerBin = wordProblem.Answer;
            //试题审核者（若无审核者则为null）
            tmpProblem.Auditor = string.IsNullOrEmpty(wordProblem.Auditor) ? null : wordProblem.Auditor;
            //试题状态为“未审核”
            tmpProblem.State = Enum_State.NotAudited;
            //试题附件的文件名称
            tmpProblem.AttachFileName = wordProblem.AttachFileName;
            //扩展信息解析
            //扩展信息从wordProblem.ExtendInfo中取出来，以XML方式存放，需要在此解析出各类扩展信息
            Dictionary<string, string> extendPropertyDictionary = WordImportBLL.GetExtendInfo(wordProblem.ExtendInfo);
            // 题号 becomes the GUID. A problem with a GUID is treated by FindImportMode as an update
            // or deletion of an existing problem; one without becomes a new problem, and
            // GetDefaultProperty later gives it a fresh GUID.
            if (extendPropertyDictionary.ContainsKey("题号"))
            {
                tmpProblem.GUID = extendPropertyDictionary["题号"];
            }
            string filedCountString = string.Empty;
            // 答题项数 is parsed with int.Parse: text that is not an integer becomes
            // ProblemConvertException, while a value too large for int throws OverflowException,
            // which this method does not catch.
            if (extendPropertyDictionary.ContainsKey("答题项数"))
            {
                filedCountString = extendPropertyDictionary["答题项数"];
            }
            if (!string.IsNullOrEmpty(filedCountString))
            {
                //如导入文档中有则导入
                try
                {
                    tmpProblem.FiledCount = int.Parse(filedCountString);
                }
                catch (FormatException)
                {
                    throw new ProblemConvertException("答题项数格式不正确。应为正整数！");
                }
            }
            else
            {
                //如Word中未填则根据种类、答案判断
                //分问答题并且答案文件不为空时分割答案，按分割出的数量确定答案项数目
                if ((!string.IsNullOrEmpty(tmpProblem.Answer)) && tmpProblem.ProbTypeID > 1 && tmpProblem.ProbTypeID != 7)
                {
                    string[] s = tmpProblem.Answer.Split('\x001F');
                    tmpProblem.FiledCount = s.Length;
                }
                else
                {
                    tmpProblem.FiledCount = 4;
                }
            }
            //题型6的答案保存限时的秒数
            if (tmpProblem.ProbTypeID == 6)
            {
                string limitedTime = null;
                if (extendPropertyDictionary.ContainsKey("限时"))
                {
                    limitedTime = extendPropertyDictionary["限时"];
                }
                if (!string.IsNullOrEmpty(limitedTime))
                {
                    try
                    {
                        tmpProblem.Answer = (int.Parse(limitedTime) * 60).ToString();
                    }
                    catch (FormatException)
                    {
                        throw new ProblemConvertException("限时格式不正确。应为正整数！");
                    }
                }
                else
                {
                    tmpProblem.Answer = "300";
                }
            }
            //评分项数
            string judgeStandardCountString = null;
            // 评分项数 defaults to 1 when absent; non-integer text becomes ProblemConvertException.
            if (extendPropertyDictionary.ContainsKey("评分项数"))
            {
                judgeStandardCountString = extendPropertyDictionary["评分项数"];
            }
            if (!string.IsNullOrEmpty(judgeStandardCountString))
            {
                //如导入文档中有则导入
                try
                {
                    tmpProblem.JudgeStandardCount = int.Parse(judgeStandardCountString);
                }
                catch (FormatException)
                {
                    throw new ProblemConvertException("评分项数格式不正确。应为正整数！");
                }
            }
            else
            {
                //如Word中未填则设置为1
                tmpProblem.JudgeStandardCount = 1;
            }

            //题分
            string scoreString = null;
            // 题分 defaults to 0 when absent; non-integer text becomes ProblemConvertException.
            if (extendPropertyDictionary.ContainsKey("题分"))
            {
                scoreString = extendPropertyDictionary["题分"];
            }
            if (!string.IsNullOrEmpty(scoreString))
            {
                try
                {
                    tmpProblem.Score = int.Parse(scoreString);
                }
                catch (FormatException)
                {
                    throw new ProblemConvertException("评分项数格式不正确。应为正整数！");
                }
            }
            else
            {
                tmpProblem.Score = 0;
            }
            return tmpProblem;
        }

        #endregion

        #region 修改导入的试题
        /// <summary>
        /// 将试题对象集合放入临时数据库中
        /// </summary>
        /// <param name="problems">试题对象集合</param>
        private void ImportProblemsToDB(int importInfoId, IEnumerable<Problem> problems)
        {
            IEnumerable<Problem> addedProblems;
            IEnumerable<Problem> updateProblems;
            IEnumerable<Problem> deleteProblems;

            FindImportMode(problems, out addedProblems, out updateProblems, out deleteProblems);
            TransactionOptions transOption = new TransactionOptions();
            transOption.IsolationLevel = IsolationLevel.ReadCommitted;
            // The three lists from FindImportMode are staged inside one ReadCommitted
            // TransactionScope; if any step throws, Complete is never reached and disposing the
            // scope rolls back the work enlisted in it, so no partial staging is committed.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transOption))
            {
                Import_Add_Update(importInfoId, addedProblems, true);

                Import_Add_Update(importInfoId, updateProblems, false);

                Import_Delete(importInfoId, deleteProblems);

                scope.Complete();
            }
        }

        /// <summary>
        /// 将题库导入到历史追综库
        /// </summary>
        /// <param name="importInfoId"></param>
        /// <param name="problems"></param>
        /// <param name="isAdd"></param>
        internal IEnumerable<int> Import_Add_Update(int importInfoId, IEnumerable<Problem> problems, bool isAdd, bool isPaperProblem = false)
        {
            List<int> resultProblemIds = new List<int>();
            int problemId;
            Enum_ChangeType typeOfImport = isAdd ? Enum_ChangeType.Add : Enum_ChangeType.Update;
            foreach (Problem item in problems)
            {
                GetDefaultProperty(item, (Enum_State)item.State.Value, item.Author);

                ClearByProblemType(item);

                problemId = probDal.AddFullEntity(item);

                resultProblemIds.Add(problemId);
                if (!isPaperProblem)
                {
                    ImportProblemsBLL.Create(importInfoId, problemId, typeOfImport);
                }
            }
            return resultProblemIds;
        }

        /// <summary>
        /// For each deletion it links the audited problem with the same GUID, if one exists;
        /// otherwise the imported problem is inserted as a staged row and linked instead. That
        /// staged row keeps KPIDs "-1", which is how GetImportProblemIdsWhenCancelShouldBeDelete
        /// tells it apart when cancelling.
        /// </summary>
        private void Import_Delete(int importInfoId, IEnumerable<Problem> deleteProblems)
        {
            int problemId;
            Problem tempProblem;
            foreach (Problem item in deleteProblems)
            {
                tempProblem = RetrieveNomalProblemIDByGUID(item.GUID);
                if (tempProblem != null)
                {
                    problemId = tempProblem.Id.Value;
                }
                else
                {
                    GetDefaultProperty(item, (Enum_State)item.State.Value, item.Author);
                    ClearByProblemType(item);
                    problemId = probDal.AddFullEntity(item);
                }
                ImportProblemsBLL.Create(importInfoId, problemId, Enum_ChangeType.Delete);
            }
        }

        /// <summary>
        /// Each problem lands in exactly one list: no GUID means add, even when KPIDs is "-1"; a
        /// GUID with KPIDs "-1" means delete; a GUID with any other KPIDs, null included, means
        /// update.
        /// </summary>
        private void FindImportMode(IEnumerable<Problem> problems, out IEnumerable<Problem> addproblems, out IEnumerable<Problem> updateProblems, out IEnumerable<Problem> deleteProblems)
        {
            List<Problem> problemPool = problems.ToList();
            //寻找新加的试题
            addproblems = problemPool.FindAll(problem => string.IsNullOrEmpty(problem.GUID));
            //寻找删除的试题
            deleteProblems = problemPool.FindAll(problem => problem.KPIDs == "-1" && !string.IsNullOrEmpty(problem.GUID));
            //寻找修改的试题
            updateProblems = problemPool.FindAll(problem => !string.IsNullOrEmpty(problem.GUID) && problem.KPIDs != "-1");

        }

        #endregion

        /// <summary>
        /// Looks for the tool file under webDir + "bin\\dlls\\" with no separator added, so webDir
        /// must end with one, as it must for the temp path in StartImportProblems.
        /// </summary>
        private void CheckImportEnviroment(string webDir)
        {
            if (!File.Exists(webDir + "bin\\dlls\\PGZYluckjALL.dll"))
            {
                throw new FileExistException("导入工具文件不存在");
            }
            hasCheckedImportEnviroment = true;
        }

        /// <summary>
        /// Manual creation: rejects a duplicate by content fingerprint, clears attachment fields
        /// for types 0 and 1, fills defaults with the given state and the current user's real name
        /// as author, then inserts. CheckExist sets the computed fingerprint on the problem when
        /// its content text is not empty, so the inserted row carries it.
        /// </summary>
        public int Create(Problem problem, Enum_State state = Enum_State.NotAudited)
        {
            if (CheckExist(problem))
            {
                throw new DuplicateException("该试题已经存在");
            }

            ClearByProblemType(problem);

            GetDefaultProperty(problem, state);

            return probDal.AddFullEntity(problem);
        }

        /// <summary>
        /// 从试题导入历史获取导入数据
        /// </summary>
        /// <param name="fileDirectoryPath">生成试题文件的目录</param>
        /// <returns>返回最近一次导入的结果</returns>
        public ImportResult RetrieveImportedProblems(string fileDirectoryPath)
        {
            // The first ImportInfo returned for the user's problem imports is taken as the latest.
            // The result is null when there is none; it has ImportInfo but no Problems when that
            // import is not Processing or has no unconfirmed problems.
            IList<ImportInfo> importedInfos = ImportInfoBLL.RetrieveImportInfo(CurrentUserId, Enum_ImportType.Problem);
            ImportResult result = null;
            if (importedInfos.Count > 0)
            {
                ImportInfo importedInfo = importedInfos[0];
                result = new ImportResult()
                {
                    ImportInfo = importedInfo
                };
                if (importedInfo.Result == Enum_ImportResult.Processing)
                {
                    IList<int> problemIds = ImportProblemsBLL.RetrieveUnconfirmedProblemIds(importedInfo).ToList();
                    if (problemIds.Count > 0)
                    {
                        // Each staged problem is rendered to files in fileDirectoryPath and given
                        // its difficulty text and integrity report; Difficulty must be set, since
                        // .Value is read.
                        List<Problem> problems = probDal.FindBy(new Filter_Problem { ProblemIds = problemIds }.ConvertToQuery(), true).ToList();
                        problems.ForEach(prob =>
                        {
                            GetFile(prob, fileDirectoryPath);
                            prob.DifficultyText = ((Enum_HardDegree)SystemSettingsBLL.GetDegreeEnum(prob.Difficulty.Value)).ToDescription();
                            prob.IntegrityInfo = GetProblemIntegrityInfo(prob);
                        });
                        result.Problems = problems;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 确认导入试题信息到试题库及综合信息
        /// </summary>
        /// <returns>是否有需要审核的试题</returns>
        public bool EnSureImportProblems()
        {
            // Finalises the first Processing problem import of the current user and returns
            // whether any staged add or update lacks an auditor. The import is marked Ended and
            // its ImportProblems links are deleted in the same transaction as the changes, so once
            // it completes the import can no longer be cancelled. With no Processing import
            // nothing happens and false is returned.
            bool needAudit = false;

            //获得用户正在导入，并且导入操作已经完成的导入信息
            IList<ImportInfo> importInfo = ImportInfoBLL.RetrieveImportInfo(CurrentUserId, Enum_ImportType.Problem, Enum_ImportResult.Processing);
            if (importInfo.Count > 0)
            {
                int importInfoId = importInfo[0].Id.Value;
                IEnumerable<int> addProblemIds, updateProblemIds, deleteProblemIds;
                ImportProblemsBLL.RetrieveUnconfirmedProblemIdsGroupByChangeType(importInfoId, CurrentUserId, out addProblemIds, out updateProblemIds, out deleteProblemIds);

                TransactionOptions transOptions = new TransactionOptions();
                transOptions.IsolationLevel = IsolationLevel.ReadCommitted;
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transOptions))
                {
                    // Must run before EnsureAddProblem: it returns the staged updates whose
                    // audited original no longer exists, and those are then added together with
                    // the plain additions.
                    IEnumerable<int> addProblemIds2 = EnsureUpdateProblem(updateProblemIds, ref needAudit);
                    List<int> addProblemIds1 = addProblemIds.ToList();
                    addProblemIds1.AddRange(addProblemIds2);
                    EnsureAddProblem(addProblemIds1, ref needAudit);
                    EnsureDeleteProblem(deleteProblemIds);

                    ImportInfoBLL.Update(importInfoId, Enum_ImportResult.Ended, "", true);//完成该次导入
                    ImportProblemsBLL.Delete(importInfoId);//删除对应的试题导入缓存，确定操作无法取消

                    scope.Complete();
                }

            }
            return needAudit;
        }

        /// <summary>
        /// For each staged update it looks up the audited original by GUID. A used original is kept
        /// as DeletedButKept after the loop and the staged row becomes the live problem. An unused
        /// original receives the staged data under its own id and the staged row is removed. With
        /// no original, the staged id is returned for EnsureAddProblem. needAudit is set for any
        /// staged update without an auditor, whichever branch it takes.
        /// </summary>
        private IEnumerable<int> EnsureUpdateProblem(IEnumerable<int> updateProblemIds, ref bool needAudit)
        {
            List<Problem> problems = new List<Problem>();
            List<int> usedProblemIds = new List<int>();
            List<int> addProblemIds = new List<int>();
            foreach (int updateProblemId in updateProblemIds)
            {
                // The staged row must exist; its fields are read without a null check.
                Problem updateProblem = probDal.FindBy(updateProblemId);
                Problem oldProblem = RetrieveNomalProblemIDByGUID(updateProblem.GUID);
                if (string.IsNullOrEmpty(updateProblem.Auditor))
                {
                    needAudit = true;
                }
                if (oldProblem != null)
                {
                    if (CheckUsed(oldProblem.Id.Value))
                    {
                        usedProblemIds.Add(oldProblem.Id.Value);
                        if (!string.IsNullOrEmpty(updateProblem.Auditor))
                        {
                            // The used-original branch collects only id, state and audit time per
                            // staged row, saved in one batch after the loop.
                            problems.Add(new Problem
                            {
                                Id = updateProblemId,
                                State = Enum_State.Audited,
                                AuditTime = DateTime.Now
                            });
                        }
                        else
                        {
                            problems.Add(new Problem
                            {
                                Id = updateProblemId,
                                State = Enum_State.NotAudited
                            });
                        }
                    }
                    else
                    {
                        // An unused original is overwritten in place and the staged copy is
                        // removed. Whether the import names an auditor is read before the GUID
                        // and audit fields are nulled, so only editable properties are saved.
                        updateProblem.Id = oldProblem.Id;
                        bool audited = !string.IsNullOrEmpty(updateProblem.Auditor);
                        FilterInValidPropertiesWhenUpdate(updateProblem);
                        //保存更新前保存试题状态
                        if (audited)
                        {
                            updateProblem.State = Enum_State.Audited;
                            updateProblem.AuditTime = DateTime.Now;
                        }
                        else
                        {
                            updateProblem.State = Enum_State.NotAudited;
                        }
                        probDal.SaveProperty(updateProblem);
                        probDal.Remove(updateProblemId);//删除导入的试题
                    }
                    // updateProblem.Id is the original's id in the unused branch and the staged id
                    // in the used branch, so the log names the row that now holds the content.
                    WriteLog(Enum_AllOperaion.UpdateProblem, "修改了试题" + updateProblem.Id.Value);
                    problemCountNeedRefresh = true;
                }
                else
                {
                    //如果旧试题未找到，则需要加入新试题
                    addProblemIds.Add(updateProblemId);
                }
            }
            if (problems.Count > 0)
            {
                probDal.SaveProperty(problems);
            }
            if (usedProblemIds.Count > 0)
            {
                LogicalDelete(usedProblemIds);
            }
            return addProblemIds;
        }

        /// <summary>
        /// Returns the whole first audited problem with this GUID, or null; problems in other
        /// states with the same GUID are not returned.
        /// </summary>
        private Problem RetrieveNomalProblemIDByGUID(string guid)
        {
            Filter_Problem filter = new Filter_Problem();
            filter.GUID = guid;
            filter.State = Enum_State.Audited;
            IList<Problem> oldProblems = probDal.FindBy(filter.ConvertToQuery(), false);
            if (oldProblems.Count == 0)
            {
                return null;
            }
            return oldProblems[0];
        }

        /// <summary>
        /// The ids are the rows linked by Import_Delete: an audited original or a staged copy. A
        /// row with GenerateTimes and UsedCount both zero or null is removed physically; a
        /// UsedCount of 3, for example, makes it DeletedButKept instead. The row must exist, as its
        /// fields are read without a null check.
        /// </summary>
        private void EnsureDeleteProblem(IEnumerable<int> deleteProblemIds)
        {
            List<Problem> problems = new List<Problem>();
            foreach (int deleteProblemId in deleteProblemIds)
            {
                Problem deletedProblem = probDal.FindBy(deleteProblemId);
                if ((deletedProblem.GenerateTimes ?? 0) == 0)
                {
                    if ((deletedProblem.UsedCount ?? 0) == 0)
                    {
                        probDal.Remove(deleteProblemId);
                        continue;
                    }
                }
                problems.Add(new Problem { Id = deleteProblemId, State = Enum_State.DeletedButKept });
            }
            if (problems.Count > 0)
            {
                probDal.SaveProperty(problems);
            }
        }

        /// <summary>
        /// Staged rows with an auditor become Audited with the current time; those without become
        /// NotAudited and set needAudit. Ids whose row no longer exists are skipped, and all state
        /// changes are saved in one batch.
        /// </summary>
        private void EnsureAddProblem(IEnumerable<int> addProblemIds, ref bool needAudit)
        {
            List<Problem> problems = new List<Problem>();
            foreach (int addProblemId in addProblemIds)
            {
                Problem addProblem = probDal.FindBy(addProblemId);
                if (addProblem != null)
                {
                    Problem tempProb = new Problem();
                    tempProb.Id = addProblemId;
                    if (!string.IsNullOrEmpty(addProblem.Auditor))
                    {
                        tempProb.State = Enum_State.Audited;
                        tempProb.AuditTime = DateTime.Now;
                    }
                    else
                    {
                        tempProb.State = Enum_State.NotAudited;
                        needAudit = true;
                    }
                    problems.Add(tempProb);
                }
            }
            if (problems.Count > 0)
            {
                probDal.SaveProperty(problems);
            }
        }

        /// <summary>
        /// 取消对导入的试题的操作，如删除试题库中已经添加了的试题
        /// </summary>
        public void CancelImportProblems(int importInfoId, IEnumerable<int> problemIds = null)
        {
            IEnumerable<int> deleteProblemIds;
            if (problemIds != null)
            {
                deleteProblemIds = GetImportProblemIdsWhenCancelShouldBeDelete(importInfoId, problemIds);
            }
            else
            {
                deleteProblemIds = GetImportProblemIdsWhenCancelShouldBeDelete(importInfoId);
            }
            Filter_Problem filter_Problem = new Filter_Problem
            {
                ProblemIds = deleteProblemIds.ToList()
            };
            TransactionOptions options = new TransactionOptions();
            options.IsolationLevel = IsolationLevel.ReadCommitted;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, options))
            {
                probDal.Remove(filter_Problem.ConvertToQuery());
                //删除导入的试题缓存记录
                ImportProblemsBLL.Delete(importInfoId, problemIds);
                //修改导入信息
                ImportInfoBLL.Update(importInfoId, Enum_ImportResult.Cancel, "", true);
                //记录日志
                WriteLog(Enum_AllOperaion.RetrieveProblemImportHistory, "取消导入试题");

                scope.Complete();
            }
        }

        /// <summary>
        /// Added and updated rows are staged copies, so all of them are removed. A delete link is
        /// removed only when its row has KPIDs "-1", as the staged copies made by Import_Delete do;
        /// a linked original with other KPIDs is left alone. Each delete link costs one FindBy.
        /// </summary>
        private IEnumerable<int> GetImportProblemIdsWhenCancelShouldBeDelete(int importInfoId)
        {
            IEnumerable<int> addedProblemIds, updatedProblemIds, deletedProblemIds;
            ImportProblemsBLL.RetrieveUnconfirmedProblemIdsGroupByChangeType(importInfoId, CurrentUserId, out addedProblemIds, out updatedProblemIds, out deletedProblemIds);
            //新增试题和修改试题应该在取消时删除
            List<int> result = new List<int>();
            result.AddRange(addedProblemIds);
            result.AddRange(updatedProblemIds);
            result.AddRange(deletedProblemIds.ToList().FindAll(item =>
                {
                    Problem problem = probDal.FindBy(item, null, false);
                    return problem != null && problem.KPIDs == "-1";                    
                }));

            return result;
        }

        /// <summary>
        /// Intersects the requested ids with the full cancellable set: requesting {5, 9} when {5,
        /// 7} are cancellable gives {5}. A null request gives an empty list.
        /// </summary>
        private IEnumerable<int> GetImportProblemIdsWhenCancelShouldBeDelete(int importInfoId, IEnumerable<int> cancelProblemIds)
        {
            List<int> result = new List<int>();
            if (cancelProblemIds != null)
            {
                result.AddRange(cancelProblemIds);
                List<int> allToDeleteProblemIds = GetImportProblemIdsWhenCancelShouldBeDelete(importInfoId).ToList();
                result = result.FindAll(item => allToDeleteProblemIds.Contains(item));
            }

            return result;
        }

        /// <summary>
        /// Returns the first page of up to maxLogNum log entries for the current user name with the
        /// RetrieveProblemImportHistory operation, the operation CancelImportProblems logs with.
        /// </summary>
        public DataList<Log> RetrieveImportHistory(int maxLogNum)
        {
            UserLogBLL userLogBll = new UserLogBLL(CurrentUserId);
            Filter_Log filter = new Filter_Log();
            filter.Operation = Enum_AllOperaion.RetrieveProblemImportHistory;
            filter.UserID = currentUserName;
            DataList<Log> dataList;
            userLogBll.Retrieve(filter, maxLogNum, 1, out dataList);
            return dataList;
        }

        #endregion

        /// <summary>
        /// 从导入的试题包生成的Exam中添加一个试题。不删除试题ID相同的试题、不判断ID相同的试题存在与否，直接插入
        /// </summary>
        /// <param name="problem">试题对象</param>
        internal void AddProblemFromPackage(Problem problem)
        {
            Problem tmpProblem = new Problem();
            tmpProblem.Id = problem.Id;
            tmpProblem.ProbTypeID = problem.ProbTypeID;
            tmpProblem.State = problem.State;
            tmpProblem.FiledCount = problem.FiledCount;
            if (problem.ProbTypeID == 6)
            {
                tmpProblem.Answer = problem.Answer;
            }
            probDal.AddBasicInfo(tmpProblem, false);
        }


        /// <summary>
        /// 删除试题
        /// </summary>
        /// <param name="problemIds">试题</param>
        /// <returns>成功或ProblemInUseException</returns>
        public Enum_Result Delete(int[] problemIds)
        {
            for (int i = 0; i < problemIds.Length; i++)
            {
                if (CheckUsed(problemIds[i]))
                {
                    LogicalDelete(problemIds[i]);
                    continue;
                }
                try
                {
                    //如果没使用 就删除该试题
                    probDal.Remove(problemIds[i]);
                }
                catch //如果抛出异常（试题已经被试卷当前届组卷方案使用）
                {
                    LogicalDelete(problemIds[i]);
                    continue;
                }
            }
            problemCountNeedRefresh = true;
            return Enum_Result.Success;
        }

        /// <summary>
        /// 删除所有未审核的试题
        /// </summary>
        /// <returns></returns>
        public void DeleteAllUnAuditProblems()
        {
            Filter_Problem filter_problem = new Filter_Problem();
            filter_problem.State = Enum_State.NotAudited;
            filter_problem.IsNotFixedPaperProblem = true;
            probDal.Remove(filter_problem.ConvertToQuery());
            WriteLog(Enum_AllOperaion.AuditProblem, "删除了所有待审核的试题");
            problemCountNeedRefresh = true;
        }

        /// <summary>
        /// 手工录入更新试题
        /// </summary>
        /// <param name="problem">试题对象</param>
        /// <param name="updatedId">更新后的Id</param>
        /// <returns></returns>
        public Enum_Result Update(Problem problem, out int updatedId)
        {

            updatedId = problem.Id.Value;
            #region 判断是否已经有了此题
            if (CheckExist(problem))
                throw new ApplicationException("该试题已在题库中存在，请修改题面内容再试");
            #endregion

            #region 进行各种更新
            if (CheckUsed(problem.Id.Value))
            {
                TransactionOptions option = new TransactionOptions();
                option.IsolationLevel = IsolationLevel.ReadCommitted;

                // Attachment fields are cleared for types 0 and 1 only on this used path, before
                // the new row is built.
                ClearByProblemType(problem);

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
                {
                    CompleteEditedProblem(problem, problem.Id.Value);

                    updatedId = probDal.AddFullEntity(problem);
                    LogicalDelete(problem.Id.Value);
                    scope.Complete();
                }
            }
            else
            {
                FilterInValidPropertiesWhenUpdate(problem);
                probDal.Save(problem);
            }
            #endregion

            problemIDAndFileName[updatedId] = null;
            WriteLog(Enum_AllOperaion.UpdateProblem, "修改了试题" + problem.Id.Value);
            problemCountNeedRefresh = true;
            return Enum_Result.Success;
        }
        /// <summary>
        /// 补全已修改试题的属性。由于Exam端无法获取所有属性，用这个方法将未编辑的属性从原数据拿过来
        /// </summary>
        /// <param name="newProblem"></param>
        /// <param name="oldProblemId"></param>
        private void CompleteEditedProblem(Problem newProblem, int oldProblemId)
        {
            Problem oldProblem = probDal.FindBy(oldProblemId);
            // 抽题次数,生成次数(生成的试卷份数,初始0),答对数(初始为0),答错数(初始为0)
            newProblem.WrongCount = newProblem.RightCount = newProblem.GenerateTimes = 0;
            newProblem.State = oldProblem.State;
            newProblem.Author = oldProblem.Author;
            newProblem.Auditor = oldProblem.Auditor;
            newProblem.AuditTime = oldProblem.AuditTime;
            newProblem.CreatedTime = oldProblem.CreatedTime;
            newProblem.CreaterID = oldProblem.CreaterID;
            newProblem.LastModifyName = currentRealName;
            newProblem.LastModifyTime = DateTime.Now;
            newProblem.UsageID = oldProblem.UsageID;
            newProblem.PaperID = oldProblem.PaperID;
            newProblem.ExposalDate = oldProblem.ExposalDate;
            newProblem.AuditAdvice = oldProblem.AuditAdvice;
            newProblem.Category = oldProblem.Category;
            newProblem.ClassicalLevel = oldProblem.ClassicalLevel;
            newProblem.EduStage = oldProblem.EduStage;
            newProblem.ItemCategory = oldProblem.ItemCategory;
            newProblem.Secrecy = oldProblem.Secrecy;
            newProblem.Source = oldProblem.Source;
            newProblem.TeachDemand = oldProblem.TeachDemand;
            newProblem.TestRequirement = oldProblem.TestRequirement;
        }

        /// <summary>
        /// 更新试题属性
        /// </summary>
        /// <param name="problem"></param>
        public void UpdateProperty(Problem problem)
        {
            probDal.SaveProperty(problem);
        }

        /// <summary>
        /// 更新试题属性
        /// </summary>
        /// <param name="problems"></param>
        public void UpdateProperty(IEnumerable<Problem> problems)
        {
            probDal.SaveProperty(problems);
        }

        /// <summary>
        /// 审核时不允许修改的属性
        /// </summary>
        /// <param name="problem"></param>
        /// <returns></returns>
        private Problem FilterInValidPropertiesWhenUpdate(Problem problem)
        {
            //不允许修改的属性，将其设为null
            problem.CreatedTime = null;
            problem.Author = null;
            problem.AuditTime = null;
            problem.AuditAdvice = null;
            problem.Auditor = null;
            problem.GUID = null;
            return problem;
        }

        /// <summary>
        /// 检索试题
        /// </summary>
        /// <param name="filter_problem">试题对象</param>
        /// <param name="result">检索结果</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public Enum_Result Retrieve(Filter_Problem filter_problem, int rowsPerPage, int pageNum, out DataList<Problem> result, Enum_State? problemState = Enum_State.Audited, bool singleKPperObject = true, bool isShareLib = true, Enum_PersonalProblemLibCategory? category = null, bool orderByIdAsc = true)
        {

            KPBLL tmpKPBLL = new KPBLL(CurrentUserId);
            filter_problem.State = problemState;
            filter_problem.IsNotFixedPaperProblem = true;
            //如果指定了知识点
            if (filter_problem.KpId != null)
            {
                if (filter_problem.KpId != 0)
                {
                    //获取所有子知识点
                    filter_problem.KpIds = tmpKPBLL.RetrieveAllChildren(filter_problem.KpId.Value);
                }
                //查询之后临时设置为空值，以免影响之后的条件
                filter_problem.KpId = null;
            }

            if (filter_problem.Difficulty != null)
            {
                filter_problem.DifficultyOfDouble = SystemSettingsBLL.GetDegree(filter_problem.Difficulty.Value);
                filter_problem.Difficulty = null;
            }
            filter_problem.IsNotFixedPaperProblem = true;
            int actualCount = 0;
            result = new DataList<Problem>();
            Query query = null;
            if (orderByIdAsc)
            {
                query = new Query();
            }
            else {
                query = new Query(false, false);
            }
            query.AddAndCriterion(filter_problem.GetCriterions());
            // For the personal library the query also filters by the current user and category,
            // and FindBy receives true as its last argument; for the shared library each returned
            // row is checked against the user's personal library, one CheckProblemInLib call per
            // row.
            if (!isShareLib)
            {
                Filter_PersonalProblemLib filter_problemLib = new Filter_PersonalProblemLib();
                filter_problemLib.Category = category;
                filter_problemLib.UserId = CurrentUserId;
                query.AddAndCriterion(filter_problemLib.GetCriterions());
            }
            result.data.rows = probDal.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref actualCount, singleKPperObject, !isShareLib) as List<Problem>;
            //如果是试题库
            if (isShareLib)
            {
                //检查试题是否已经在个人库中
                PersonalProblemLibBLL ppLibBll = new PersonalProblemLibBLL(CurrentUserId);
                result.data.rows.ForEach(problem => problem.HasBeenAddedToLib = ppLibBll.CheckProblemInLib(problem.Id.Value));
            }
            result.count = actualCount;
            return Enum_Result.Success;
        }


        /// <summary>
        /// 检索试题
        /// </summary>
        /// <param name="filter_problem">试题对象</param>
        /// <param name="result">检索结果</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public Enum_Result RetrieveUnAuditProbs(Filter_Problem filter_problem, int rowsPerPage, int pageNum, out DataList<Problem> result, Enum_State state)
        {

            // Returns problems in whatever state is passed, paged like Retrieve, without KP
            // expansion or difficulty translation.
            result = new DataList<Problem>();
            filter_problem.State = state;
            filter_problem.IsNotFixedPaperProblem = true;
            int actualCount = 0;
            result.data.rows = probDal.FindBy(filter_problem.ConvertToQuery(), rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref actualCount) as List<Problem>;
            result.count = actualCount;
            return Enum_Result.Success;
        }


        /// <summary>
        /// 根据知识点检索试题
        /// </summary>
        /// <param name="filter_problem">试题对象</param>
        /// <param name="result">检索结果</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public Enum_Result Retrieve(Filter_Problem filter_problem, out DataList<Problem> result, Enum_State? problemState = Enum_State.Audited)
        {

            // Unpaged variant: KpId must be set, since its children are expanded with KpId.Value;
            // PaperID is cleared and the count is the number of rows returned.
            KPBLL tmpKPBLL = new KPBLL(CurrentUserId);
            filter_problem.State = problemState;
            filter_problem.PaperID = null;//忽略试卷相关试题
            filter_problem.KpIds = tmpKPBLL.RetrieveAllChildren(filter_problem.KpId.Value);
            result = new DataList<Problem>();
            result.data.rows = probDal.FindBy(filter_problem.ConvertToQuery()) as List<Problem>;
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }


        /// <summary>
        /// 根据试题的ID获取详细的试题信息
        /// </summary>
        /// <param name="problemId">试题ID</param>
        /// <param name="problem">试题对象</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public Enum_Result RetrieveDetail(int problemId, out Problem problem, string fileDirectoryPath = null)
        {
            // The out problem is null when the id is not found, and Success is returned either
            // way. A null Difficulty skips both the difficulty text and the integrity report;
            // files are rendered only when fileDirectoryPath is given.
            problem = probDal.FindBy(problemId);
            if (problem != null)
            {
                GetFile(problem, fileDirectoryPath);
                if (problem.Difficulty != null)
                {
                    problem.DifficultyText = ((Enum_HardDegree)SystemSettingsBLL.GetDegreeEnum(problem.Difficulty.Value)).ToDescription();
                    problem.IntegrityInfo = GetProblemIntegrityInfo(problem);
                }
                problem.ExtendProperties = GetExtendProperties(problem.Id.Value);
            }
            return Enum_Result.Success;
        }
        /// <summary>
        /// 根据试题ID批量获取详细的试题信息
        /// </summary>
        /// <param name="problemIds"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result RetrieveDetail(IEnumerable<int> problemIds, out DataList<Problem> result)
        {
            // Renders into GlobleVariable.TempPath, the directory ClearCacheThread cleans. An
            // empty id list is replaced by -1 so the filter still has a value to match. Unlike the
            // single-id overload, Difficulty must be set here.
            string fileDirectoryPath = GlobleVariable.TempPath;
            List<int> temp_problemIDList = new List<int>();
            Filter_Problem filter_problem = new Filter_Problem();
            temp_problemIDList.AddRange(problemIds);
            if (temp_problemIDList.Count == 0)
            {
                temp_problemIDList.Add(-1);
            }
            filter_problem.ProblemIds = temp_problemIDList;
            result = new DataList<Problem>();
            result.data.rows = probDal.FindBy(filter_problem.ConvertToQuery(), true) as List<Problem>;
            result.count = result.data.rows.Count;
            result.data.rows.ForEach(prob =>
            {
                GetFile(prob, fileDirectoryPath);
                prob.IntegrityInfo = GetProblemIntegrityInfo(prob);
                prob.DifficultyText = ((Enum_HardDegree)SystemSettingsBLL.GetDegreeEnum(prob.Difficulty.Value)).ToDescription();
                prob.ExtendProperties = GetExtendProperties(prob.Id.Value);
            });
            return Enum_Result.Success;
        }

        public IEnumerable<Problem> RetrieveDetail(IEnumerable<int> problemIds)
        {
            DataList<Problem> result;
            RetrieveDetail(problemIds, out result);
            return result.data.rows;
        }

        /// <summary>
        /// 根据试题ID批量获取简要的试题信息
        /// </summary>
        /// <param name="problemIds">试题ID</param>
        /// <param name="result">检索结果</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public Enum_Result RetrieveBrief(int[] problemIds, out DataList<Problem> result, string fileDirectoryPath = null)
        {
            Filter_Problem filter_problem = new Filter_Problem();
            filter_problem.ProblemIds = problemIds;
            result = new DataList<Problem>();
            result.data.rows = probDal.FindBy(filter_problem.ConvertToQuery()) as List<Problem>;
            result.count = result.data.rows.Count;
            result.data.rows.ForEach(prob => GetFile(prob, fileDirectoryPath));
            return Enum_Result.Success;
        }
        /// <summary>
        /// 将试题对象的字段（如题面，答案）转换成文件
        /// </summary>
        /// <param name="problem">要获取的试题</param>
        /// <returns>返回生成的文件名</returns>
        private void GetFile(Problem problem, string fileDirectoryPath)
        {
            if (fileDirectoryPath != null && problem != null)
            {
                try
                {
                    //如果集合里没有记录
                    if (!problemIDAndFileName.ContainsKey(problem.Id.Value) || problemIDAndFileName[problem.Id.Value] == null)
                    {
                        TransferToFiles ttf = new TransferToFiles(fileDirectoryPath);

                        string detailFileName;
                        string judgeStandardFileName;
                        string fileName = problem.AttachFileName;
                        // fileName goes in as the stored attachment name and comes back as the
                        // name TransferToFiles chose, which then replaces AttachFileName.
                        problem.ProblemFileName = ttf.ToHtmlFiles(problem.ProContent, problem.AttachData, problem.JudgeStandard, problem.ProDetail, ref fileName, out detailFileName, out judgeStandardFileName);
                        problem.AttachFileName = fileName;
                        problem.ProDetailFileName = detailFileName;
                        problem.JudgeStandardFileName = judgeStandardFileName;
                        //将结果加入集合中
                        ProblemFileName problemFileName = new ProblemFileName()
                            {
                                FileName = problem.ProblemFileName,
                                AttachFileName = problem.AttachFileName,
                                ProblemID = problem.Id.Value,
                                LastUseTime = DateTime.Now,
                                JudgeStandardFileName = judgeStandardFileName
                            };
                        problemIDAndFileName[problem.Id.Value] = problemFileName;
                    }
                    else
                    {
                        //否则返回记录
                        ProblemFileName problemFileName;
                        // Locks on the cached entry object itself, the same object
                        // ClearCacheThread locks while it resets the slot and deletes the files.
                        lock (problemIDAndFileName[problem.Id.Value])
                        {
                            problemFileName = (ProblemFileName)problemIDAndFileName[problem.Id.Value];
                            problem.ProblemFileName = problemFileName.FileName;
                            problem.AttachFileName = problemFileName.AttachFileName;
                            problem.JudgeStandardFileName = problemFileName.JudgeStandardFileName;
                            problemFileName.LastUseTime = DateTime.Now;
                        }

                    }
                }
                catch (Exception ex)
                {
                    FileOperation.WriteToFile(fileDirectoryPath + "/a.log", ex.Message + Environment.NewLine +
                    ex.StackTrace + Environment.NewLine + ex.TargetSite, true);
                }
            }
        }


        /// <summary>
        /// 审核试题
        /// </summary>
        /// <param name="problemIds">问题ID</param>
        /// <param name="pass">审核结果</param>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public void AuditProbs(int[] problemIds, bool pass)
        {
            //获取审核结果
            Enum_State state = pass ? Enum_State.Audited : Enum_State.FailToPass;

            //获取审核者的信息
            TeacherUserBLL teacherUserBLL = new TeacherUserBLL();
            UserInfo UserInfo;
            teacherUserBLL.Retrieve(CurrentUserId, out UserInfo);

            //将更新数据保存在Problem数组
            Problem[] tempProblems = new Problem[problemIds.Length];
            for (int i = 0; i < problemIds.Length; i++)
            {
                tempProblems[i] = new Problem(problemIds[i]);
                tempProblems[i].State = state;
                tempProblems[i].Auditor = UserInfo.RealName;
                tempProblems[i].AuditTime = DateTime.Now;
                probDal.SaveProperty(tempProblems[i]);
            }
            WriteLog(Enum_AllOperaion.AuditProblem, "审核了" + problemIds.Count() + "个试题");
            problemCountNeedRefresh = true;
        }

        /// <summary>
        /// 审核所有未审核的试题
        /// </summary>
        /// <exception cref="ArgumentException">参数有误</exception>
        /// <exception cref="Exception">其它</exception>
        public void AuditAllProbs(bool pass)
        {
            // Loads the ids of NotAudited non-fixed-paper problems and audits them through
            // AuditProbs, which writes its own log entry, so this call writes two.
            Filter_Problem filter_problem = new Filter_Problem();
            filter_problem.State = Enum_State.NotAudited;
            filter_problem.IsNotFixedPaperProblem = true;
            int[] ids = (probDal.FindBy(filter_problem.ConvertToQuery()) as List<Problem>).ConvertAll(prob => prob.Id.Value).ToArray();
            AuditProbs(ids, pass);
            problemCountNeedRefresh = true;
            WriteLog(Enum_AllOperaion.AuditProblem, "审核了所有待审核试题");

        }

        /// <summary>
        /// 检索组卷知识点对应的相似试题
        /// </summary>
        /// <param name="f_problem">过滤条件，根据知识点和难度可减少查询次数</param>
        /// <param name="paperId">试题所在试卷ID</param>
        /// <param name="problemId">试题ID</param>
        /// <param name="rowsPerPage">每页行数</param>
        /// <param name="pageNum">几页</param>
        /// <param name="result">结果集</param>
        /// <returns>Enum_Result</returns>
        /// <exception cref="ArgumentException">参数缺失</exception>
        private Enum_Result RetrieveSimilarProblem(Filter_Problem f_problem, int paperId, int problemId, int rowsPerPage, int pageNum, out DataList<Problem> result)
        {
            f_problem.State = Enum_State.Audited;
            f_problem.IsNotFixedPaperProblem = true;

            foreach (PaperDetails details in new PaperDAL().FindBy(paperId).ProbsCollection)
            {
                f_problem.NotInProblemIds.Add(details.ProblemId.Value);
            }

            Query query = new Query();
            query.AddAndCriterion(f_problem.GetCriterions());

            int actualCount = 0;
            List<Problem> problemIds = probDal.FindBy(query, rowsPerPage * (pageNum - 1) + 1, rowsPerPage, ref actualCount) as List<Problem>;
            result = new DataList<Problem>();
            foreach (Problem pr in problemIds)
            {
                result.data.rows.Add(probDal.FindBy(pr.Id.Value));
            }
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }

        public Enum_Result RetrieveSimilarProblem(int paperId, int problemId, int rowsPerPage, int pageNum, out DataList<Problem> result)
        {
            return RetrieveSimilarProblem(new Filter_Problem(), paperId, problemId, rowsPerPage, pageNum, out result);
        }

        public Enum_Result RetrieveSimilarProblem(int paperId, int problemId, out DataList<Problem> result)
        {
            // int.MaxValue rows on page 1 start at row int.MaxValue * 0 + 1 = 1, so everything
            // comes back in one page.
            return RetrieveSimilarProblem(paperId, problemId, int.MaxValue, 1, out result);
        }

        public Enum_Result RetrieveSimilarProblem(int paperId, int problemId, int rowsPerPage, int pageNum, int kpId, Enum_HardDegree hardDegree, out DataList<Problem> result)
        {
            Filter_Problem filter = new Filter_Problem();
            filter.KpId = kpId;
            // Here kpId goes into KpId directly, without the child expansion that Retrieve
            // applies.
            filter.DifficultyOfDouble = SystemSettingsBLL.GetDegree(hardDegree);
            return RetrieveSimilarProblem(filter, paperId, problemId, rowsPerPage, pageNum, out result);
        }

        public Enum_Result RetrieveSimilarProblem(int paperId, int problemId, Enum_HardDegree hardDegree, int kpId, out DataList<Problem> result)
        {
            return RetrieveSimilarProblem(paperId, problemId, int.MaxValue, 1, kpId, hardDegree, out result);
        }


        /// <summary>
        /// 知识点树形菜单颜色提示功能 不提供视图层接口
        /// </summary>
        /// <param name="result"></param>
        /// <param name="kpIds"></param>
        /// <returns></returns>
        public Enum_Result RetrieveProblemCountInType(out DataList<ProblemTypeCount> result, IEnumerable<int> kpIds = null)
        {
            // Without kpIds the cached static list itself is returned, so callers share one
            // object; with kpIds the counts are computed afresh and not cached.
            if (problemCountNeedRefresh)
            {
                RefreshProblemCountInfo();
            }
            result = new DataList<ProblemTypeCount>();
            if (kpIds == null)
            {
                result.data.rows = problemTypeCountList_ForPaperParam_Pro;
            }
            else
            {
                result.data.rows = GetProblemTypeCountInfo(kpIds);
            }
            return Enum_Result.Success;
        }

        public Enum_Result RetrieveProblemCountInKP(out DataList<KPTypeProblemCount> result)
        {
            if (problemCountNeedRefresh)
            {
                RefreshProblemCountInfo();
            }
            result = new DataList<KPTypeProblemCount>();
            result.data.rows = kpTypeProbCountList_ForPaperParam_Pro;
            return Enum_Result.Success;
        }

        /// <summary>
        /// 重新计算各知识点各题型的试题数量
        /// </summary>
        public void RefreshProblemCountInfo()
        {
            // The flag is reset only after both lists are rebuilt; an exception in between leaves
            // it set, so the next read tries again.
            problemTypeCountList_ForPaperParam_Pro = GetProblemTypeCountInfo();
            GetProblemCountInKP();
            problemCountNeedRefresh = false;
        }

        /// <summary>
        /// 知识点树形菜单颜色提示功能 不提供视图层接口
        /// </summary>
        public static void SetProblemCountNeedRefresh()
        {
            problemCountNeedRefresh = true;
        }

        /// <summary>
        /// 统计各个题型的难中易题数量 提供给用户根据难易程度选题的界面UC_ChoseProblem接口 (形成统计报表) 
        /// </summary>
        /// <param name="kpIds"></param>
        /// <returns></returns>
        public static List<ProbTypeWithDiff_ProbCount> GetProbCountWithProbTypeAndDiffByKPIds(List<int> kpIds)
        {
            ProbTypeWithDiff_ProbCount tmp;
            ProblemTypeDAL PrblTypedal = new ProblemTypeDAL();
            List<ProblemType> ProblemTypeList = PrblTypedal.FindAll() as List<ProblemType>;
            Range<double> easy = SystemSettingsBLL.GetDegree(Enum_HardDegree.Easy);
            Range<double> general = SystemSettingsBLL.GetDegree(Enum_HardDegree.General);
            Range<double> hard = SystemSettingsBLL.GetDegree(Enum_HardDegree.Hard);
            //取回 KPID为kpIds 审核状态是Audited的prob_kp
            Filter_Prob_KP filter_prob_kp = new Filter_Prob_KP();
            filter_prob_kp.KPIds = new List<int>(kpIds);
            filter_prob_kp.State = Enum_State.Audited;
            Query query = filter_prob_kp.ConvertToQuery();
            List<Prob_KP> prob_kpList = probKpDal.FindBy(query, new List<String>() { "Difficulty", "ProblemTypeId" }) as List<Prob_KP>;//使用 过滤的字段

            List<ProbTypeWithDiff_ProbCount> probTypeAndDiff = new List<ProbTypeWithDiff_ProbCount>();
            ProblemTypeList.ForEach(probType =>
            {
                tmp = new ProbTypeWithDiff_ProbCount();
                tmp.ProblemTypeID = probType.Id.Value;
                tmp.ProblemTypeName = probType.Name;
                tmp.EasyProblemsCount = prob_kpList.FindAll(prob => prob.ProblemTypeId == probType.Id && prob.Difficulty.Value <= Convert.ToDouble(easy.Max) && prob.Difficulty.Value > Convert.ToDouble(easy.Min)).Count;
                tmp.GeneralProblemsCount = prob_kpList.FindAll(prob => prob.ProblemTypeId == probType.Id && prob.Difficulty.Value <= Convert.ToDouble(general.Max) && prob.Difficulty.Value > Convert.ToDouble(general.Min)).Count;
                tmp.HardProblemsCount = prob_kpList.FindAll(prob => prob.ProblemTypeId == probType.Id && prob.Difficulty.Value <= Convert.ToDouble(hard.Max) && prob.Difficulty.Value > Convert.ToDouble(hard.Min)).Count;
                probTypeAndDiff.Add(tmp);
            }
            );
            return probTypeAndDiff;
        }

        /// <summary>
        /// 获取待检试题与试题库中试题的最大相似度
        /// </summary>
        /// <param name="problem">待检试题</param>
        /// <param name="topNum">需要查找的最大相似度的数量</param>
        /// <returns>返回具有topNum个试题相似记录的集合，按相似度降序排序</returns>
        public IEnumerable<SimilarProblem> GetMaxSimilarity(Problem problem, int topNum)
        {
            string content;

            //组卷的试题和已存在的试题不查重;组卷相关试题不为空时不检查重复度
            if (problem.PaperID != null)
            {
                return null;
            }
            else
            {
                if (problem.Id != null)
                {
                    Problem problemPool = probDal.FindBy(problem.Id.Value);
                    if (problemPool != null)
                    {
                        if (problemPool.PaperID != null)
                        {
                            return null;
                        }
                    }
                }
            }

            //剔除题面中的换行、空白等，再判断是否为空
            System.Text.RegularExpressions.Regex reg = new Regex("\\s");
            content = reg.Replace(problem.ProContentText, "");

            if (!content.IsNullOrEmpty())
            {

                int length = content.Length;
                //当超过某个相似度则不计算
                double minSimilarity = 0.7;
                // modLength is the largest edit distance that still gives similarity 0.7: for 100
                // characters it is 100 - 70 = 30. A length difference above it alone needs more
                // edits than that, so such candidates cannot qualify.
                int modLength = length - (int)(minSimilarity * length);
                //建立用于保存试题相似记录的有序集合
                SortedSet<SimilarProblem> SimilarProblems = new SortedSet<SimilarProblem>();

                Filter_Problem filter = new Filter_Problem();
                filter.IsNotFixedPaperProblem = true;
                //过滤本题
                filter.NotInProblemIds = problem.Id == null ? new List<int>() : new List<int>() { problem.Id.Value };
                //试题状态为已审核、未审核、审核未通过都在查重范围内，已删除的不查重
                filter.States = new List<Enum_State>() { Enum_State.Audited, Enum_State.NotAudited, Enum_State.FailToPass };
                //题型相同才查重，试题对象中的ProblemType 实际为试题的类型ID
                filter.ProblemType = problem.ProbTypeID;
                List<Problem> problems = probDal.FindBy(filter.ConvertToQuery(), new string[] { "id", "ProContentText" }) as List<Problem>;

                //将试题内容中的空白清除
                problems.ForEach(prob => prob.ProContentText = new Regex("\\s").Replace(prob.ProContentText, ""));

                //优化1：按顺序，先只计算可能性大的试题的编辑距离，如在已经得出相似度为0.7的相似试题时，按已查重试题和待查重试题长度差,越小的可能性越大排序
                //将试题根据试题长度差排序，保证优先算可能性大的试题
                //优化2：有些差距过大的试题不管怎样也不可能成为相似试题，根据计算可知如果题目长度差大于最大短度的30%，则相似度必然小于0.7，可以忽略它们。

                short minDis = Int16.MaxValue;

                //根据长度差为试题排序
                foreach (Problem item in problems.OrderBy(prob => Math.Abs(length - prob.ProContentText.Length)))
                {
                    // Candidates are visited by growing length difference, so the first one over
                    // modLength ends the loop for all that follow.
                    if (Math.Abs(length - item.ProContentText.Length) > modLength)
                    {
                        break;
                    }
                    // Each comparison builds a full edit-distance table, which is why candidates
                    // are filtered by length first.
                    short dis = GetShortestEditDistance(content, item.ProContentText);
                    int len = item.ProContentText.Length > 35 ? 35 : item.ProContentText.Length;

                    // A candidate is kept when its distance is within modLength and below minDis.
                    // Similarity is 1 - dis / length of the checked text, rounded to 3 places: 12
                    // edits on 100 characters give 0.88. Content holds at most the first 35
                    // characters.
                    if (dis < minDis && dis <= modLength)
                    {
                        //根据编辑距离计算相似度
                        SimilarProblems.Add(new SimilarProblem()
                        {
                            ProblemId = item.Id.Value,
                            Similarity = Math.Round(1.0 - dis * 1.0 / length, 3),
                            ShortestEditDistance = dis,
                            Content = item.ProContentText.Substring(0, len)
                        });
                        //如果数量超出则删除最后一个（最大的一个）
                        if (SimilarProblems.Count > topNum)
                        {
                            // When the set grows past topNum its Max entry is dropped; once it
                            // holds topNum entries, minDis becomes that Max entry's distance and
                            // later candidates must beat it. minDis starts at Int16.MaxValue,
                            // 32767, so it filters nothing before then.
                            SimilarProblems.Remove(SimilarProblems.Max);
                        }
                        //如果到达topNum个记录，设置优化条件：最小编辑距离必须明显小于当前最大编辑距离（最小相似度），否则该题的最大相似度直接忽略
                        if (SimilarProblems.Count == topNum)
                        {
                            minDis = SimilarProblems.Max.ShortestEditDistance;
                        }
                    }
                }
                return SimilarProblems;
            }
            return null;
        }

        /// <summary>
        /// Returns ids of audited problems with exactly this KP and type; KpId is not expanded to
        /// children and only the id column is read.
        /// </summary>
        public IEnumerable<int> RetrieveProblemIdsByKPIdAndProblemTypeId(int kpId, int ProblemTypeId)
        {
            Filter_Problem filter = new Filter_Problem()
            {
                KpId = kpId,
                ProblemType = ProblemTypeId,
                State = Enum_State.Audited
            };
            IEnumerable<Problem> problems = probDal.FindBy(filter.ConvertToQuery(), new string[] { "id" });
            IList<int> result = new List<int>();
            foreach (Problem prob in problems)
            {
                result.Add(prob.Id.Value);
            }
            return result;
        }

        /// <summary>
        /// 删除过期试题压缩包
        /// </summary>
        public static void ClearCachedProblemFiles()
        {
            // Call this once at startup. Each call adds a background thread that runs until the process ends.
            Thread t = new Thread(new ThreadStart(ClearCacheThread));
            // A background thread does not keep the process alive once its foreground threads end.
            t.IsBackground = true;
            t.Start();
        }
        /// <summary>
        /// Every clearInterVal it sweeps the cache: each entry idle longer than clearInterVal has
        /// its files listed, its slot set to null and the files and directories deleted. For a
        /// FileName "p12.htm" it removes TempPath/p12.htm and the directory TempPath/p12.files.
        /// Derived paths use GlobleVariable.TempPath, whatever directory GetFile rendered into.
        /// </summary>
        private static void ClearCacheThread()
        {
            SystemBiz.GetThreadPermission();
            while (true)
            {
                List<string> fileNames = new List<string>();
                List<string> dirNames = new List<string>();
                try
                {
                    // Enumerates a copy of the values, because GetFile and Update can write to the
                    // hashtable during the sweep and a Hashtable enumerator fails once the table
                    // changes.
                    foreach (var obj in new ArrayList(problemIDAndFileName.Values))//使用副本对象
                    {
                        if (obj != null)
                        {
                            ProblemFileName problemFileName = (ProblemFileName)obj;
                            // With a LastUseTime of 10:00, an entry is removed by the first sweep
                            // that runs after 10:10.
                            if (problemFileName.LastUseTime < DateTime.Now.AddMilliseconds(-clearInterVal))
                            {
                                try
                                {
                                    if (!problemFileName.FileName.IsNullOrEmpty())
                                    {
                                        // Split('.')[0] keeps the text before the first dot:
                                        // "p12.htm" gives "p12", and "a.b.htm" gives "a".
                                        string fileName = problemFileName.FileName.Split('.')[0];
                                        fileNames.Add(GlobleVariable.TempPath + "/" + fileName + ".htm");
                                        dirNames.Add(GlobleVariable.TempPath + "/" + fileName + ".files");
                                    }
                                    if (!problemFileName.JudgeStandardFileName.IsNullOrEmpty())
                                    {

                                        string judgeStandardFileName = problemFileName.JudgeStandardFileName.Split('.')[0];
                                        fileNames.Add(GlobleVariable.TempPath + "/" + judgeStandardFileName + ".htm");
                                        dirNames.Add(GlobleVariable.TempPath + "/" + judgeStandardFileName + ".files");
                                    }
                                    if (!problemFileName.AttachFileName.IsNullOrEmpty())
                                    {
                                        // The attachment is deleted by its stored name as it is,
                                        // without the TempPath prefix used for the derived names.
                                        fileNames.Add(problemFileName.AttachFileName);
                                        string attachUnZipDirName = problemFileName.AttachFileName.Split('.')[0];
                                        fileNames.Add(GlobleVariable.TempPath + "/" + attachUnZipDirName + ".htm");
                                        dirNames.Add(GlobleVariable.TempPath + "/" + attachUnZipDirName + ".files");
                                    }
                                    // Takes the same entry lock as GetFile, so a cache hit cannot
                                    // copy the names while the slot is reset and the files
                                    // deleted; once the slot is null the next GetFile renders
                                    // fresh files.
                                    lock (problemIDAndFileName[problemFileName.ProblemID])
                                    {
                                        problemIDAndFileName[problemFileName.ProblemID] = null;
                                        foreach (string item in fileNames)
                                        {
                                            if (File.Exists(item))
                                            {
                                                File.Delete(item);
                                            }
                                        }
                                        foreach (string item in dirNames)
                                        {
                                            if (Directory.Exists(item))
                                            {
                                                Directory.Delete(item, true);
                                            }
                                        }
                                    }

                                }
                                catch (Exception expt)
                                {
                                    // A failure on one entry is logged to 缓存日志.log and the sweep
                                    // moves on to the next entry.
                                    FileOperation.WriteToFile(GlobleVariable.TempPath + "/缓存日志.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + expt.Message + "\n", true);
                                }
                                finally
                                {
                                    // The two lists are shared by all entries of a sweep, so they
                                    // are emptied after each entry whether or not its deletion
                                    // succeeded.
                                    fileNames.Clear();
                                    dirNames.Clear();
                                }

                            }

                        }
                    }
                }
                catch (Exception exp)
                {
                    FileOperation.WriteToFile(GlobleVariable.TempPath + "/缓存日志.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + exp.Message + "\n", true);
                }
                finally
                {
                    fileNames.Clear();
                    dirNames.Clear();
                }
                // Sleeps a full interval after each sweep; the loop has no exit, so the thread
                // runs as long as the process.
                Thread.Sleep(clearInterVal);
            }
        }

        /// <summary>
        /// 按照题型清除不需要的附件相关属性
        /// </summary>
        /// <param name="problem"></param>
        private void ClearByProblemType(Problem problem)
        {
            //如果为单选题或多选题
            if (problem.ProbTypeID == 0 || problem.ProbTypeID == 1)
            {
                problem.AttachData = null;
                problem.AttachFileName = null;
                problem.UploadFileExtensionName = problem.DownLoadFileExtensionName = null;
                problem.IsUploadFileSameWithDownloadFile = null;
            }
        }

        /// <summary>
        /// 检查试题的完整性
        /// </summary>
        private ProblemIntegrityInfo GetProblemIntegrityInfo(Problem problem)
        {
            ProblemIntegrityInfo result = new ProblemIntegrityInfo();
            if (problem.ProContentText.IsNullOrEmpty())
            {
                result.InfoDetail.Add("错误：试题必须拥有题面");
            }
            if (problem.ProbTypeID == 0)
            {
                // A type 0 answer must be one letter, a to z; a missing answer is reported too.
                if ((problem.Answer == null || problem.Answer.Length != 1) || (problem.Answer.ToLower()[0] > 'z' || problem.Answer.ToLower()[0] < 'a'))
                {
                    result.InfoDetail.Add("错误 ：答案格式不正确，单选题答案只能为一个英文字母");
                }
            }
            else if (problem.ProbTypeID == 1)
            {
                string ansString = (problem.Answer ?? "").ToLower().Replace("\x1F", "");
                for (int i = 0; i < ansString.Length; i++)
                {
                    if (ansString[i] > 'z' || ansString[i] < 'a')
                    {
                        result.InfoDetail.Add("错误 ：答案格式不正确，多选题答案只能为若干个英文字母");
                        break;
                    }
                }
            }
            else if (problem.ProbTypeID == 2)
            {
                if (problem.UploadFileExtensionName.IsNullOrEmpty())
                {
                    result.InfoDetail.Add("错误 ：操作题必须指定上传文件类型");
                }
            }
            else if (problem.ProbTypeID == 4 || problem.ProbTypeID == 5)
            {
                int fileCount = problem.Answer.Split('\x001F').Length;
                if (fileCount != problem.FiledCount)
                {
                    result.InfoDetail.Add("错误 ：实际答案数与答案项数不一致");
                }
            }
            // IsIntegrity is false once any message exists; InfoType is "错误" when a message starts
            // with that prefix, otherwise "警告".
            if (result.InfoDetail.Count > 0)
            {
                result.IsIntegrity = false;
                if (result.InfoDetail.Exists(info => info.StartsWith("错误")))
                {
                    result.InfoType = "错误";
                }
                else
                {
                    result.InfoType = "警告";
                }
            }
            else
            {
                result.IsIntegrity = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the extend property rows stored for one problem id through a local
        /// ProblemExtendPropertiesDAL.
        /// </summary>
        private List<ProblemExtendProperties> GetExtendProperties(int problemId)
        {
            ProblemExtendPropertiesDAL extendPropertyDAL = new ProblemExtendPropertiesDAL();
            Filter_ExtendProperty filter = new Filter_ExtendProperty()
            {
                ProblemId = problemId
            };
            List<ProblemExtendProperties> result = extendPropertyDAL.FindBy(filter.ConvertToQuery()) as List<ProblemExtendProperties>;
            return result;
        }

        /// <summary>
        /// 检查试题是否已经存在
        /// </summary>
        /// <param name="problem"></param>
        /// <returns></returns>
        private bool CheckExist(Problem problem)
        {
            bool result = false;
            //如果paperId为空则一般查重。否则不查重
            if (problem.PaperID == null)
            {
                if (problem.Id != null)
                {
                    Problem problemPool = probDal.FindBy(problem.Id.Value);
                    if (problemPool != null)
                    {
                        if (problemPool.PaperID != null)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }


            string content = problem.ProContentText;
            if (!content.IsNullOrEmpty())
            {
                ProblemContentDAL problemContentDAL = new ProblemContentDAL();
                //计算指纹算法     
                problem.FingerPrintCode = GetProblemFingerPrintCode(content);
                Filter_ProContent filter = new Filter_ProContent();
                filter.FingerPrintCode = problem.FingerPrintCode;
                filter.ProblemIDNotEqual = problem.Id;
                List<int> sameFingerPrintProblemIds = problemContentDAL.FindBy(filter.ConvertToQuery()).ToList().ConvertAll(item => item.ProblemID.Value);
                Filter_Problem filter_Problem = new Filter_Problem();
                filter_Problem.ProblemIds = sameFingerPrintProblemIds;
                filter_Problem.State = Enum_State.Audited;
                result = probDal.Count(filter_Problem.ConvertToQuery()) > 0;
            }
            return result;
        }

        /// <summary>
        /// 判断是否可以直接删除
        /// </summary>
        private bool CheckUsed(int problemId)
        {
            Problem tempProblem = probDal.FindBy(problemId, null, true);
            if (tempProblem != null)
            {

                // Comparisons with a null count are false in C#, so null UsedCount and
                // GenerateTimes count as unused.
                if (tempProblem.UsedCount > 0 || tempProblem.GenerateTimes > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        private void LogicalDelete(IEnumerable<int> problemIds)
        {
            foreach (int problemId in problemIds)
            {
                LogicalDelete(problemId);
            }
        }
        /// <summary>
        /// Saves a Problem carrying only the id and state DeletedButKept through SaveProperty, so
        /// the row stays in place.
        /// </summary>
        private void LogicalDelete(int problemId)
        {
            //进行逻辑删除
            Problem tmpProblem = new Problem(problemId)
            {
                State = Enum_State.DeletedButKept
            };
            probDal.SaveProperty(tmpProblem);
        }

        /// <summary>
        /// Lists the audited problem types and counts, per type, distinct ids among audited Prob_KP
        /// rows, restricted to kpIds when given. The same filter object is reused with
        /// ProblemTypeId changed for each type, one count query per type.
        /// </summary>
        private List<ProblemTypeCount> GetProblemTypeCountInfo(IEnumerable<int> kpIds = null)
        {
            List<ProblemTypeCount> problemTypeCount = new List<ProblemTypeCount>();
            problemTypeCount.Clear();
            Filter_Prob_KP f_prob_kp = new Filter_Prob_KP();
            f_prob_kp.State = Enum_State.Audited;
            f_prob_kp.KPIds = kpIds;
            ProblemTypeDAL ptdal = new ProblemTypeDAL();
            Filter_ProblemType filter_VirtureType = new Filter_ProblemType();
            filter_VirtureType.State = Enum_State.Audited;
            (ptdal.FindBy(filter_VirtureType.ConvertToQuery()) as List<ProblemType>).ForEach(problemtype =>
            {
                problemTypeCount.Add(new ProblemTypeCount() { ProblemTypeID = problemtype.Id.Value, ProblemTypeName = problemtype.Name });
            });//获取所有虚拟类型
            Prob_KPDAL prob_KpDal = new Prob_KPDAL();
            problemTypeCount.ForEach(probType =>
            {
                f_prob_kp.ProblemTypeId = probType.ProblemTypeID;
                probType.ProblemsCount = prob_KpDal.CountWithDistinct(f_prob_kp.ConvertToQuery(), new string[] { "id" });
            });
            return problemTypeCount;
        }

        /// <summary>
        /// Rebuilds the shared KP list in place: for each audited KP, one Count query per audited
        /// problem type, so 50 KPs and 6 types make 300 queries. These counts use Count, not
        /// CountWithDistinct as the type totals do. Callers already holding the list see it emptied
        /// and refilled.
        /// </summary>
        private void GetProblemCountInKP()
        {
            KPTypeProblemCount tmp;

            kpTypeProbCountList_ForPaperParam_Pro.Clear();
            ProblemTypeDAL ptdal = new ProblemTypeDAL();
            Filter_ProblemType filter_VirtureType = new Filter_ProblemType();
            filter_VirtureType.State = Enum_State.Audited;
            List<ProblemType> problemTypeList = ptdal.FindBy(filter_VirtureType.ConvertToQuery()) as List<ProblemType>;//获取所有虚拟类型
            KPDAL kpDal = new KPDAL();
            Query query = new Filter_KP() { State = Enum_State.Audited }.ConvertToQuery();
            List<KP> KPList; //获取所有知识点
            KPList = kpDal.FindBy(query) as List<KP>;
            Filter_Prob_KP filter_prob_kp = new Filter_Prob_KP() { State = Enum_State.Audited };
            KPList.ForEach(kp =>
            {
                filter_prob_kp.KPID = kp.Id;
                tmp = new KPTypeProblemCount();
                tmp.KPID = kp.Id.Value;
                tmp.KPName = kp.KPName;
                tmp.ProblemTypeCountList = new List<ProblemTypeCount>();
                tmp.FullPath = kp.FullPath;
                problemTypeList.ForEach(probType =>
                {
                    filter_prob_kp.ProblemTypeId = probType.Id;
                    tmp.ProblemTypeCountList.Add(new ProblemTypeCount()
                    {
                        ProblemTypeID = probType.Id.Value,
                        ProblemTypeName = probType.Name,
                        ProblemsCount = probKpDal.Count(filter_prob_kp.ConvertToQuery())
                    });
                });
                kpTypeProbCountList_ForPaperParam_Pro.Add(tmp);
            });
        }



        /// <summary>
        /// 返回文本的指纹信息（转化为半角，并去除空白、括号和下划线）
        /// </summary>
        public string GetProblemFingerPrintCode(string content)
        {
            content = content.ToDBC();
            content = content.Replace(' '.ToString(), "")
                                           .Replace('\t'.ToString(), "")
                                           .Replace("\x001F", "")
                                           .Replace('\n'.ToString(), "")
                                           .Replace('\r'.ToString(), "")
                                           .Replace('\v'.ToString(), "")
                                           .Replace("(", "")
                                           .Replace(")", "")
                                           .Replace("_", "");
            return Security.MD5.Encrypt(content);
        }

        /// <summary>
        /// Sets the fields a new row starts with: creation time now, the given state, zero counters
        /// and discrimination, UsageID 1, ModifiedDifficulty equal to Difficulty, and DoneTime 120.
        /// Author is the given one or, when null, the current user's real name. An existing GUID is
        /// kept; an empty one gets a new Guid in "N" form, 32 hex digits without hyphens.
        /// </summary>
        private void GetDefaultProperty(Problem problem, Enum_State state = Enum_State.NotAudited, string author = null)
        {
            problem.CreatedTime = DateTime.Now;
            problem.State = state;
            // 抽题次数,生成次数(生成的试卷份数,初始0),答对数(初始为0),答错数(初始为0)
            problem.WrongCount = problem.RightCount = problem.GenerateTimes = 0;
            problem.UsageID = 1;
            problem.Discrimination = 0;
            problem.ModifiedDifficulty = problem.Difficulty;
            problem.ModifiedDiscrimination = 0;
            problem.DoneTime = 2 * 60;
            if (author == null)
                problem.Author = currentRealName;
            else
                problem.Author = author;
            if (string.IsNullOrEmpty(problem.GUID))
            {
                problem.GUID = Guid.NewGuid().ToString("N");
            }
        }
        #region 试题查重

        //私有方法，比较a和b哪个小，返回较小的一个
        private short Min(int a, int b)
        {
            // Returns the smaller of two ints as a short, for the short table in
            // GetShortestEditDistance.
            return (short)(a < b ? a : b);
        }

        /// <summary>
        /// 求从源字符串更改为目标字符串的最短编辑距离
        /// </summary>
        /// <param name="source">源字符串</param>
        /// <param name="destination">目标字符串</param>
        /// <returns>返回更改源字符串到目标字符串的最小修改次数（相似度）</returns>
        private short GetShortestEditDistance(string source, string destination)
        {
            int max = source.Length > destination.Length ? source.Length : destination.Length;
            //建立动态规划表
            short[,] dpList = new short[max + 1, max + 1];
            //初始化动态规划表第一行和第一列
            for (short i = 0; i <= max; i++)
            {
                // Row and column zero hold the cost of reaching a prefix from nothing: i
                // insertions or deletions.
                dpList[i, 0] = dpList[0, i] = i;
            }
            //填充动态规划表
            for (short i = 1; i <= source.Length; i++)
            {
                for (short j = 1; j <= destination.Length; j++)
                {
                    // Equal characters carry the diagonal cost over; otherwise the cell is one
                    // more than the cheapest of insertion, deletion and substitution.
                    if (source[i - 1] == destination[j - 1])
                    {
                        dpList[i, j] = dpList[i - 1, j - 1];
                    }
                    else
                    {
                        dpList[i, j] = Min(dpList[i, j - 1] + 1, Min(dpList[i - 1, j] + 1, dpList[i - 1, j - 1] + 1));
                    }
                }
            }
            return dpList[source.Length, destination.Length];
        }
        #endregion
    }
}
