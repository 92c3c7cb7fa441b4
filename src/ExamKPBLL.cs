/*
 * Keeps knowledge-point records per exam and school through a static ExamKPDAL. InitExamKP
 * replaces an exam's records with one Add for each school and knowledge point pair.
 * RetreieveByExamIdAndSchoolId reads the records back, either for one school or averaged across
 * all schools.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using Framework;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model;

namespace BELDARIO.Exam.BLL
{
    public class ExamKPBLL
    {
        private static ExamKPDAL examKPDal = new ExamKPDAL();

        public void InitExamKP(int examId, IEnumerable<int> schoolIds, IEnumerable<int> kpIds)
        {
            // Existing rows for the exam are removed first, so repeated calls replace the rows
            // instead of adding to them.
            RemoveByExamId(examId);
            var examKP = new ExamKP() { ExamId = examId };
            // With 3 schools and 4 knowledge points, Add is called 12 times.
            foreach (var schoolId in schoolIds)
            {
                examKP.SchoolId = schoolId;
                foreach (var kpId in kpIds)
                {
                    examKP.KPId = kpId;
                    examKPDal.Add(examKP);
                }
            }
        }

        private void RemoveByExamId(int examId)
        {
            var filter = new Filter_ExamKP() { ExamId = examId };
            examKPDal.Remove(filter.ConvertToQuery());
        }

        /// <summary>
        /// schoolId可以为空，则返回
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public IEnumerable<ExamKP> RetreieveByExamIdAndSchoolId(int examId, int? schoolId = null)
        {
            var filter = new Filter_ExamKP() { ExamId = examId, SchoolId = schoolId };
            var entities = examKPDal.FindBy(filter.ConvertToQuery());
            var result = new List<ExamKP>();
            if (entities.Count > 0)
            {
                // With no school given, the rows from all schools are merged per knowledge point.
                if (schoolId == null)
                // 对知识点进行分组，计算总分平均、得分平均、得分率平均
                {
                    // Yields one result per distinct KPId.
                    foreach (var kpId in entities.ToList().ConvertAll<int>(item => item.KPId.Value).Distinct().ToList())
                    {
                        result.Add(
                            new ExamKP()
                            { 
                                ExamId = examId,
                                KPId = kpId,
                                KPAvarageScore = entities.ToList().FindAll(item => item.KPId == kpId).Average(item => item.KPAvarageScore).Value,
                                KPTotoalScore = entities.First(item => item.KPId == kpId).KPTotoalScore.Value,
                                KPScoreRate = entities.ToList().FindAll(item => item.KPId == kpId).Average(item => item.KPScoreRate).Value,
                                KPName = entities.First(item => item.KPId == kpId).KPName
                            }
                            );
                    }
                }
                else
                {
                    // With a school given, the rows are returned as stored, without aggregation.
                    result = entities.ToList();
                }
            }
            // An empty list when nothing matches.
            return result;
        }
    }
}
