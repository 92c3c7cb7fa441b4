using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Xunit;

namespace Tests
{
    /// <summary>F. Papers: fixed papers, editing, audit, generation schemes, generating, composing, exam paper sets, Word import and export.</summary>
    [Collection("started")]
    public class SectionFTests
    {
        private static string U() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A teacher to act as the current user (author, auditor, importer).</summary>
        private static int Teacher(string realName = null)
        {
            var t = new TeacherUser { UserName = "t" + U(), RealName = realName ?? "教师" + U(), Type = Enum_UserType.Teacher, PersonNumber = U() };
            new TeacherUserBLL().Create(t);
            return t.Id.Value;
        }

        private static string RealName(int user)
        {
            new TeacherUserBLL().Retrieve(user, out TeacherUser t);
            return t.RealName;
        }

        private static int Kp(string code)
        {
            new KPBLL().Create(new KP { KPName = "知识点" + code, KPCode = code, ParentKPID = 0 }, out int id);
            return id;
        }

        private static int ProbType(Enum_JudgeType judge = Enum_JudgeType.Subjective, string name = null)
        {
            var t = new ProblemType { Name = name ?? "题型" + U(), InputType = judge == Enum_JudgeType.Objective ? Enum_InputType.Radio : Enum_InputType.Resume, DefaultJudgeType = judge };
            new ProblemTypeBLL().AddProblemType(t);
            return t.Id.Value;
        }

        /// <summary>A bank problem with a unique text, as the entry form gives it.</summary>
        private static int Prob(int user, int type, int kp, double difficulty = 0.5, Enum_State state = Enum_State.Audited, string text = null)
        {
            text = text ?? "题面" + U();
            return new ProblemBLL(user).Create(new Problem
            {
                ProbTypeID = type, KPIDs = kp.ToString(), ProContentText = text, Answer = "A", FiledCount = 1, Difficulty = difficulty, Score = 5,
                ProContent = new TransferToFiles().ToBinary("<html><body><p>" + text + "</p></body></html>", "content.htm", null)
            }, state);
        }

        /// <summary>A paper composed from chosen problems (F6), 5 points each; its id.</summary>
        private static int Compose(int user, string name, params int[] problemIds)
        {
            var bll = new PaperBLL(user);
            bll.CreatePaper(name, problemIds.ToDictionary(id => id, id => 5d), 0.5, 0.2);
            bll.Retrieve(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> found);
            return found.data.rows.Single().Id.Value;
        }

        /// <summary>A fixed paper as the Word import leaves it: its own (unaudited) copies of problems, linked by PaperID.</summary>
        private static int FixedPaper(int user, string name, int type, int kp, int count = 3)
        {
            var ids = Enumerable.Range(0, count).Select(i => Prob(user, type, kp, state: Enum_State.NotAudited)).ToList();
            int paperId = new PaperBLL(user).CreatePaper(ids.Select(id => new WordProblem { PaperName = name, Author = "作者", Difficulty = 0.5 }).ToList(),
                ids.Select(id => new KeyValuePair<int, double>(id, 5)).ToList());
            new ProblemBLL(user).UpdateProperty(ids.Select(id => new Problem { Id = id, PaperID = paperId }));
            return paperId;
        }

        private static Paper Paper(int id) => new PaperBLL().RetrieveDetails(id);

        private static List<int> ProblemsIn(int paperId)
        {
            new PaperBLL().RetrieveProblemsInPaper(paperId, out DataList<PaperDetails> details);
            return details.data.rows.Select(d => d.ProblemId.Value).ToList();
        }

        // ---------- F1 fixed papers ----------

        [Fact]
        public void F1_FixedPaperIsFoundShownRenamedAndDeleted()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            string name = "套卷" + U();
            int id = FixedPaper(user, name, type, kp);
            var bll = new PaperBLL(user);
            bll.UpdateProperty(new Paper(id) { State = Enum_State.Normal });

