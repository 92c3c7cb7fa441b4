using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using Framework.SQL;
using Npgsql;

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

        /// <summary>客观题批量判分：给考试中已提交、尚未判分的客观题判分</summary>
        public void JudgeRadio(int examId, int commandTimeout)
        {
            JudgeObject(examId, true, commandTimeout);
        }

        /// <summary>客观题重新判分：按现在的标准答案重算考试中已提交的客观题，得分有变化的才写入</summary>
        public void ReJudgeObject(int examId)
        {
            JudgeObject(examId, false, 0);
        }

        /// <summary>
        /// 判分规则同 AnswerSheetDetailsBLL.GetScoreByGradingRule：没有标准答案得满分，未作答 0 分，（去掉首尾空白后）与标准答案相同得满分，
        /// 多选题只选了标准答案中的部分选项得考试的“多选不全对得分”，其余 0 分；打字题（TextInput）要比对试题内容，不在这里判。
        /// 得分写入的明细判次进一步（同 GetNextJudgeState），并重算考试各答卷的客观题总分（交卷时已判的题也计入）。
        /// </summary>
        private void JudgeObject(int examId, bool onlyUnjudged, int commandTimeout)
        {
            InTransaction(conn =>
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
WITH s AS (
    SELECT d.id, d.answersheetid,
        CASE WHEN COALESCE(d.objectprobanswer, '') = '' THEN d.problemscore
             WHEN d.studentobjectanswer IS NULL THEN 0
             WHEN btrim(d.studentobjectanswer) = d.objectprobanswer THEN d.problemscore
             WHEN t.inputtype = @mrq AND length(btrim(d.studentobjectanswer)) BETWEEN 1 AND length(d.objectprobanswer) - 1
                  AND NOT EXISTS (SELECT 1 FROM regexp_split_to_table(btrim(d.studentobjectanswer), '') AS c WHERE strpos(d.objectprobanswer, c) = 0)
                  THEN COALESCE((SELECT e.multinotallrightscore FROM examinfo e WHERE e.id = d.examid), 0)
             ELSE 0 END AS score
    FROM answersheetdetail d JOIN problemtype t ON t.id = d.problemtypeid
    WHERE d.examid = @exam AND d.isobject = 1 AND d.hassubmit = 1 AND t.inputtype <> @typing AND (d.score IS NULL OR NOT @onlyUnjudged)),
u AS (
    UPDATE answersheetdetail d SET score = s.score,
        judgestate = CASE d.judgestate WHEN @first THEN @second WHEN @second THEN @third WHEN @third THEN @third ELSE @first END
    FROM s WHERE d.id = s.id AND d.score IS DISTINCT FROM s.score
    RETURNING d.answersheetid)
UPDATE answersheet a SET objectivescore = (SELECT COALESCE(SUM(COALESCE(s.score, d.score)), 0) FROM answersheetdetail d LEFT JOIN s ON s.id = d.id
    WHERE d.answersheetid = a.id AND d.isobject = 1)
WHERE a.examid = @exam";
                    cmd.Parameters.AddWithValue("exam", examId);
                    cmd.Parameters.AddWithValue("onlyUnjudged", onlyUnjudged);
                    cmd.Parameters.AddWithValue("mrq", (int)Enum.Enum_InputType.Mrq);
                    cmd.Parameters.AddWithValue("typing", (int)Enum.Enum_InputType.TextInput);
                    cmd.Parameters.AddWithValue("first", (int)Enum.Enum_JudgeState.FirstJudged);
                    cmd.Parameters.AddWithValue("second", (int)Enum.Enum_JudgeState.SecondJudged);
                    cmd.Parameters.AddWithValue("third", (int)Enum.Enum_JudgeState.ThirdJudged);
                    if (commandTimeout > 0)
                        cmd.CommandTimeout = commandTimeout;
                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>按答题卡分页（startRow 从 1 开始）读取待判的客观题答题明细</summary>
        public List<AnswerSheetDetail> RetrieveJudgeObjectByPagingSheet(int examId, int startRow, int sheetCount, int bulkSize)
        {
            // bulkSize 是每批的答卷数，与 sheetCount 相同，这里按 sheetCount 取答卷
            return SelectSql(@"SELECT d.* FROM answersheetdetail d WHERE d.answersheetid IN
    (SELECT a.id FROM answersheet a WHERE a.examid = @exam ORDER BY a.id LIMIT @rows OFFSET @skip)
  AND d.isobject = 1 AND d.hassubmit = 1 AND d.score IS NULL ORDER BY d.answersheetid, d.id",
                new NpgsqlParameter("exam", examId), new NpgsqlParameter("rows", Math.Max(sheetCount, 0)), new NpgsqlParameter("skip", Math.Max(startRow - 1, 0)));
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

        /// <summary>计算主观题得分：考试中每份答卷的主观题得分为其主观题明细得分之和（未判分的按 0 计）</summary>
        public void CalculateSubjectScore(int examId)
        {
            using (var conn = Open())
            using (var cmd = new NpgsqlCommand(@"UPDATE answersheet a SET subjectivescore =
    (SELECT COALESCE(SUM(d.score), 0) FROM answersheetdetail d WHERE d.answersheetid = a.id AND COALESCE(d.isobject, 0) = 0)
WHERE a.examid = @exam", conn))
            {
                cmd.Parameters.AddWithValue("exam", examId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>未作答的题目记 0 分：考试中未提交且尚无得分的答题明细得分置 0，返回改动的行数</summary>
        public int Save(int examId)
        {
            using (var conn = Open())
            using (var cmd = new NpgsqlCommand("UPDATE answersheetdetail SET score = 0 WHERE examid = @exam AND COALESCE(hassubmit, 0) = 0 AND score IS NULL", conn))
            {
                cmd.Parameters.AddWithValue("exam", examId);
                return cmd.ExecuteNonQuery();
            }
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

        /// <summary>读取试卷，连同其试题明细（ProbsCollection，按 InnerIndex 排序）；不存在时为 null</summary>
        public new Paper FindBy(int id)
        {
            Paper paper = base.FindBy(id);
            if (paper != null)
            {
                var query = new Query();
                query.AddAndCriterion(new Criterion("PaperID", CriterionOperator.Equal, id));
                query.AddOrderByClause(new OrderByClause("InnerIndex", true));
                paper.ProbsCollection = new PaperDetailsDAL().FindBy(query);
            }
            return paper;
        }
    }

    public class ProblemDAL : BaseDAL<Problem>
    {
        /// <summary>按条件读取试题；withDetail 时试题行中没有的题型名称、内容与附件从 ProblemType、ProblemContent、ProblemAttach 中补上</summary>
        public List<Problem> FindBy(Query query, bool withDetail)
        {
            var problems = FindBy(query);
            if (!withDetail)
                return problems;
            foreach (var problem in problems.Where(p => p.ProbTypeName == null && p.ProbTypeID != null))
                problem.ProbTypeName = new ProblemTypeDAL().FindBy(problem.ProbTypeID.Value)?.Name;
            foreach (var problem in problems.Where(p => p.Id != null && (p.ProContent == null || p.AttachData == null)))
            {
                if (problem.ProContent == null)
                {
                    var content = new ProblemContentDAL().FindBy(ByProblem(problem.Id.Value)).FirstOrDefault();
                    if (content != null)
                    {
                        problem.ProContent = content.Content;
                        problem.UploadFileExtensionName = problem.UploadFileExtensionName ?? content.UploadFileExtensionName;
                        problem.DownLoadFileExtensionName = problem.DownLoadFileExtensionName ?? content.DownLoadFileExtensionName;
                        problem.IsUploadFileSameWithDownloadFile = problem.IsUploadFileSameWithDownloadFile ?? content.IsUploadFileSameWithDownloadFile;
                    }
                }
                if (problem.AttachData == null)
                {
                    var attach = new ProblemAttachDAL().FindBy(ByProblem(problem.Id.Value)).FirstOrDefault();
                    if (attach != null)
                    {
                        problem.AttachData = attach.ProblemAttachment;
                        problem.AttachFileName = problem.AttachFileName ?? attach.FilePath;
                    }
                }
            }
            return problems;
        }

        private static Query ByProblem(int problemId)
        {
            var query = new Query();
            query.AddAndCriterion(new Criterion("ProblemID", CriterionOperator.Equal, problemId));
            return query;
        }

        /// <summary>
        /// 分页读取试题。inPersonalLib 为 true 时，Filter_PersonalProblemLib 的条件 Category、UserId
        /// 作用于个人题库表 PersonalProblemLib：只取其中 ProblemId 符合这些条件的试题。每道试题只出现一次。
        /// </summary>
        public List<Problem> FindBy(Query query, int startRow, int rows, ref int total, bool singleKPperObject, bool inPersonalLib)
        {
            if (inPersonalLib)
            {
                var lib = new Query();
                lib.AddAndCriterion(query.AndCriterias.Where(c => new[] { "category", "userid" }.Contains(c.Field?.ToLowerInvariant())));
                if (lib.AndCriterias.Count > 0)
                {
                    var q = new Query(query.IsRandom, query.OrderByIdAsc) { QueryOperator = query.QueryOperator };
                    q.AddAndCriterion(query.AndCriterias.Except(lib.AndCriterias));
                    q.AddAndCriterion(new Criterion("Id", CriterionOperator.In, new PersonalProblemLibDAL().FindBy(lib).Select(l => l.ProblemId).ToList()));
                    q.AddOrCriterion(query.OrCriterias);
                    query.OrderByClauses.ForEach(q.AddOrderByClause);
                    query = q;
                }
            }
            return FindBy(query, startRow, rows, ref total);
        }

        /// <summary>
        /// 新增试题并返回新 Id：在一个事务中写试题行（其中 KPIDs 为知识点关联），再像 PackageMgr 导入试题那样写内容（ProblemContent，带指纹码）
        /// 和附件（ProblemAttach，附件不为空时）。
        /// </summary>
        public int AddFullEntity(Problem problem)
        {
            int id = 0;
            InTransaction(conn =>
            {
                bool explicitId;
                id = Insert(conn, problem, true, out explicitId);
                if (problem.ProContent != null)
                    using (var cmd = new NpgsqlCommand("INSERT INTO problemcontent (problemid, content, uploadfileextensionname, downloadfileextensionname, " +
                        "isuploadfilesamewithdownloadfile, fingerprintcode) VALUES (@p, @c, @u, @d, @s, @f)", conn))
                    {
                        cmd.Parameters.AddWithValue("p", id);
                        cmd.Parameters.AddWithValue("c", problem.ProContent);
                        cmd.Parameters.AddWithValue("u", (object)problem.UploadFileExtensionName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("d", (object)problem.DownLoadFileExtensionName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("s", problem.IsUploadFileSameWithDownloadFile == null ? (object)DBNull.Value : (problem.IsUploadFileSameWithDownloadFile.Value ? 1 : 0));
                        cmd.Parameters.AddWithValue("f", (object)problem.FingerPrintCode ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                if (problem.AttachData != null && problem.AttachData.Length != 0)
                    using (var cmd = new NpgsqlCommand("INSERT INTO problemattach (problemid, problemattachment, filepath) VALUES (@p, @a, @f)", conn))
                    {
                        cmd.Parameters.AddWithValue("p", id);
                        cmd.Parameters.AddWithValue("a", problem.AttachData);
                        cmd.Parameters.AddWithValue("f", (object)problem.AttachFileName ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
            });
            return id;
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
        /// <summary>
        /// 知识点得分统计，结果写入 ScoreStatisticsResult（ScoreStaticsBLL.GetKpRate 按 ExamId、GroupID 读取）：按答题明细的知识点（KPId），
        /// 全考试一行（GroupID 为空），另每个组织一行（isCenter 时组织为答卷的学校，否则为答卷的班级）；groupId 不为空时只重算该组织的一行。
        /// flag 为 true 时缺考的答卷也计入（得分按 0），否则只计入已参加考试的答卷（ExamState 大于 ZXMakeup）。
        /// KpTotalScore 为每份答卷中该知识点的分值，KpScoringAvg 为得分率（得分之和 / 分值之和），难、中、易（按答题明细或试题的难度与系统设置的
        /// HardCoefficientKey、GeneralCoefficientKey，同 SystemSettingsBLL.GetDegreeEnum）和各题型（按题型的 InputType）的得分率同样计算，
        /// 没有这类题时为空；KpTypeScoring 为每份答卷在该知识点上的平均得分。
        /// </summary>
        public void ExecKpStatistics(int examId, bool flag, int? groupId, bool isCenter)
        {
            InTransaction(conn =>
            {
                using (var cmd = conn.CreateCommand())
                {
                    string group = isCenter ? "a.schoolid" : "a.classid";
                    cmd.CommandText = @"
DELETE FROM scorestatisticsresult WHERE examid = @exam AND (@group::integer IS NULL OR groupid = @group);
WITH k AS (
    SELECT COALESCE((SELECT CAST(cfgvalue AS double precision) FROM systemsettings WHERE cfgname = 'HardCoefficientKey' LIMIT 1), 0.3) AS hard,
           COALESCE((SELECT CAST(cfgvalue AS double precision) FROM systemsettings WHERE cfgname = 'GeneralCoefficientKey' LIMIT 1), 0.7) AS general),
d AS (
    SELECT d.kpid, d.answersheetid, " + group + @" AS groupid, COALESCE(d.score, 0) AS score, d.problemscore,
        COALESCE(d.difficulty, p.difficulty) AS difficulty, t.inputtype
    FROM answersheetdetail d JOIN answersheet a ON a.id = d.answersheetid LEFT JOIN problemtype t ON t.id = d.problemtypeid
    LEFT JOIN problem p ON p.id = d.probid
    WHERE d.examid = @exam AND d.kpid IS NOT NULL AND (@all OR a.examstate > @absent)),
g AS (
    SELECT NULL::integer AS groupid, kpid, answersheetid, score, problemscore, difficulty, inputtype FROM d WHERE @group::integer IS NULL
    UNION ALL
    SELECT groupid, kpid, answersheetid, score, problemscore, difficulty, inputtype FROM d WHERE groupid IS NOT NULL AND (@group::integer IS NULL OR groupid = @group))
INSERT INTO scorestatisticsresult (examid, groupid, kpid, kptotalscore, kpscoringavg, kphardscoringavg, kpgeneralscoringavg, kpeasyscoringavg,
    kpradioscoringavg, kpmrqscoringavg, kpoperatescoringavg, kpjudgescoringavg, kpcompletionscoringavg, kpresumescoringavg, kptypescoring)
SELECT @exam, g.groupid, g.kpid, SUM(g.problemscore) / COUNT(DISTINCT g.answersheetid),
    SUM(g.score) / NULLIF(SUM(g.problemscore), 0),
    SUM(g.score) FILTER (WHERE g.difficulty <= k.hard) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.difficulty <= k.hard), 0),
    SUM(g.score) FILTER (WHERE g.difficulty > k.hard AND g.difficulty <= k.general) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.difficulty > k.hard AND g.difficulty <= k.general), 0),
    SUM(g.score) FILTER (WHERE g.difficulty > k.general) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.difficulty > k.general), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @radio) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @radio), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @mrq) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @mrq), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @operate) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @operate), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @judge) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @judge), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @completion) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @completion), 0),
    SUM(g.score) FILTER (WHERE g.inputtype = @resume) / NULLIF(SUM(g.problemscore) FILTER (WHERE g.inputtype = @resume), 0),
    SUM(g.score) / COUNT(DISTINCT g.answersheetid)
FROM g CROSS JOIN k
GROUP BY g.groupid, g.kpid, k.hard, k.general";
                    cmd.Parameters.AddWithValue("exam", examId);
                    cmd.Parameters.Add(new NpgsqlParameter("group", NpgsqlTypes.NpgsqlDbType.Integer) { Value = (object)groupId ?? DBNull.Value });
                    cmd.Parameters.AddWithValue("all", flag);
                    cmd.Parameters.AddWithValue("absent", (int)Enum.Enum_ExamState.ZXMakeup);
                    cmd.Parameters.AddWithValue("radio", (int)Enum.Enum_InputType.Radio);
                    cmd.Parameters.AddWithValue("mrq", (int)Enum.Enum_InputType.Mrq);
                    cmd.Parameters.AddWithValue("operate", (int)Enum.Enum_InputType.Operate);
                    cmd.Parameters.AddWithValue("judge", (int)Enum.Enum_InputType.Judge);
                    cmd.Parameters.AddWithValue("completion", (int)Enum.Enum_InputType.Completion);
                    cmd.Parameters.AddWithValue("resume", (int)Enum.Enum_InputType.Resume);
                    cmd.ExecuteNonQuery();
                }
            });
        }
    }

    public class ScoreAnalysisDAL : BaseDAL<SchoolExamScoreInfo>
    {
        /// <summary>
        /// 对一次机考做成绩分析，计入已参加考试的答卷（ExamState 大于 ZXMakeup），答卷成绩为客观题与主观题得分之和：
        /// SchoolExamScoreInfo 每校的平均分（Avarage）、按平均分从高到低的名次（Rank，同分同名次）和分数分布（ScoreDistribution：
        /// 按成绩每 10 分一段，0-10、10-20 … 90 分及以上共 10 段，逗号分隔的各段人数，同 ExportScoreStatics 的分数段）；ExamKP 每校每个知识点的分值、平均得分与得分率；
        /// ExamProblems 每道题的平均得分（Score）与得分率（ActualDifficulty）。没有的学校、学校与知识点的记录先补上。
        /// </summary>
        public void StartAnaylysis(int examId)
        {
            InTransaction(conn =>
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
CREATE TEMP TABLE k_sheet ON COMMIT DROP AS
SELECT a.id, a.schoolid, COALESCE(a.objectivescore, 0) + COALESCE(a.subjectivescore, 0) AS total
FROM answersheet a WHERE a.examid = @exam AND a.examstate > @absent AND a.schoolid IS NOT NULL;
INSERT INTO schoolexamscoreinfo (examid, schoolid, studentscount)
SELECT @exam, x.schoolid, COUNT(*) FROM answersheet x WHERE x.examid = @exam AND x.schoolid IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM schoolexamscoreinfo i WHERE i.examid = @exam AND i.schoolid = x.schoolid) GROUP BY x.schoolid;
UPDATE schoolexamscoreinfo i SET avarage = r.avarage, rank = r.rank, scoredistribution = r.distribution
FROM (SELECT i2.id, v.avarage, RANK() OVER (ORDER BY v.avarage DESC NULLS LAST) AS rank,
             (SELECT string_agg(CAST((SELECT COUNT(*) FROM k_sheet s WHERE s.schoolid = i2.schoolid
                  AND LEAST(GREATEST(FLOOR(s.total / 10), 0), 9) = b) AS text), ',' ORDER BY b)
              FROM generate_series(0, 9) AS b) AS distribution
      FROM schoolexamscoreinfo i2 LEFT JOIN LATERAL (SELECT AVG(s.total) AS avarage FROM k_sheet s WHERE s.schoolid = i2.schoolid) v ON true
      WHERE i2.examid = @exam) r
WHERE i.id = r.id;
CREATE TEMP TABLE k_detail ON COMMIT DROP AS
SELECT s.schoolid, d.kpid, d.probid, d.answersheetid, COALESCE(d.score, 0) AS score, d.problemscore
FROM answersheetdetail d JOIN k_sheet s ON s.id = d.answersheetid WHERE d.examid = @exam;
INSERT INTO examkp (examid, schoolid, kpid)
SELECT DISTINCT @exam, d.schoolid, d.kpid FROM k_detail d WHERE d.schoolid IS NOT NULL AND d.kpid IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM examkp e WHERE e.examid = @exam AND e.schoolid = d.schoolid AND e.kpid = d.kpid);
UPDATE examkp e SET kpname = k.kpname, kptotoalscore = v.total, kpavaragescore = v.average, kpscorerate = v.average / NULLIF(v.total, 0)
FROM (SELECT d.schoolid, d.kpid, SUM(d.problemscore) / COUNT(DISTINCT d.answersheetid) AS total, SUM(d.score) / COUNT(DISTINCT d.answersheetid) AS average
      FROM k_detail d GROUP BY d.schoolid, d.kpid) v LEFT JOIN kp k ON k.id = v.kpid
WHERE e.examid = @exam AND e.schoolid = v.schoolid AND e.kpid = v.kpid;
UPDATE examproblems p SET score = v.average, actualdifficulty = v.average / NULLIF(v.fullmark, 0)
FROM (SELECT d.probid, AVG(d.score) AS average, AVG(d.problemscore) AS fullmark FROM k_detail d GROUP BY d.probid) v
WHERE p.examid = @exam AND p.problemid = v.probid;";
                    cmd.Parameters.AddWithValue("exam", examId);
                    cmd.Parameters.AddWithValue("absent", (int)Enum.Enum_ExamState.ZXMakeup);
                    cmd.ExecuteNonQuery();
                }
            });
        }
    }

    /// <summary>
    /// 数据库备份、恢复与清空，作用于 ConnectionClass.ConnectionString 所指的数据库。
    /// 备份文件是各表数据的 COPY 文本（与 pg_dump 纯文本格式中的数据部分相同，可用 psql 载入空表），开头的注释行记下各表数据的校验值；
    /// 差异备份只含自上次完整备份以来数据有变化的表（整表），上次完整备份时各表的校验值存于表 dbbackupbase（不备份、不恢复），
    /// 用完整备份加差异备份恢复时，差异备份中的表取代完整备份中的同名表，得到差异备份时的状态。
    /// </summary>
    public static class SystemBizDAL
    {
        private const string BaseTable = "dbbackupbase";

        public static void BackUpDB_Full(string backUpFilePath)
        {
            var checksums = BackUp(backUpFilePath, "完整备份", null);
            InTransaction(conn =>
            {
                Execute(conn, "DELETE FROM " + BaseTable);
                foreach (var kv in checksums)
                    Execute(conn, "INSERT INTO " + BaseTable + " (tablename, checksum) VALUES (@t, @c)", new NpgsqlParameter("t", kv.Key), new NpgsqlParameter("c", kv.Value));
            });
        }

        public static void BackUpDB_Differential(string backUpFilePath)
        {
            var baseChecksums = new Dictionary<string, string>();
            using (var conn = Open())
            using (var cmd = new NpgsqlCommand("SELECT tablename, checksum FROM " + BaseTable, conn))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    baseChecksums[reader.GetString(0)] = reader.GetString(1);
            BackUp(backUpFilePath, "差异备份", baseChecksums);
        }

        public static void ReStoreDB(string backUpFilePath)
        {
            Restore(ReadBackUp(backUpFilePath));
        }

        public static void ReStoreDB(string fullBackupFilePath, string diffBackupFilePath)
        {
            var tables = ReadBackUp(fullBackupFilePath);
            foreach (var kv in ReadBackUp(diffBackupFilePath))
                tables[kv.Key] = kv.Value;
            Restore(tables);
        }

        /// <summary>
        /// 清空考试结果、考试配置与登录记录：凡有 ExamId 或 ExamSessionId 列的表、考试表、系统设置、操作（登录）日志，
        /// 以及考试数据包按原 Id 带入的题型、试题（内容、附件、知识点关联）和机房。用户、组织、题库之外的其余数据保留。
        /// </summary>
        public static void ClearData()
        {
            InTransaction(conn =>
            {
                var tables = new List<string>();
                using (var cmd = new NpgsqlCommand(
                    "SELECT t.table_name FROM information_schema.tables t WHERE t.table_schema = current_schema() AND t.table_type = 'BASE TABLE' AND " +
                    "(t.table_name = ANY(@names) OR EXISTS (SELECT 1 FROM information_schema.columns c WHERE c.table_schema = t.table_schema " +
                    "AND c.table_name = t.table_name AND c.column_name IN ('examid', 'examsessionid')))", conn))
                {
                    cmd.Parameters.AddWithValue("names", new[] { "examinfo", "systemsettings", "log", "problemtype", "problem", "problemcontent", "problemattach", "prob_kp", "classroom" });
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            tables.Add(reader.GetString(0));
                }
                if (tables.Count > 0)
                    Execute(conn, "TRUNCATE " + string.Join(", ", tables.Select(Quote)));
            });
        }

        /// <summary>在一个快照中写出各表数据；baseChecksums 不为 null 时只写校验值与之不同的表。返回所有表的校验值。</summary>
        private static Dictionary<string, string> BackUp(string path, string title, Dictionary<string, string> baseChecksums)
        {
            var checksums = new Dictionary<string, string>();
            using (var conn = Open())
            using (var tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
            {
                foreach (string table in Tables(conn))
                {
                    using (var cmd = new NpgsqlCommand("SELECT md5(COALESCE(string_agg(md5(t::text), '' ORDER BY md5(t::text)), '')) FROM " + Quote(table) + " t", conn))
                        checksums[table] = (string)cmd.ExecuteScalar();
                }
                var included = checksums.Keys.Where(t => baseChecksums == null || !baseChecksums.ContainsKey(t) || baseChecksums[t] != checksums[t]).ToList();
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)) { NewLine = "\n" })
                {
                    writer.WriteLine("-- " + title + " " + conn.Database + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    foreach (string table in included)
                        writer.WriteLine("-- checksum " + Quote(table) + " " + checksums[table]);
                    foreach (string table in included)
                    {
                        writer.WriteLine("COPY " + Quote(table) + " FROM stdin;");
                        using (var reader = conn.BeginTextExport("COPY " + Quote(table) + " TO STDOUT"))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                                writer.WriteLine(line);
                        }
                        writer.WriteLine("\\.");
                    }
                }
                tran.Commit();
            }
            return checksums;
        }

        /// <summary>读出备份文件中各表的 COPY 数据行（表名 → 行）</summary>
        private static Dictionary<string, List<string>> ReadBackUp(string path)
        {
            var tables = new Dictionary<string, List<string>>();
            List<string> rows = null;
            foreach (string line in File.ReadLines(path, Encoding.UTF8))
            {
                if (rows != null)
                {
                    if (line == "\\.")
                        rows = null;
                    else
                        rows.Add(line);
                }
                else if (line.StartsWith("COPY \"") && line.EndsWith("\" FROM stdin;"))
                    tables[line.Substring(6, line.Length - 19).Replace("\"\"", "\"")] = rows = new List<string>();
            }
            if (tables.Count == 0)
                throw new InvalidDataException("备份文件中没有数据：" + path);
            return tables;
        }

        /// <summary>在一个事务中清空备份中的各表并载入其数据，再让各表的 Id 序列越过已有的 Id</summary>
        private static void Restore(Dictionary<string, List<string>> tables)
        {
            InTransaction(conn =>
            {
                Execute(conn, "SET CONSTRAINTS ALL DEFERRED");
                Execute(conn, "TRUNCATE " + string.Join(", ", tables.Keys.Select(Quote)));
                foreach (var kv in tables)
                    using (var writer = conn.BeginTextImport("COPY " + Quote(kv.Key) + " FROM STDIN"))
                        foreach (string row in kv.Value)
                            writer.Write(row + "\n");
                var withId = new List<KeyValuePair<string, string>>();
                using (var cmd = new NpgsqlCommand("SELECT table_name, substring(column_default from '^nextval\\(''(.*)''::regclass\\)$') FROM information_schema.columns " +
                    "WHERE table_schema = current_schema() AND column_name = 'id' AND column_default LIKE 'nextval(%' AND table_name = ANY(@t)", conn))
                {
                    cmd.Parameters.AddWithValue("t", tables.Keys.ToArray());
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            withId.Add(new KeyValuePair<string, string>(reader.GetString(0), reader.GetString(1)));
                }
                // 序列可由多表共用（school 与 comgroup），故取列默认值中的序列，并只让它前进
                foreach (var table in withId)
                    Execute(conn, "SELECT setval(s, GREATEST((SELECT MAX(\"id\") FROM " + Quote(table.Key) + "), pg_sequence_last_value(s), 1)) " +
                        "FROM (SELECT @s::regclass AS s) AS q", new NpgsqlParameter("s", table.Value));
            });
        }

        private static List<string> Tables(NpgsqlConnection conn)
        {
            var tables = new List<string>();
            using (var cmd = new NpgsqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = current_schema() AND table_type = 'BASE TABLE' AND table_name <> @b ORDER BY table_name", conn))
            {
                cmd.Parameters.AddWithValue("b", BaseTable);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
            }
            return tables;
        }

        private static NpgsqlConnection Open()
        {
            return Framework.SQL.SqlHelper.Open(ConnectionClass.ConnectionString);
        }

        /// <summary>在一个连接上执行；没有环境事务时放在一个本地事务中</summary>
        private static void InTransaction(Action<NpgsqlConnection> work)
        {
            using (var conn = Open())
            {
                if (System.Transactions.Transaction.Current != null)
                {
                    work(conn);
                    return;
                }
                using (var tran = conn.BeginTransaction())
                {
                    work(conn);
                    tran.Commit();
                }
            }
        }

        private static void Execute(NpgsqlConnection conn, string sql, params NpgsqlParameter[] parameters)
        {
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
