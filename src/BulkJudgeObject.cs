/*
 * Sizes and saves batches of objective-question judging. Detail and sheet counts come from the DAL
 * through filter objects. GetBulkSize picks a target number of details from the rule list and
 * divides it by one sheet's objective-detail count, giving sheets per batch. PartialJudgeObject
 * then scores a batch of details, sums the scores per answer sheet, and saves both the sheet
 * totals and the details.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using System.Collections.Generic;

namespace BELDARIO.Exam.BLL
{
    public class BulkSize
    {

        public Range Range { set; get; }
        public int bulkSize { set; get; }

    }

    public class Range
    {
        public int Min { set; get; }
        public int Max { set; get; }
    }

    public static class BulkJudgeObject
    {
        //规则
        static List<BulkSize> bulkSizes;
        /// <summary>
        /// One DAL instance of each kind is shared by all static methods.
        /// </summary>
        static AnswerSheetDAL answerSheetDAL;
        static AnswerSheetDetailDAL answerSheetDetailDAL;

        static BulkJudgeObject()
        {
            answerSheetDAL = new AnswerSheetDAL();
            answerSheetDetailDAL = new AnswerSheetDetailDAL();

            bulkSizes = new List<BulkSize>();
            // The only rule covers counts from 1 up to int.MaxValue - 1 and gives 198.
            bulkSizes.Add(new BulkSize() { Range = new Range() { Min = 1, Max = int.MaxValue }, bulkSize = 198 });
        }


        /// <summary>
        /// 获取全部题目
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>

        public static int GetASD_Count(Filter_AnswerSheetDetail filter_ASD)
        {
            return answerSheetDetailDAL.Count(filter_ASD.ConvertToQuery());
        }
        /// <summary>
        /// Counts submitted objective details for the exam; with ContainsJudged false, only those
        /// whose score is still null.
        /// </summary>
        public static int GetASD_Count(int ExamID, bool ContainsJudged = true)
        {
            Filter_AnswerSheetDetail filter_ASD = new Filter_AnswerSheetDetail();

            filter_ASD.ExamID = ExamID;
            filter_ASD.HasSubmit = true;
            filter_ASD.IsObject = true;
            if (!ContainsJudged)
            {
                filter_ASD.ScoreIsNull = true;
            }

            return GetASD_Count(filter_ASD);

        }

        public static int GetAS_Count(int ExamID)
        {
            Filter_AnswerSheet filter_AnswerSheet = new Filter_AnswerSheet();
            filter_AnswerSheet.ExamID = ExamID;
            return answerSheetDAL.Count(filter_AnswerSheet.ConvertToQuery());
        }


        /// <summary>
        /// 获取单个卷子题目长度
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public static int GetASD_Count_PerAS(int ExamID)
        {
            Filter_AnswerSheet filter_AnswerSheet = new Filter_AnswerSheet();
            filter_AnswerSheet.ExamID = ExamID;
            int totalCount = 0;
            // One page of size 1 fetches a single sheet and also fills totalCount with the exam's
            // sheet count.
            IList<AnswerSheet> list = answerSheetDAL.FindBy(filter_AnswerSheet.ConvertToQuery(), 1, 1, ref totalCount);

            int ids = 0;
            if (totalCount != 0)
            {
                Filter_AnswerSheetDetail filter_ASD = new Filter_AnswerSheetDetail();
                // The first sheet's objective-detail count is used as the per-sheet size for the
                // whole exam.
                filter_ASD.AnswerSheetId = list.Single().Id.Value;
                filter_ASD.IsObject = true;
                ids = answerSheetDetailDAL.Count(filter_ASD.ConvertToQuery());
            }

            return ids;
        }



        /// <summary>
        /// 获取考试一次性评卷单元
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        public static int GetBulkSize(int ExamID)
        {
            int totalRecords = GetASD_Count(ExamID);
            int bulk = 0;

            List<int> Minmax = new List<int>();
            foreach (BulkSize bulkSize in bulkSizes)
            {
                Minmax.Add(bulkSize.Range.Min);
                Minmax.Add(bulkSize.Range.Max);
                // Min is inclusive and Max exclusive; if several rules match, the last one wins.
                if (totalRecords >= bulkSize.Range.Min && totalRecords < bulkSize.Range.Max)
                {
                    bulk = bulkSize.bulkSize;
                }
            }

            // When no rule matched and the count reaches the largest bound, that bound becomes the
            // batch size. With 0 details bulk stays 0 and the method returns 0.
            if (bulk == 0 && totalRecords >= Minmax.Max())
            {
                bulk = Minmax.Max();
            }

            int maxPageSize = 0;
            if (bulk != 0)
            {
                int pageSize = GetASD_Count_PerAS(ExamID);
                // Integer division gives whole sheets per batch. For example, 198 with 20
                // objective details per sheet gives 9.
                maxPageSize = bulk / pageSize;
            }

            return maxPageSize;
        }

        /// <summary>
        /// 客观题批量
        /// </summary>
        /// <param name="details"></param>
        public static void PartialJudgeObject(List<AnswerSheetDetail> details, double MultiNotAllRightScore,bool IsParallel=false)
        {

            List<AnswerSheetDetail> listOut = new List<AnswerSheetDetail>();
            List<AnswerSheet> lstAS = new List<AnswerSheet>();
            foreach (AnswerSheetDetail item in details)
            {
                // The clone carries only the id, new score, next judge state and sheet id, not the
                // rest of the detail.
                AnswerSheetDetail clone = new AnswerSheetDetail();
                clone.Id = item.Id;
                //跟进考试的评分规则,获得父题的分数及子类题的分数
                clone.Score = AnswerSheetDetailsBLL.GetScoreByGradingRule(MultiNotAllRightScore, item,IsParallel);
                clone.JudgeState = AnswerSheetDetailsBLL.GetNextJudgeState(item.JudgeState);
                clone.AnswerSheetID = item.AnswerSheetID.Value;
                listOut.Add(clone);
            }

            // Each sheet's objective total is the sum of its details' new scores; the sheet id is
            // read for that and then cleared before saving.
            lstAS.AddRange(listOut.GroupBy(x => x.AnswerSheetID).Select(g => new AnswerSheet { Id = g.Key, ObjectiveScore = g.Sum(x => x.Score) }));
            listOut.AsParallel().ForAll(x => x.AnswerSheetID = null);

            // Sheet totals are saved before the details, with 500 passed to each Save call.
            answerSheetDAL.Save(lstAS, 500);
            answerSheetDetailDAL.Save(listOut, 500);
           

        }
    }
}
