/*
 * Builds a Word report (via DocX) of exam score statistics. Export creates the file, calls init,
 * then appends the whole-exam score distribution (getScoreRangeTable) and then one section per
 * paper used by the exam (getProblemScore), and saves. Each paper section filters the exam's
 * answer sheet details down to sheets of that paper that have a LastContact value. It then writes
 * per-question score rates, per-type averages, per-module difficulty counts and a per-type
 * analysis. The ProblemRate list built by ProblemScoreDetail is what ProblemTypeSocreAnalysis
 * groups into difficulty bands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using Novacode;
using System.Drawing;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    public class ExportScoreStatics_School
    {
        /// <summary>
        /// One instance shared by every call and every thread; init reads exam problems through it.
        /// </summary>
        static ExamProblemsBLL examProblemsBll = new ExamProblemsBLL();
        /// <summary>
        /// Score rate of one question, produced by ProblemScoreDetail and read by
        /// ProblemTypeSocreAnalysis to bucket a type's questions by difficulty range.
        /// </summary>
        class ProblemRate
        {
            public int InnerIndex { get; set; }
            /// <summary>
            /// Total score earned on the question divided by its full score times the number of
            /// students, e.g. 90 / (5 × 30) = 0.6.
            /// </summary>
            public double ScoreRate { get; set; }
            public int ProblemTypeId { get; set; }
        }

        /// <summary>
        /// Being thread-static, the field starts as null on each thread until init runs there.
        /// </summary>
        [ThreadStatic]
        static IEnumerable<ExamProblems> examProblems;

        /// <summary>
        /// 试卷得分率>=60%，得分率<50%的题，并分析知识点
        /// 《60分范围以上试卷分析》 《难得分题目》
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="filePath"></param>
        public static void Export(int examId, String filePath)
        {
            // Everything is appended to the document in call order, so the distribution section
            // always comes before the paper sections; disposing after Save releases the file.
            using (DocX doc = DocX.Create(filePath, DocumentTypes.Document))
            {
                // init fills the examProblems field of this thread, so two exports running at
                // once keep their own problem lists.
                init(examId);
                getScoreRangeTable(examId, doc);
                getProblemScore(examId, doc);

                doc.Save();
            }
        }

        static void init(int examId)
        {
            // ToList materialises the query so later reads do not run the retrieval again.
            examProblems = examProblemsBll.RetrieveExamProblems(examId, null, null, 10, ExamProblemsBLL.OrderBy.ActualDifficulty, true).ToList();

        }

        /// <summary>
        /// 成绩分布统计表
        /// </summary>
        static void getScoreRangeTable(int examId, DocX doc)
        {
            //根据examId获取所有考生答题卡
            AnswerSheetBLL bll = new AnswerSheetBLL();
            // Thresholds below are absolute points (60, 90, the 10-point bands), not fractions of
            // the paper score.
            var scores = bll.RetrieveScoresByExamId(examId);

            doc.InsertParagraph("一、基本情况").Bold();
            doc.InsertParagraph("（1）考生总体情况");

            // With no scores, count is 0 and the two ratios below become 0.0/0, which formats as
            // NaN.
            var count = scores.Count();
            // Example: scores 55, 60, 92 give count 3, passCount 2, excellentCount 1.
            var passCount = scores.Count(item => item >= 60);

            var excellentCount = scores.Count(item => item >= 90);

            var table1 = doc.InsertTable(2, 5);
            table1.Design = TableDesign.TableGrid;

            var row1 = table1.Rows[0];
            row1.Cells[0].Paragraphs[0].InsertText("考生人数");
            row1.Cells[0].Width = 20;
            row1.Cells[1].Paragraphs[0].InsertText("及格人数");
            row1.Cells[2].Paragraphs[0].InsertText("及格率>=60%");
            row1.Cells[3].Paragraphs[0].InsertText("优秀人数");
            row1.Cells[4].Paragraphs[0].InsertText("优秀率>=90%");

            var row2 = table1.Rows[1];
            row2.Cells[0].Paragraphs[0].InsertText(count.ToString());
            row2.Cells[1].Paragraphs[0].InsertText(passCount.ToString());
            // Written as a fraction with two decimals, not a percentage: 2 of 3 gives "0.67".
            row2.Cells[2].Paragraphs[0].InsertText((passCount * 1.0 / count).ToString("F2"));
            row2.Cells[3].Paragraphs[0].InsertText(excellentCount.ToString());
            row2.Cells[4].Paragraphs[0].InsertText((excellentCount * 1.0 / count).ToString("F2"));

            doc.InsertParagraph();

            doc.InsertParagraph("（2）各分数段人数");

            // One label column plus seven score bands.
            var table2 = doc.InsertTable(2, 8);
            table2.Design = TableDesign.TableGrid;
            var row3 = table2.Rows[0];
            row3.Cells[0].Paragraphs[0].InsertText("分数段");
            row3.Cells[1].Paragraphs[0].InsertText("<40");
            row3.Cells[2].Paragraphs[0].InsertText("40-50");
            row3.Cells[3].Paragraphs[0].InsertText("50-60");
            row3.Cells[4].Paragraphs[0].InsertText("60-70");
            row3.Cells[5].Paragraphs[0].InsertText("70-80");
            row3.Cells[6].Paragraphs[0].InsertText("80-90");
            row3.Cells[7].Paragraphs[0].InsertText("90-100");

            var row4 = table2.Rows[1];
            row4.Cells[0].Paragraphs[0].InsertText("人数");
            // Bands are half-open [low, high), so 60 counts in 60-70; the last band takes every
            // score of 90 or more, including 100.
            row4.Cells[1].Paragraphs[0].InsertText(scores.Count(item => item < 40).ToString());
            row4.Cells[2].Paragraphs[0].InsertText(scores.Count(item => item >= 40 && item < 50).ToString());
            row4.Cells[3].Paragraphs[0].InsertText(scores.Count(item => item >= 50 && item < 60).ToString());
            row4.Cells[4].Paragraphs[0].InsertText(scores.Count(item => item >= 60 && item < 70).ToString());
            row4.Cells[5].Paragraphs[0].InsertText(scores.Count(item => item >= 70 && item < 80).ToString());
            row4.Cells[6].Paragraphs[0].InsertText(scores.Count(item => item >= 80 && item < 90).ToString());
            row4.Cells[7].Paragraphs[0].InsertText(scores.Count(item => item >= 90).ToString());
        }

        /// <summary>
        /// 考生答题情况分析
        /// </summary>
        /// <param name="doc"></param>
        static void getProblemScore(int examId, DocX doc)
        {
            doc.InsertParagraph();
            doc.InsertParagraph("二、试卷分析");
            //根据examId获取所有考生答题卡
            AnswerSheetBLL bll = new AnswerSheetBLL();
            // Only these columns are loaded; LastContact is used later to leave out sheets that
            // have none.
            var answerSheets = bll.RetrieveByExamId(examId, new string[] { "PaperId", "Id", "LastContact" });
            //所有的试卷ids
            var paperIdsWithExam = answerSheets.Select(item => item.PaperId.GetValueOrDefault()).Distinct();


            // Details for the whole exam are loaded once and filtered per paper in memory below.
            AnswerSheetDetailsBLL ans = new AnswerSheetDetailsBLL(0);
            var answerSheetDetails =
                ans.RetrieveByExamId(examId,
                new string[] { "Score", "ProblemScore", "PaperId", "InnerIndex", "KPId", "ProblemTypeID", "AnswerSheetID", "Difficulty" });

            PaperBLL pbll = new PaperBLL();
            Paper paper;
            int paperCount = 1;
            IEnumerable<ProblemType> problemTypes = null;
            IEnumerable<AnswerSheetDetail> answerSheetDetailsPaper;
            int studentsCountWithSamePaper;

            foreach (var paperId in paperIdsWithExam)
            {
                //根据试卷Id获取选题情况（试卷层次），生成筛选器
                paper = pbll.RetrieveDetails(paperId);


                doc.InsertParagraph();

                doc.InsertParagraph(paperCount + "、试卷" + paper.PaperName + "答题情况").Bold();

                // Sheets without LastContact are dropped, so their details and their students are
                // left out of every rate for this paper.
                var answerSheetIdsWithSamePaper =
                    answerSheets.Where(item => item.PaperId.Value == paperId && item.LastContact.HasValue).Select(item => item.Id.Value);
                answerSheetDetailsPaper =
                    answerSheetDetails.Where(item => answerSheetIdsWithSamePaper.Contains(item.AnswerSheetID.Value));

                //获取与此试卷相同的考生数
                studentsCountWithSamePaper = 
                    answerSheetIdsWithSamePaper.Count();

                //题型题目不会变的情况下，此程序可以放外面一次处理
                if (problemTypes == null)
                {
                    //题型层次
                    var problemTypeIds = paper.ProbsCollection.Select(item => item.ProbTypeID.Value).Distinct().OrderBy(item => item);
                    ProblemTypeBLL ptbll = new ProblemTypeBLL();
                    problemTypes = ptbll.RetrieveByIds(problemTypeIds);
                }

                // The returned rates are kept for the difficulty-band tables in
                // ProblemTypeSocreAnalysis.
                var problemRates =
                    ProblemScoreDetail(doc, studentsCountWithSamePaper, answerSheetDetailsPaper, paper, problemTypes);

                ProblemTypeSocre(doc, problemTypes, paper, answerSheetDetailsPaper);

                // Bounds are inclusive at both ends. ProblemKPSocreAnalysis reads ranges 0 and 1
                // by position; ProblemTypeSocreAnalysis writes one table row per range.
                var diffRages = new DataRange<double>[] {
                                new DataRange<double>(){ Min = 0,Max = 0.3},
                                new DataRange<double>(){ Min = 0.31,Max = 0.70},
                                new DataRange<double>(){ Min = 0.71,Max = 1.00}
                            };

                //各个模块的难度
                ProblemKPSocreAnalysis(doc, paper, problemTypes, answerSheetDetailsPaper, diffRages);

                //大题分数对比
                ProblemTypeSocreAnalysis(doc, problemRates, diffRages, problemTypes, paper, answerSheetDetailsPaper);
            }
        }

        /// <summary>
        /// 题目得分详情，返回低分题目
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="studentsCountWithSamePaper"></param>
        /// <param name="answerSheetDetails"></param>
        /// <param name="paper"></param>
        /// <returns></returns>
        static IEnumerable<ProblemRate> ProblemScoreDetail(DocX doc,
            int studentsCountWithSamePaper,
            IEnumerable<AnswerSheetDetail> answerSheetDetails,
            Paper paper,
            IEnumerable<ProblemType> problemTypes)
        {
            // Layout: each type gets a merged header row followed by pairs of rows (question
            // numbers, then rates), nine questions per pair because column 0 holds the row label.
            doc.InsertParagraph("1、各小题得分情况");

            // Three starting rows fit the first type's header and its first pair; further rows are
            // added with InsertRow when the index runs past RowCount.
            var table1 = doc.InsertTable(3, 10);
            table1.Design = TableDesign.TableGrid;
            int maxColumnCount = 0;
            int maxRowIndex = 0;
            table1.Alignment = Alignment.left;

            Row row = null;
            Row row1 = null;
            //低得分率题有：得分率低于 0.6
            List<ProblemRate> problemRates = new List<ProblemRate>();

            foreach (var problemType in problemTypes)
            {
                // After the first type, skips past the last pair of rows written (its second row)
                // to reach a fresh row for this type's header.
                if (maxRowIndex > 0)
                    maxRowIndex += 2;

                if (maxRowIndex >= table1.RowCount)
                    row = table1.InsertRow();
                else
                    row = table1.Rows[maxRowIndex];

                maxRowIndex++;

                row.Cells[0].Paragraphs[0].InsertText(problemType.Name);
                row.Cells[0].Paragraphs[0].Alignment = Alignment.center;

                // These cells lose their first paragraph before MergeCells joins columns 0–9 into
                // one header cell.
                var cells = row.Cells.GetSubList(1, 9);

                cells.ForEach(item => item.RemoveParagraphAt(0));

                row.MergeCells(0, 9);

                // Zero makes the first question of the type open a new pair of rows.
                maxColumnCount = 0;

                foreach (var paperDetail in from item in paper.ProbsCollection
                                            where item.ProbTypeID.Value == problemType.Id.Value
                                            orderby item.InnerIndex.Value
                                            select item)
                {
                    // A new pair starts at the type's first question and once columns 1–9 are full
                    // (count reached 10). Trace: the header at row 0, questions 1–9 in rows 1–2,
                    // question 10 in rows 3–4.
                    if (maxColumnCount == 0 || maxColumnCount >= 10)
                    {
                        if (maxColumnCount != 0)
                        {
                            //显示一行
                            maxRowIndex += 2;
                            maxColumnCount = 0;
                        }

                        if (maxRowIndex >= table1.RowCount)
                            row = table1.InsertRow();
                        else
                            row = table1.Rows[maxRowIndex];

                        // The label goes into column 0, since maxColumnCount is always 0 here
                        // (freshly reset or starting value).
                        row.Cells[maxColumnCount].Paragraphs[0].InsertText("题号");

                        if (maxRowIndex + 1 >= table1.RowCount)
                            row1 = table1.InsertRow();
                        else
                            row1 = table1.Rows[maxRowIndex + 1];

                        row1.Cells[maxColumnCount].Paragraphs[0].InsertText("得分率");

                        maxColumnCount = 1;
                    }

                    row.Cells[maxColumnCount].Paragraphs[0].InsertText(paperDetail.InnerIndex.ToString());
                    // Details are matched by InnerIndex alone. Example: 30 students, a 5-point
                    // question, scores summing to 90 give 90 / 150 = 0.6. With no students the
                    // result is 0/0, i.e. NaN.
                    var rate = answerSheetDetails.Where(item => item.InnerIndex == paperDetail.InnerIndex).Sum(item => item.Score.GetValueOrDefault()) * 1.0 / (paperDetail.ProblemScore.Value * studentsCountWithSamePaper);
                    // The cell shows one decimal, but the red test below uses the unrounded rate,
                    // so 0.58 shows "0.6" in red.
                    row1.Cells[maxColumnCount].Paragraphs[0].InsertText(rate.ToString("F1"));
                    problemRates.Add(new ProblemRate()
                        {
                            InnerIndex = paperDetail.InnerIndex.Value,
                            ScoreRate = rate,
                            ProblemTypeId = paperDetail.ProbTypeID.Value
                        });
                    if (rate < 0.6)
                    {
                        row.Cells[maxColumnCount].Paragraphs[0].Color(Color.Red);
                        row1.Cells[maxColumnCount].Paragraphs[0].Color(Color.Red);
                    }
                    maxColumnCount++;

                }
            }

            return problemRates;
        }

        /// <summary>
        /// 题型得分统计
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="problemTypes"></param>
        /// <param name="paper"></param>
        /// <param name="answerSheetDetails"></param>
        static void ProblemTypeSocre(DocX doc,
            IEnumerable<ProblemType> problemTypes,
            Paper paper,
            IEnumerable<AnswerSheetDetail> answerSheetDetails)
        {
            doc.InsertParagraph();
            doc.InsertParagraph("2、各大题得分情况");

            // Rows: type names, full score, average, difficulty; columns: label, one per type,
            // then the whole paper.
            Table table2 = doc.InsertTable(4, problemTypes.Count() + 2);
            table2.Design = TableDesign.TableGrid;

            int colIndex = 1;
            double fullScore;
            double score;
            double scoreSum = 0;
            double sr;

            foreach (var problemType in problemTypes)
            {
                table2.Rows[0].Cells[colIndex].Paragraphs[0].InsertText(problemType.Name);
                // Full score of the type is the sum of its questions' scores on this paper.
                fullScore = paper.ProbsCollection.Where(item => item.ProbTypeID == problemType.Id).Sum(item => item.ProblemScore.GetValueOrDefault());
                // Each question's score is averaged over the detail rows present for it, and the
                // averages are summed: question averages 3.5 and 4 give 7.5. Sheets with no detail
                // row for a question do not lower that average.
                score = answerSheetDetails.Where(item => item.ProblemTypeID == problemType.Id).GroupBy(item => item.InnerIndex).Sum(g => g.Average(item => item.Score.GetValueOrDefault()));
                scoreSum += score;
                table2.Rows[1].Cells[colIndex].Paragraphs[0].InsertText(fullScore.ToString("F1"));
                table2.Rows[2].Cells[colIndex].Paragraphs[0].InsertText(score.ToString("F1"));
                // Difficulty is average over full score, 0 when the type has no points: 7.5 / 10
                // writes "0.750".
                sr = fullScore > 0 ? score / fullScore : 0;
                table2.Rows[3].Cells[colIndex].Paragraphs[0].InsertText(sr > 0 ? sr.ToString("F3") : "0");
                colIndex++;

            }

            table2.Rows[0].Cells[colIndex].Paragraphs[0].InsertText("全卷");
            table2.Rows[1].Cells[colIndex].Paragraphs[0].InsertText(paper.PaperScore.Value.ToString("F1"));
            table2.Rows[2].Cells[colIndex].Paragraphs[0].InsertText(scoreSum.ToString("F1"));
            // The whole-paper ratio divides by PaperScore, not by the sum of the type full scores
            // above.
            table2.Rows[3].Cells[colIndex].Paragraphs[0].InsertText(scoreSum > 0 ? (scoreSum / paper.PaperScore.Value).ToString("F3") : "0");

            table2.Rows[1].Cells[0].Paragraphs[0].InsertText("赋分");
            table2.Rows[2].Cells[0].Paragraphs[0].InsertText("平均分");
            table2.Rows[3].Cells[0].Paragraphs[0].InsertText("难度");

        }

        /// <summary>
        /// 各知识点（或模块）的试题难度（将知识点按一级分类分组）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="paper"></param>
        /// <param name="problemTypes"></param>
        /// <param name="answerSheetDetails"></param>
        /// <param name="diffRages"></param>
        static void ProblemKPSocreAnalysis(DocX doc,
            Paper paper,
            IEnumerable<ProblemType> problemTypes,
            IEnumerable<AnswerSheetDetail> answerSheetDetails,
            IEnumerable<DataRange<double>> diffRages)
        {
            doc.InsertParagraph();
            doc.InsertParagraph("3、各模块试题难度");

            KPBLL bll = new KPBLL();
            // Top-level knowledge points; their names label the rows and their ids are the keys of
            // kpLink.
            var pkIds = bll.RetrieveChildren(0);
            //情况如下：
            //文本(CH)	语言文字知识(CH1)	字形(CH101)
            //n,m  第一个数字n对应CHI，第二个数字m对应一级知识点的大类GZY.Exam.Model.Entity.GW为：CHI-CHI9
            var kpLink = getKPLinkList(answerSheetDetails.Select(item => item.KPId.Value).Distinct());

            Table table4 = doc.InsertTable(1, problemTypes.Count() + 1);
            int colIndex = 1;
            foreach (var problemType in problemTypes)
            {
                table4.Rows[0].Cells[colIndex++].Paragraphs[0].InsertText(problemType.Name);
            }
            // Modules with no knowledge points in the details get no row.
            foreach (var keyAndValue in kpLink.Where(item => item.Value.Count > 0))
            {
                colIndex = 0;
                Row rowdifficult = table4.InsertRow();
                // First throws if the key is not in pkIds; keys come from the same
                // RetrieveChildren(0) call in getKPLinkList, so they match when both calls return
                // the same list.
                rowdifficult.Cells[colIndex++].Paragraphs[0].InsertText(pkIds.First(item => item.Id.Value == keyAndValue.Key).KPName);
                foreach (var problemType in problemTypes)
                {

                    // Counts AnswerSheetDetail rows, so each question is counted once per answer
                    // sheet of the paper that has a detail for it.
                    var answerSheetDetailKps = answerSheetDetails.Where(item => item.ProblemTypeID.Value == problemType.Id.Value && keyAndValue.Value.Contains(item.KPId.Value));
                    int sum = answerSheetDetailKps.Count();

                    string text = sum.ToString();
                    // Range 1 (0.31–0.70) gives the '#' marks and range 0 (0–0.3) the '*' marks;
                    // items in range 2 count only in the leading number. Example: 5 rows, 2 in
                    // range 1, 1 in range 0 writes "5##*".
                    int difficulNum = answerSheetDetailKps.Count(item => item.Difficulty >= diffRages.ElementAt(1).Min && item.Difficulty <= diffRages.ElementAt(1).Max);
                    int simpleNum = answerSheetDetailKps.Count(item => item.Difficulty >= diffRages.ElementAt(0).Min && item.Difficulty <= diffRages.ElementAt(0).Max);
                    while (difficulNum-- > 0)
                    {
                        text += "#";
                    }
                    while (simpleNum-- > 0)
                    {
                        text += "*";
                    }
                    rowdifficult.Cells[colIndex++].Paragraphs[0].InsertText(text);
                }
            }
            doc.InsertParagraph("说明：\n1.每个＃ 号表示一条中等题，每个*表示一个难题,如5＃＃*表示4条题中有2条中等题1个难题。");
        }

        /// <summary>
        /// Starts with an empty list for every top-level knowledge point, then files each given id
        /// under the id in the second comma-separated field of its FullPath.
        /// </summary>
        static Dictionary<int, List<int>> getKPLinkList(IEnumerable<int> kpIds)
        {
            KPBLL bll = new KPBLL();
            List<KP> kps = bll.RetrieveChildren(0);
            Dictionary<int, List<int>> kpLink = new Dictionary<int, List<int>>();
            //文本(CH)	语言文字知识(CH1)	字形(CH101)
            //n,m  第一个数字n对应CHI，第二个数字m对应一级知识点的大类GZY.Exam.Model.Entity.GW为：CHI-CHI9
            foreach (var kp in kps)
            {
                kpLink.Add(kp.Id.Value, new List<int>());
            }
            KP tempKp;
            foreach (var kpId in kpIds)
            {
                // Each id costs one RetrieveDetail call; the out value feeds the FullPath parse
                // below.
                bll.RetrieveDetail(kpId, out tempKp);
                // Throws if FullPath has no comma or the second field is not an integer; the
                // indexer below throws if that id is not a top-level key.
                var tempVal = int.Parse(tempKp.FullPath.Split(',')[1]);
                kpLink[tempVal].Add(kpId);
            }
            return kpLink;
        }

        /// <summary>
        /// 考生答题情况分析
        /// </summary>
        /// <param name="doc"></param>
        static void ProblemTypeSocreAnalysis(DocX doc,IEnumerable<ProblemRate> problemRates,
            IEnumerable<DataRange<double>> diffRages,
            IEnumerable<ProblemType> problemTypes,
            Paper paper,
            IEnumerable<AnswerSheetDetail> answerSheetDetails)
        {
            doc.InsertParagraph();
            doc.InsertParagraph("考生答题情况分析");

            Table table;
            IEnumerable<PaperDetails> currProblemTypes;
            double fullScore, score, ratedDiff;
            int rateColumnCount;
            double scoreSum = 0, minRateDiff = 1.0, maxRateDiff = 0;
            // Placeholders: question count, largest single question score, full score, average
            // score (two decimals), difficulty (three decimals). With mixed question scores {1}
            // shows only the largest.
            string content28 = "\u3000\u3000本大题有{0}个小题，每题{1}分，共{2}分。平均分为{3}，难度系数为{4}，各题难度分布如下表所示。";
            string content32 = "\u3000\u3000其中难度系数最高的是{0}题，得分率为{1}%\n难度系数最低的是{2}题，得分率为{3}%";

            int count = 1;

            foreach (var problemType in problemTypes)
            {
                doc.InsertParagraph("(" + count++ + ")" + problemType.Name);
                currProblemTypes = paper.ProbsCollection.Where(item => item.ProbTypeID == problemType.Id);
                fullScore = currProblemTypes.Sum(item => item.ProblemScore.GetValueOrDefault());
                score = answerSheetDetails.Where(item => item.ProblemTypeID == problemType.Id).GroupBy(item => item.InnerIndex).Sum(g => g.Average(item => item.Score.GetValueOrDefault()));
                // Same average and difficulty as in ProblemTypeSocre, recomputed here for the
                // paragraph text.
                ratedDiff = fullScore > 0 ? (score / fullScore) : 0;

                if (ratedDiff < minRateDiff) minRateDiff = ratedDiff;
                if (ratedDiff > maxRateDiff) maxRateDiff = ratedDiff;

                scoreSum += score;
                string text1 = string.Format(content28, currProblemTypes.Count(), currProblemTypes.Max(item => item.ProblemScore.Value), fullScore, score.ToString("F2"), ratedDiff.ToString("F3"));

                doc.InsertParagraph(text1);

                // A header row plus one row per difficulty range; the three ranges fill rows 1–3.
                table = doc.InsertTable(4, 4);
                table.Design = TableDesign.TableGrid;

                table.Rows[0].Cells[0].Paragraphs[0].InsertText("难度系数");
                table.Rows[0].Cells[1].Paragraphs[0].InsertText("题数");
                table.Rows[0].Cells[2].Paragraphs[0].InsertText("百分比");
                table.Rows[0].Cells[3].Paragraphs[0].InsertText("题号");

                rateColumnCount = 0;
                int rowCounter = 1;
                // Only rates of this type, as produced by ProblemScoreDetail for this paper.
                var currentProblemRates = problemRates.Where(item => item.ProblemTypeId == problemType.Id.Value);

                foreach (var diffRange in diffRages)
                {
                    rateColumnCount = 0;

                    table.Rows[rowCounter].Cells[rateColumnCount++].Paragraphs[0].InsertText(diffRange.Min + "~" + diffRange.Max);
                    // Inclusive on both ends, matching the range label written in the first cell.
                    var problemRatesPart = currentProblemRates.Where(item => item.ScoreRate >= diffRange.Min && item.ScoreRate <= diffRange.Max);
                    table.Rows[rowCounter].Cells[rateColumnCount++].Paragraphs[0].InsertText(problemRatesPart.Count().ToString());
                    // Share of the type's questions in this range, rounded to a whole percent: 2
                    // of 8 gives "25"; a type with no rates gives NaN.
                    table.Rows[rowCounter].Cells[rateColumnCount++].Paragraphs[0].InsertText((problemRatesPart.Count() * 100.0 / currentProblemRates.Count()).ToString("F0"));
                    // Question numbers in this range, comma-separated in the order
                    // ProblemScoreDetail added them (ascending within the type).
                    table.Rows[rowCounter++].Cells[rateColumnCount++].Paragraphs[0].InsertText(string.Join(",", problemRatesPart.Select(item => item.InnerIndex)));
                }


                // t1 has the highest score rate and t2 the lowest; they fill the first and second
                // halves of content32 in that order. First throws if the type has no questions in
                // problemRates.
                var t1 = currentProblemRates.OrderByDescending(item => item.ScoreRate).First();
                var t2 = currentProblemRates.OrderBy(item => item.ScoreRate).First();
                // Rates are shown as percentages with one decimal: 0.856 becomes "85.6".
                var text3 = string.Format(content32, t1.InnerIndex, (t1.ScoreRate * 100).ToString("F1"), t2.InnerIndex, (t2.ScoreRate * 100).ToString("F1"));

                doc.InsertParagraph(text3);
                doc.InsertParagraph();
            }

        }
    }
}