            bll.RetrieveFixedPaper(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> found);
            Assert.Equal(new[] { id }, found.data.rows.Select(p => p.Id.Value));
            Assert.Equal(15, Paper(id).PaperScore);
            var all = ProblemsIn(id);
            Assert.Equal(3, all.Count);
            bll.RetrieveProblemsInPaper(id, 2, out PaperDetails second);
            Assert.Equal(all[1], second.ProblemId);
            bll.RetrieveProblemsInPaper(id, 2, 3, out DataList<PaperDetails> tail);
            Assert.Equal(all.Skip(1), tail.data.rows.Select(d => d.ProblemId.Value));

            bll.UpdateProperty(new Paper(id) { PaperName = name + "改" });
            Assert.Equal(name + "改", Paper(id).PaperName);
            bll.Delete(id);
            Assert.Null(Paper(id));
        }

        [Fact]
        public void UsedPaperIsDeletedAsARenamedSnapshot()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            string name = "一份名字很长的试卷需要截断" + U() + U();
            int id = FixedPaper(user, name, type, kp, 1);
            var bll = new PaperBLL(user);
            bll.UpdateProperty(new Paper(id) { State = Enum_State.Normal });
            new UniPaperSolutionBLL(user).Create(new UniPaper { PapersCollection = id.ToString(), IsRandomOrder = false }, out int _);

