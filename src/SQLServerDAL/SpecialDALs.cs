using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using Framework.SQL;

namespace BELDARIO.Exam.SQLServerDAL
{
    // 带专用成员的数据访问类。抛出 NotImplementedException 的成员要和数据库结构（存储过程、备份方式）一起实现。

    public class AnswerSheetDAL : BaseDAL<AnswerSheet>
    {
        /// <summary>按名调用的存储过程（数据库中同名的 PROCEDURE，名称小写）</summary>
        public enum SP
        {
            SetScore
        }

        public int ExecSP(SP sp, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteNonQuery(ConnectionClass.ConnectionString, CommandType.StoredProcedure, sp.ToString(), parameters);
        }
    }

    public class AnswerSheetDetailDAL : BaseDAL<AnswerSheetDetail>
    {
        /// <summary>主观题答案文件所在目录</summary>
        public static string SubjectAnswerFileDirectory { get; private set; }

        public static void SetSubjectAnswerFileDirectory(string directory)
        {
            SubjectAnswerFileDirectory = directory;
        }

        /// <summary>按 Id 读取指定的列（不读主观题答案）</summary>
        public AnswerSheetDetail FindByWithoutSubjectAnswer(int id, IEnumerable<string> fields)
        {
            return FindById(id, fields, false);
        }

        /// <summary>
        /// 客观题批量判分：一次考试中已提交的单选类（输入方式为单选、判断）客观题，答案（去掉首尾空白）与标准答案相同得满分，
        /// 否则 0 分；没有标准答案的得满分（同 AnswerSheetDetailsBLL.GetScoreByGradingRule）。判过的记为已初判。
        /// </summary>
        public void JudgeRadio(int examId, int commandTimeout)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeout;
                cmd.CommandText = "UPDATE answersheetdetail d SET judgestate = @judged, score = CASE"
                    + " WHEN COALESCE(d.objectprobanswer, '') = '' THEN d.problemscore"
                    + " WHEN btrim(d.studentobjectanswer) = d.objectprobanswer THEN d.problemscore ELSE 0 END"
                    + " FROM problemtype t WHERE t.id = d.problemtypeid AND t.inputtype IN (@radio, @judge)"
                    + " AND d.examid = @examId AND d.isobject = 1 AND d.hassubmit = 1";
                cmd.Parameters.AddWithValue("judged", (int)BELDARIO.Exam.Enum.Enum_JudgeState.FirstJudged);
                cmd.Parameters.AddWithValue("radio", (int)BELDARIO.Exam.Enum.Enum_InputType.Radio);
                cmd.Parameters.AddWithValue("judge", (int)BELDARIO.Exam.Enum.Enum_InputType.Judge);
                cmd.Parameters.AddWithValue("examId", examId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>客观题重新判分</summary>
        public void ReJudgeObject(int examId)
        {
            throw new NotImplementedException("AnswerSheetDetailDAL.ReJudgeObject");
        }

        /// <summary>按答题卡分页（startRow 从 1 开始）读取待判的客观题答题明细</summary>
        public List<AnswerSheetDetail> RetrieveJudgeObjectByPagingSheet(int examId, int startRow, int sheetCount, int bulkSize)
        {
            throw new NotImplementedException("AnswerSheetDetailDAL.RetrieveJudgeObjectByPagingSheet");
        }
    }

    public class AnswerSheetDetailWithKpIdDAL : BaseDAL<AnswerSheetDetailWithKpId>
    {
        /// <summary>一次考试的全部答题明细（带知识点）</summary>
        public List<AnswerSheetDetailWithKpId> GetASDWithKPID(int examId)
        {
            return FindBy(ByExam(examId));
        }

        internal static Query ByExam(int examId)
        {
            var query = new Query();
            query.AddAndCriterion(new Criterion("ExamID", CriterionOperator.Equal, examId));
            return query;
        }
    }

    public class TestedProblemIDAndHardRateInfoDAL : BaseDAL<TestedProblemIDAndHardRateInfo>
    {
        /// <summary>一次考试中各试题的难度信息</summary>
        public List<TestedProblemIDAndHardRateInfo> GetInfos(int examId)
        {
            return FindBy(AnswerSheetDetailWithKpIdDAL.ByExam(examId));
        }
    }

    public class ExamDAL : BaseDAL<Exams>
    {
        public ExamDAL()
            : base("ExamInfo")
        {
        }

        /// <summary>答卷文件存储目录</summary>
        public static string AnswerFilesDirectory { get; set; }

        /// <summary>密文包目录</summary>
        public static string PackageDirectory { get; set; }

        /// <summary>按 Id 读取（isForJudge：用于阅卷；这里不影响结果）</summary>
        public Exams FindBy(int id, bool isForJudge, IEnumerable<string> fields)
        {
            return FindById(id, fields, false);
        }

        /// <summary>分页读取（isForJudge：用于阅卷还是学生查询考试列表；这里不影响结果）</summary>
        public List<Exams> FindBy(Query query, int startRow, int rows, out int total, bool isForJudge)
        {
            return Page(query, startRow, rows, out total, null, false);
        }

        /// <summary>计算主观题得分</summary>
        public void CalculateSubjectScore(int examId)
        {
            throw new NotImplementedException("ExamDAL.CalculateSubjectScore");
        }

        /// <summary>未作答的题目记 0 分</summary>
        public int Save(int examId)
        {
            throw new NotImplementedException("ExamDAL.Save(examId)");
        }
    }

