/*
 * Two business-logic classes over static data-access objects. RegisterExamCenterBindBLL records
 * how many of a school's students sit an exam at a given exam center, and in which session. It
 * refuses changes once the exam's submit deadline has passed or the school's registration audit is
 * pending or passed. It also refuses any assignment whose seat capacity and remaining sessions
 * cannot hold the students. RoleInfosBLL pages, creates and updates roles, and keeps each role's
 * operation bindings in step with the role inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Every method builds a new helper BLL for the lookups it needs, so results reflect the store
    /// at call time.
    /// </summary>
    public class RegisterExamCenterBindBLL : BLL_Root
    {
        /// <summary>
        /// Static, so one data-access instance is shared by every RegisterExamCenterBindBLL object.
        /// </summary>
        private static RegisterExamCenterBindDAL dal = new RegisterExamCenterBindDAL();

        /// <summary>
        /// 报名地区绑定考试中心
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="examCenterId"></param>
        /// <param name="schoolId"></param>
        /// <param name="studentsCount"></param>
        /// <param name="sessionTimeId"></param>
        public void Bind(int examId, int examCenterId, int schoolId, int studentsCount, int sessionTimeId)
        {
            // The deadline check comes first, so a late call fails here whatever the audit state
            // or capacity.
            var exam = new ExamBLL().Retrieve(examId);
            if (exam.AllowSubmitEndTime != null && exam.AllowSubmitEndTime < DateTime.Now)
            {
                throw new ApplicationException("中心已禁止绑定操作");
            }

            // Only the Passed and ToAudit states block a change; a missing audit record or any
            // other state lets the bind go ahead.
            var orgStudentAudit = new OrgStudentsAuditBLL().Retrieve(examId, schoolId);
            if (orgStudentAudit != null && orgStudentAudit.AuditState == Enum_StudentAudit.Passed)
            {
                throw new ApplicationException("上级已经审核通过，不能修改绑定关系");
            }

            if (orgStudentAudit != null && orgStudentAudit.AuditState == Enum_StudentAudit.ToAudit)
            {
                throw new ApplicationException("报名信息提交至上级审核，不能修改绑定关系");
            }

            ComGroupBLL comGroupBLL = new ComGroupBLL();
            var examCenter = comGroupBLL.Retrieve(examCenterId);
            // A school may bind to a center owned by another unit only without a session, that is
            // with sessionTimeId 0.
            if (examCenter.Parent_ID != schoolId && sessionTimeId != 0)
            {
                throw new ApplicationException("使用非本单位创建的考点时，不能预约考试时间");
            }

            ////检查使用考点下的考场容纳机位数是否总和小于报名人数，并且检查考点中是否有设置考场
            ClassRoomBLL classRoomBLL = new ClassRoomBLL();
            // Capacity is the total computer count of every room in the center, with rooms lacking
            // a count adding 0.
            var roomsCount = classRoomBLL.RetrieveRoomsBySchoolID(examCenterId).Sum(item => item.ComputerCount.GetValueOrDefault());
            if (roomsCount == 0)
            {
                throw new ApplicationException("考点未设置任何考场");
            }

            ////费尽场次总数
            var sessionTimesUsed = (int)Math.Ceiling(studentsCount * 1d / roomsCount);
            var sessionTimes = new SessionTimeBLL().RetrieveSessionTimesByExamID(examId);
            if (sessionTimes.Count() == 0)
            {
                throw new ApplicationException("中心还未设置任何考试场次");
            }

            // Sessions are treated as ordered by Id, and the chosen one plus every later one must
            // cover the needed count. With 3 needed and sessions 7, 8, 9, choosing 8 leaves two
            // and throws, while choosing 7 passes. A sessionTimeId of 0 counts every session whose
            // Id is not negative.
            if (sessionTimes.Where(item => item.Id >= sessionTimeId).Count() < sessionTimesUsed)
            {
                throw new ApplicationException("考试剩余场次不能满足分配的考生考试，请选择更早的场次时间");
            }

            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                SchoolId = schoolId,
                ExamCenterId = examCenterId
            };
            // One binding per exam, school and center: an existing row is overwritten rather than
            // a second one added.
            var bind = dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
            if (bind == null)
            {
                bind = new RegisterExamCenterBind();
            }

            bind.ExamId = examId;
            bind.ExamCenterId = examCenterId;
            bind.SchoolId = schoolId;
            bind.StudentsCount = studentsCount;
            bind.SessionTimeId = sessionTimeId;

            // A binding read from the store carries an Id and is saved in place; a new one has a
            // null Id and is inserted.
            if (bind.Id != null)
            {
                dal.Save(bind);
            }
            else
            {
                dal.Add(bind, true);
            }
        }

        /// <summary>
        /// Moves every binding of this exam and center to a new session, after checking that the
        /// students of audit-passed schools still fit from that session onward.
        /// </summary>
        public void UpdateSessionTime(int examId, int examCenterId, int sessionTimeId)
        {
            // Only schools whose audit has passed count toward the load; bindings of other schools
            // at this center are left out of the sum.
            var orgStudentRecords = new OrgStudentsAuditBLL().RetrieveByState(examId, Enum_StudentAudit.Passed);
            var passedSchoolIds = orgStudentRecords.Select(item => item.SchoolId.Value);

            var filter = new Filter_RegisterExamCenterBind()
            {
                ExamId = examId,
                ExamCenterId = examCenterId
            };
            //检查使用考点下的考场容纳机位数是否总和小于报名人数，并且检查考点中是否有设置考场
            ClassRoomBLL classRoomBLL = new ClassRoomBLL();
            var roomsCount = classRoomBLL.RetrieveRoomsBySchoolID(examCenterId).Sum(item => item.ComputerCount.GetValueOrDefault());
            if (roomsCount == 0)
            {
                throw new ApplicationException("考点未设置任何考场");
            }

            ////费尽场次总数
            var sessionTimeUsed =
                (int)Math.Ceiling(dal.FindBy(filter.ConvertToQuery())
                    .Where(t => passedSchoolIds.Contains(t.SchoolId.Value))
                    .Sum(item => item.StudentsCount.GetValueOrDefault()) * 1d / roomsCount);
            var sessionTimes = new SessionTimeBLL().RetrieveSessionTimesByExamID(examId);
            if (sessionTimes.Count() == 0)
            {
                throw new ApplicationException("中心还未设置任何考试场次");
            }

            if (sessionTimes.Where(item => item.Id >= sessionTimeId).Count() < sessionTimeUsed)
            {
                throw new ApplicationException("考试剩余场次不能满足分配的考生考试，请选择更早的场次时间");
            }
            // The model carries only the new SessionTimeId, and the filter selects every binding
            // of this exam and center as the rows to save it to.
            var model = new RegisterExamCenterBind()
            {
                SessionTimeId = sessionTimeId
            };
            dal.Save(model, filter.ConvertToQuery());
        }

        public RegisterExamCenterBind Retrieve(int id)
        {
            return dal.FindBy(id);
        }

        public IEnumerable<RegisterExamCenterBind> RetrieveByExamCenterId(int examCenterId)
        {
            var filter = new Filter_RegisterExamCenterBind
            {
                ExamCenterId = examCenterId
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// Same as the overload above, narrowed to one exam.
        /// </summary>
        public IEnumerable<RegisterExamCenterBind> RetrieveByExamCenterId(int examId, int examCenterId)
        {
            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                ExamCenterId = examCenterId
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        public IEnumerable<RegisterExamCenterBind> Retrieve(int examId, IEnumerable<int> schoolIds)
        {
            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                SchoolIds = schoolIds
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// First collects the schools under parentOrgId whose audit record has the given state,
        /// then returns their bindings for the exam. A school with no such audit record contributes
        /// no bindings.
        /// </summary>
        public IEnumerable<RegisterExamCenterBind> RetrieveByExamId(int examId, int parentOrgId, Enum_StudentAudit? studentAuditState)
        {
            OrgStudentsAuditBLL orgStudentsAuditBLL = new OrgStudentsAuditBLL();
            ////查询已经上报的学校IDs
            var students = orgStudentsAuditBLL.Retrieve(examId, parentOrgId, studentAuditState);
            var schoolIds = students.Select(item => item.SchoolId.Value);

            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                SchoolIds = schoolIds
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        public IEnumerable<RegisterExamCenterBind> Retrieve(int examId, int schoolId)
        {
            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                SchoolId = schoolId
            };
            return dal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 获取未绑定的考生数量
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public int GetUnbindStudentsCount(int examId, int schoolId)
        {
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            var org = comGroupBLL.Retrieve(schoolId);

            RegisterBLL registerBLL = new RegisterBLL();
            // Registrations are counted by the org Code, while bindings are matched by the numeric
            // schoolId.
            int totalCount = registerBLL.RetrieveStudentsCount(examId, org.Code, Enum_StudentAudit.Passed);

            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                SchoolId = schoolId
            };

            int bindCount = dal.FindBy(filter.ConvertToQuery()).Sum(item => item.StudentsCount.Value);
            return totalCount - bindCount;
        }

        /// <summary>
        /// 获取绑定的学生数
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="orgId"></param>
        /// <param name="examcenterId"></param>
        /// <param name="studentAuditState"></param>
        /// <returns></returns>
        public int GetBindedStudentsCount(int examId, int orgId, int examcenterId, Enum_StudentAudit? studentAuditState)
        {
            OrgStudentsAuditBLL orgStudentsAuditBLL = new OrgStudentsAuditBLL();
            var orgIds = orgStudentsAuditBLL.Retrieve(examId, orgId, studentAuditState).Select(item => item.SchoolId.Value);

            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId,
                ExamCenterId = examcenterId,
                SchoolIds = orgIds
            };

            return dal.FindBy(filter.ConvertToQuery()).Sum(item => item.StudentsCount.Value);
        }

        /// <summary>
        /// Applies the same guards as Bind, in a different order: audit state first, then the exam
        /// deadline.
        /// </summary>
        public void DeleteBindInfo(int id)
        {
            var model = Retrieve(id);
            // The audit lookup uses the binding's own exam and school, so the row must be read
            // before anything else is checked.
            var record = new OrgStudentsAuditBLL().Retrieve(model.ExamId.Value, model.SchoolId.Value);
            if (record != null && record.AuditState == Enum_StudentAudit.Passed)
            {
                throw new ApplicationException("上级已经审核通过，不能再次修改绑定关系");
            }

            if (record != null && record.AuditState == Enum_StudentAudit.ToAudit)
            {
                throw new ApplicationException("报名信息提交至上级审核，不能修改绑定关系");
            }

            var exam = new ExamBLL().Retrieve(model.ExamId.Value);
            if (exam.AllowSubmitEndTime != null && exam.AllowSubmitEndTime < DateTime.Now)
            {
                throw new ApplicationException("中心已禁止变更绑定操作");
            }

            dal.Remove(id);
        }

        /// <summary>
        /// Removes every binding of the exam at once, with none of the audit or deadline checks
        /// that DeleteBindInfo applies.
        /// </summary>
        public void Clear(int examId)
        {
            var filter = new Filter_RegisterExamCenterBind
            {
                ExamId = examId
            };
            dal.Remove(filter.ConvertToQuery());
        }
    }

    public class RoleInfosBLL : BLL_Root
    {
        public RoleInfosBLL() 
        {}

        //将回话绑定在当前用户
        public RoleInfosBLL(int curUserId)
            : base(curUserId)
        {}

        /// <summary>
        /// Static and shared by every RoleInfosBLL instance.
        /// </summary>
        private static RoleInfosDAL roleInfosDAL = new RoleInfosDAL();

        #region retrieve
         public RoleInfos Retrieve(int id)
        {
            return roleInfosDAL.FindBy(id);
        }

        /// <summary>
        /// 判断给定的IDs，是否在表中匹配得到，暂时用于判断IDs是否存在
        /// </summary>
        /// <param name="IDs"></param>
        /// <returns></returns>
         public bool RoleIDsIsValid(List<int> IDs)
        {
            bool result = true;

            Filter_RoleInfos filter = new Filter_RoleInfos
            {
                RoleIDs = IDs
            };
            //检查该角色能否匹配，该ID在数据库中是否存在
            if (roleInfosDAL.FindBy(filter.ConvertToQuery()).Count != IDs.Count)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// An empty or null name returns an empty list without querying. Create and Update rely on
        /// this method for their name-uniqueness checks.
        /// </summary>
        public IList<RoleInfos> Retrieve(string roleName)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                return new List<RoleInfos>();
            }

            Filter_RoleInfos filter = new Filter_RoleInfos
            {
                RoleName = roleName
            };
            return roleInfosDAL.FindBy(filter.ConvertToQuery());
        }

        public DataList<RoleInfos> Retrieve(Filter_RoleInfos f_roleInfo, int rowsPerPage, int AskPageNum)
        {
            DataList<RoleInfos> result = new DataList<RoleInfos>();
            int totalCount = 0;
            // The DAL takes a 1-based start row: page 3 at 20 rows per page starts at 20 * 2 + 1 =
            // 41. totalCount is filled with the full match count, not the page size.
            List<RoleInfos> roles = roleInfosDAL.FindBy(f_roleInfo.ConvertToQuery(), rowsPerPage * (AskPageNum - 1) + 1, rowsPerPage, ref totalCount).ToList();
            foreach (var item in roles)
            {
                // Each role on the page gets its bound operation ids with a separate call, and its
                // names are taken from the OperationsBLL.Operations list.
                item.OperationIDs = RoleOperationBindInfosBLL.Retrieve(item.Id.Value);
                item.OperationNames = OperationsBLL.Operations
                    .Where(x => item.OperationIDs.Contains(x.Id.Value))
                    .Select(x => x.OperationName)
                    .ToList();
            }

            result.data.rows = roles;
            result.count = totalCount;
            return result;
        }

        public List<RoleInfos> GetList()
        {
            // Page 1 with int.MaxValue rows per page starts at int.MaxValue * 0 + 1 = 1, so every
            // role is returned in one page.
            return Retrieve(new Filter_RoleInfos(), int.MaxValue, 1).data.rows.ToList();
        }

        public List<int> GetRoleIDsByRoleType(Enum_RoleType roleType)
        {
            List<int> roleIds = new List<int>();
            Filter_RoleInfos filter = new Filter_RoleInfos
            {
                RoleType = roleType
            };
            var roles = Retrieve(filter, int.MaxValue, 1);
            // With no matches the empty list created above is returned rather than null.
            if (roles.count > 0)
            {
                roleIds = roles.data.rows.Select(x => x.Id.Value).ToList();
            }

            return roleIds;
        }
        #endregion

        /// <summary>
        /// Validates the role, then inserts it and its operation bindings in one transaction and
        /// returns the new id.
        /// </summary>
        public int Create(RoleInfos roleInfos)
        {
            int roleId = 0;
            if (roleInfos.RoleName.IsNullOrEmpty())
            {
                throw new ApplicationException("角色名称不能为空");
            }

            if (roleInfos.OperationIDs.Count == 0)
            {
                throw new ApplicationException("角色至少要包含一个权限");
            }

            if (Retrieve(roleInfos.RoleName).Count > 0)
            {
                throw new ApplicationException("该名称的角色系统中已经存在");
            }

            // Duplicates are dropped before the leaf check and before binding, so each operation
            // is bound once.
            roleInfos.OperationIDs = roleInfos.OperationIDs.Distinct().ToList();
            if (!OperationsBLL.AllOperationsIsLeaf(roleInfos.OperationIDs))
            {
                throw new ApplicationException("只能保存叶节点ID");
            }

            // Callers cannot choose these fields: a new role is always enabled, stamped now and
            // typed Custom.
            roleInfos.Enabled = true;
            roleInfos.Createtime = DateTime.Now;
            roleInfos.RoleType = Enum_RoleType.Custom;
            roleInfos.IsPartial = OperationsBLL.ContainsPartialOperation(roleInfos.OperationIDs);

            // An exception before Complete ends the scope uncommitted, so a failed insert or
            // binding leaves neither the role nor its bindings.
            using (TransactionScope scope = new TransactionScope())
            {
                roleInfos.Id = roleInfosDAL.Add(roleInfos, true);
                // A null or zero id from Add is treated as a failed insert.
                if (!roleInfos.Id.HasValue || roleInfos.Id.Value == 0)
                {
                    throw new ApplicationException("角色添加失败，数据层发送错误");
                }

                RoleOperationBindInfosBLL.Create(roleInfos.Id.Value, roleInfos.OperationIDs);
                roleId = roleInfos.Id.Value;
                scope.Complete();
            }

            return roleId;
        }

        /// <summary>
        /// Removes each id in array order through the single-id overload.
        /// </summary>
        public void Delete(int[] ids)
        {
            foreach (int id in ids)
            {
                Delete(id);
            }
        }

        public void Delete(int id)
        {
            roleInfosDAL.Remove(id);
        }

        /// <summary>
        /// Saves the role, then replaces its operation bindings with the given list inside one
        /// transaction.
        /// </summary>
        public void Update(RoleInfos roleInfos)
        {
            if (!roleInfos.Id.HasValue)
            {
                throw new ApplicationException("更新时角色ID不能为空");
            }

            // A blank name skips the uniqueness check. Single expects at most one role per name
            // and throws if the lookup returns more.
            if (!roleInfos.RoleName.IsNullOrEmpty())
            {
                var sameNameRoles = Retrieve(roleInfos.RoleName);
                if (sameNameRoles.Count > 0)
                {
                    if (roleInfos.Id.Value != sameNameRoles.Single().Id.Value)
                    {
                        throw new ApplicationException("该角色名称已占用");
                    }
                }
            }

            // With an empty list, IsPartial is not recomputed and the ids are not de-duplicated.
            if (roleInfos.OperationIDs.Count > 0)
            {
                roleInfos.OperationIDs = roleInfos.OperationIDs.Distinct().ToList();
                roleInfos.IsPartial = OperationsBLL.ContainsPartialOperation(roleInfos.OperationIDs);
            }

            using (TransactionScope scope = new TransactionScope())
            {
                roleInfosDAL.Save(roleInfos);
                // Existing bindings are deleted and recreated from OperationIDs in the same scope,
                // so a failure in either step rolls back the role save too.
                RoleOperationBindInfosBLL.Delete(new Filter_RoleOperationBindInfos
                {
                    RoleID = roleInfos.Id.Value
                });
                RoleOperationBindInfosBLL.Create(roleInfos.Id.Value, roleInfos.OperationIDs);
                scope.Complete();
            }
        }
    }
}