            bll.Delete(id);
            var kept = Paper(id);
            Assert.Equal(Enum_State.Deleted, kept.State);
            Assert.Equal(name.Substring(0, 20) + "...(快照)", kept.PaperName);
            bll.RetrieveFixedPaper(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> found);
            Assert.Empty(found.data.rows);
        }

        // ---------- F2 edit paper contents ----------

        [Fact]
        public void F2_ProblemsAreSwappedReplacedAndRemoved()
        {
            int user = Teacher(), a = ProbType(), b = ProbType(Enum_JudgeType.Objective), kp = Kp(U());
            int a1 = Prob(user, a, kp), a2 = Prob(user, a, kp), b1 = Prob(user, b, kp), b2 = Prob(user, b, kp);
            int id = Compose(user, "组卷" + U(), a1, a2, b1);
            var bll = new PaperBLL(user);

            bll.SwitchProblemPosition(id, a1, a2);
            Assert.Equal(new[] { a2, a1, b1 }, ProblemsIn(id));
            Assert.Throws<ApplicationException>(() => bll.SwitchProblemPosition(id, a1, b1));

            int kept = id;
            bll.ChangeProb(ref kept, new PaperBLL.ProblemChangeContainer { ProblemIndex = 3, NewProblemId = b2 });
            Assert.Equal(id, kept);
            Assert.Equal(new[] { a2, a1, b2 }, ProblemsIn(id));

            bll.DeletePaperProblem(id, a1);
            Assert.Equal(new[] { a2, b2 }, ProblemsIn(id));
        }

        [Fact]
        public void ChangeRefusesFixedPapersAndProblemsAlreadyInAndEditsACopyOfAUsedPaper()
        {
            int user = Teacher(), a = ProbType(), kp = Kp(U());
            int a1 = Prob(user, a, kp), a2 = Prob(user, a, kp), a3 = Prob(user, a, kp);
            int fixedId = FixedPaper(user, "套卷" + U(), a, kp, 1);
            var bll = new PaperBLL(user);
            Assert.Throws<ApplicationException>(() => bll.ChangeProb(ref fixedId, new PaperBLL.ProblemChangeContainer { ProblemIndex = 1, NewProblemId = a3 }));

            string name = "组卷" + U();
            int id = Compose(user, name, a1, a2);
            new UniPaperSolutionBLL(user).Create(new UniPaper { PapersCollection = id.ToString(), IsRandomOrder = false }, out int _);
            Assert.Throws<ApplicationException>(() => bll.ChangeProb(ref id, new PaperBLL.ProblemChangeContainer { ProblemIndex = 1, NewProblemId = a2 }));
            int copy = id;
            bll.ChangeProb(ref copy, new PaperBLL.ProblemChangeContainer { ProblemIndex = 1, NewProblemId = a3 });
            Assert.NotEqual(id, copy);
            Assert.Equal(new[] { a3, a2 }, ProblemsIn(copy));
            Assert.Equal(new[] { a1, a2 }, ProblemsIn(id));
            Assert.Equal(Enum_State.Deleted, Paper(id).State);
            Assert.Equal(name, Paper(copy).PaperName);
            Assert.Equal(0, Paper(copy).UsedTimes);
        }

        // ---------- F3 audit fixed papers ----------

        [Fact]
        public void F3_AuditPassesPapersIntoTheBankOrFailsThem()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            int p1 = FixedPaper(user, "套卷" + U(), type, kp, 2), p2 = FixedPaper(user, "套卷" + U(), type, kp, 1), p3 = FixedPaper(user, "套卷" + U(), type, kp, 1);
            var bll = new PaperBLL(user);

            bll.AuditFixedPaper(new[] { p1, p2 }, true);
            foreach (int p in new[] { p1, p2 })
            {
                Assert.Equal(Enum_State.Normal, Paper(p).State);
                Assert.Equal(RealName(user), Paper(p).AuditorName);
            }
            new ProblemBLL(user).Retrieve(new Filter_Problem { KpId = kp }, 10, 1, out DataList<Problem> bank);
            Assert.Equal(3, bank.count);

            bll.AuditFixedPaper(new[] { p3 }, false);
            Assert.Equal(Enum_State.NotPassed, Paper(p3).State);
            new ProblemBLL(user).Retrieve(new Filter_Problem { KpId = kp }, 10, 1, out bank);
            Assert.Equal(3, bank.count);
        }

        // ---------- F4 generation schemes ----------

        private static PaperParam<PaperParam_Normal> NormalScheme(string name, int type, int kp, int easy, int general, int hard, int value = 5) => new PaperParam<PaperParam_Normal>
        {
            Name = name,
            PaperParamConfigObj = new PaperParam_Normal
            {
                KPs = new List<int> { kp },
                ProblemTypeAndDifficulty = new List<ProblemTypeAndDifficulty> { new ProblemTypeAndDifficulty(type, easy, general, hard, value) }
            }
        };

        [Fact]
        public void F4_SchemeIsCreatedListedUpdatedAndDeleted()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            string name = "方案" + U();
            var bll = new PaperParamBLL(user);
            bll.Create(NormalScheme(name, type, kp, 2, 3, 1), out int id);

            bll.RetrieveBrief(id, out PaperParamBasic brief);
            Assert.Equal(30, brief.PaperScore);
            Assert.Equal(Enum_PaperParamType.Normal, brief.ParamType);
            Assert.Equal(user, brief.AuthorID);
            bll.RetrieveDetail(id, out DataList<PaperParam<PaperParam_Normal>> detail);
            Assert.Equal(3, detail.data.rows.Single().PaperParamConfigObj.ProblemTypeAndDifficulty.Single().GeneralProblemCount);
            bll.RetrieveBrief(new Filter_PaperParam { Name = name }, 10, 1, PaperParamBLL.SortOrder.CreatedTimeDesc, out DataList<PaperParamBasic> list);
            Assert.Equal(new[] { id }, list.data.rows.Select(p => p.Id.Value));
            Assert.Throws<Framework.Model.PropertyException>(() => bll.Create(NormalScheme(name, type, kp, 1, 0, 0), out int _));
            string nameA = "方案" + U();
            new PaperParamBLL(Teacher("A" + U())).Create(NormalScheme(nameA, type, kp, 1, 0, 0), out int byA);
            new PaperParamBLL(Teacher("B" + U())).Create(NormalScheme("方案" + U(), type, kp, 1, 0, 0), out int byB);
            bll.RetrieveBrief(new Filter_PaperParam(), 1000, 1, PaperParamBLL.SortOrder.AuthorDesc, out list);
            var ids = list.data.rows.Select(p => p.Id.Value).ToList();
            Assert.InRange(ids.IndexOf(byB), 0, ids.IndexOf(byA) - 1);

            brief.Name = name + "改";
            bll.Update(brief, out int same);
            Assert.Equal(id, same);
            var changed = NormalScheme(name + "改", type, kp, 1, 0, 0);
            changed.Id = id;
            changed.ParamType = Enum_PaperParamType.Normal;
            bll.Update(changed, out int renewed);
            Assert.NotEqual(id, renewed);
            bll.RetrieveBrief(id, out PaperParamBasic old);
            Assert.Null(old);
            bll.RetrieveBrief(renewed, out brief);
            Assert.Equal(5, brief.PaperScore);
            // a new solution whose name is taken is refused and the scheme stays
            var clash = NormalScheme(nameA, type, kp, 2, 0, 0);
            clash.Id = renewed;
            clash.ParamType = Enum_PaperParamType.Normal;
            Assert.Throws<Framework.Model.PropertyException>(() => bll.Update(clash, out int _));
            bll.RetrieveBrief(renewed, out brief);
            Assert.Equal(5, brief.PaperScore);

            bll.Delete(renewed);
            bll.RetrieveBrief(renewed, out brief);
            Assert.Null(brief);
        }

        [Fact]
        public void ProfessionalSchemeIsRefusedWhenTheBankLacksProblems()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            Prob(user, type, kp, 0.9);
            var scheme = new PaperParam<PaperParam_Professional>
            {
                Name = "方案" + U(),
                PaperParamConfigObj = Professional(type, kp, 2, 100, 0, 0)
            };
            var ex = Assert.Throws<PaperGeneratingException>(() => new PaperParamBLL(user).Create(scheme, out int _));
            Assert.Contains("知识点" , ex.Message);
            Assert.Contains("至少需要2个题，目前实际存在1个题", ex.Message);
        }

        private static PaperParam_Professional Professional(int type, int kp, int count, int easy, int general, int hard) => new PaperParam_Professional
        {
            Accuracy = 0,
            IsKPPriority = false,
            DifficultyProportion = new DifficultyProportion { Easy = easy, General = general, Hard = hard },
            ProblemTypeAndValue = new List<ProblemTypeAndValue> { new ProblemTypeAndValue { ProblemTypeID = type, ProblemsCount = count, Value = 5 } },
            KPAndProblemTypeRange = new List<PaperParam_Professional.CKPAndProblemTypeRange>
            {
                new PaperParam_Professional.CKPAndProblemTypeRange { KPId = kp, Percentage = 100, ProblemTypeId = new List<int> { type } }
            }
        };

        // ---------- F5 generate papers ----------

        [Fact]
        public void F5_PapersAreGeneratedFromANormalScheme()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            int[] easy = { Prob(user, type, kp, 0.9), Prob(user, type, kp, 0.8) }, hard = { Prob(user, type, kp, 0.2), Prob(user, type, kp, 0.1) };
            Prob(user, type, kp, 0.5);
            var schemes = new PaperParamBLL(user);
            schemes.Create(NormalScheme("方案" + U(), type, kp, 1, 0, 1), out int scheme);
            string name = "生成卷" + U();

            new PaperBLL(user).CreatePaper(scheme, name, 2, out List<int> ids);
            Assert.Equal(new[] { name + "(卷2)", name + "(卷1)" }, ids.Select(id => Paper(id).PaperName));
            foreach (int id in ids)
            {
                var paper = Paper(id);
                Assert.Equal(Enum_UniPaperType.GeneratedPaper, paper.PaperType);
                Assert.Equal(10, paper.PaperScore);
                Assert.Contains(paper.ProbsCollection[0].ProblemId.Value, easy);
                Assert.Contains(paper.ProbsCollection[1].ProblemId.Value, hard);
            }
            schemes.RetrieveBrief(scheme, out PaperParamBasic used);
            Assert.Equal(1, used.UsedTimes);
            Assert.Throws<DuplicateException>(() => new PaperBLL(user).CreatePaper(scheme, name + "(卷1)", 1, out ids));

            // A used scheme goes to the recycle bin.
            schemes.Delete(scheme);
            schemes.RetrieveBrief(scheme, out used);
            Assert.Equal(Enum_State.InRecycleBin, used.State);
        }

        [Fact]
        public void GeneratingFailsWhenADifficultyLacksProblems()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            Prob(user, type, kp, 0.2);
            Prob(user, type, kp, 0.9);
            var param = new PaperParamBasic { ParamType = Enum_PaperParamType.Normal, PaperScore = 10, PaperParamSolution = NormalScheme("x", type, kp, 1, 0, 2).PaperParamSolution };
            var ex = Assert.Throws<PaperGeneratingException>(() => new PaperGenerating(param).Generate(1));
            Assert.Contains("至少需要2个题", ex.Message);
        }

        [Fact]
        public void QuickSchemeSplitsEachTypeByTheDifficultyProportion()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            int easy = Prob(user, type, kp, 0.9), general = Prob(user, type, kp, 0.5), hard = Prob(user, type, kp, 0.2);
            var quick = new PaperParam<PaperParam_Quick>
            {
                ParamType = Enum_PaperParamType.Quick, PaperScore = 15,
                PaperParamConfigObj = new PaperParam_Quick
                {
                    KPs = new List<int> { kp },
                    DifficultyProportion = new DifficultyProportion { Easy = 34, General = 34, Hard = 32 },
                    ProblemTypeAndValue = new List<ProblemTypeAndValue> { new ProblemTypeAndValue { ProblemTypeID = type, ProblemsCount = 3, Value = 5 } }
                }
            };
            var paper = new PaperGenerating(quick).Generate(1).Single();
            Assert.Equal(new[] { easy, general, hard }, paper.Select(p => p.ProblemID.Value));
        }

        [Fact]
        public void ProfessionalPapersMeetTheDifficultyProportion()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            int[] easy = { Prob(user, type, kp, 0.9), Prob(user, type, kp, 0.8), Prob(user, type, kp, 0.95) };
            int[] hard = { Prob(user, type, kp, 0.2), Prob(user, type, kp, 0.1), Prob(user, type, kp, 0.25) };
            var scheme = new PaperParam<PaperParam_Professional>
            {
                ParamType = Enum_PaperParamType.Professional, PaperScore = 10,
                PaperParamConfigObj = Professional(type, kp, 2, 50, 0, 50)
            };
            var papers = new PaperGenerating(scheme).Generate(12);
            Assert.Equal(12, papers.Length);
            Assert.All(papers, p => Assert.Equal(1, p.Count(q => easy.Contains(q.ProblemID.Value))));
            Assert.All(papers, p => Assert.Equal(1, p.Count(q => hard.Contains(q.ProblemID.Value))));
        }

        // ---------- F6 compose a paper ----------

        [Fact]
        public void F6_PaperIsComposedFromChosenProblems()
        {
            int user = Teacher(), subjective = ProbType(), objective = ProbType(Enum_JudgeType.Objective), kp = Kp(U());
            int s = Prob(user, subjective, kp), o = Prob(user, objective, kp);
            string name = "组卷" + U();
            var bll = new PaperBLL(user);
            bll.CreatePaper(name, new Dictionary<int, double> { { s, 10 }, { o, 2.5 } }, 0.6, 0.3);

            bll.Retrieve(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> found);
            var paper = Paper(found.data.rows.Single().Id.Value);
            Assert.Equal(Enum_UniPaperType.PreparedByTeacher, paper.PaperType);
            Assert.Equal(12.5, paper.PaperScore);
            Assert.Equal(RealName(user), paper.Author);
            Assert.Equal(new[] { s, o }, paper.ProbsCollection.Select(d => d.ProblemId.Value));
            Assert.Equal(new[] { false, true }, paper.ProbsCollection.Select(d => d.IsObject.Value));
            Assert.Equal("A", paper.ProbsCollection[1].ObjectProbAnswer);
            new ProblemBLL().RetrieveDetail(s, out Problem used);
            Assert.Equal(1, used.GenerateTimes);
        }

        // ---------- F7 exam paper sets ----------

        [Fact]
        public void F7_PaperSetForAnExamGivesPapersProblemsAndKnowledgePoints()
        {
            int user = Teacher(), type = ProbType(), kp1 = Kp(U()), kp2 = Kp(U());
            int a = Prob(user, type, kp1), b = Prob(user, type, kp1), c = Prob(user, type, kp2);
            int p1 = Compose(user, "卷" + U(), a, b), p2 = Compose(user, "卷" + U(), c);

            new UniPaperSolutionBLL(user).Create(new UniPaper { PapersCollection = p1 + "," + p2, IsRandomOrder = false }, out int solution);
            Assert.Equal(2, new UniPaperSolutionBLL().RetrieveDetails(solution, out UniPaper uni).PapersCount);
            Assert.Equal(1, Paper(p1).UsedTimes);

            var papers = new PaperBLL().GetPapers(new[] { p1, p2 }, false, 3);
            Assert.Equal(new[] { new[] { a, b }, new[] { c }, new[] { a, b } }, papers.Select(p => p.Select(q => q.ProblemID.Value).ToArray()));
            Assert.Equal(new int?[] { kp1, kp1 }, papers[0].Select(q => q.KPId));
            Assert.Equal(5, papers[1][0].Score);

            int exam = new BELDARIO.Exam.SQLServerDAL.ExamDAL().Add(new Exams());
            new ExamPaperBLL().UpdateExamPaper(exam, new[] { p1, p2 });
            Assert.Equal(new[] { p1, p2 }, new ExamPaperBLL().RetrieveExamPapersByExamId(exam).Select(e => e.PaperId.Value).OrderBy(x => x));
            var kps = new ExamProblemsBLL().UpdateExamProblems(exam, new[] { p1, p2 });
            Assert.Equal(new[] { kp1, kp2 }, kps);
            Assert.Equal(new[] { a, b }, new ExamProblemsBLL().RetrieveExamProblems(exam, kp1, null, 10, ExamProblemsBLL.OrderBy.ExpectedDifficulty, true).Select(e => e.ProblemId.Value).OrderBy(x => x));
            new ExamKPBLL().InitExamKP(exam, new[] { 7, 8 }, kps);
            Assert.Equal(new[] { kp1, kp2 }, new ExamKPBLL().RetreieveByExamIdAndSchoolId(exam, 8).Select(k => k.KPId.Value).OrderBy(x => x));
        }

        [Fact]
        public void RandomOrderShufflesOnlyWithinAType()
        {
            int user = Teacher(), x = ProbType(), y = ProbType(), kp = Kp(U());
            int[] xs = { Prob(user, x, kp), Prob(user, x, kp), Prob(user, x, kp) }, ys = { Prob(user, y, kp), Prob(user, y, kp) };
            int id = Compose(user, "卷" + U(), ys[0], xs[0], xs[1], ys[1], xs[2]);
            var papers = new PaperBLL().GetPapers(new[] { id }, true, 10);
            int[] typeOrder = x < y ? new[] { x, x, x, y, y } : new[] { y, y, x, x, x };
            Assert.All(papers, p => Assert.Equal(typeOrder, p.Select(q => q.ProblemTypeId.Value)));
            Assert.All(papers, p => Assert.Equal(xs.Concat(ys).OrderBy(i => i), p.Select(q => q.ProblemID.Value).OrderBy(i => i)));
            // each source paper is shuffled by its own type counts
            int two = Compose(user, "卷" + U(), ys[0], xs[0]);
            var mixed = new PaperBLL().GetPapers(new[] { id, two }, true, 4);
            Assert.Equal(typeOrder, mixed[2].Select(q => q.ProblemTypeId.Value));
            Assert.Equal(new[] { x, y }.OrderBy(t => t), mixed[3].Select(q => q.ProblemTypeId.Value));
        }

        // ---------- F8 import a paper from Word ----------

        private static ImportInfo WaitImport(int user)
        {
            for (int i = 0; i < 300; i++)
            {
                var info = ImportInfoBLL.RetrieveImportInfo(user, Enum_ImportType.Paper).FirstOrDefault();
                if (info != null && info.Result != Enum_ImportResult.NotImported && info.Result != Enum_ImportResult.Importing)
                    return info;
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("导入未结束");
        }

        private static string ImportDir() => Path.Combine(Path.GetTempPath(), "paper-" + U()) + Path.DirectorySeparatorChar;

        [Fact]
        public void F8_PaperImportedFromWordIsConfirmedAsAFixedPaper()
        {
            string code = U();
            Kp(code);
            if (new ProblemTypeBLL().RetrieveByName("简述题") == null)
                ProbType(name: "简述题");
            int user = Teacher();
            string dir = ImportDir();
            new ProblemBLL(user).ImportProblems(SectionETests.Root, SectionETests.WordFile(dir, SectionETests.Broken(code)), "127.0.0.1", true);
            ImportInfoBLL.Close(WaitImport(user).Id.Value);
            new ProblemBLL(user).ImportProblems(SectionETests.Root, SectionETests.WordFile(dir, "作者:张老师", "审核人:李老师",
                "#1.", "##要点一#简述#0.5#" + code + "#{题分:2}##", "第一题" + code,
                "#2.", "##要点二#简述#0.8#" + code + "#{题分:3}##", "第二题" + code), "127.0.0.1", true);
            var info = WaitImport(user);
            Assert.True(info.Result == Enum_ImportResult.预审_已提交教师卷, info.Info);

            var bll = new PaperBLL(user);
            bll.RetrieveImportedPapers(out Paper staged, out DataList<Problem> problems, out info);
            Assert.Equal(Enum_UniPaperType.Fixed, staged.PaperType);
            Assert.Equal(5, staged.PaperScore);
            Assert.Equal(new[] { "第一题" + code, "第二题" + code }, problems.data.rows.OrderBy(p => p.Id).Select(p => p.ProContentText));
            int first = problems.data.rows.Min(p => p.Id.Value), second = problems.data.rows.Max(p => p.Id.Value);

            string name = "导入卷" + code;
            bll.EnsureImportedPapers(name, 0.2, 0.6, "", first + ":4," + second + ":6");
            var paper = Paper(staged.Id.Value);
            Assert.Equal(Enum_State.Normal, paper.State);
            Assert.Equal(10, paper.PaperScore);
            Assert.Equal(new double?[] { 4, 6 }, paper.ProbsCollection.Select(d => d.ProblemScore));
            Assert.Equal(Enum_ImportResult.预审_通过, ImportInfoBLL.RetrieveImportInfo(info.Id.Value).Result);
            bll.RetrieveFixedPaper(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> found);
            Assert.Single(found.data.rows);
        }

        [Fact]
        public void ImportedPaperWithoutAnAuditorWaitsForAuditAndACancelledImportIsRemoved()
        {
            string code = U();
            Kp(code);
            if (new ProblemTypeBLL().RetrieveByName("简述题") == null)
                ProbType(name: "简述题");
            int user = Teacher();
            string dir = ImportDir();
            var bll = new PaperBLL(user);
            new ProblemBLL(user).ImportProblems(SectionETests.Root, SectionETests.WordFile(dir, "#1.", "##要点#简述#0.5#" + code + "#{题分:2}##", "甲" + code), "127.0.0.1", true);
            WaitImport(user);
            bll.RetrieveImportedPapers(out Paper staged, out DataList<Problem> problems, out ImportInfo info);
            string name = "待审卷" + code;
            bll.EnsureImportedPapers(name, 0.2, 0.6, "王老师", problems.data.rows.Single().Id + ":2");
            bll.RetrieveUnAuditFixedPaper(new Filter_Paper { PaperName = name }, 10, 1, out DataList<Paper> waiting);
            Assert.Equal("王老师", waiting.data.rows.Single().Author);

            new ProblemBLL(user).ImportProblems(SectionETests.Root, SectionETests.WordFile(dir, "#1.", "##要点#简述#0.5#" + code + "#{题分:2}##", "乙" + code), "127.0.0.1", true);
            info = WaitImport(user);
            bll.RetrieveImportedPapers(out staged, out problems, out info);
            bll.CancelImportedPapers(info.Id.Value);
            Assert.Null(Paper(staged.Id.Value));
            Assert.Equal(Enum_ImportResult.预审_废弃, ImportInfoBLL.RetrieveImportInfo(info.Id.Value).Result);
        }

        // ---------- F9 export a paper to Word ----------

        /// <summary>
        /// The export's HttpUtility makes Mono's System.Web put its web configuration system in place, which in the
        /// test domain does not read Tests.dll.config; the client one is put back so later tests still read App.config.
        /// </summary>
        private static void KeepingAppConfig(Action action)
        {
            var field = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object saved = field?.GetValue(null);
            try { action(); }
            finally { field?.SetValue(null, saved); }
        }

        [Fact]
        public void F9_PaperIsExportedToWord()
        {
            int user = Teacher(), a = ProbType(name: "甲题" + U()), b = ProbType(name: "乙题" + U()), kp = Kp(U());
            string t1 = "题一" + U(), t2 = "题二" + U(), t3 = "题三" + U();
            string name = "导出卷" + U();
            int id = Compose(user, name, Prob(user, a, kp, text: t1), Prob(user, a, kp, text: t2), Prob(user, b, kp, text: t3));
            string dir = ImportDir();
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "paper.docx");

            KeepingAppConfig(() => new PaperBLL(user).ConvertToWord(id, ref file, dir));
            string text;
            using (var doc = Novacode.DocX.Load(file))
                text = string.Join("\n", doc.Paragraphs.Select(p => p.Text));
            Assert.Contains(name, text);
            Assert.Contains("一、" + new ProblemTypeBLL().RetrieveById(a).Name + " (每题5分，共2题)", text);
            Assert.Contains("1、" + t1, text);
            Assert.Contains("3、" + t3, text);
            Assert.Contains("二、" + new ProblemTypeBLL().RetrieveById(b).Name + " (每题5分，共1题)", text);
        }

        [Fact]
        public void EditableExportZipsTheDocumentWithItsPictureFolder()
        {
            int user = Teacher(), type = ProbType(), kp = Kp(U());
            int id = Compose(user, "导出卷" + U(), Prob(user, type, kp));
            string dir = ImportDir(), file = Path.Combine(dir, "edit.doc"), unpacked = Path.Combine(dir, "unpacked");
            // What the vendor converter leaves for a paper with pictures: the document and its picture folder beside it.
            Directory.CreateDirectory(Path.Combine(dir, "edit"));
            File.WriteAllText(file, "doc");
            File.WriteAllText(Path.Combine(dir, "edit", "p1.png"), "png");

            new PaperBLL(user).ConvertToWord(id, ref file, dir, wordFormat: WordProcess.WordFormat.Edit);
            Assert.Equal(Path.Combine(dir, "edit.zip"), file);
            Compressor.ExtractFile(file, unpacked);
            Assert.Equal("doc", File.ReadAllText(Path.Combine(unpacked, "edit.doc")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(unpacked, "edit", "p1.png")));
        }
    }
}
