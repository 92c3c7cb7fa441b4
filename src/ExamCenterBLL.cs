/*
 * Manages the exam centres set up for an exam and the searches that support them. A school becomes
 * a centre only once per exam, and a centre's code must be unique within its exam; CheckProperties
 * enforces that code rule on both add and update. Creating a centre also creates its rooms.
 * Creating, updating or deleting a centre sets the owning exam back to NotBegin through
 * SetExamCreatingStateByExamCenterid. That method reads the centre's exam id from the store, so it
 * has to run while the centre is still saved. Other methods count centres by area, or list the
 * schools that have at least one computer.
 */
using System.Collections.Generic;
using System.Linq;
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ExamCenterBLL:BLL_Root<ExamCenterBLL>
    {
        /// <summary>
        /// One static DAL instance is shared by all calls, though some methods create their own.
        /// </summary>
        static ExamCentersDAL examCenterDal = new ExamCentersDAL();
        #region 查询考点
        /// <summary>
        /// 查询地区下包含的考点总数
        /// </summary>
        /// <returns></returns>
        public int RetrieveExamCentersCountByAreaCode(int examId,string areaCode)
        {
            var filter = new Filter_ExamCenter();
            // For area code "000000" the school filter is skipped, so the count covers every
            // centre of the exam. Any other area is limited to the schools listed under it, and an
            // area with no schools returns 0 without querying centres.
            if (areaCode != "000000")
            {
                ComGroupBLL comBll = new ComGroupBLL();
                DataList<ComGroup> comResult;
                comBll.RetrieveAllExamCentersByAreaCode(areaCode, out comResult);
                List<int> schoolIds = comResult.data.rows.ConvertAll<int>(school => school.Id.Value);
                if (schoolIds.Count == 0)
                    return 0;
                filter.SchoolIds = schoolIds;
            }
            int count = 0;
            filter.ExamId = examId;
            // The total comes back through the ref count argument, and the rows that are returned
            // are not used.
            examCenterDal.FindBy(filter.ConvertToQuery(), 1, 0, ref count);
            return count;
        }

        /// <summary>
        /// 查询所有可作为考点的学校Id列表
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public List<int> RetrieveAllCanBeExamcenterSchoolIdsByAreaCode(string areaCode)
        {
            ComGroupBLL comBll = new ComGroupBLL();
            DataList<ComGroup> schoolResult;
            comBll.RetrieveAllSchoolsByAreaCode(areaCode, out schoolResult);
            ClassRoomBLL classRoomBll = new ClassRoomBLL(CurrentUserId);
            int computersSum;
           // Keeps schools whose rooms add up to more than zero computers, with a null
           // ComputerCount counted as 0. A school whose rooms hold null and 0 computers sums to 0
           // and is dropped. Rooms are queried once per school.
           return schoolResult.data.rows.FindAll(school =>
                    {
                        computersSum = classRoomBll.RetrieveRoomsBySchoolID(school.Id.Value).Sum(classRoom =>
                                                                                                 classRoom.
                                                                                                     ComputerCount.
                                                                                                     GetValueOrDefault());
                        return computersSum > 0;
                    }).ConvertAll<int>(school => school.Id.Value);
        }
        /// <summary>
        /// 查询地区下所有可作为考点的学校总数
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public int RetrieveAllCanBeExamcenterSchoolCountByAreaCode(string areaCode)
        {
            ComGroupBLL comBll = new ComGroupBLL();
            DataList<ComGroup> schoolResult;
            comBll.RetrieveAllSchoolsByAreaCode(areaCode, out schoolResult);
            ClassRoomBLL classRoomBll = new ClassRoomBLL(CurrentUserId);
            // Loads every room once and matches rooms to schools in memory by SchoolID. The
            // schools are kept by the same more-than-zero rule as the id list above.
            var rooms = classRoomBll.Retrieve();
            int computersSum;
            var result = schoolResult.data.rows.Count(school => {
                computersSum = rooms.Where(classRoom => classRoom.SchoolID == school.Id).Sum(classRoom =>
                                                                                                 classRoom.
                                                                                                     ComputerCount.
                                                                                                     GetValueOrDefault());
                return computersSum > 0;
            });
            return result;
        }

        /// <summary>
        /// 根据考试id获取考点
        /// </summary>
        /// <param name="examID"></param>
        /// <returns></returns>
        public List<ExamCenter> RetrieveExamCentersByExamID(int examID)
        {
            var filter = new Filter_ExamCenter();
            filter.ExamId = examID;
            return examCenterDal.FindBy(filter.ConvertToQuery(), null, false) as List<ExamCenter>;
}
        #endregion

        #region 维护考点
        /// <summary>
        /// 创建考点
        /// </summary>
        /// <param name="examCenter">考点实体</param>
        /// <param name="newID">新考点Id</param>
        /// <returns>创建状态</returns>
        public Enum_Result CreateExamCenter(ExamCenter examCenter, out int newID)
        {
            #region 验证
            newID = -1;
            this.CheckProperties(examCenter, true);

            Filter_ExamCenter filter =new Filter_ExamCenter();
            ExamCentersDAL dal = new ExamCentersDAL();
            filter.SchoolID = examCenter.SchoolId;
            filter.ExamId = examCenter.ExamId;
            //验证该学校是否已是同一考试下的考点
            if (dal.FindBy(filter.ConvertToQuery(),null,false).Count>0)
                return Enum_Result.Exceed_QuesNumMax;
            #endregion

            ComGroup comGroup;
            ComGroupBLL comGroupBll = new ComGroupBLL();
            comGroupBll.Retrieve((int)examCenter.SchoolId, out comGroup);
            // An empty name defaults to the school group's name. An empty code defaults to the
            // code in the school's detail record.
            if (string.IsNullOrEmpty(examCenter.Name))
                examCenter.Name = comGroup.Name;
            if (string.IsNullOrEmpty(examCenter.Code))
            {
                ComGroup<School> comGroupDetail;
                comGroupBll.Retrieve<School>(comGroup.Id.Value, out comGroupDetail);
                examCenter.Code = comGroupDetail.Detail.Code;
            }
            // Rooms are created and the exam state is reset only after the insert, because both of
            // them need the new centre id.
            newID = dal.Add(examCenter, true);
            //创建考场
            BLL_Root<ExamRoomBLL>.GetInstance.CreateExamRooms(newID);
            //重设考试状态
            SetExamCreatingStateByExamCenterid(newID);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 检查实体属性
        /// </summary>
        private void CheckProperties(ExamCenter examCenter, bool isAdd)
        {
            if (isAdd)
            {
                if (examCenter.ExamId == null)
                {
                    throw new PropertyException("考试编号不能为空");
                }
            }
            if (isAdd)
            {
                if (examCenter.SchoolId == null)
                {
                    throw new PropertyException("添加考点时学校编号不能为空");
                }
            }

            Filter_ExamCenter filter = new Filter_ExamCenter();
            ExamCentersDAL dal = new ExamCentersDAL();
            filter.Code = examCenter.Code;
            // For an update, the stored record replaces the argument, so the uniqueness check uses
            // the stored exam id. The code being checked was already taken from the argument
            // above.
            if (!isAdd)
            {
                examCenter = examCenterDal.FindBy((int)examCenter.Id, null, false);
                filter.ExamId = (int)examCenter.ExamId;
            }
            else
            {
                filter.ExamId = (int)examCenter.ExamId;
            }
            int count = 0;
            IList<ExamCenter> examCenters = dal.FindBy(filter.ConvertToQuery(), 1, 1, ref count);
            // Only the first match is fetched. On add, any match fails. On update, a match fails
            // only when it is a different centre than the one being saved.
            if (examCenters.Count > 0)
            {
                if (isAdd || (examCenters[0].Id.Value != examCenter.Id.Value))
                {
                    throw new PropertyException("考点编码" + examCenter.Code + "已被使用");
                }
            }
        }

        /// <summary>
        /// 根据id删除考点
        /// </summary>
        /// <param name="examCenterID">考点Id</param>
        /// <returns>删除结果</returns>
        public Enum_Result DeleteExamCenter(int examCenterID)
        {
            //设置考试的状态
            SetExamCreatingStateByExamCenterid(examCenterID);
            new ExamCentersDAL().Remove(examCenterID);
            return Enum_Result.Success;
        }

        /// <summary>
        /// 更新考点信息
        /// </summary>
        /// <param name="examCenter">考点</param>
        /// <returns>更新结果</returns>
        public Enum_Result Update(ExamCenter examCenter)
        {
            // The code is validated before the save, and the exam state is reset after it.
            CheckProperties(examCenter, false);
            examCenterDal.Save(examCenter);
            //设置创建考试的状态
            SetExamCreatingStateByExamcenter(examCenter);
            return Enum_Result.Success;
        }
       
        #endregion

        #region 查询
        /// <summary>
        /// 获取大考下的所有考点的学校id,ExamCenterSchoolIDs
        /// </summary>
        /// <param name="bigExamId"></param>
        /// <param name="examCenterSchoolIDs"></param>
        /// <returns></returns>
        public Enum_Result RetrieveAddedExamCenterIDs(int bigExamId, out List<int> examCenterSchoolIDs)
        {
            Filter_ExamCenter f = new Filter_ExamCenter();
            f.ExamId = bigExamId;
            ExamCentersDAL dal = new ExamCentersDAL();
            var examCenters = dal.FindBy(f.ConvertToQuery(),null,false) as List<ExamCenter>;
            // Lists the school id of each centre in the exam. A centre with a null SchoolId makes
            // .Value throw.
            examCenterSchoolIDs = examCenters.ConvertAll<int>(examCenter => examCenter.SchoolId.Value);

            return Enum_Result.Success;
        }
        /// <summary>
        /// 获取考点
        /// </summary>
        /// <param name="examId">考试id</param>
        /// <param name="schoolid">学校id</param>
        /// <returns>考点，未找到时为null</returns>
        public ExamCenter RetrieveExamCenterBySchooIdAndExamId( int examId, int schoolid)
        {
            var filter = new Filter_ExamCenter();
            filter.SchoolID = schoolid;
            filter.ExamId = examId;
            // Returns the first centre that matches both the school and the exam, or null if none
            // match.
            var list = examCenterDal.FindBy(filter.ConvertToQuery());
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取考点
        /// </summary>
        /// <param name="schoolid">学校id</param>
        /// <returns>考点列表</returns>
        public IEnumerable<ExamCenter> RetrieveExamCenterBySchooId(int schoolid)
        {
            var filter = new Filter_ExamCenter();
            filter.SchoolID = schoolid;
            return examCenterDal.FindBy(filter.ConvertToQuery());
      
        }
        /// <summary>
        /// 根据考点编号查询
        /// </summary>
        /// <param name="examCenterID">考点ID</param>
        /// <returns></returns>
        public ExamCenter RetrieveExamCenterByID( int examCenterID)
        {
           return examCenterDal.FindBy(examCenterID);
        }
        /// <summary>
        ///根据考点查询条件查询考点
        /// </summary>
        /// <param name="f_examCenter">考点查询条件</param>
        /// <returns>考点列表</returns>
        public List<ExamCenter> Retrieve(Filter_ExamCenter f_examCenter)
        {
            // Turns the query result into a list that is detached from the DAL result.
            var result = examCenterDal.FindBy(f_examCenter.ConvertToQuery()).ToList();
            return result;
        }

        /// <summary>
        /// 获取所有考点
        /// </summary>
        /// <returns>考点列表</returns>
        public IEnumerable<ExamCenter> RetrieveAll()
        {
         return examCenterDal.FindAll();
        }

        /// <summary>
        /// 获取考试的考点数量
        /// </summary>
        public int RetrieveExamCenterCount(int examId)
        {
            var filter = new Filter_ExamCenter()
            {
                ExamId = examId
            };
            return examCenterDal.Count(filter.ConvertToQuery());
        }

        #endregion

        #region 辅助方法
        /// <summary>
        /// 考点的考点维护模块为考试的重置状态
        /// </summary>
        private void SetExamCreatingStateByExamcenter(ExamCenter examcenter)
        {
            this.SetExamCreatingStateByExamCenterid((int)examcenter.Id);
        }

        /// <summary>
        /// 考点的考点维护模块为考试的重置状态
        /// </summary>
        private void SetExamCreatingStateByExamCenterid(int examCenterid)
        {
            // Sets the owning exam back to NotBegin. This needs the centre to still be stored, and
            // it needs a non-null ExamId.
            ExamCenter examCenter = examCenterDal.FindBy(examCenterid);
            BLL_Root<ExamBLL>.GetInstance.SetState(examCenter.ExamId.Value, Enum_ExamState.NotBegin);//重设考试维护状态，实现模块与模块之间的状态传递
        }
        #endregion
    }
}
