/*
 * Builds and reads the list of problems used by an exam. UpdateExamProblems first deletes every
 * stored row for the exam. It then walks each detail of each given paper, loads the problem behind
 * it, and stores one row per detail, tagged with the problem's first knowledge point id and with
 * its difficulty as the expected difficulty. It returns the distinct knowledge point ids it saw.
 * RetrieveExamProblems reads those rows back, filtered by exam and optionally by knowledge point
 * and paper, and sorted by one of the two difficulty columns. All calls share one static data
 * access instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Framework.Model;

using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.SQL;

namespace BELDARIO.Exam.BLL
{
    public class ExamProblemsBLL : BLL_Root
    {
        private static ExamProblemsDAL examProblemDal = new ExamProblemsDAL();

        public enum OrderBy
        {
            ActualDifficulty,
            ExpectedDifficulty
        }

        public IEnumerable<ExamProblems> RetrieveExamProblems(int examId, int? kpId, int? paperId, int count, OrderBy orderBy, bool isAsc)
        {
            Filter_ExamProblems filter = new Filter_ExamProblems()
            {
                KpId = kpId,
                ExamId = examId,
                PaperId = paperId
            };

            var query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            // The enum member's name is passed as the sort column, so each OrderBy member must
            // match a column name of the stored rows.
            query.AddOrderByClause(new OrderByClause(orderBy.ToString(), isAsc));
            int total = 0;
            // The total written by FindBy is discarded; only the rows fetched with the arguments 1
            // and count are returned.
            return examProblemDal.FindBy(query, 1, count, out total);
        }

        public IEnumerable<int> UpdateExamProblems(int examId, IEnumerable<int> paperIds)
        {
            //根据考试ID删除之前设置的试题详情
            DelelteByExamId(examId);

            List<ExamProblems> examProblems = new List<ExamProblems>();
            PaperBLL paperBLL = new PaperBLL();
            ProblemBLL problemBLL = new ProblemBLL();

            Problem problem;

            //保存涉及的知识点ID
            List<int> usedKpIds = new List<int>();

            int kpId;

            //循环试卷
            foreach (var paperId in paperIds)
            {
                //循环试卷详情
                foreach (var paperDetail in paperBLL.RetrieveDetails(paperId).ProbsCollection)
                {
                    //获得试题
                    problemBLL.RetrieveDetail(paperDetail.ProblemId.Value, out problem);

                    //取第一个知识点作为重点知识点
                    kpId = int.Parse(problem.KPIDs.Split(',')[0]);

                    //生成本次考试试题详情
                    examProblems.Add(new ExamProblems()
                        {
                            ExamId = examId,
                            PaperId = paperId,
                            InnerIndex = paperDetail.InnerIndex,
                            ExpectedDifficulty = problem.Difficulty,
                            ProblemId = paperDetail.ProblemId,
                            KpId = kpId
                        });
                    
                    // Keeps each knowledge point id once, in first-seen order: ids 12, 7, 12
                    // collect as 12, 7, and the final OrderBy yields 7, 12.
                    if (!usedKpIds.Contains(kpId))
                    {
                        usedKpIds.Add(kpId);
                    }
                }
            }

            //保存到数据库
            examProblemDal.Add(examProblems);

            //对相关知识点ID升序排序
            return usedKpIds.OrderBy(item => item);
        }

        /// <summary>
        /// 根据考试Id删除
        /// </summary>
        /// <param name="examId"></param>
        void DelelteByExamId(int examId)
        {
            var filter = new Filter_ExamProblems();
            filter.ExamId = examId;
            examProblemDal.Remove(filter.ConvertToQuery());
        }
    }
}