    public class PaperDAL : BaseDAL<Paper>
    {
        /// <summary>新增试卷，连同其试题明细（ProbsCollection，按 PaperID 写入 PaperDetails），返回新 Id</summary>
        public new int Add(Paper paper, bool isIdIgnore = true)
        {
            using (var scope = new System.Transactions.TransactionScope())
            {
                int id = base.Add(paper, isIdIgnore);
                if (paper.ProbsCollection != null)
                {
                    paper.ProbsCollection.ForEach(d => d.PaperID = id);
                    new PaperDetailsDAL().Add(paper.ProbsCollection, true);
                }
                scope.Complete();
                return id;
            }
        }
    }

    public class ProblemDAL : BaseDAL<Problem>
    {
        /// <summary>按条件读取试题（第二个参数要求带上试题的内容与附件；目前只读试题表）</summary>
        public List<Problem> FindBy(Query query, bool withDetail)
        {
            return FindBy(query);
        }

        /// <summary>
        /// 分页读取试题。inPersonalLib 为 true 时，试题表中没有的列的条件（Filter_PersonalProblemLib 的 Category、UserId）
        /// 作用于个人题库表 PersonalProblemLib：只取其中 ProblemId 符合这些条件的试题。每道试题只出现一次。
        /// </summary>
        public List<Problem> FindBy(Query query, int startRow, int rows, ref int total, bool singleKPperObject, bool inPersonalLib)
        {
            if (inPersonalLib)
            {
                var own = query.AndCriterias.Where(c => c.Operator == CriterionOperator.Sql || Columns.ContainsKey(c.Field.ToLowerInvariant())).ToList();
                var lib = query.AndCriterias.Except(own).ToList();
                if (lib.Count > 0)
                {
                    var q = new Query(query.IsRandom, query.OrderByIdAsc) { QueryOperator = query.QueryOperator };
                    q.AddAndCriterion(own);
                    q.AddAndCriterion(new Criterion(null, CriterionOperator.Sql)
                    {
                        Sql = "\"id\" IN (SELECT \"problemid\" FROM \"personalproblemlib\" WHERE " + string.Join(" AND ", lib.Select(LibCondition)) + ")"
                    });
                    q.AddOrCriterion(query.OrCriterias);
                    query.OrderByClauses.ForEach(q.AddOrderByClause);
                    query = q;
                }
            }
            return FindBy(query, startRow, rows, ref total);
        }

        private static string LibCondition(Criterion c)
        {
            string col = "\"" + c.Field.ToLowerInvariant() + "\"";
            if (c.Operator == CriterionOperator.Equal && c.Value != null && !(c.Value is IEnumerable))
                return col + " = " + Integer(c.Value);
            if (c.Operator == CriterionOperator.In && c.Value is IEnumerable && !(c.Value is string))
            {
                var values = ((IEnumerable)c.Value).Cast<object>().Select(Integer).ToList();
                return values.Count == 0 ? "1 = 0" : col + " IN (" + string.Join(", ", values) + ")";
            }
            throw new NotSupportedException("个人题库条件 " + c.Field + " " + c.Operator);
        }

        private static string Integer(object value)
        {
            return value is bool ? ((bool)value ? "1" : "0") : Convert.ToInt64(value).ToString();
        }

        /// <summary>新增试题（目前只写试题表本身，内容、附件、知识点关联待实现），返回新 Id</summary>
        public int AddFullEntity(Problem problem)
        {
            return Add(problem);
        }

        /// <summary>只新增试题表的基本信息；isIdIgnore 为 false 时保留试题原有的 Id</summary>
        public int AddBasicInfo(Problem problem, bool isIdIgnore)
        {
            return Add(problem, isIdIgnore);
        }

        /// <summary>按 Id 更新不为 null 的属性</summary>
        public int SaveProperty(Problem problem)
        {
            return Save(problem);
        }

        public int SaveProperty(IEnumerable<Problem> problems)
        {
            return Save(problems);
        }
    }

    public class ScoreStaticsDAL : BaseDAL<ScoreStatisticsResult>
    {
        /// <summary>知识点得分统计，结果写入 ScoreStatisticsResult</summary>
        public void ExecKpStatistics(int examId, bool flag, int? groupId, bool isCenter)
        {
            throw new NotImplementedException("ScoreStaticsDAL.ExecKpStatistics");
        }
    }

    public class ScoreAnalysisDAL
    {
        /// <summary>对一次机考做成绩分析</summary>
        public void StartAnaylysis(int examId)
        {
            throw new NotImplementedException("ScoreAnalysisDAL.StartAnaylysis");
        }
    }

    /// <summary>数据库备份、恢复与清空</summary>
    public static class SystemBizDAL
    {
        public static void BackUpDB_Full(string backUpFilePath)
        {
            throw new NotImplementedException("SystemBizDAL.BackUpDB_Full");
        }

        public static void BackUpDB_Differential(string backUpFilePath)
        {
            throw new NotImplementedException("SystemBizDAL.BackUpDB_Differential");
        }

        public static void ReStoreDB(string backUpFilePath)
        {
            throw new NotImplementedException("SystemBizDAL.ReStoreDB");
        }

        public static void ReStoreDB(string fullBackupFilePath, string diffBackupFilePath)
        {
            throw new NotImplementedException("SystemBizDAL.ReStoreDB");
        }

        public static void ClearData()
        {
            throw new NotImplementedException("SystemBizDAL.ClearData");
        }
    }
}
