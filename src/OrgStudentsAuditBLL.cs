/*
 * Each school's audit record for an exam is kept through one static OrgStudentsAuditDAL. A school
 * submits with SubmitAudit, which checks the deadline, its registrations, its exam-centre bindings
 * and its parent organisation's state before writing an Unaudited record. RebackAudit deletes that
 * record while neither the parent nor the record has moved on. The parent organisation calls Audit
 * to mark a set of schools Audited or AuditedNoPass, checking session capacity when passing.
 * Export writes an xls sheet of audited schools whose parent has a submission record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using System.Web.Configuration;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Transactions;

namespace BELDARIO.Exam.BLL
{
    public class OrgStudentsAuditBLL : BLL_Root
    {
        private static SQLServerDAL.OrgStudentsAuditDAL dal = new BELDARIO.Exam.SQLServerDAL.OrgStudentsAuditDAL();

        public void SubmitAudit(int schoolId,int examId)
        {
            var exam = new ExamBLL().Retrieve(examId, null);
            // An exam without AllowSubmitEndTime has no deadline; the deadline is compared with
            // local time, and the exact instant still passes.
            if (exam.AllowSubmitEndTime.HasValue)
            {
                if (exam.AllowSubmitEndTime.Value < DateTime.Now)
                {
                    throw new ApplicationException("中心已禁止提交操作");
                }
            }
            RegisterBLL registerBLL = new RegisterBLL();

            // 1、自己绑定的考生已经都分配考点
            var registers = registerBLL.Retrieve(schoolId, examId, null);
            if (registers.Count() == 0)
            {
                throw new ApplicationException("不能提交，没有任何考生报名信息");
            }
            if (registers.Count(item=>item.FirstAudit==Enum_StudentAudit.Unaudited) > 0)
            {
                throw new ApplicationException( "还有未审核的考生，请审核后再提交"); 
            }

            RegisterExamCenterBindBLL bindBLL = new RegisterExamCenterBindBLL();
            // Only zero passes. A positive count reports unbound students, and a negative count is
            // reported as over-binding by its absolute value, so -3 gives the message for three
            // extra students.
            var students = bindBLL.GetUnbindStudentsCount(examId, schoolId);
            if (students > 0)
            {
                throw new ApplicationException("还有未绑定考点的考生，请绑定后再提交");
            }
            if (students < 0)
            {
                throw new ApplicationException( "多绑定了" + -1 * students + "人，请修改绑定后再提交"); 
            }

            ComGroupBLL comGroupBLL = new ComGroupBLL();
            var school = comGroupBLL.Retrieve(schoolId);

            OrgSumitInfoBLL orgSumitInfoBLL = new OrgSumitInfoBLL();
            // The school must have a parent organisation, since Parent_ID.Value throws when it is
            // null. Submission is refused unless the parent's record is absent or its CenterAudit
            // is still UnSubmit.
            var orgSubmitInfo = orgSumitInfoBLL.Retrieve(examId, school.Parent_ID.Value);
            if (orgSubmitInfo != null)
            {
                if (orgSubmitInfo.CenterAudit != Enum_SubmitState.UnSubmit)
                {
                    throw new ApplicationException("人行已经提交信息至中心，不能提交");
                }
            }

            // 2、先提交待审核状态
            // 如果是首次提交就新增，如果以前提交过就是更新
            var studentsAudit = new OrgStudentsAudit
            {
                ExamId = examId,
                SchoolId = schoolId,
                ParentId = school.Parent_ID,
                AuditState = Enum_StudentAudit.Unaudited
            };

            var studentsAuditFilter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                SchoolId = schoolId
            };
            // Only the first record matching this exam and school is used. It is updated in place
            // by copying its Id; otherwise a new row is added. A resubmission after a rejection
            // therefore writes Unaudited again.
            var studentsAuditEntity = dal.FindBy(studentsAuditFilter.ConvertToQuery()).FirstOrDefault();
            if (studentsAuditEntity == null)
            {
                dal.Add(studentsAudit, true);
            }
            else
            {
                studentsAudit.Id = studentsAuditEntity.Id;
                dal.Save(studentsAudit);
            }
        }

        /// <summary>
        /// 撤回审核
        /// </summary>
        /// <param name="schoolId"></param>
        public void RebackAudit(int schoolId, int examId)
        {
            ComGroupBLL comGroupBLL = new ComGroupBLL();
            var school = comGroupBLL.Retrieve(schoolId);

            // 上级人行都已经审核完成，不能撤回
            OrgSumitInfoBLL orgSumitInfoBLL = new OrgSumitInfoBLL();
            var orgSubmitInfo = orgSumitInfoBLL.Retrieve(examId, school.Parent_ID.Value);
            if (orgSubmitInfo != null)
            {
                // Withdrawal is allowed only while the parent's centre audit is UnSubmit or Auditing,
                // or no submission record exists.
                if ( orgSubmitInfo.CenterAudit != Enum_SubmitState.UnSubmit && orgSubmitInfo.CenterAudit != Enum_SubmitState.Auditing)
                {
                    throw new ApplicationException("人行已经审核完成，不能撤回");
                }
            }

            // 中心端自己已经审核完成后，不能撤回
            var studentsAudit = new OrgStudentsAudit();
            studentsAudit.ExamId = examId;
            studentsAudit.SchoolId = schoolId;
            studentsAudit.ParentId = school.Parent_ID;
            studentsAudit.AuditState = Enum_StudentAudit.Unaudited;
            var studentsAuditFilter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                SchoolId = schoolId
            };

            // Withdrawal also needs the school's own record to still be Unaudited; once the parent
            // has marked it Audited or AuditedNoPass, this throws.
            if (dal.FindBy(studentsAuditFilter.ConvertToQuery()).FirstOrDefault().AuditState != Enum_StudentAudit.Unaudited)
            {
                throw new ApplicationException("人行已经审核完成，不能撤回");
            }

            // Every record matching this exam and school is removed, so the next SubmitAudit adds
            // a fresh row.
            dal.Remove(studentsAuditFilter.ConvertToQuery());
        }
        /// <summary>
        /// Lists the records of one exam under a parent organisation, also filtered by auditState.
        /// </summary>
        public IEnumerable<OrgStudentsAudit> Retrieve(int examId, int parentId,  Enum_StudentAudit? auditState)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                ParentId = parentId,
                AuditState = auditState
            };

            var dbStudentsAudit = dal.FindBy(filter.ConvertToQuery());
            return dbStudentsAudit;
        }

        public IEnumerable<OrgStudentsAudit> RetrieveByState(int examId, Enum_StudentAudit? auditState)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                AuditState = auditState
            };

            var dbStudentsAudit = dal.FindBy(filter.ConvertToQuery());
            return dbStudentsAudit;
        }


        /// <summary>
        /// Returns the school's record for the exam, or null if it has not submitted or has
        /// withdrawn.
        /// </summary>
        public OrgStudentsAudit Retrieve(int examId, int schoolId)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                SchoolId = schoolId,
            };
            var dbStudentsAudit = dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
            return dbStudentsAudit;
        }

        /// <summary>
        /// Looks up records for several schools at once; Audit uses it to find the rows to update.
        /// </summary>
        public IEnumerable<OrgStudentsAudit> Retrieve(int examId, IEnumerable<int>  schoolIds)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                SchoolIds = schoolIds
            };
            var dbStudentsAudit = dal.FindBy(filter.ConvertToQuery());
            return dbStudentsAudit;
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolIds"></param>
        /// <param name="orgId"></param>
        /// <param name="pass"></param>
        public void Audit(int examId, IEnumerable<int> schoolIds, int orgId, bool pass)
        {
            OrgSumitInfoBLL orgSumitInfoBLL = new OrgSumitInfoBLL();
            // orgId is the auditing parent organisation. Once its own SubmitState is Submit, no
            // audit change is accepted, while a missing submission record does not block.
            var orgSumitInfo = orgSumitInfoBLL.Retrieve(examId, orgId);

            // 上级人行都已经提交信息至考务系统，不能再修改
            if (orgSumitInfo != null)
            {
                if (orgSumitInfo.SubmitState == Enum_SubmitState.Submit)
                {
                    throw new ApplicationException("报名信息已经提交至考务系统，不能再修改");
                }
            }

            // Uses the same AllowSubmitEndTime deadline as SubmitAudit.
            var exam = new ExamBLL().Retrieve(examId, null);
            if (exam.AllowSubmitEndTime.HasValue)
            {
                if (exam.AllowSubmitEndTime.Value < DateTime.Now)
                {
                    throw new ApplicationException("中心已禁止审核操作");
                }
            }


            RegisterExamCenterBindBLL bindBLL = new RegisterExamCenterBindBLL();
            var registerExamCenterBindList = bindBLL.Retrieve(examId, schoolIds);

            var studentsBindedSessionList = new SessionTimeBLL().RetrieveSessionTimesByExamID(examId);

            ClassRoomBLL classRoomBLL = new ClassRoomBLL();

            // The capacity check runs only when passing; a rejection skips it.
            if (pass)
            {
                foreach (var item in registerExamCenterBindList)
                {
                    var roomComputerCount = classRoomBLL.RetrieveRoomsBySchoolID(item.ExamCenterId.Value).Sum(r => r.ComputerCount ?? 0);
                    var bindedStudentsCount = bindBLL.GetBindedStudentsCount(examId, orgId, item.ExamCenterId.Value, Enum_StudentAudit.Audited) + (item.StudentsCount??0);
                    var sessionTimeId = item.SessionTimeId.Value;
                    // Capacity is the total ComputerCount of the centre's rooms, with null as
                    // zero. Load is GetBindedStudentsCount for this exam, parent and centre in
                    // Audited state, plus this binding's own StudentsCount. For example, 130
                    // students on 50 computers need ceil(2.6) = 3 sittings, so at least three
                    // session times with Id not below the binding's SessionTimeId must exist.
                    var len = (int)Math.Ceiling(bindedStudentsCount * 1.0 / roomComputerCount);
                    if (studentsBindedSessionList.Where(r =>  r.Id >= sessionTimeId).Count() < len)
                    {
                        var comGroup = new ComGroupBLL();
                        throw new ApplicationException(comGroup.Retrieve(item.ExamCenterId.Value).Name + "剩余场次不能满足分配的考生考试，请选择更早的场次时间");
                    }
                }
            }

            // Only schools that already have a record are updated; no record is created here for
            // the others.
            var ids = Retrieve(examId, schoolIds).Select(item => item.Id.Value);
            var visitAuditFilter = new Filter_OrgStudentsAudit
            {
                Ids = ids
            };

            // Only AuditState is set on the entity that goes with the id query to the DAL's batch
            // Save.
            var studentsAudit = new OrgStudentsAudit
            {
                AuditState = pass ? Enum_StudentAudit.Audited : Enum_StudentAudit.AuditedNoPass
            };

            dal.Save(studentsAudit, visitAuditFilter.ConvertToQuery());
        }

        /// <summary>
        /// Deletes every audit record of the exam, whatever its school or state.
        /// </summary>
        public void Clear(int examId)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId
            };
            dal.Remove(filter.ConvertToQuery());
        }

        public string Export(int examId)
        {
            var filter = new Filter_OrgStudentsAudit
            {
                ExamId = examId,
                AuditState = Enum_StudentAudit.Audited
            };
            var dbStudentsAudit = dal.FindBy(filter.ConvertToQuery());

            var sumitOrgs = new OrgSumitInfoBLL().Retrieve(examId);

            var submitOrgIds = sumitOrgs.Select(item => item.OrgId.Value);

            // Keeps only Audited records whose parent organisation has a submission record for
            // this exam. They are sorted by parent and then school, so rows of one parent sit
            // together.
            var sourceDatas = dbStudentsAudit.Where(item => submitOrgIds.Contains(item.ParentId.Value)).OrderBy(item => item.ParentId).ThenBy(item => item.SchoolId).ToArray();

            // The file is named after the exam and written under GlobleVariable.TempPath. Only the
            // bare file name is returned, so callers rebuild the full path from TempPath.
            var fileName = new ExamBLL().Retrieve(examId, null).ExamName + "(人行已审核情况表).xls";
            var tmpFilePath = GlobleVariable.TempPath + "\\" + fileName;
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("sheet1");

            ComGroupBLL comGroupBLL = new ComGroupBLL();
            RegisterExamCenterBindBLL bindBLL = new RegisterExamCenterBindBLL();

            // 表头部
            var i = 0;
            var row = sheet.CreateRow(i++);
            var j = 0;
            row.CreateCell(j++).SetCellValue("人行名称");
            row.CreateCell(j++).SetCellValue("人行编码");
            row.CreateCell(j++).SetCellValue("单位名称");
            row.CreateCell(j++).SetCellValue("单位编码");
            row.CreateCell(j++).SetCellValue("考生人数");

            row.CreateCell(j++).SetCellValue("缴费标志");

            // 数据部分
            foreach (var item in sourceDatas)
            {
                var row2 = sheet.CreateRow(i++);
                j = 0;

                var parentOrg = comGroupBLL.Retrieve(item.ParentId.Value);
                row2.CreateCell(j++).SetCellValue(parentOrg.Name);
                row2.CreateCell(j++).SetCellValue(parentOrg.Code);

                var org = comGroupBLL.Retrieve(item.SchoolId.Value);
                row2.CreateCell(j++).SetCellValue(org.Name);
                row2.CreateCell(j++).SetCellValue(org.Code);
                // The student count is the sum of StudentsCount over the school's exam-centre
                // bindings for this exam, with null counting as zero.
                row2.CreateCell(j++).SetCellValue(bindBLL.Retrieve(examId, item.SchoolId.Value).Sum(by=>by.StudentsCount??0));
            }

            // Create truncates any existing file of the same name before the workbook is written.
            using (var fs = File.Create(tmpFilePath))
            {
                book.Write(fs);
            }

            return fileName;
        }
    }
}
