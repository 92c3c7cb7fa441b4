/*
 * Reads and rebuilds per-school score summary rows for an exam through one data-access object that
 * every instance shares. The read methods build a filter keyed on the exam, and sometimes the
 * school, then turn it into a query. Some add a descending order on the average and a page window.
 * One ranking method merges the top rows with the schools that an admin user manages. The
 * distribution methods parse comma-separated counts into integers. Init gathers the participating
 * schools and their student totals, then replaces the exam's stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using Framework.SQL;

namespace BELDARIO.Exam.BLL
{
    public class SchoolExamScoreInfoBLL:BLL_Root
    {
        /// <summary>
        /// Static, so every instance of this class issues its queries through this same data-access
        /// object.
        /// </summary>
        private static SchoolExamScoreInfoDAL schoolExamScoreInfoDal = new SchoolExamScoreInfoDAL();
        /// <summary>
        /// 获取考试的学校平均分
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public SchoolExamScoreInfo RetrieveByExamIdAndSchoolId(int examId,int schoolId)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId,
                SchoolId = schoolId
            };
            // Stays null when no row matches the exam and school, so callers must check for null.
            SchoolExamScoreInfo model = null;
            IList<SchoolExamScoreInfo> list = schoolExamScoreInfoDal.FindBy(filter.ConvertToQuery());
            if (list.Count > 0)
            {
                // Only the first match is returned if several rows share the exam and school.
                model = list[0];
            }
            return model;
        }

        /// <summary>
        /// 获取考试的学校平均分数
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public IEnumerable<SchoolExamScoreInfo> RetrieveByExamId(int examId, string areaCode)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId,
            };

            Query query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            // The query asks for rows by average, highest first.
            query.AddOrderByClause(new OrderByClause("Avarage", SortOrder.Descending));

            // The results are then sorted again in memory by Avarage, highest first, before they
            // are returned.
            return schoolExamScoreInfoDal.FindBy(query).OrderByDescending(item => item.Avarage);
        }

        /// <summary>
        /// 获取考试的学校平均分数
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="areaCode"></param>
        /// <param name="page"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public IEnumerable<SchoolExamScoreInfo> RetrieveByExamId(int examId, string areaCode, int page, int rowsPerPage, out int total)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId,
            };

            total = 0;
            Query query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            query.AddOrderByClause(new OrderByClause("Avarage", SortOrder.Descending));
            // Turns the 1-based page number into a 1-based start row, e.g. page 3 with 20 rows per
            // page starts at (3-1)*20+1 = 41; total receives the value the data-access call writes
            // to it.
            return schoolExamScoreInfoDal.FindBy(query, (page - 1) * rowsPerPage + 1, rowsPerPage, out total);
        }

        /// <summary>
        /// 取得管理员的置顶排名
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolAdminUserId"></param>
        /// <param name="topNum"></param>
        /// <returns></returns>
        public IEnumerable<SchoolExamScoreInfo> RetrieveTopBySchoolAdminUserID(int examId,int schoolAdminUserId,int topNum)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId
            };
            int total = 0;
            Query query = new Query();
            query.AddAndCriterion(filter.GetCriterions());
            query.AddOrderByClause(new OrderByClause("Avarage", SortOrder.Descending));
            // Takes the first topNum rows by average, counted from row 1.
            List<SchoolExamScoreInfo> schoolExamScoreInfoList = schoolExamScoreInfoDal.FindBy(query, 1, topNum, out total).ToList();

            //添加学校分管的前几名学校
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            // Schools managed by the admin user, used to add their rows even when they fall
            // outside the top list.
            List<int> schoolIDList = comGroupBLL.GetManagingGroupOfUserID(schoolAdminUserId);
            if(schoolIDList.Count>0)
            {
                List<int> needSchoolIDList = new List<int>();
                foreach (int schoolId in schoolIDList)
                {
                    // Skips schools already in the top list so their rows are not added twice;
                    // SchoolId.Value assumes every loaded row has a school id.
                    if(!schoolExamScoreInfoList.Exists(item=>(item.SchoolId.Value==schoolId)))
                    {
                        needSchoolIDList.Add(schoolId);
                    }
                }
                if (needSchoolIDList.Count > 0)
                {
                    // The same filter still holds ExamId, so this lookup is limited to this exam
                    // and the missing schools.
                    filter.SchoolIds = needSchoolIDList;
                    schoolExamScoreInfoList.AddRange(schoolExamScoreInfoDal.FindBy(filter.ConvertToQuery()));
                }
            }
            // The merged list is ordered by the stored Rank rather than by the average used to
            // pick the top rows.
            return schoolExamScoreInfoList.OrderBy(item => item.Rank);
        }

        /// <summary>
        /// 校区总体分布
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public IEnumerable<int> RetrieveScoreDistribution(int examId)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId
            };
            IList<SchoolExamScoreInfo> schoolExamScoreInfoList = schoolExamScoreInfoDal.FindBy(filter.ConvertToQuery());
            List<int> scoreDistribution = new List<int>();
            List<int> array;
            if (schoolExamScoreInfoList.Count > 0)
            {
                foreach (var item in schoolExamScoreInfoList)
                {
                     // Each row stores its counts as comma-separated integers; int.Parse throws on
                     // any entry that is not a number.
                     array = item.ScoreDistribution.Split(',').ToList<string>().ConvertAll<int>(item2 => int.Parse(item2));
                     if (scoreDistribution.Count == 0)
                     {
                         // The first row's list becomes the running total, and its length fixes
                         // how many buckets are summed.
                         scoreDistribution = array;
                     }
                     else
                     {
                         for (int i = 0; i < scoreDistribution.Count; i++)
                         {
                             // Adds bucket by bucket, e.g. "1,2,3" and "4,5,6" give 5,7,9; values
                             // past the first list's length are ignored.
                             scoreDistribution[i] += array[i];
                         }
                     }
                }
            }
            // Empty when the exam has no rows.
            return scoreDistribution;
        }
        /// <summary>
        /// 获取学校的分数分布
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public SchoolExamScoreInfo RetrieveScoreDistribution(int examId, int schoolId)
        {
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId,
            };
            filter.SchoolId = schoolId;
          
            IList<SchoolExamScoreInfo> schoolExamScoreInfoList = schoolExamScoreInfoDal.FindBy(filter.ConvertToQuery());
            // When no row matches, a new empty model is returned instead of null, and
            // ScoreDistribution_int is left unset.
            SchoolExamScoreInfo model = new SchoolExamScoreInfo();
            if (schoolExamScoreInfoList.Count > 0)
            {
                model = schoolExamScoreInfoList[0];
                // Fills the integer form of the stored comma-separated counts on the row that is
                // returned.
                model.ScoreDistribution_int = model.ScoreDistribution.Split(',').ToList<string>().ConvertAll<int>(item2 => int.Parse(item2));                              
            }
            return model;
        }

        /// <summary>
        /// 初始化一次考试的平均分记录
        /// </summary>
        /// <param name="examId"></param>
        public void Init(int examId)
        {

            //获取所有参加考试的校区
            SchoolAttachToExamcenterDAL dal = new SchoolAttachToExamcenterDAL();
            Filter_SchoolAttachToExamcenter f_schoolAttachToExamcenter = new Filter_SchoolAttachToExamcenter();
            f_schoolAttachToExamcenter.ExamId = examId;
            // Only the distinct SchoolId values are loaded; this gives the list of schools that takes
            // part in the exam, each once.
            List<int> schools = dal.FindBy(f_schoolAttachToExamcenter.ConvertToQuery(), "SchoolId", true).ToList().ConvertAll(item => item.SchoolId.Value);
            //计算参加考试的学生总数
            List<SchoolExamScoreInfo> addList = new List<SchoolExamScoreInfo>();
            foreach (var school in schools)
            {
                // The same filter is reused, and each pass overwrites SchoolID so the next query
                // covers only this school within the exam.
                f_schoolAttachToExamcenter.SchoolID = school;
                // Adds up the student counts of this school's rows, treating a missing count as 0.
                int count = dal.FindBy(f_schoolAttachToExamcenter.ConvertToQuery()).ToList().Sum(item => item.StudentsCount.GetValueOrDefault(0));
                addList.Add(new SchoolExamScoreInfo()
                {
                    ExamId = examId,
                    SchoolId = school,
                    StudentsCount = count
                });
            }
            Filter_SchoolExamScoreInfo filter = new Filter_SchoolExamScoreInfo
            {
                ExamId = examId,
            };
            // Existing rows for the exam are deleted before the new ones are added, so calling
            // Init again replaces the rows instead of duplicating them.
            schoolExamScoreInfoDal.Remove(filter.ConvertToQuery());
            // Each new row carries only the exam, the school and the student count.
            schoolExamScoreInfoDal.Add(addList);
        }
    }
}
