/*
 * Reads and writes one registration configuration per exam through a static data access instance
 * shared by all callers. Retrieve by exam id returns the first match, or null when there is none.
 * Create adds a new record without looking for an existing one. The exam-id Update loads the
 * current record, changes its name and open flag, and saves it. The other Update saves a
 * caller-built entity as given.
 */
using System.Linq;
using System.Collections.Generic;
using Framework.SQL;

using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;


using DataAdapter;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 考试报名配置信息业务逻辑类
    /// </summary>
    public class ExamRegisterConfigBLL : BLL_Root
    {
        /// <summary>
        /// 考试配置信息数据接口实例
        /// </summary>
        private static ExamRegisterConfigDAL examRegisterConfigDal = new ExamRegisterConfigDAL();

        /// <summary>
        /// 根据考试ID，获取对应的考试报名配置信息实体
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <returns>考试报名配置信息</returns>
        public ExamRegisterConfig Retrieve(int examId)
        {
            // Only ExamId is set on the filter, and FirstOrDefault keeps just the first match,
            // giving null when nothing matches.
            return examRegisterConfigDal.FindBy(new Filter_ExamRegisterConfig()
            {
                ExamId = examId
            }.ConvertToQuery()).FirstOrDefault();
        }

        /// <summary>
        /// 新增考试报名配置信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="examName">考试名称</param>
        /// <param name="registerIsOpen">报名是否开放</param>
        public void Create(int examId, string examName, bool registerIsOpen)
        {
            ExamRegisterConfig config = new ExamRegisterConfig()
            {
                ExamId = examId,
                ExamName = examName,
                RegisterIsOpen = registerIsOpen
            };

            examRegisterConfigDal.Add(config);
        }

        /// <summary>
        /// 根据考试ID，更新对应的考试报名配置的基本信息
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="examName">考试名称</param>
        /// <param name="registerIsOpen">报名是否开放</param>
        public void Update(int examId, string examName, bool registerIsOpen)
        {
            // A configuration must already exist for the exam: Retrieve returns null when none
            // matches, and setting a property on null then throws NullReferenceException.
            ExamRegisterConfig config = Retrieve(examId);
            config.RegisterIsOpen = registerIsOpen;
            config.ExamName = examName;
            examRegisterConfigDal.Save(config);
        }

        /// <summary>
        /// 更新考试配置信息
        /// </summary>
        /// <param name="config">考试配置信息实体</param>
        public void Update(ExamRegisterConfig config)
        {
            examRegisterConfigDal.Save(config);
        }

        /// <summary>
        /// 根据过滤器，获取考试报名配置信息集合
        /// </summary>
        /// <param name="filter">考试报名配置信息集合</param>
        /// <returns></returns>
        public IEnumerable<ExamRegisterConfig> Retrieve(Filter_ExamRegisterConfig filter)
        {
            return examRegisterConfigDal.FindBy(filter.ConvertToQuery());
        }
    }
}
