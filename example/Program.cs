using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace Example
{
    /// <summary>
    /// The start: does the web host's part for the business layer (folders, database, background loops),
    /// then walks once through the main flow with the real business classes.
    /// </summary>
    public static class Program
    {
        private static bool started;

        /// <summary>
        /// What the web host does when it starts. Runs once per process.
        /// </summary>
        public static void Start()
        {
            if (started)
                return;
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            GlobleVariable.RootPath = root;
            GlobleVariable.TempPath = Path.Combine(root, "temp");
            SystemBiz.SystemEnviromentInit(root, ConfigurationManager.AppSettings["DBBackPath"], null, null, GlobleVariable.TempPath);
            SystemBiz.InitDBConn();
            new Thread(BELDARIO.Exam.BLL.Monitor.RefreshOnline) { IsBackground = true }.Start();
            new Thread(DistributePaper.Distributing) { IsBackground = true }.Start();
            ProblemBLL.ClearCachedProblemFiles();
            started = true;
        }

        /// <summary>
        /// One pass through the main flow with the business classes, as a front end makes the calls;
        /// prints one line per step and returns the student's total score. The student answers the
        /// first single-choice problem (5 points) right, the second (5 points) wrong and the subjective
        /// one (10 points, left for a marker), so the total is 5.
        /// </summary>
        public static double Walk(TextWriter output)
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            const string ip = "127.0.0.1";

            // C1 管理员登录
            UserInfo admin;
            string browserId, loginIp;
            var login = new UserBLL().Login("admin", "admin123", out admin, ip, out browserId, out loginIp);
            output.WriteLine("C1 管理员登录: " + Name(login) + ", 用户 " + admin.RealName + " ID " + admin.Id);
            int adminId = admin.Id.Value;

            // B5 学校，B7 年级，B8 班级
            int schoolId = new SchoolBLL(adminId).CreateSchool("110000", "S" + tag, "示范学校" + tag, 0);
            output.WriteLine("B5 学校: 示范学校" + tag + " ID " + schoolId);
            int gradeId;
            var grade = new GradeBLL(adminId).Create(new Grade { GradeName = "初一", SchoolID = schoolId }, out gradeId);
            output.WriteLine("B7 年级: " + Name(grade) + ", 初一 ID " + gradeId);
            int classId;
            var classe = new CClassBLL(adminId).Create(new Classe { ClassName = "一班" + tag, GradeID = gradeId, SchoolID = schoolId }, out classId);
            output.WriteLine("B8 班级: " + Name(classe) + ", 一班" + tag + " ID " + classId);

            // D1 学生，D2 进班
            var studentIds = new List<int>();
            foreach (var name in new[] { "张三", "李四" })
            {
                int id;
                new StudentUserBLL(adminId).Create(new StudentUser { RealName = name + tag, PersonNumber = name + tag, UserName = name + tag, Password = "123456" }, out id);
                studentIds.Add(id);
            }
            output.WriteLine("D1 学生: ID " + string.Join(", ", studentIds));
            int fetched;
            new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(classId, studentIds, out fetched);
            output.WriteLine("D2 进班: " + fetched + " 人");

            // E9 题型（单选题的题型号是 0；没有主观题型时新建简答题），E7 知识点，E1 试题：两道单选和一道简答
            var typeBLL = new ProblemTypeBLL(adminId);
            if (typeBLL.RetrieveById((int)Enum_ProblemType.Single_Choice) == null)
                typeBLL.AddProblemType(new ProblemType { Id = (int)Enum_ProblemType.Single_Choice, Name = "单选题", InputType = Enum_InputType.Radio, DefaultJudgeType = Enum_JudgeType.Objective }, false);
            var subjective = typeBLL.RetrieveAll().FirstOrDefault(t => t.DefaultJudgeType == Enum_JudgeType.Subjective);
            if (subjective == null)
            {
                subjective = new ProblemType { Name = "简答题", InputType = Enum_InputType.Resume, DefaultJudgeType = Enum_JudgeType.Subjective };
                typeBLL.AddProblemType(subjective);
            }
            output.WriteLine("E9 题型: " + string.Join(", ", typeBLL.RetrieveAll().Select(t => t.Id + " " + t.Name)));
            int kpId;
            new KPBLL(adminId).Create(new KP { KPName = "加法" + tag, KPCode = "K" + tag, ParentKPID = 0 }, out kpId);
            output.WriteLine("E7 知识点: 加法" + tag + " ID " + kpId);
            var problemBLL = new ProblemBLL(adminId);
            var problemIds = new[]
            {
                new Problem { ProbTypeID = 0, ProContentText = "1+1=? A.2 B.3 (" + tag + ")", Answer = "A" },
                new Problem { ProbTypeID = 0, ProContentText = "2+2=? A.3 B.4 (" + tag + ")", Answer = "B" },
                new Problem { ProbTypeID = subjective.Id, ProContentText = "简述加法交换律 (" + tag + ")", Answer = "a+b=b+a" },
            }.Select(p =>
            {
                p.Difficulty = 0.5;
                p.KPIDs = kpId.ToString();
                return problemBLL.Create(p, Enum_State.Audited);
            }).ToList();
            output.WriteLine("E1 试题: ID " + string.Join(", ", problemIds));

            // F6 选题组卷：两道单选各 5 分，简答 10 分
            var paperBLL = new PaperBLL(adminId);
            string paperName = "试卷" + tag;
            paperBLL.CreatePaper(paperName, new Dictionary<int, double> { { problemIds[0], 5 }, { problemIds[1], 5 }, { problemIds[2], 10 } }, 0.5, 0);
            DataAdapter.DataList<Paper> papers;
            paperBLL.Retrieve(new Filter_Paper { PaperName = paperName }, 10, 1, out papers);
            var paper = papers.data.rows.Single();
            DataAdapter.DataList<PaperDetails> inPaper;
            paperBLL.RetrieveProblemsInPaper(paper.Id.Value, out inPaper);
            output.WriteLine("F6 组卷: " + paperName + " ID " + paper.Id + ", " + inPaper.count + " 题, 总分 " + paper.PaperScore);

            // G1 班级考试：在后台线程创建，结果看考试状态（最多等 60 秒）
            var examBLL = new ExamBLL(adminId);
            var exam = new Exams
            {
                ExamName = "考试" + tag,
                ExamMode = Enum_ExamMode.考试,
                PaperType = Enum_PaperType.统一卷,
                UniPaper = new UniPaper { PapersCollection = paper.Id.ToString(), IsRandomOrder = false },
                ExamStartTime = DateTime.Now,
                ExamEndTime = DateTime.Now.AddHours(2),
                ExamTime = 60,
                MinTime = 0,
                LatestEnterTime = 30
            };
            var created = examBLL.Create(exam, new[] { classId }, new List<int> { classId });
            Exams stored = null;
            for (int i = 0; i < 600 && (stored == null || stored.ExamState == Enum_ExamState.创建中); i++)
            {
                Thread.Sleep(100);
                if (exam.Id != null)
                    stored = examBLL.Retrieve(exam.Id.Value);
            }
            if (stored == null || stored.ExamState != Enum_ExamState.Created)
                throw new ApplicationException("考试没有创建成功：" + (stored == null ? "超时" : Name(stored.ExamState.Value)
                    + (stored.ErrorLogId == null ? "" : "，" + new UserLogBLL(adminId).RetrieveLogById(stored.ErrorLogId.Value).LogInfo)));
            int examId = stored.Id.Value;
            output.WriteLine("G1 班级考试: " + Name(created) + ", 考试" + tag + " ID " + examId + ", 状态 " + Name(stored.ExamState.Value) + ", 考生 " + stored.StudentCount + " 人");

            // G3 开启考试
            var opened = examBLL.OpenExam(examId);
            output.WriteLine("G3 开启考试: " + Name(opened) + ", 状态 " + Name(examBLL.Retrieve(examId).ExamState.Value));

            // G5 学生进入场次，G6 取题、作答、心跳、交卷
            int studentId = studentIds[0];
            var sessionBLL = new ExamSessionBLL(studentId);
            int sessionId = sessionBLL.GetCurrentStudetsExamSessionIDs().First();
            output.WriteLine("G5 学生进入场次 " + sessionId + ": " + Name(sessionBLL.StudentEnterExamSession(sessionId, ip)));
            var sheetBLL = new AnswerSheetBLL(studentId);
            var sheet = sheetBLL.RetrieveByExamSessionId(sessionId);
            DataAdapter.DataList<AnswerSheetDetail> details;
            sheetBLL.RetrieveCurrentStudentPaperProblems(sheet.Id.Value, out details);
            output.WriteLine("G6 取题: 答卷 ID " + sheet.Id + ", " + details.count + " 题");
            foreach (var d in details.data.rows)
            {
                string answer = d.ProbID == problemIds[2] ? "a+b=b+a" : "A";
                sheetBLL.Submit(sheet.Id.Value, d.InnerIndex.Value, new[] { answer });
                output.WriteLine("G6 作答: 第 " + d.InnerIndex + " 题 " + answer);
            }
            Enum_ExamState sheetState;
            Enum_StudentState studentState;
            int remaining;
            sheetBLL.KeepState(sheet.Id.Value, out sheetState, out studentState, out remaining, ip);
            output.WriteLine("G6 心跳: 剩余 " + remaining / 60 + " 分钟");
            sheetBLL.HandIn(sheet.Id.Value);
            output.WriteLine("G6 交卷: 答卷状态 " + Name(sheetBLL.RetrieveByExamIdAndUserId(examId, studentId).ExamState.Value));

            // J1 客观题自动判分，K1 统计总分
            var detailsBLL = new AnswerSheetDetailsBLL(adminId);
            detailsBLL.JudgeObjectieves(examId);
            DataAdapter.DataList<AnswerSheetDetail> judged;
            detailsBLL.Retrive(new Filter_AnswerSheetDetail { AnswerSheetId = sheet.Id }, 100, 1, out judged);
            output.WriteLine("J1 客观题判分: " + string.Join(", ", judged.data.rows.OrderBy(d => d.InnerIndex)
                .Select(d => "第 " + d.InnerIndex + " 题 " + (d.Score == null ? "待阅" : d.Score + " 分"))));
            new AnswerSheetBLL(adminId).CalculateTotalScore(examId);
            var result = new AnswerSheetBLL(adminId).RetrieveByExamIdAndUserId(examId, studentId);
            output.WriteLine("K1 总分: " + result.StudentName + " 客观 " + result.ObjectiveScore + " 分, 主观 " + result.SubjectiveScore + " 分, 总分 " + result.TotalScore + " 分");
            return result.TotalScore.GetValueOrDefault();
        }

        /// <summary>The Chinese name of an enum value where it has one (several names share a value).</summary>
        private static string Name(System.Enum value)
        {
            return System.Enum.GetNames(value.GetType()).Where(n => System.Enum.Parse(value.GetType(), n).Equals(value))
                .OrderBy(n => n[0] < 0x2E80).FirstOrDefault() ?? value.ToString();
        }

        private static int Main(string[] args)
        {
            Start();
            Console.WriteLine("数据库连接: " + SystemBiz.TestConnection());
            Walk(Console.Out);
            return 0;
        }
    }
}
