/*
 * Builds a Word document of score statistics for one exam using the DocX library. Export creates
 * the document and loads the exam's problem rows into a per-thread field. It then appends two
 * summary tables from the score distribution, followed by a per-problem table and a per-section
 * table for each paper, and saves. The distribution comes from SchoolExamScoreInfoBLL. The
 * per-paper tables combine the loaded problem rows with paper details from PaperBLL and type names
 * from ProblemTypeBLL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Novacode;
using BELDARIO.Exam.Model.Entity;


namespace BELDARIO.Exam.BLL.OtherComponents
{
    public class ExportScoreStatics
    {
        /// <summary>
        /// One instance is shared by every thread and every call; only the list it returns is kept
        /// per thread.
        /// </summary>
        private static ExamProblemsBLL examProblemsBll = new ExamProblemsBLL();
        [ThreadStatic]
        private static IEnumerable<ExamProblems> examProblems;

        /// <summary>
        /// 成绩统计
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="filePath"></param>
        public static void Export(int examId, string filePath)
        {
            // The using block disposes the document even when a step before Save throws.
            using (DocX doc = DocX.Create(filePath))
            {
                // Must run before getProblemScore, which reads the examProblems field that this
                // call fills. The field is per thread, so concurrent exports keep their own data.
                init(examId);
                getScoreRangeTable(examId, doc);
                getProblemScore(examId, doc);
                doc.Save();
            }
        }

        private static void init(int examId)
        {
            // ToList materializes the rows, so the repeated Where, Select and Sum calls in
            // getProblemScore reuse one loaded list instead of querying again.
            examProblems = examProblemsBll.RetrieveExamProblems(examId, null, null, 10, ExamProblemsBLL.OrderBy.ActualDifficulty, true).ToList();
        }

        #region 分数，及格率，优秀率
        /// <summary>
        /// 统计各个分数段
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="doc"></param>
        private static void getScoreRangeTable(int examId, DocX doc)
        {
            // A band's index is its lower bound divided by ten, so skipping six bands leaves the
            // scores of 60 and above (passes) and skipping nine leaves only the top band
            // (excellent). Example: counts 1,0,2,3,4,5,6,7,8,9 give total 45, pass 6+7+8+9 = 30
            // and good 9.
            SchoolExamScoreInfoBLL bll = new SchoolExamScoreInfoBLL();
            // The candidate counts of the ten 10-point bands, 0-10 up to 90 and above; Sum and the
            // ElementAt calls each enumerate this sequence again.
            IEnumerable<int> allScores = bll.RetrieveScoreDistribution(examId);
            //总人数
            int total = allScores.Sum();
            //及格人数 
            int pass = allScores.Skip(6).Sum();
            //优秀人数
            int good = allScores.Skip(9).Sum();

            // insert into word：考生人数，及格人数，及格率，优秀人数，优秀率
            Table statics = doc.InsertTable(2, 5);
            // Row 0 holds the five headings and row 1 the matching values, cell for cell.
            Row row = statics.Rows[0];
            row.Cells[0].InsertParagraph("考生人数");
            row.Cells[1].InsertParagraph("及格人数");
            row.Cells[2].InsertParagraph("及格率>=60%");
            row.Cells[3].InsertParagraph("优秀人数");
            row.Cells[4].InsertParagraph("优秀率>=90%");
            row = statics.Rows[1];
            row.Cells[0].InsertParagraph(total.ToString());
            row.Cells[1].InsertParagraph(pass.ToString());
            // Rates are fractions, not percentages. For example, 45 passes out of 60 gives "0.75".
            // With no candidates, the double division yields NaN instead of throwing.
            row.Cells[2].InsertParagraph(((pass * 1.0) / total).ToString("F2"));
            row.Cells[3].InsertParagraph(good.ToString());
            row.Cells[4].InsertParagraph(((good * 1.0) / total).ToString("F2"));

            // 计算分数段
            Table scoreRanges = doc.InsertTable(2, 8);
            row = scoreRanges.Rows[0];
            row.Cells[0].InsertParagraph("分数段");
            row.Cells[1].InsertParagraph("<40");
            row.Cells[2].InsertParagraph("40-50");
            row.Cells[3].InsertParagraph("50-60");
            row.Cells[4].InsertParagraph("60-70");
            row.Cells[5].InsertParagraph("70-80");
            row.Cells[6].InsertParagraph("80-90");
            row.Cells[7].InsertParagraph("90-100");
            row = scoreRanges.Rows[1];
            row.Cells[0].InsertParagraph("人数");
            // The four lowest bands are merged into the "<40" cell. ElementAt throws
            // ArgumentOutOfRangeException if the distribution has fewer than ten entries.
            row.Cells[1].InsertParagraph((allScores.ElementAt(0) + allScores.ElementAt(1) + allScores.ElementAt(2) + allScores.ElementAt(3)).ToString());
            row.Cells[2].InsertParagraph(allScores.ElementAt(4).ToString());
            row.Cells[3].InsertParagraph(allScores.ElementAt(5).ToString());
            row.Cells[4].InsertParagraph(allScores.ElementAt(6).ToString());
            row.Cells[5].InsertParagraph(allScores.ElementAt(7).ToString());
            row.Cells[6].InsertParagraph(allScores.ElementAt(8).ToString());
            row.Cells[7].InsertParagraph(allScores.ElementAt(9).ToString());
        }
        #endregion

        #region 大题，各小题总分，平均成绩，难度
        /// <summary>
        /// 各个题目信息统计 
        /// </summary>
        private static void getProblemScore(int examId, DocX doc)
        {
            // Papers are handled in ascending id order, and the counter i numbers them 1, 2, 3 in
            // that order rather than by id.
            IOrderedEnumerable<int> paperIds = examProblems.Select(item => (int)item.PaperId).Distinct().OrderBy(item => item);
            doc.InsertParagraph();
            doc.InsertParagraph("试卷分析");
            int i = 1;
            foreach (int paperId in paperIds)
            {
                doc.InsertParagraph("卷" + i++ + "分析");
                doc.InsertParagraph("1、各小题得分情况");
                // Ordering by InnerIndex makes the column numbers 1..count follow each problem's
                // position within its paper.
                var rows = examProblems.Where(item => (item.PaperId == paperId)).OrderBy(item => item.InnerIndex);
                int count = rows.Count();
                // paper problem list
                Table table = doc.InsertTable(2, count + 1);
                Row row = table.Rows[0];
                row.Cells[0].InsertParagraph("题号");
                for (int j = 1; j <= count; j++)
                {
                    row.Cells[j].InsertParagraph(j.ToString());
                }
                row = table.Rows[1];
                row.Cells[0].InsertParagraph("得分率");
                int col = 1;
                foreach (ExamProblems item in rows)
                {
                    // A missing ActualDifficulty prints as 0.00.
                    row.Cells[col++].InsertParagraph(item.ActualDifficulty.GetValueOrDefault().ToString("F2"));
                }

                doc.InsertParagraph("2、各大题得分情况");
                Paper paper = new PaperBLL().RetrieveDetails(paperId);
                IEnumerable<PaperDetails> paperDetails = paper.ProbsCollection;
                // Distinct keeps the order in which types first appear in ProbsCollection, so
                // section columns follow the paper's layout. The sequence is lazy: Count
                // enumerates it once and the loop enumerates it again.
                var problemTypeIds = paperDetails.Select(item => (int)item.ProbTypeID).Distinct();
                int column = problemTypeIds.Count();
                // Row 0 holds the type names, and rows 1 to 3 hold assigned score, average score
                // and difficulty. Their labels go into column 0 after the loop.
                table = doc.InsertTable(4, column + 1);//插入表格
                row = table.Rows[0];
                ProblemTypeBLL bll = new ProblemTypeBLL();
                int j2 = 1;
                foreach (int problemTypeId in problemTypeIds)
                {
                    // Each section of each paper triggers its own ProblemTypeBLL lookup.
                    ProblemType problemType = bll.RetrieveById(problemTypeId);
                    table.Rows[0].Cells[j2].InsertParagraph(problemType.Name);
                    // s1 is the section's total assigned score, with a missing ProblemScore
                    // counted as 0.
                    double s1 = paperDetails.Where(item => (item.ProbTypeID == problemTypeId)).Sum(item => (double)item.ProblemScore.GetValueOrDefault());
                    // Sums the per-problem average Score of this paper's problems whose ProblemId
                    // belongs to this section.
                    double s2 = examProblems.Where(item => (item.PaperId == paperId) && (paperDetails.Where(item2 => (item2.ProbTypeID == problemTypeId)).Select(item2 => (int)item2.ProblemId).Contains((int)item.ProblemId))).Sum(item => (double)item.Score.GetValueOrDefault());
                    // Difficulty is average over assigned score, rounded to one decimal: s1 = 25
                    // and s2 = 18 give 0.72, shown as 0.7. A zero s1 gives NaN or infinity rather
                    // than throwing.
                    double s3 = Math.Round(s2 / s1, 1);
                    table.Rows[1].Cells[j2].InsertParagraph(s1.ToString());
                    table.Rows[2].Cells[j2].InsertParagraph(s2.ToString());
                    table.Rows[3].Cells[j2++].InsertParagraph(s3.ToString());
                }
                table.Rows[1].Cells[0].InsertParagraph("赋分");
                table.Rows[2].Cells[0].InsertParagraph("平均分");
                table.Rows[3].Cells[0].InsertParagraph("难度");
            }
        }
        #endregion

    }
}
