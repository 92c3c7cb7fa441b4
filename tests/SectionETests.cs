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

        // ---------- E6 import from Word ----------

        /// <summary>A web folder with the import tool file the import checks for, and a .docx in the markup ProblemImport reads.</summary>
        private static string WordFile(string dir, params string[] paragraphs)
        {
            Directory.CreateDirectory(Path.Combine(dir, "bin", "dlls"));
            Directory.CreateDirectory(Path.Combine(dir, "temp"));
            File.WriteAllBytes(dir + "bin\\dlls\\PGZYluckjALL.dll", new byte[0]);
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

            bll.ImportProblems(dir, WordFile(dir, "作者:张老师", "审核人:李老师", "#1.", "##要点一$$要点二#简述#0.5#" + code + "#{题分:5}##", text), "127.0.0.1", false);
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

            bll.ImportProblems(dir, WordFile(dir, "#1.", "##M#简述#中#" + code + "##", text + "二"), "127.0.0.1", false);
            info = WaitImport(user);
            int second = ImportProblemsBLL.RetrieveUnconfirmedProblemIds(info).Single();
            bll.CancelImportProblems(info.Id.Value);
            bll.RetrieveDetail(second, out Problem gone);
            Assert.Null(gone);
            Assert.Equal(Enum_ImportResult.Cancel, ImportInfoBLL.RetrieveImportInfo(info.Id.Value).Result);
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
