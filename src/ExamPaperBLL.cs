/*
 * Links exams to papers through a static ExamPaperDAL. It reads an exam's papers ordered by
 * ExamName and replaces an exam's paper set, copying each paper's difficulty as the expected
 * difficulty.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Filter;
namespace BELDARIO.Exam.BLL
{
    public class ExamPaperBLL : BLL_Root
    {
        private static ExamPaperDAL examPaperDal = new ExamPaperDAL();

        public IEnumerable<ExamPaper> RetrieveExamPapersByExamId(int examId)
        {
            var filter = new Filter_ExamPaper() { ExamId = examId };
            // The ordering is applied in memory after the DAL returns its rows.
            return examPaperDal.FindBy(filter.ConvertToQuery()).OrderBy(item=>item.ExamName);
        }

        public void UpdateExamPaper(int examId, IEnumerable<int> paperIds)
        {
            // Deletes before adding, so the new list replaces the old one completely; an empty
            // paperIds leaves the exam with no papers.
            DeleteByExamId(examId);
            var examPapers = new List<ExamPaper>();
            var paperBLL = new PaperBLL();
            foreach (var paperId in paperIds)
            {
                // Each paper is loaded only to copy its Difficulty.
                var paper = paperBLL.RetrieveDetails(paperId);
                examPapers.Add(new ExamPaper() { ExamId = examId, PaperId = paperId,
                    ExpectedDifficulty = paper.Difficulty});
            }
            // All links are added in one call after the loop.
            examPaperDal.Add(examPapers);
        }

        private void DeleteByExamId(int examId)
        {
            var filter = new Filter_ExamPaper();
            filter.ExamId = examId;
            examPaperDal.Remove(filter.ConvertToQuery());
        }

        
    }
}
