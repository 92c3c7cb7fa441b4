using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.SQLServerDAL
{
    // 各表/视图的数据访问类。表名默认为实体类名；数据库中的名称一律小写。教师与学生都在 UserInfo 表中。

    public class AcademicYearDAL : BaseDAL<AcademicYear> { }
    public class AmbiguousDetailsDAL : BaseDAL<AmbiguousDetails> { }
    public class AnswerSheetDetailWithSheetAndExamInfoDAL : BaseDAL<AnswerSheetDetailWithSheetAndExamInfo> { }
    public class AnswerSheetWithUserInfoDAL : BaseDAL<AnswerSheetWithUserInfo> { }
    public class BaseCodeDAL : BaseDAL<BaseCode> { }
    public class BigExamAdminDAL : BaseDAL<BigExamAdmin> { }
    public class CenterExamLogDAL : BaseDAL<CenterExamLog> { }
    public class ClassRoomDAL : BaseDAL<ClassRoom> { }
    public class ClasseDAL : BaseDAL<Classe> { }
    public class ComBaseRoleDAL : BaseDAL<ComBaseRole> { }
    public class ComCampusBaseInfoDAL : BaseDAL<ComCampusBaseInfo> { }
    public class ComDepartureDataDAL : BaseDAL<ComDepartureData> { }
    public class ComDimissionDataDAL : BaseDAL<ComDimissionData> { }
    public class ComGroupDAL : BaseDAL<ComGroup> { }
    public class ComInterDepartmentalDAL : BaseDAL<ComInterDepartmental> { }
    public class ComOrganizationDAL : BaseDAL<ComOrganization> { }
    public class ComPersonnelChangeDAL : BaseDAL<ComPersonnelChange> { }
    public class ComSourceDataDAL : BaseDAL<ComSourceData> { }
    public class ComStudentInfoChangeDAL : BaseDAL<ComStudentInfoChange> { }
    public class ComStudyResumeDAL : BaseDAL<ComStudyResume> { }
    public class ComWorkResumeDAL : BaseDAL<ComWorkResume> { }
    public class CustomIpBaseDAL : BaseDAL<CustomIpBase> { }
    public class DBBackUpDAL : BaseDAL<DBBackUp> { }
    public class ExamCentersDAL : BaseDAL<ExamCenter> { }
    public class ExamFeeDAL : BaseDAL<ExamFee> { }
    public class ExamIdentityUserBindInfosDAL : BaseDAL<ExamIdentityUserBindInfos> { }
    public class ExamKPDAL : BaseDAL<ExamKP> { }
    public class ExamOpenInfoDAL : BaseDAL<ExamOpenInfo> { }
    public class ExamPaperDAL : BaseDAL<ExamPaper> { }
    public class ExamProblemsDAL : BaseDAL<ExamProblems> { }
    public class ExamRegisterConfigDAL : BaseDAL<ExamRegisterConfig> { }
    public class ExamRoomDAL : BaseDAL<ExamRoom> { }
    public class ExamSessionDAL : BaseDAL<ExamSession> { }
    public class ExamStudentDAL : BaseDAL<ExamStudent> { }
    public class ExamStudentDetailInfoDAL : BaseDAL<ExamStudentDetailInfo> { }
    public class GradeDAL : BaseDAL<Grade> { }
    public class IP_BaseDAL : BaseDAL<IP_Base> { }
    public class ImportInfoDAL : BaseDAL<ImportInfo> { }
    public class ImportPaperDAL : BaseDAL<ImportPaper> { }
    public class ImportProblemsDAL : BaseDAL<ImportProblem> { }
    public class InvigilationDAL : BaseDAL<Invigilator> { }
    public class JudgeDetailDAL : BaseDAL<JudgeDetail> { public JudgeDetailDAL() : base("JudgeDetails") { } }
    public class JudgeGroupAndKpBindinfosDAL : BaseDAL<JudgeGroupAndKpBindinfos> { }
    public class JudgeGroupAndUserBindinfosDAL : BaseDAL<JudgeGroupAndUserBindinfos> { }
    public class JudgeGroupDAL : BaseDAL<JudgeGroup> { }
    public class JudgerAllocateDAL : BaseDAL<JudgerAllocate> { }
    public class JudgerAndASDBindInfoDAL : BaseDAL<JudgerAndASDBindInfo> { }
    public class KPDAL : BaseDAL<KP> { }
    public class NoticeDAL : BaseDAL<Notice> { }
    public class OperationDAL : BaseDAL<Operation> { }
    public class OperationsDAL : BaseDAL<Operations> { }
    public class OrgStudentsAuditDAL : BaseDAL<OrgStudentsAudit> { }
    public class OrgSumitInfoDAL : BaseDAL<OrgSubmitInfo> { }
    public class PackageDAL : BaseDAL<Package> { }
    public class PaperDetailsDAL : BaseDAL<PaperDetails> { }
    public class PaperParamDAL : BaseDAL<PaperParamBasic> { }
    public class PaperProblemDAL : BaseDAL<PaperProblem> { }
    public class PaperStandardPropertyDAL : BaseDAL<PaperStandardProperty> { }
    public class PersonalProblemLibDAL : BaseDAL<PersonalProblemLib> { }
    public class Prob_KPDAL : BaseDAL<Prob_KP> { }
    public class ProblemAttachDAL : BaseDAL<ProblemAttach> { }
    public class ProblemContentDAL : BaseDAL<ProblemContent> { }
    public class ProblemExtendPropertiesDAL : BaseDAL<ProblemExtendProperties> { }
    public class ProblemExtendPropertyTypeDAL : BaseDAL<ProblemExtendPropertyType> { }
    public class ProblemTypeDAL : BaseDAL<ProblemType> { }
    public class RegisterBackupDAL : BaseDAL<Register> { public RegisterBackupDAL() : base("RegisterBackup") { } }
    public class RegisterDAL : BaseDAL<Register> { }
    public class RegisterExamCenterBindDAL : BaseDAL<RegisterExamCenterBind> { }
    public class RoleDAL : BaseDAL<Role> { }
    public class RoleInfosDAL : BaseDAL<RoleInfos> { }
    public class RoleOperationBindInfosDAL : BaseDAL<RoleOperationBindInfos> { }
    public class SchoolAttachToExamcenterDAL : BaseDAL<SchoolAttachToExamcenter> { }
    public class SchoolDAL : BaseDAL<School> { }
    public class SchoolExamScoreInfoDAL : BaseDAL<SchoolExamScoreInfo> { }
    public class SessionTimeDAL : BaseDAL<SessionTime> { }
    public class StudentUserAndClassBindinfoDAL : BaseDAL<StudentUserAndClassBindinfo> { }
    public class StudentUserAndClassBindinfo_ViewDAL : BaseDAL<StudentUserAndClassBindinfo_View> { }
    public class StudentUserDAL : BaseDAL<StudentUser> { public StudentUserDAL() : base("UserInfo") { } }
    public class SubScoreDAL : BaseDAL<SubScore> { }
    public class SubScoreExportDAL : BaseDAL<SubScoreExportInfo> { }
    public class SubjectDAL : BaseDAL<SubjectInfo> { }
    public class SystemSettingDAL : BaseDAL<SystemSettings> { }
    public class UniPaperSolutionDAL : BaseDAL<UniPaper> { }
    public class UserLogDAL : BaseDAL<Log> { }
    public class UserRoleRangeBindInfosDAL : BaseDAL<UserRoleRangeBindInfos> { }
    public class WordImportDAL : BaseDAL<WordProblem> { }

    /// <summary>只被构造、没有成员被调用</summary>
    public class _StudentInfoDAL { }

    public class UserInfoDAL<T> : BaseDAL<T> where T : class, new() { public UserInfoDAL() : base("UserInfo") { } }
    public class TeacherUserDAL<T> : BaseDAL<T> where T : class, new() { public TeacherUserDAL() : base("UserInfo") { } }
}
