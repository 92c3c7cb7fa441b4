using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>E. Question bank: problems, audit, similarity, statistics, Word import, knowledge points, types, personal library.</summary>
    [Collection("started")]
    public class SectionETests
    {
        private static string U() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A teacher to act as the current user (auditor, author, importer).</summary>
        private static int Teacher()
        {
            var t = new TeacherUser { UserName = "t" + U(), RealName = "审核人" + U(), Type = Enum_UserType.Teacher, PersonNumber = U() };
            new TeacherUserBLL().Create(t);
            return t.Id.Value;
        }

        private static int Kp(string code, int parent = 0, string name = null)
        {
            new KPBLL().Create(new KP { KPName = name ?? "知识点" + code, KPCode = code, ParentKPID = parent }, out int id);
            return id;
        }

        private static int ProbType(string name = null, Enum_InputType input = Enum_InputType.Resume)
        {
            var t = new ProblemType { Name = name ?? "题型" + U(), InputType = input, DefaultJudgeType = Enum_JudgeType.Subjective };
            new ProblemTypeBLL().AddProblemType(t);
            return t.Id.Value;
        }

        /// <summary>A problem as the entry form gives it: text, packed HTML content, answer, difficulty, type and knowledge point.</summary>
        private static Problem NewProblem(int type, int kp, string text, double difficulty = 0.5) => new Problem
        {
            ProbTypeID = type,
            KPIDs = kp.ToString(),
            ProContentText = text,
            ProContent = new TransferToFiles().ToBinary("<p>" + text + "</p>", "content.htm", null),
            Answer = "要点",
            FiledCount = 1,
            Difficulty = difficulty,
            Score = 5
        };

        private static Problem Detail(int id, string dir = null)
        {
            new ProblemBLL().RetrieveDetail(id, out Problem p, dir);
            return p;
        }

        // ---------- E1 problems ----------

        [Fact]
        public void E1_ProblemIsCreatedFoundUpdatedShownAndDeleted()
        {
            string code = U(), dir = ImportDir();
            int kp = Kp(code), type = ProbType();
            var bll = new ProblemBLL(Teacher());
            int id = bll.Create(NewProblem(type, kp, "题面" + code), Enum_State.Audited);

            bll.Retrieve(new Filter_Problem { KpId = kp }, 10, 1, out DataList<Problem> found);
            Assert.Equal(new[] { id }, found.data.rows.Select(p => p.Id.Value));
            Assert.Equal(1, found.count);
            new PersonalProblemLibBLL(bll.CurrentUserId).AddProblemToLib(id, Enum_PersonalProblemLibCategory.试题栏);
            bll.Retrieve(new Filter_Problem { KpId = kp }, 10, 1, out found, isShareLib: false, category: Enum_PersonalProblemLibCategory.试题栏);
            Assert.Equal(new[] { id }, found.data.rows.Select(p => p.Id.Value));

            var edit = NewProblem(type, kp, "新题面" + code, 0.8);
            edit.Id = id;
            bll.Update(edit, out int updated);
            Assert.Equal(id, updated);
            Directory.CreateDirectory(dir);
            var shown = Detail(id, dir);
            Assert.Equal("新题面" + code, shown.ProContentText);
            Assert.Contains("新题面" + code, File.ReadAllText(Path.Combine(dir, shown.ProblemFileName)));

            bll.Delete(new[] { id });
            Assert.Null(Detail(id));
        }

        [Fact]
        public void KnowledgePointSubtreeCountsForSearchAndForDeletingAParent()
        {
            string code = U();
            int parent = Kp(code), child = Kp(code + "-1", parent), type = ProbType();
            var bll = new ProblemBLL(Teacher());
            int id = bll.Create(NewProblem(type, child, "子树" + code), Enum_State.Audited);

            bll.Retrieve(new Filter_Problem { KpId = parent }, out DataList<Problem> found);
            Assert.Equal(new[] { id }, found.data.rows.Select(p => p.Id.Value));
            Assert.Equal(1, found.count);

            // A parent whose subtree holds problems is only marked deleted, so the problems' links stay.
            new KPBLL().Delete(parent);
            new KPBLL().RetrieveDetail(child, out KP kept);
            Assert.Equal(Enum_State.Deleted, kept.State);
            Assert.Null(new KPBLL().RetrieveKPByKPCode(code + "-1"));
        }

        // ---------- E2 audit ----------

        [Fact]
        public void E2_AuditPassesFailsAndDeletesUnauditedProblems()
        {
            string code = U();
            int kp = Kp(code), type = ProbType(), user = Teacher();
            var bll = new ProblemBLL(user);
            int a = bll.Create(NewProblem(type, kp, "甲" + code)), b = bll.Create(NewProblem(type, kp, "乙" + code));

            bll.RetrieveUnAuditProbs(new Filter_Problem(), int.MaxValue, 1, out DataList<Problem> waiting, Enum_State.NotAudited);
            Assert.Contains(a, waiting.data.rows.Select(p => p.Id.Value));
            bll.AuditProbs(new[] { a }, true);
            var audited = Detail(a);
            Assert.Equal(Enum_State.Audited, audited.State);
            new TeacherUserBLL().Retrieve(user, out TeacherUser t);
            Assert.Equal(t.RealName, audited.Auditor);
            bll.AuditAllProbs(false);
            Assert.Equal(Enum_State.FailToPass, Detail(b).State);

            int c = bll.Create(NewProblem(type, kp, "丙" + code));
            bll.DeleteAllUnAuditProblems();
            Assert.Null(Detail(c));
            Assert.NotNull(Detail(b));
        }

        // ---------- E3 similarity ----------

        [Fact]
        public void E3_SimilarProblemsAndFingerprints()
        {
            string code = U();
            int kp = Kp(code), type = ProbType();
            var bll = new ProblemBLL(Teacher());
            int id = bll.Create(NewProblem(type, kp, "下列哪个选项是正确的答案" + code), Enum_State.Audited);

            var similar = bll.GetMaxSimilarity(new Problem { ProbTypeID = type, ProContentText = "下列哪个选项是正确答案" + code }, 3).Single();
            Assert.Equal(id, similar.ProblemId);
            Assert.Equal(1, similar.ShortestEditDistance);
            Assert.Equal(bll.GetProblemFingerPrintCode("（甲） 乙_丙"), bll.GetProblemFingerPrintCode("(甲)乙丙"));
            Assert.Throws<DuplicateException>(() => bll.Create(NewProblem(type, kp, "下列哪个选项是正确的答案 " + code)));

            // Replacements for a paper's problem: audited, not in the paper, of the knowledge point and difficulty band.
            int same = bll.Create(NewProblem(type, kp, "同类" + code), Enum_State.Audited), easy = bll.Create(NewProblem(type, kp, "容易" + code, 0.9), Enum_State.Audited);
            string paperName = "卷" + code;
            new PaperBLL(bll.CurrentUserId).CreatePaper(paperName, new Dictionary<int, double> { { id, 5 } }, 0.5, 0.2);
            new PaperBLL().Retrieve(new Filter_Paper { PaperName = paperName }, 10, 1, out DataList<Paper> papers);
            int paper = papers.data.rows.Single().Id.Value;
            bll.RetrieveSimilarProblem(paper, id, Enum_HardDegree.GENERAL, kp, out DataList<Problem> found);
            Assert.Equal(new[] { same }, found.data.rows.Select(p => p.Id.Value));
            bll.RetrieveSimilarProblem(paper, id, out found);
            Assert.Contains(easy, found.data.rows.Select(p => p.Id.Value));
            Assert.DoesNotContain(id, found.data.rows.Select(p => p.Id.Value));
        }

        // ---------- E4 statistics ----------

        [Fact]
        public void E4_ProblemCountsByTypeAndKnowledgePoint()
        {
            string code = U();
            int kp = Kp(code), type = ProbType();
            var bll = new ProblemBLL(Teacher());
            bll.Create(NewProblem(type, kp, "统计一" + code), Enum_State.Audited);
            bll.Create(NewProblem(type, kp, "统计二" + code), Enum_State.Audited);
            bll.Create(NewProblem(type, kp, "统计三" + code));

            bll.RetrieveProblemCountInType(out DataList<ProblemTypeCount> inType, new[] { kp });
            Assert.Equal(2, inType.data.rows.Single(c => c.ProblemTypeID == type).ProblemsCount);
            bll.RefreshProblemCountInfo();
            bll.RetrieveProblemCountInKP(out DataList<KPTypeProblemCount> inKp);
            Assert.Equal(2, inKp.data.rows.Single(k => k.KPID == kp).ProblemTypeCountList.Single(c => c.ProblemTypeID == type).ProblemsCount);
        }

        // ---------- E5 cached problem files ----------

        [Fact]
        public void E5_TheStartStartsThePurgeOnceAndCachedFilesArePurgedWhenUnused()
        {
            // The example program as it is run: its start starts the purge once, and the program still ends after its walk.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("example", "bin")), "Example.exe");
            var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "--trace=M:BELDARIO.Exam.BLL.ProblemBLL:ClearCachedProblemFiles \"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var output = run.StandardOutput.ReadToEndAsync();
            bool ended = run.WaitForExit(90000);
            if (!ended)
                run.Kill();
            Assert.True(ended);
            Assert.Single(Regex.Matches(output.Result, "ENTER: BELDARIO.Exam.BLL.ProblemBLL:ClearCachedProblemFiles"));

            string code = U();
            var bll = new ProblemBLL(Teacher());
            int id = bll.Create(NewProblem(ProbType(), Kp(code), "缓存" + code), Enum_State.Audited);
            string file = Path.Combine(GlobleVariable.TempPath, bll.RetrieveDetail(new[] { id }).Single().ProblemFileName);
            Assert.True(File.Exists(file));

            // The purge removes files unused for ten minutes: date this one's last use back.
            var cache = (System.Collections.Hashtable)typeof(ProblemBLL).GetField("problemIDAndFileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            cache[id].GetType().GetProperty("LastUseTime").SetValue(cache[id], DateTime.Now.AddMinutes(-11));
            ProblemBLL.ClearCachedProblemFiles();
            for (int i = 0; i < 50 && File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            Assert.False(File.Exists(file));
            Assert.Null(cache[id]);
        }

        // ---------- E6 import from Word ----------

        /// <summary>The site root the start hands the business layer, as the web directory of an import.</summary>
        internal static string Root => GlobleVariable.RootPath + Path.DirectorySeparatorChar;

        /// <summary>Three problems, the third without its end marker: the import reads two, then fails.</summary>
        internal static string[] Broken(string code) => new[] { "#1.", "##要点#简述#0.5#" + code + "##", "甲" + code, "#2.", "##要点#简述#0.5#" + code + "##", "乙" + code, "#3.", "##要点#简述#0.5#" + code };

        /// <summary>A .docx in the markup ProblemImport reads.</summary>
        internal static string WordFile(string dir, params string[] paragraphs)
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "试题" + U() + ".docx");
            using (var doc = Novacode.DocX.Create(file))
            {
                foreach (string p in paragraphs)
                    doc.InsertParagraph(p);
                doc.SaveAs(file);
            }
            return file;
        }

        private static ImportInfo WaitImport(int user)
        {
            for (int i = 0; i < 300; i++)
            {
                var info = ImportInfoBLL.RetrieveImportInfo(user, Enum_ImportType.Problem).FirstOrDefault();
                if (info != null && (info.Result == Enum_ImportResult.Processing || info.Result == Enum_ImportResult.Failure))
                    return info;
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("导入未结束");
        }

        private static string ImportDir() => Path.Combine(Path.GetTempPath(), "import-" + U()) + Path.DirectorySeparatorChar;

        [Fact]
        public void E6_WordImportStagesThenConfirmsOrCancels()
        {
            string code = U(), text = "请简述" + code;
            Kp(code);
            if (new ProblemTypeBLL().RetrieveByName("简述题") == null)
                ProbType("简述题");
            int user = Teacher();
            string dir = ImportDir();
            var bll = new ProblemBLL(user);
            bll.ImportProblems(Root, WordFile(dir, Broken(code)), "127.0.0.1", false);
            var failed = WaitImport(user);
            Assert.Contains("缺少结束标记", failed.Info);
            ImportInfoBLL.Close(failed.Id.Value);

            bll.ImportProblems(Root, WordFile(dir, "作者:张老师", "审核人:李老师", "#1.", "##要点一$$要点二#简述#0.5#" + code + "#{题分:5}##", text), "127.0.0.1", false);
            var info = WaitImport(user);
            Assert.True(info.Result == Enum_ImportResult.Processing, info.Info);
            var staged = bll.RetrieveImportedProblems(dir).Problems.Single();
            Assert.Equal(text, staged.ProContentText);
            Assert.Equal("要点一\u001F要点二", staged.Answer);
            Assert.Equal(5, staged.Score);

            Assert.False(bll.EnSureImportProblems());
            bll.RetrieveDetail(staged.Id.Value, out Problem saved);
            Assert.Equal(Enum_State.Audited, saved.State);
            Assert.Equal("张老师", saved.Author);
            Assert.Equal(Enum_ImportResult.Ended, ImportInfoBLL.RetrieveImportInfo(info.Id.Value).Result);
            Assert.Empty(ImportProblemsBLL.RetrieveUnconfirmedProblemIds(info));

            // a re-import under the problem's number updates it in place and keeps it audited
            bll.ImportProblems(Root, WordFile(dir, "审核人:李老师", "#1.", "##要点三#简述#0.5#" + code + "#{题分:5,题号:" + saved.GUID + "}##", text + "改"), "127.0.0.1", false);
            WaitImport(user);
            bll.EnSureImportProblems();
            bll.RetrieveDetail(staged.Id.Value, out Problem updated);
            Assert.Equal(new object[] { text + "改", Enum_State.Audited }, new object[] { updated.ProContentText, updated.State });

            bll.ImportProblems(Root, WordFile(dir, "#1.", "##M#简述#中#" + code + "##", text + "二"), "127.0.0.1", false);
            info = WaitImport(user);
            int second = ImportProblemsBLL.RetrieveUnconfirmedProblemIds(info).Single();
            bll.CancelImportProblems(info.Id.Value);
            bll.RetrieveDetail(second, out Problem gone);
            Assert.Null(gone);
            Assert.Equal(Enum_ImportResult.Cancel, ImportInfoBLL.RetrieveImportInfo(info.Id.Value).Result);

            // a single-choice problem without its answer is listed with the fault
            bll.ImportProblems(Root, WordFile(dir, "#1.", "##M#单选#中#" + code + "##", "选" + code), "127.0.0.1", false);
            info = WaitImport(user);
            Assert.Contains(bll.RetrieveImportedProblems(dir).Problems.Single().IntegrityInfo.InfoDetail, x => x.Contains("单选题答案只能为一个英文字母"));
            bll.CancelImportProblems(info.Id.Value);
        }

        // ---------- E7 knowledge-point tree ----------

        [Fact]
        public void E7_KnowledgePointTreeBuildsPathsRenamesAndDeletes()
        {
            string code = U();
            int root = Kp(code);
            int child = Kp(code + "-1", root, "子" + code);
            var bll = new KPBLL();

            bll.RetrieveDetail(child, out KP c);
            Assert.Equal("0," + root + "," + child, c.FullPath);
            Assert.Equal("根知识点,知识点" + code + ",子" + code, c.FullPathWithName);
            Assert.Equal(new[] { child }, bll.RetrieveChildren(root).Select(k => k.Id.Value));
            Assert.Equal(root, bll.RetrieveKPByKPCode(code).Id);

            bll.Update(new KP { Id = root, KPName = "改" + code, KPCode = code });
            bll.RetrieveDetail(child, out c);
            Assert.Equal("根知识点,改" + code + ",子" + code, c.FullPathWithName);

            // Without a parent the point is created at the top level.
            Assert.Equal(Enum_Result.Success, bll.Create(new KP { KPName = "顶" + code, KPCode = code + "-t" }, out int top));
            bll.RetrieveDetail(top, out KP t);
            Assert.Equal(0, t.ParentKPID);

            bll.Delete(root);
            Assert.Null(bll.RetrieveKPByKPCode(code + "-1"));
            bll.RetrieveDetail(child, out c);
            Assert.Null(c);
        }

        // ---------- E8 export knowledge points ----------

        [Fact]
        public void E8_ExportKnowledgePointsWritesIndentedTreeToXls()
        {
            string code = U();
            int root = Kp(code);
            Kp(code + "-1", root, "子" + code);

            string file = Path.Combine(Path.GetTempPath(), "kp-" + code + ".xls");
            File.WriteAllBytes(file, new KPBLL().ExportKPTreeToExcel().ToArray());

            using (var fs = File.OpenRead(file))
            {
                var sheet = new HSSFWorkbook(fs).GetSheet("知识点列表");
                int r = Enumerable.Range(1, sheet.LastRowNum).First(i => sheet.GetRow(i).GetCell(0)?.StringCellValue == "知识点" + code);
                Assert.Equal(code, sheet.GetRow(r).GetCell(1).StringCellValue);
                Assert.Equal("子" + code, sheet.GetRow(r + 1).GetCell(1).StringCellValue);
                Assert.Equal(code + "-1", sheet.GetRow(r + 1).GetCell(2).StringCellValue);
            }
        }

        // ---------- E9 problem types ----------

        [Fact]
        public void E9_ProblemTypesAreAddedAndFoundByNameAndId()
        {
            string name = "题型" + U();
            int id = ProbType(name, Enum_InputType.Completion);
            var bll = new ProblemTypeBLL();

            Assert.Equal(id, bll.RetrieveByName(name).Id);
            Assert.Equal(name, bll.RetrieveByIds(new[] { id }).Single().Name);
            ProblemTypeBLL2.GetInstance.RetrieveAll(out DataList<ProblemType> all);
            Assert.Contains(all.data.rows, t => t.Id == id && t.InputType == Enum_InputType.Completion);
            Assert.Equal(ProblemTypeDic.probTypes.Count, ProblemTypeDic.ProblemTypeDIC.Count);
        }

        // ---------- E10 extension-property types ----------

        [Fact]
        public void E10_ExtendPropertyTypesCreateUpdateRejectDuplicatesAndDelete()
        {
            var bll = new ProblemExtendPropertyTypeBLL();
            string a = "属性" + U(), b = "属性" + U();
            int ida = bll.CreateType(new ProblemExtendPropertyType { ExtendPropertyName = a });
            int idb = bll.CreateType(new ProblemExtendPropertyType { ExtendPropertyName = b });

            Assert.Throws<DuplicateException>(() => bll.CreateType(new ProblemExtendPropertyType { ExtendPropertyName = a }));
            Assert.Throws<DuplicateException>(() => bll.UpdateType(new ProblemExtendPropertyType { Id = idb, ExtendPropertyName = a }));
            Assert.Throws<Framework.Model.PropertyException>(() => bll.CreateType(new ProblemExtendPropertyType { ExtendPropertyName = "  " }));
            bll.UpdateType(new ProblemExtendPropertyType { Id = ida, ExtendPropertyName = a + "改" });
            Assert.Equal(a + "改", bll.RetrieveById(ida).ExtendPropertyName);

            bll.DelteType(new[] { ida, idb });
            Assert.Null(bll.RetrieveById(ida));
            Assert.Null(bll.RetrieveById(idb));
        }

        // ---------- E11 personal problem library ----------

        [Fact]
        public void E11_PersonalLibraryAddsPagesChecksAndRemoves()
        {
            int user = Teacher();
            var lib = new PersonalProblemLibBLL(user);
            int[] ids = { 900001, 900002, 900003 };
            int first = lib.AddProblemToLib(ids[0], Enum_PersonalProblemLibCategory.试题栏);
            lib.AddProblemToLib(ids.Skip(1), Enum_PersonalProblemLibCategory.试题栏);

            Assert.True(lib.CheckProblemInLib(ids[1]));
            Assert.Throws<DuplicateException>(() => lib.AddProblemToLib(ids[0], Enum_PersonalProblemLibCategory.试题栏));
            var page2 = lib.RetrieveBrief(2, 2);
            Assert.Equal(3, page2.count);
            Assert.Equal(new[] { ids[2] }, page2.data.rows.Select(r => r.ProblemId.Value));

            Assert.Throws<UnauthorizedException>(() => new PersonalProblemLibBLL(Teacher()).RemoveFromLib(first));
            lib.RemoveFromLib(first);
            Assert.False(lib.CheckProblemInLib(ids[0]));
        }
    }
}
