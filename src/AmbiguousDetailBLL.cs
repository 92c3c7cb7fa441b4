/*
 * Serves the marking workflow for answers scored by several markers. It loads one ambiguity record
 * with its markers' display names and pages through an exam's records. It also produces progress
 * counts for each review round and each role, and resolves a final score from two or three marks.
 * Most counting methods build a filter object, convert it to a query and return the Count or Sum
 * of a DAL held in a static field; one count runs a grouped SQL statement directly.
 * TryGetFinalScore pairs the marks and keeps the pairs whose difference is within the allowed
 * limit. It hands those pairs to GetFinalScore, whose DiffInfo result is copied onto the record
 * together with the score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;
using Framework.SQL;
using System.Data.SqlClient;
using System.Data;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Business logic for AmbiguousDetails records, covering lookup with names, paged listing,
    /// progress counts and final-score resolution. This class's own fields are static DAL objects
    /// and constants, so its methods keep no per-instance state between calls.
    /// </summary>
    public class AmbiguousDetailBLL : BLL_Root
    {
        /// <summary>
        /// The DAL objects are static, so every AmbiguousDetailBLL instance shares one of each.
        /// User, exam and knowledge-point lookups go through UserBLL, ExamBLL and JudgeManageBLL
        /// instead.
        /// </summary>
        private static AmbiguousDetailsDAL ambiguousDetailsDAL = new AmbiguousDetailsDAL();
        private static BELDARIO.Exam.SQLServerDAL.JudgeDetailDAL judgeDetailDAL = new JudgeDetailDAL();
        private static BELDARIO.Exam.SQLServerDAL.AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();
        private static BELDARIO.Exam.SQLServerDAL.JudgeGroupAndUserBindinfosDAL judgeGroupAndUserBindinfosDAL = new JudgeGroupAndUserBindinfosDAL();
        private static BELDARIO.Exam.SQLServerDAL.ExamDAL examDAL = new ExamDAL();
        /// <summary>
        /// Fallback used in the SQL counts when the exam has no LeastNumberOfJudgersPerASD set,
        /// the same 2 markers per answer that GetLeastNumberOfJudgersPerASD falls back to.
        /// </summary>
        private static int LeastNumberOfJudgersPerASD_Default = 2;

        /// <summary>
        /// Sentinel that TryGetFinalScore writes into FinalScore before evaluating. It stays there
        /// when no pair of marks is within the allowed difference, so callers can tell an
        /// unresolved record from a computed score.
        /// </summary>
        public const double DefaultFinalScoreFlag = -3;

        #region ctor
        public AmbiguousDetailBLL()
            : base()
        {
        }

        public AmbiguousDetailBLL(int UserID)
            : base(UserID)
        {
        }
        #endregion

        #region method

        /// <summary>
        /// Loads one ambiguity record by ID and fills in display names for the group leader, the
        /// specialist and up to three markers, each formatted as UserName(RealName). Returns null
        /// when the DAL finds no record; otherwise it returns the same object the DAL returned,
        /// with the name fields set.
        /// </summary>
        public AmbiguousDetails Retrieve(int ID)
        {
            AmbiguousDetails ambiguousDetails = ambiguousDetailsDAL.FindBy(ID);
            AmbiguousDetails result = null;
            if (ambiguousDetails != null)
            {
                result = ambiguousDetails;


                // Unset roles become 0 here and are removed by the Where below, so the user lookup
                // is one batched call for only the IDs that are present. Example: Judger_1=12,
                // Judger_2=15 and the rest null give the list 0,0,12,15,0, and users 12 and 15 are
                // fetched.
                List<int> usersIDs = new List<int> { (ambiguousDetails.GroupLeaderUserID == null ? 0 : (int)ambiguousDetails.GroupLeaderUserID),
                                                (ambiguousDetails.Specialist == null ? 0 : (int)ambiguousDetails.Specialist),
                                                (ambiguousDetails.Judger_1 == null ? 0 : (int)ambiguousDetails.Judger_1),
                                                (ambiguousDetails.Judger_2 == null ? 0 : (int)ambiguousDetails.Judger_2),
                                                (ambiguousDetails.Judger_3 == null ? 0 : (int)ambiguousDetails.Judger_3)};
                List<UserInfo> users = (new UserBLL()).Retrieve(usersIDs.Where(x => x != 0).ToList());
                if (ambiguousDetails.Judger_1 != null)
                {
                    // Single throws when the batch lookup returned no user with this ID, or more
                    // than one, so each assigned role must match exactly one returned user.
                    UserInfo user = users.Single(x => x.Id.Value == ambiguousDetails.Judger_1.Value);
                    ambiguousDetails.UserName_1 = string.Format("{0}({1})", user.UserName, user.RealName);
                }
                if (ambiguousDetails.Judger_2 != null)
                {
                    UserInfo user = users.Single(x => x.Id.Value == ambiguousDetails.Judger_2.Value);
                    ambiguousDetails.UserName_2 = string.Format("{0}({1})", user.UserName, user.RealName);
                }
                if (ambiguousDetails.Judger_3 != null)
                {
                    UserInfo user = users.Single(x => x.Id.Value == ambiguousDetails.Judger_3.Value);
                    ambiguousDetails.UserName_3 = string.Format("{0}({1})", user.UserName, user.RealName);
                }
                // The leader and the specialist use the same lookup and format but write to
                // GroupLeaderName and ProficientName instead of the numbered UserName fields.
                if (ambiguousDetails.GroupLeaderUserID != null)
                {
                    UserInfo user = users.Single(x => x.Id.Value == ambiguousDetails.GroupLeaderUserID.Value);
                    ambiguousDetails.GroupLeaderName = string.Format("{0}({1})", user.UserName, user.RealName);
                }
                if (ambiguousDetails.Specialist != null)
                {
                    UserInfo user = users.Single(x => x.Id.Value == ambiguousDetails.Specialist.Value);
                    ambiguousDetails.ProficientName = string.Format("{0}({1})", user.UserName, user.RealName);
                }

            }
            return result;
        }


        /// <summary>
        /// Returns one page of an exam's ambiguity records; the DAL sets total to the number of
        /// matches across all pages. The caller's filter object is reused and modified, so its
        /// ExamID and score flags are changed on return.
        /// </summary>
        public IList<AmbiguousDetails> RetrieveAmbiguousDetail(int ExamID, int pageNum, int RowsPerPage, out int total,
                Filter_AmbiguousDetails f_ambig = null, string OrderByClause = "")
        {
            total = 0;

            if (f_ambig == null)
            {
                f_ambig = new Filter_AmbiguousDetails();
            }

            // Overwrites any ExamID already on the passed filter, so the ExamID argument decides
            // the exam.
            f_ambig.ExamID = ExamID;

            Exams exam;
            // The exam is read only for LeastNumberOfJudgersPerASD, which RetrieveDetails hands
            // back through the out parameter.
            new ExamBLL().RetrieveDetails(ExamID, out exam);

            int? LeastNumberOfJudgersPerASD = exam.LeastNumberOfJudgersPerASD;

            //一般是客观题
            f_ambig.Score1IsNull = false;
            f_ambig.Score2IsNull = false;

            //如果是三个评审,额外限制范围
            if (LeastNumberOfJudgersPerASD == 3)
            {
                // A null requirement does not equal 3, so an exam without the setting gets only
                // the first two score flags, the same as an exam set to 2.
                f_ambig.Score3IsNull = false;
            }


            // All filter criteria are added as And criteria. The order clause is added only when a
            // non-empty string is given, and that string is passed to OrderByClause unchanged.
            Query q = new Query();
            q.AddAndCriterion(f_ambig.GetCriterions());
            if (!string.IsNullOrEmpty(OrderByClause))
            {
                q.AddOrderByClause(new OrderByClause(OrderByClause, true));
            }

            // The DAL takes a 1-based start row. Page 3 with 20 rows per page starts at (3-1)*20+1
            // = 41, and page 1 starts at row 1.
            return ambiguousDetailsDAL.FindBy(q, (pageNum - 1) * RowsPerPage + 1, RowsPerPage, out total);
        }

        #region help method

        /// <summary>
        /// 为设置ExamInfo的到了默认值后的值
        /// </summary>
        private int GetLeastNumberOfJudgersPerASD(int ExamID)
        {
            // A set value is returned as it is, including values other than 2 and 3. Only a null
            // setting is replaced by 2.
            Exams exam;
            new ExamBLL().RetrieveDetails(ExamID, out exam);

            int? LeastNumberOfJudgersPerASD = exam.LeastNumberOfJudgersPerASD;
            if (LeastNumberOfJudgersPerASD == null)
            {
                return 2;
            }
            else
            {
                return LeastNumberOfJudgersPerASD.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Returns the smallest absolute gap between any two entries. Every ordered pair i≠j is
        /// visited, so each gap is added twice, which leaves the minimum unchanged. Example: 70, 74
        /// and 71 give gaps 4, 1 and 3, each twice, and the method returns 1. With fewer than two
        /// entries the gap list is empty and Min throws InvalidOperationException.
        /// </summary>
        private double MinDiffrence(List<double> d)
        {
            List<double> diffs = new List<double>();
            for (int i = 0; i < d.Count; i++)
            {
                for (int j = 0; j < d.Count; j++)
                {
                    if (i != j)
                    {
                        diffs.Add(Math.Abs(d[i] - d[j]));
                    }
                }
            }

            return diffs.Min();
        }
        /// <summary>
        /// Packs two marks, plus a third only when score_3 has a value, into a list in argument
        /// order, so the result always has 2 or 3 entries.
        /// </summary>
        private List<double> ToList(double score_1, double score_2, double? score_3 = null)
        {
            List<double> list = new List<double>();
            list.Add(score_1);
            list.Add(score_2);
            if (score_3.HasValue)
            {
                list.Add(score_3.Value);
            }
            return list;
        }
        #endregion

        #region method for statistics
        /// <summary>
        /// 由督导组成员评阅统计
        /// </summary>
        public int CountOfAmbiguousFromJGroupMembers(int ExamID, int? JGroupID = null)
        {
            // Counts the exam's ambiguity records for the optional group with NoAmbiguousIsNull
            // set. CountJudgedButHasAmbiguousForGroups and CountJudgedAndHasAmbiguousOfRound1
            // build the same three criteria, so all three return the same number for the same
            // arguments.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,

                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 统计第一次评审准备评审总数,包含备选
        /// </summary>
        public int CountOfAmbiguousFromFirstTrial(int ExamID, int? JGroupID = null)
        {
            // Builds one query whose operator is Or. The first filter's criteria (exam, group,
            // NoAmbiguousIsNull) are added as And criteria and the second filter's (Disposed false
            // with DisposedIsNull) as Or criteria. Query decides how the two sets are combined in
            // SQL. The second filter sets no exam or group of its own.
            Query query = new Query();
            query.QueryOperator = Query.Enum_QueryOperator.Or;


            Filter_AmbiguousDetails filter_completed = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,
                NoAmbiguousIsNull = true
            };

            Filter_AmbiguousDetails filter_disposed = new Filter_AmbiguousDetails()
            {
                Disposed = false,
                DisposedIsNull = true
            };
            query.AddAndCriterion(filter_completed.GetCriterions());
            query.AddOrCriterion(filter_disposed.GetCriterions());

            return ambiguousDetailsDAL.Count(query);
        }


        /// <summary>
        /// 统计督导组评阅数量,有歧义的也包含在内,加上客观题,返回次数总计
        /// </summary>
        public int CountJudgingForGroups(int ExamID, int? JGroupID = null)
        {
            // Counts distinct AnswerSheetDetailID values among the matching JudgeDetail rows, so
            // an answer with rows from three markers adds one to the count, not three.
            Filter_JudgeDetail filter = new Filter_JudgeDetail()
            {
                ExamID = ExamID,
                JGroupID = JGroupID,
                ScoreIsNull = true
            };

            return judgeDetailDAL.CountWithDistinct(filter.ConvertToQuery(), new[] {
                "AnswerSheetDetailID"
            });
        }


        /// <summary>
        /// 统计督导组评阅数量,只统计刚好符合的项次,去除歧义,加上客观题,返回次数总计
        /// </summary>
        public int CountJudgedForGroups(int ExamID, int? JGroupID = null)
        {
            // Counts answers whose number of non-null scores in JudgeDetails equals the exam's
            // LeastNumberOfJudgersPerASD, or LeastNumberOfJudgersPerASD_Default when that column
            // is null. COUNT(Score) skips NULL scores, so a row that has no score yet does not
            // count toward the total. Example: with a requirement of 3, an answer with 3 scores is
            // counted, while one with 2 or 4 is not, because the test is equality.
            string cmdText = string.Empty;
            if (JGroupID == null)
            {
                // This branch covers every JudgeDetails row of the exam; the group branch below
                // differs only by its added JGroupID condition. If no ExamInfo row has this ID,
                // the subquery yields no value, the HAVING comparison is never true and the count
                // is 0.
                cmdText = string.Format(@"select COUNT(b)  
                                from ( SELECT 	[AnswerSheetDetailID] as b 
		                                FROM [dbo].[JudgeDetails]  
		                                where ExamId={0}  
		                                group by AnswerSheetDetailID 
		                                having COUNT(Score)=(SELECT ISNULL([LeastNumberOfJudgersPerASD],{1}) 
							                                FROM [dbo].[ExamInfo]
							                                where ID={0})) a",
                             ExamID, LeastNumberOfJudgersPerASD_Default);
            }
            else
            {
                cmdText = string.Format(@"select COUNT(b)  
                                from ( SELECT 	[AnswerSheetDetailID] as b 
		                                FROM [dbo].[JudgeDetails]  
		                                where ExamId={0} and JGroupID={1}  
		                                group by AnswerSheetDetailID 
		                                having COUNT(Score)=(SELECT ISNULL([LeastNumberOfJudgersPerASD],{2}) 
							                                FROM [dbo].[ExamInfo]
							                                where ID={0})) a",
                                  ExamID, (int)JGroupID, LeastNumberOfJudgersPerASD_Default);
            }

            // ExecuteScalar returns the single COUNT value as an object, which is unboxed to int.
            // COUNT over no groups yields 0 rather than NULL, so an exam with no finished answers
            // returns 0.
            return (int)SqlHelper.ExecuteScalar(ConnectionClass.ConnectionString, CommandType.Text, cmdText);
        }

        /// <summary>
        /// 获取存在歧义或者被处置的试题数
        /// </summary>
        public int CountJudgedButHasAmbiguousForGroups(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,
                NoAmbiguousIsNull = true,
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }
        /// <summary>
        ///统计督导组总任务数
        /// </summary>
        public int CountTotalTaskForGroups(int ExamID, int? JGroupID = null, int? UserID = null)
        {
            // Sums the AllocatedTotalASD column over the binding rows that match the exam and the
            // optional group and user.
            Filter_JudgeGroupAndUserBindinfos filter = new Filter_JudgeGroupAndUserBindinfos()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,
                UserID = UserID
            };

            string fieldName = "AllocatedTotalASD";
            return judgeGroupAndUserBindinfosDAL.Sum(filter.ConvertToQuery(), fieldName);
        }

        /// <summary>
        /// 统计督导组剩余评审任务
        /// </summary>
        public int CountRemainderForGroups(int ExamID, int? JGroupID = null, int? UserID = null)
        {
            Filter_JudgeGroupAndUserBindinfos filter = new Filter_JudgeGroupAndUserBindinfos()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,
                UserID = UserID
            };

            string fieldName = "AllocatedTotalASD";
            // Runs two separate Sum queries with the same filter and returns allocated minus done.
            // Example: 120 allocated and 45 done return 75. Nothing limits the difference, so a
            // done total above the allocated total gives a negative number.
            int total = judgeGroupAndUserBindinfosDAL.Sum(filter.ConvertToQuery(), fieldName);

            string fieldName_2 = "DoneASD";
            int done = judgeGroupAndUserBindinfosDAL.Sum(filter.ConvertToQuery(), fieldName_2);

            return total - done;
        }

        /// <summary>
        /// 统计督导组评阅数,根据MGBindinfo的计数器
        /// </summary>
        public int CountJudgedForGroupsByCounter(int ExamID, int? JGroupID = null, int? UserID = null)
        {
            // Uses the same filter as CountTotalTaskForGroups but sums the DoneASD counter.
            // CountJudgedForGroups counts scored rows in JudgeDetails instead.
            Filter_JudgeGroupAndUserBindinfos filter = new Filter_JudgeGroupAndUserBindinfos()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID,
                UserID = UserID
            };

            string fieldName = "DoneASD";
            return judgeGroupAndUserBindinfosDAL.Sum(filter.ConvertToQuery(), fieldName);
        }

        /// <summary>
        /// 督导组长活去判别阶段
        /// </summary>
        public int CountJudingForGroupLeaders(int ExamID, int? JudgeGroupID = null, int? GroupLeaderUserID = null)
        {
            // The leader counts select records by ProcessPhase. This one uses 组长判别 together with
            // the optional group and leader IDs and the NoAmbiguousIsNull flag.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JudgeGroupID,
                GroupLeaderUserID = GroupLeaderUserID,
                ProcessPhase = Enum_ASDJudgePhase.组长判别,
                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 督导组长活去判别阶段之后的的项次
        /// </summary>
        public int CountJudgedForGroupLeaders(int ExamID, int? JudgeGroupID = null, int? GroupLeaderUserID = null)
        {
            // ProcessPhase_GT is given 组长判别 where the count above sets the exact ProcessPhase
            // field, so one count covers the phases the filter places after that one.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JudgeGroupID,
                GroupLeaderUserID = GroupLeaderUserID,
                ProcessPhase_GT = Enum_ASDJudgePhase.组长判别,
                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }


        /// <summary>
        /// 督导组长剩余项次
        /// </summary>
        public int CountRemainderForGroupLeaders(int ExamID, int? JudgeGroupID = null)
        {
            // Selects phase 集体评议 by exam and group only; unlike the two counts above, it takes no
            // leader ID.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JudgeGroupID,
                ProcessPhase = Enum_ASDJudgePhase.集体评议,
                NoAmbiguousIsNull = true
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 统计督导组长评阅数量,有歧义的也包含在内,加上客观题,返回次数总计
        /// </summary>
        public int CountJudgedButHasAmbiguousForGroupLeaders(int ExamID, int? JudgeGroupID = null, int? GroupLeaderUserID = null)
        {
            // Selects phase 组长已处置 with DisposedIsNull set, and sets no NoAmbiguousIsNull flag.
            // CountRemainderForProficient uses the same phase and flag, with the specialist in
            // place of the leader.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JudgeGroupID,
                GroupLeaderUserID = GroupLeaderUserID,
                ProcessPhase = Enum_ASDJudgePhase.组长已处置,
                DisposedIsNull = true,
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        public int CountTotalForProficient(int ExamID)
        {
            // Counts the exam's records with IsInExpertPool and NoAmbiguousIsNull set, with no
            // group or specialist restriction.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                IsInExpertPool = true,
                NoAmbiguousIsNull = true,
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }



        /// <summary>
        /// 统计专家正在评阅
        /// </summary>
        public int CountJudgingForProficient(int ExamID, int? JudgeGroupID = null, int? ProficientUserID = null)
        {
            // The specialist counts mirror the leader counts. ProficientUserID goes into the
            // Specialist field, and phase 专家判别 selects records still under the specialist's
            // review.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                Specialist = ProficientUserID,
                JudgeGroupID = JudgeGroupID,

                ProcessPhase = Enum_ASDJudgePhase.专家判别,
                NoAmbiguousIsNull = true
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }



        /// <summary>
        /// 统计专家已经评阅
        /// </summary>
        public int CountJudgedForProficient(int ExamID, int? JudgeGroupID = null, int? ProficientUserID = null)
        {
            // Phase 专家已处置 selects the records that have reached the specialist's finished phase.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                Specialist = ProficientUserID,
                JudgeGroupID = JudgeGroupID,

                ProcessPhase = Enum_ASDJudgePhase.专家已处置,
                NoAmbiguousIsNull = true
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 统计专家剩余项次
        /// </summary>
        public int CountRemainderForProficient(int ExamID, int? JudgeGroupID = null, int? ProficientUserID = null)
        {
            // Phase 组长已处置 with DisposedIsNull set forms this remainder. CountRemainderOfRound3
            // uses the same phase and flag with NoAmbiguousIsNull added and no specialist ID.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                Specialist = ProficientUserID,
                JudgeGroupID = JudgeGroupID,
                ProcessPhase = Enum_ASDJudgePhase.组长已处置,
                DisposedIsNull = true
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }


        /// <summary>
        /// 统计第一轮评审总数,分组包含备选
        /// </summary>
        public int CountTotalOfRound1(int ExamID, int? JGroupID = null)
        {
            // Without a group, the count covers every answer of the exam that needs manual
            // marking. With a group, the group's KP IDs from JudgeManageBLL restrict the count to
            // those IDs.
            JudgeManageBLL judgeBll = new JudgeManageBLL();
            int answerSheetDetailCount = 0;
            if (JGroupID == null)
            {
                answerSheetDetailCount = judgeBll.CountTotalNeedManualJudge(ExamID);
            }
            else
            {
                IEnumerable<int> KPIds = judgeBll.GetKpIDsByJGroupID((int)JGroupID);
                answerSheetDetailCount = judgeBll.CountTotalNeedManualJudge(ExamID, KPIds.ToList());
            }

            return answerSheetDetailCount;
        }

        /// <summary>
        /// 统计第一轮正在评阅
        /// </summary>
        public int CountJudgingOfRound1(int ExamID, int? JGroupID = null)
        {
            // The in-progress figure is derived rather than stored: the total to be marked minus
            // the answers that already have an ambiguity record, minus those still remaining.
            // Example: 500 in total, 320 records and 100 remaining give 80. For a group, the KP
            // IDs are looked up twice, once by the total and once by the remainder.
            int totalCount = CountTotalOfRound1(ExamID, JGroupID);
            // c1 counts every ambiguity record of the exam and group, with no phase or flag
            // criteria.
            int c1 = ambiguousDetailsDAL.Count(new Filter_AmbiguousDetails()
            {
                ExamID = ExamID,
                JudgeGroupID = JGroupID
            }.ConvertToQuery());
            int c3 = CountRemainderOfRound1(ExamID, JGroupID);

            return totalCount - c1 - c3;
        }

        /// <summary>
        /// 统计第一轮剩余项次
        /// </summary>
        public int CountRemainderOfRound1(int ExamID, int? JGroupID = null)
        {
            // Counts answer-sheet items that are not objective (IsObject false), have been
            // submitted and have IsProcessingJudgeIsNull set; these form the first-round
            // remainder.
            Filter_AnswerSheetDetail filter_answerdetail = new Filter_AnswerSheetDetail()
            {
                ExamID = ExamID,
                IsObject = false,

                HasSubmit = true,
                IsProcessingJudgeIsNull = true
            };

            if (JGroupID != null)
            {
                // A group restricts the count to its KP IDs, the same lookup CountTotalOfRound1
                // uses, so the total and the remainder cover the same items.
                JudgeManageBLL judgeBll = new JudgeManageBLL();
                IEnumerable<int> KPIds = judgeBll.GetKpIDsByJGroupID((int)JGroupID);
                filter_answerdetail.KPIds = KPIds.ToList();
            }

            return answerSheetDetailDAL.Count(filter_answerdetail.ConvertToQuery());
        }



        /// <summary>
        /// 统计第一轮完成已处置
        /// </summary>
        public int CountJudgedAndHasAmbiguousOfRound1(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {

                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true
            };

            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 统计第一轮完成不存在歧义的
        /// </summary>
        public int CountJudgedAndHasnotAmbiguousOfRound1(int ExamID, int? JGroupID = null)
        {
            // Sets NoAmbiguous to true rather than the NoAmbiguousIsNull flag that the other round
            // counts use.
            Filter_AmbiguousDetails filter_answerdetail = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguous = true
            };


            return ambiguousDetailsDAL.Count(filter_answerdetail.ConvertToQuery());
        }


        /// <summary>
        /// The round-two counts reuse the leader phases, each with NoAmbiguousIsNull and an exam
        /// and optional group scope: 组长判别 for in progress and 集体评议 for remaining. Records flagged
        /// IsInExpertPool count as the ambiguous total, and 组长已处置 with Disposed true counts as the
        /// settled total.
        /// </summary>
        public int CountJudgingOfRound2(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase= Enum_ASDJudgePhase.组长判别
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }


        public int CountRemainderOfRound2(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase = Enum_ASDJudgePhase.集体评议
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }
        public int CountJudgedAndHasAmbiguousOfRound2(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                IsInExpertPool = true,
                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        public int CountJudgedAndHasnotAmbiguousOfRound2(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase = Enum_ASDJudgePhase.组长已处置,
                Disposed = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// The round-three counts follow the specialist phases: 专家判别, then 组长已处置 with
        /// DisposedIsNull, then 专家已处置. Each also sets NoAmbiguousIsNull and is scoped by exam and
        /// optional group rather than by specialist.
        /// </summary>
        public int CountJudgingOfRound3(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase=Enum_ASDJudgePhase.专家判别
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }
        public int CountRemainderOfRound3(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase=Enum_ASDJudgePhase.组长已处置,
                DisposedIsNull=true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }
        public int CountJudgedOfRound3(int ExamID, int? JGroupID = null)
        {
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails()
            {
                JudgeGroupID = JGroupID,
                ExamID = ExamID,
                NoAmbiguousIsNull = true,
                ProcessPhase=Enum_ASDJudgePhase.专家已处置
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 按考试计算,统计第一轮已经完成评阅数
        /// </summary>
        public int CountJudgedOnRounded1ByExamID(int ExamID)
        {
            // Counts JudgeDetail rows, not distinct answers, whose Disposed flag is true, so an
            // answer with several disposed marks adds one for each row.
            Filter_JudgeDetail filter = new Filter_JudgeDetail
            {
                ExamID = ExamID,
                Disposed = true
            };
            return judgeDetailDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 按考试计算,统计第二轮已经完成评阅数
        /// </summary>
        public int CountJudgedOnRounded2ByExamID(int ExamID)
        {
            // Uses the same criteria as CountJudgedAndHasnotAmbiguousOfRound2, but for the whole
            // exam without a group.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails
            {
                ExamID = ExamID,
                Disposed = true,
                ProcessPhase = Enum_ASDJudgePhase.组长已处置,
                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 按考试计算,统计第三轮已经完成评阅数
        /// </summary>
        public int CountJudgedOnRounded3ByExamID(int ExamID)
        {
            // Selects phase 专家已处置 with Disposed true. Unlike CountJudgedOfRound3, this count also
            // requires Disposed.
            Filter_AmbiguousDetails filter = new Filter_AmbiguousDetails
            {
                ExamID = ExamID,
                Disposed = true,
                ProcessPhase=Enum_ASDJudgePhase.专家已处置,
                NoAmbiguousIsNull = true
            };
            return ambiguousDetailsDAL.Count(filter.ConvertToQuery());
        }
        #endregion

        #region method for judgecore
        /// <summary>
        /// 计算阅卷最终分数
        /// </summary>
        /// <param name="AllowDiff">如果所有差值都不大于这个值,则存在最终分</param>
        public bool TryGetFinalScore(IEnumerable<double> scores, double AllowDiff, ref AmbiguousDetails AmbigDetail, double? FirstReviewScore = null)
        {
            // Marks are paired, each pair's absolute difference is compared with AllowDiff
            // (inclusive), and only the pairs within the limit go to GetFinalScore. Without
            // FirstReviewScore the marks are compared with each other. With it, each mark is
            // compared with FirstReviewScore, and the differences are written to Diffs_Rounded2
            // instead of Diffs_Rounded1. Returns true when at least one pair is within the limit.
            // AmbigDetail is changed in place.
            bool result = false;
            // Set before the count check, so a call that throws below still leaves the sentinel in
            // FinalScore. On a false return, FinalScore is the only field that has changed.
            AmbigDetail.FinalScore = DefaultFinalScoreFlag;

            int count = scores.Count();
            // Only 2 or 3 marks are accepted; any other count, including zero, throws
            // PropertyException before any pairing.
            if (count != 2 && count != 3)
            {
                throw new Framework.Model.PropertyException("序列只允许2或3个元素");
            }

            List<Diffs> diffs = new List<Diffs>();
            // ElementAt reads by position, so the pairing follows the order of the scores
            // sequence.
            double score_1 = scores.ElementAt(0);
            double score_2 = scores.ElementAt(1);

            if (count == 2)
            {
                // Two marks without a first-review score form one pair. With a first-review score,
                // each mark is paired with it, giving two pairs, and the two marks are not
                // compared directly. Example: FirstReviewScore 7 with marks 6 and 9 gives
                // differences 1 and 2.
                if (FirstReviewScore == null)
                {
                    diffs.Add(new Diffs() { Score1 = score_1, Score2 = score_2, Diff = Math.Abs(score_1 - score_2) });
                }
                else
                {
                    diffs.Add(new Diffs() { Score1 = (double)FirstReviewScore, Score2 = score_1, Diff = Math.Abs((double)FirstReviewScore - score_1) });
                    diffs.Add(new Diffs() { Score1 = (double)FirstReviewScore, Score2 = score_2, Diff = Math.Abs((double)FirstReviewScore - score_2) });

                }

            }
            double score_3;
            if (count == 3)
            {
                score_3 = scores.ElementAt(2);
                // Three marks always give three pairs: (1,2), (1,3) and (3,2) among themselves, or
                // each mark against FirstReviewScore. This order fixes what diffs[0], diffs[1] and
                // diffs[2] mean in the switch below.
                if (FirstReviewScore == null)
                {
                    diffs.Add(new Diffs() { Score1 = score_1, Score2 = score_2, Diff = Math.Abs(score_1 - score_2) });
                    diffs.Add(new Diffs() { Score1 = score_1, Score2 = score_3, Diff = Math.Abs(score_1 - score_3) });
                    diffs.Add(new Diffs() { Score1 = score_3, Score2 = score_2, Diff = Math.Abs(score_3 - score_2) });
                }
                else
                {
                    diffs.Add(new Diffs() { Score1 = score_1, Score2 = (double)FirstReviewScore, Diff = Math.Abs(score_1 - (double)FirstReviewScore) });
                    diffs.Add(new Diffs() { Score1 = score_2, Score2 = (double)FirstReviewScore, Diff = Math.Abs(score_2 - (double)FirstReviewScore) });
                    diffs.Add(new Diffs() { Score1 = score_3, Score2 = (double)FirstReviewScore, Diff = Math.Abs(score_3 - (double)FirstReviewScore) });
                }
            }

            // diffs.Count follows from the inputs above. It is 1 for two marks without a first
            // review, 2 for two marks with one, and 3 for three marks, so every count reaching the
            // switch has a case.
            switch (diffs.Count)
            {

                #region 只有一个处理
                case 1:
                    // The limit is inclusive: a difference exactly equal to AllowDiff passes.
                    if (diffs[0].Diff <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            // The difference is stored as text through double.ToString, which
                            // formats with the current culture.
                            AmbigDetail.Diffs_Rounded1 = (diffs[0].Diff).ToString();
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (diffs[0].Diff).ToString();
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    break;
                #endregion
                #region 有两个处理
                case 2:
                    // Each of the two pairs is tested on its own. If both are within the limit
                    // they go to GetFinalScore together, if one is it goes alone, and if neither
                    // is the result stays false with the sentinel score. Example: FirstReviewScore
                    // 7, marks 6 and 9 and AllowDiff 1 give differences 1 and 2, so only diffs[0]
                    // passes and the score is (7+6)/2 = 6.5.
                    double d0 = diffs[0].Diff;
                    double d1 = diffs[1].Diff;
                    //diffs[0,1]
                    if (d0 <= AllowDiff && d1 <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], diffs[1], out diffInfo);
                        if (FirstReviewScore == null)
                        {
                            // The passing differences are joined with commas in index order, for
                            // example "1,1".
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0},{1}", diffs[0].Diff, diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0},{1}", diffs[0].Diff, diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    //diff[0] 不超过阈值 diff[1] 超过
                    else if (d0 <= AllowDiff && d1 > AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0}", diffs[0].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0}", diffs[0].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    //diff[1] 不超过阈值 diff[0] 超过
                    else if (d1 <= AllowDiff && d0 > AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[1], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0}", diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0}", diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;


                    }
                    else
                    {
                        result = false;
                    }

                    break;
                #endregion

                #region 有三个处理
                case 3:
                    // Each of the eight pass/fail combinations of the three differences has its
                    // own branch; the passing pairs, in index order, go to GetFinalScore and into
                    // the Diffs_Rounded text. Example: marks 8, 9 and 5 with AllowDiff 1 give
                    // differences 1, 4 and 3, so only diffs[0] passes. The score is 8.5, with the
                    // source "8,9".
                    double v0 = diffs[0].Diff;
                    double v1 = diffs[1].Diff;
                    double v2 = diffs[2].Diff;


                    #region  0,1,2
                    if (v0 <= AllowDiff && v1 <= AllowDiff && v2 <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], diffs[1], diffs[2], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0},{1},{2}", diffs[0].Diff, diffs[1].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0},{1},{2}", diffs[0].Diff, diffs[1].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    #endregion
                    #region 0 1
                    else if (v0 <= AllowDiff && v1 <= AllowDiff && v2 > AllowDiff)
                    {
                        // Example: FirstReviewScore 7, marks 6, 8 and 10 and AllowDiff 1 give
                        // differences 1, 1 and 3, so diffs[0] and diffs[1] pass. Their differences
                        // tie, so GetFinalScore takes the higher average, (8+7)/2 = 7.5, and
                        // records the source "8,7".
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], diffs[1], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0},{1}", diffs[0].Diff, diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0},{1}", diffs[0].Diff, diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    #endregion
                    #region 0  2
                    else if (v0 <= AllowDiff && v1 > AllowDiff && v2 <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], diffs[2], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0},{1}", diffs[0].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0},{1}", diffs[0].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;


                    }
                    #endregion
                    #region 1 2
                    else if (v0 > AllowDiff && v1 <= AllowDiff && v2 <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[1], diffs[2], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0},{1}", diffs[1].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0},{1}", diffs[1].Diff, diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;


                    }
                    #endregion
                    #region 只有0
                    else if (v0 <= AllowDiff && v1 > AllowDiff && v2 > AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[0], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0}", diffs[0].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0}", diffs[0].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    #endregion
                    #region 只有 1
                    else if (v0 > AllowDiff && v1 <= AllowDiff && v2 > AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[1], out diffInfo);
                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0}", diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0}", diffs[1].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;

                    }
                    #endregion
                    #region 只有 2
                    else if (v0 > AllowDiff && v1 > AllowDiff && v2 <= AllowDiff)
                    {
                        result = true;

                        DiffInfo diffInfo;
                        AmbigDetail.FinalScore = GetFinalScore(diffs[2], out diffInfo);

                        if (FirstReviewScore == null)
                        {
                            AmbigDetail.Diffs_Rounded1 = (string.Format("{0}", diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第一次评审;
                        }
                        else
                        {
                            AmbigDetail.Diffs_Rounded2 = (string.Format("{0}", diffs[2].Diff));
                            AmbigDetail.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.第二次评审;
                        }
                        AmbigDetail.AdoptedDiff = diffInfo.AdoptedDiff;
                        AmbigDetail.AdoptedCause = diffInfo.AdoptedCause;
                        AmbigDetail.AdoptedDiffSource = diffInfo.AdoptedDiffSource;


                    }
                    #endregion
                    #region 都不存在
                    else
                    {
                        // No pair is within the limit, so the result stays false and FinalScore
                        // keeps DefaultFinalScoreFlag. The Diffs_Rounded and Adopted fields keep
                        // whatever values they already had.
                        result = false;
                    }
                    #endregion
                    break;
                #endregion
            }

            return result;
        }

        /// <summary>
        /// Carries GetFinalScore's choice back to TryGetFinalScore: the adopted pair's difference,
        /// its two marks as "a,b" text, and the rule that picked it. TryGetFinalScore copies all
        /// three onto the record.
        /// </summary>
        public class DiffInfo
        {
            public double AdoptedDiff { get; set; }
            public string AdoptedDiffSource { get; set; }
            public Enum_AdoptedCause AdoptedCause { get; set; }
        }
        /// <summary>
        /// Chooses one of the 1 to 3 passing pairs and returns that pair's average. The smaller
        /// difference wins, and among pairs tied on the smallest difference the higher average
        /// wins. Any other number of pairs throws PropertyException.
        /// </summary>
        private double GetFinalScore(List<Diffs> diffs, out DiffInfo diffInfo)
        {
            diffInfo = new DiffInfo();
            //最终得分
            double finalScore = -2;

            if (diffs.Count < 1 || diffs.Count > 3)
            {
                throw new Framework.Model.PropertyException("有效的差值对象只能是1到3个");
            }
            switch (diffs.Count)
            {
                #region 差值只有一个记录
                case 1:
                    // With one pair, its average is the score; for example, 8 and 9 give 8.5.
                    finalScore = diffs[0].Average();
                    diffInfo.AdoptedDiff = diffs[0].Diff;
                    diffInfo.AdoptedCause = Enum_AdoptedCause.差小;
                    diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[0].Score1, diffs[0].Score2);
                    break;
                #endregion

                #region 差值有两个记录
                case 2:
                    //存在两个有效的差
                    double d0 = diffs[0].Diff;
                    double d1 = diffs[1].Diff;
                    //如果差值记录不相等,则取差小的
                    if (d0 != d1)
                    {
                        // Unequal differences: the pair whose marks agree more closely wins. For
                        // example, differences 0.5 and 1 select diffs[0].
                        if (d0 < d1)
                        {
                            finalScore = diffs[0].Average();
                            diffInfo.AdoptedDiff = diffs[0].Diff;
                            diffInfo.AdoptedCause = Enum_AdoptedCause.差小取差小;
                            diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[0].Score1, diffs[0].Score2);
                        }
                        else
                        {
                            finalScore = diffs[1].Average();
                            diffInfo.AdoptedDiff = diffs[1].Diff;
                            diffInfo.AdoptedCause = Enum_AdoptedCause.差小取差小;
                            diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[1].Score1, diffs[1].Score2);
                        }

                    }
                    else
                    {
                        // The two differences are equal as exact doubles, so the higher average is
                        // taken. When the averages are also equal, diffs[1] is used, which gives
                        // the same score.
                        double s0 = diffs[0].Average();
                        double s1 = diffs[1].Average();
                        if (s0 > s1)
                        {
                            finalScore = s0;
                            diffInfo.AdoptedDiff = diffs[0].Diff;
                            diffInfo.AdoptedCause = Enum_AdoptedCause.分差分差处理最高取高;
                            diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[0].Score1, diffs[0].Score2);
                        }
                        else
                        {
                            finalScore = s1;
                            diffInfo.AdoptedDiff = diffs[1].Diff;
                            diffInfo.AdoptedCause = Enum_AdoptedCause.分差分差处理最高取高;
                            diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[1].Score1, diffs[1].Score2);
                        }
                    }

                    break;
                #endregion

                #region 差值记录有三个
                case 3:
                    // Differences are compared as exact doubles, so countUnique is 1, 2 or 3, and
                    // each branch below handles one of those values.
                    int countUnique = diffs.Select(x => x.Diff).Distinct().Count();

                    //如果三个都完全不相等,则取其中差最小的平均值
                    if (countUnique == 3)
                    {
                        // All three differences are distinct, so exactly one pair has the minimum
                        // and Single finds it. Example: differences 0.5, 1 and 1.5 take the first
                        // pair's average.
                        double minDiff = diffs.Min(x => x.Diff);
                        finalScore = diffs.Single(x => minDiff == x.Diff).Average();
                        diffInfo.AdoptedDiff = minDiff;
                        diffInfo.AdoptedCause = Enum_AdoptedCause.差小取差小;
                        diffInfo.AdoptedDiffSource = string.Format("{0},{1}",
                            diffs.Single(x => minDiff == x.Diff).Score1, diffs.Single(x => minDiff == x.Diff).Score2);
                    }
                    else if (countUnique == 2)
                    {
                        // With two distinct values, one group holds two pairs and fills v2, and
                        // the other holds one pair and fills v1, so both are set after the loop.
                        // If v1's difference is smaller, v1 wins outright. Otherwise, because the
                        // values are distinct, the tied pair has the smaller difference and the
                        // higher of its two averages is used. Example: differences 1, 1 and 0.5
                        // select the 0.5 pair.
                        var groups = diffs.GroupBy(x => x.Diff);
                        Diffs[] v2 = new Diffs[2];
                        Diffs v1 = null;
                        foreach (var group in groups)
                        {
                            if (group.Count() == 2)
                            {//进来的是2个,所有返回数据也是2个
                                v2[0] = group.ElementAt(0);
                                v2[1] = group.ElementAt(1);
                            }
                            else
                            {
                                v1 = group.ElementAt(0);
                            }
                        }
                        //单独的和集合的最小值比较
                        if (v1.Diff < v2[0].Diff)
                        {
                            finalScore = v1.Average();
                            diffInfo.AdoptedDiff = v1.Diff;
                            diffInfo.AdoptedCause = Enum_AdoptedCause.差小取差小;
                            diffInfo.AdoptedDiffSource = string.Format("{0},{1}", v1.Score1, v1.Score2);
                        }
                        else
                        {
                            // The tied pair has the smaller difference here. The higher of its two
                            // averages is taken, and the first pair wins when the averages are
                            // equal.
                            double f0 = v2[0].Average();
                            double f1 = v2[1].Average();
                            if (f0 >= f1)
                            {
                                finalScore = f0;
                                diffInfo.AdoptedDiff = v2[0].Diff;
                                diffInfo.AdoptedCause = Enum_AdoptedCause.分差分差处理最高取高;
                                diffInfo.AdoptedDiffSource = string.Format("{0},{1}", v2[0].Score1, v2[0].Score2);
                            }
                            else
                            {
                                finalScore = f1;
                                diffInfo.AdoptedDiff = v2[1].Diff;
                                diffInfo.AdoptedCause = Enum_AdoptedCause.分差分差处理最高取高;
                                diffInfo.AdoptedDiffSource = string.Format("{0},{1}", v2[1].Score1, v2[1].Score2);
                            }
                        }
                    }
                    //三个都相等
                    else if (countUnique == 1)
                    {
                        // All three differences are equal, so the highest of the three averages is
                        // the score. AdoptedDiff is the shared difference, and AdoptedDiffSource
                        // is built from diffs[0]'s marks whichever average is highest.
                        double c0 = diffs[0].Average();
                        double c1 = diffs[1].Average();
                        double c2 = diffs[2].Average();
                        finalScore = new List<double>() { c0, c1, c2 }.Max();
                        diffInfo.AdoptedDiff = diffs[0].Diff;
                        diffInfo.AdoptedCause = Enum_AdoptedCause.分差分差处理最高取高;
                        diffInfo.AdoptedDiffSource = string.Format("{0},{1}", diffs[0].Score1, diffs[0].Score2);
                    }

                    break;
                    #endregion
            }


            return finalScore;
        }

        /// <summary>
        /// One pair of marks with their absolute difference, as TryGetFinalScore builds it. Diff is
        /// set by the creator of the pair and is not recomputed from Score1 and Score2.
        /// </summary>
        public class Diffs
        {
            public double Score1 { get; set; }
            public double Score2 { get; set; }
            public double Diff { get; set; }
            /// <summary>
            /// Midpoint of the pair with no rounding; for example, 7 and 8 give 7.5.
            /// </summary>
            public double Average()
            {
                return (this.Score1 + this.Score2) / 2;
            }
        }

        /// <summary>
        /// These overloads wrap one, two or three pairs into a list for the list version, keeping
        /// argument order, which decides which pair wins equal-average ties there.
        /// </summary>
        private double GetFinalScore(Diffs diffs, out DiffInfo diffInfo)
        {
            return GetFinalScore(new List<Diffs>() { diffs }, out diffInfo);
        }

        private double GetFinalScore(Diffs diffs, Diffs diffs2, out DiffInfo diffInfo)
        {
            return GetFinalScore(new List<Diffs>() { diffs, diffs2 }, out diffInfo);
        }

        private double GetFinalScore(Diffs diffs, Diffs diffs2, Diffs diffs3, out DiffInfo diffInfo)
        {
            return GetFinalScore(new List<Diffs>() { diffs, diffs2, diffs3 }, out diffInfo);
        }
        #endregion

        #endregion

    }
}
