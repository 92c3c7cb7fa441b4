using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.SQL;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Session and room administrator lookups; the DAL instance is static and shared.
    /// </summary>
    public class BigExamAdminBLL : BLL_Root<BigExamAdminBLL>
    {
        private readonly static BigExamAdminDAL adminDal = new BigExamAdminDAL();

        /// <summary>
        /// 根据考场场次Id查找
        /// </summary>
        /// <param name="examSessionID">考场场次Id</param>
        /// <returns>管理员信息</returns>
        public BigExamAdmin RetrieveAdminByExamSessionID(int examSessionID)
        {
            // A session administrator is matched by session id and the Session admin type only.
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.ExamSessionID = examSessionID;
            filter.AdminType = Enum_AdminType.Session;
            List<BigExamAdmin> list = adminDal.FindBy(filter.ConvertToQuery()).ToList();
            // When several administrators match, the first one the DAL returns is used; with no
            // match the caller gets null.
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// 根据考场Id查找
        /// </summary>
        /// <param name="examId">考试Id</param>
        /// <param name="roomId">考场Id</param>
        /// <returns>管理员信息</returns>
        public BigExamAdmin RetrieveRoomAdminByExamIdAndRoomID(int examId, int roomId)
        {
            // A room administrator needs the exam, the room and the Room admin type all to match.
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.ExamID = examId;
            filter.ExamRoomID = roomId;
            filter.AdminType = Enum_AdminType.Room;
            List<BigExamAdmin> list = adminDal.FindBy(filter.ConvertToQuery()).ToList();
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// 查询单场考试的考场管理员帐号
        /// </summary>
        /// <returns></returns>
        public IList<BigExamAdmin> RetrieveRoomAdmin()
        {
            // Only the Room type is set, so administrators of every exam are returned.
            Filter_BigAdmin filter = new Filter_BigAdmin() { AdminType = Enum_AdminType.Room };

            // This local DAL hides the static field of the same name.
            BigExamAdminDAL adminDal = new BigExamAdminDAL();

            return adminDal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 根据考试ID获取所有管理员信息
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>获取的管理员信息</returns>
        internal List<BigExamAdmin> RetrieveByExamId(int examId)
        {
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.ExamID = examId;

            return adminDal.FindBy(filter.ConvertToQuery()).ToList();
        }

        /// <summary>
        /// 大型考试考场管理员删除
        /// </summary>
        /// <param name="filter">大型考试管理员过滤器</param>
        public void Delete(Filter_BigAdmin filter)
        {
            // The filter decides the rows removed; a filter with no criteria set could match every
            // administrator.
            adminDal.Remove(filter.ConvertToQuery());
        }

        /// <summary>
        /// 根据考试ID获取所有管理员信息
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>获取的管理员信息</returns>
        public List<BigExamAdmin> RetrieveAdminsByExamId(int examId, Enum_AdminType adminType)
        {
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.ExamID = examId;
            filter.AdminType = adminType;

            return adminDal.FindBy(filter.ConvertToQuery()).ToList();
        }

        /// <summary>
        /// 根据管理员（用户）ID获取管理员信息
        /// </summary>
        /// <param name="adminId">管理员（用户）ID</param>
        /// <param name="adminType">管理类型</param>
        /// <returns>获取的管理员信息</returns>
        public List<BigExamAdmin> RetrieveByAdminId(int adminId, Enum_AdminType adminType)
        {
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.UserID = adminId;
            filter.AdminType = adminType;

            // The "as" cast yields null when FindBy does not return a List<BigExamAdmin>, rather
            // than throwing.
            return adminDal.FindBy(filter.ConvertToQuery()) as List<BigExamAdmin>;
        }

        /// <summary>
        /// 根据管理员（用户）ID获取管理员信息
        /// </summary>
        /// <param name="adminId">管理员（用户）ID</param>
        /// <returns>获取的管理员信息</returns>
        public List<BigExamAdmin> RetrieveByAdminId(int adminId)
        {
            Filter_BigAdmin filter = new Filter_BigAdmin();
            filter.UserID = adminId;

            // Same cast as above: null when the result is not a List<BigExamAdmin>.
            return adminDal.FindBy(filter.ConvertToQuery()) as List<BigExamAdmin>;
        }
    }
}
