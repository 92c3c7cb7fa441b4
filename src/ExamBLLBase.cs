/*
 * Builds answer sheets and invigilator records for the exam business classes. GetInitAnswerSheet
 * has two forms: one fills a sheet for a named student and looks up that student's class and
 * school, and the other fills a sheet with no student (UserID -1). The AddAnswerSheet overloads
 * save these sheets through AnswerSheetBLL, while AddAnswerSheets only builds a list in memory.
 * Where several papers are given, they are handed out in turn by index modulo the paper count, so
 * an empty paper list makes that modulo divide by zero.
 */
using System.Collections.Generic;
using DataAdapter;
using Framework;
using Framework.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public abstract class ExamBLLBase : BLL_Root<ExamBLL>
    {

        /// <summary>
        /// Pairs a paper's total score with its id. Both are nullable and are copied as they are
        /// onto each answer sheet.
        /// </summary>
        public class PaperScoreAndId
        {
            /// <summary>
            /// 卷面分值
            /// </summary>
            public double? PaperScore { get; set; }
            /// <summary>
            /// 试卷ID
            /// </summary>
            public int? PaperId { get; set; }
        }
        public ExamBLLBase()
        {

        }

        public ExamBLLBase(int currentUserId)
            : base(currentUserId)
        {
        }
        /// <summary>
        /// Records the user as an invigilator for one exam, centre, session and room, and saves the
        /// record at once through BigExamAdminDAL.
        /// </summary>
        protected void AddInviligator(int examId, int examCenterID, int examSessionId, int userId,int roomid)
        {
            BigExamAdmin admin = new BigExamAdmin();
            admin.ExamSessionID = examSessionId;
            admin.UserID = userId;
            admin.ExamCenterID = examCenterID;
            admin.ExamID = examId;
            admin.AdminType = Enum_AdminType.Invignlator;
            admin.ExamRoomID = roomid;
            new BigExamAdminDAL().Add(admin,true);
        }

        /// <summary>
        /// Builds an unsaved sheet for one student. If classId is null, a blank class with an empty
        /// name stands in, so ClassName comes out empty and SchoolName comes from that blank class.
        /// </summary>
        protected AnswerSheet GetInitAnswerSheet(int examId,
            int examSessionId, int? classId,
            int studentId,
            string studentName,
            PaperScoreAndId paperScoreAndId,
            Enum_ArrangeMentMode arrangeMode)
        {
            CClassBLL cclassBll = new CClassBLL();
            Classe classEntity;
            if (classId != null)
            {
                cclassBll.Retrieve((int)classId, out classEntity);
            }
            else
            {
                classEntity = new Classe();
                classEntity.ClassName = "";
            }
            AnswerSheet answerSheet = new AnswerSheet();
            // The null test covers a class lookup that yields nothing. The school id on the last
            // line below has the same test, so a missing class leaves it unset.
            answerSheet.SchoolName = classEntity == null ? "" : classEntity.SchoolName;
            answerSheet.ExamID = examId;
            answerSheet.ExamSessionID = examSessionId;
            answerSheet.IsOnline = false;
            answerSheet.ObjectiveScore = 0;
            answerSheet.SubjectiveScore = 0;
            answerSheet.DelayTimes = 0;
            answerSheet.PaperScore = paperScoreAndId.PaperScore;
            answerSheet.PaperId = paperScoreAndId.PaperId;
            answerSheet.ClassName = classEntity == null ? "" : classEntity.ClassName;
            answerSheet.UserID = studentId;
            answerSheet.StudentName = studentName;
            answerSheet.ClassId = classId;
            // Role arrangement starts the sheet in NoPaperRole. Every other mode starts it in
            // UnStarting.
            if (arrangeMode == Enum_ArrangeMentMode.Role)
            {
                answerSheet.ExamState = Enum_ExamState.NoPaperRole;
            }
            else
            {
                answerSheet.ExamState = Enum_ExamState.UnStarting;
            }

            answerSheet.PaperJudgeState = Enum_PaperJudgeState.unstarting;
            if (classEntity != null)
            {
                answerSheet.SchoolId = classEntity.SchoolID;
            }
            return answerSheet;
        }
        /// <summary>
        /// Builds an unsaved sheet that belongs to no student, with UserID -1. If paperScoreAndId
        /// is null, the paper score and paper id stay unset.
        /// </summary>
        protected AnswerSheet GetInitAnswerSheet(int examId,
            int examSessionId,
            PaperScoreAndId paperScoreAndId = null)
        {
            AnswerSheet answerSheet = new AnswerSheet();
            answerSheet.ExamID = examId;
            answerSheet.ExamSessionID = examSessionId;
            answerSheet.IsOnline = false;
            answerSheet.ObjectiveScore = 0;
            answerSheet.SubjectiveScore = 0;
            answerSheet.DelayTimes = 0;
            if (paperScoreAndId != null)
            {
                answerSheet.PaperScore = paperScoreAndId.PaperScore;
                answerSheet.PaperId = paperScoreAndId.PaperId;
            }

            answerSheet.TimeDelay = 0;
            answerSheet.ExamState = Enum_ExamState.UnStarting;
            answerSheet.UserID = -1;
            answerSheet.PaperJudgeState = Enum_PaperJudgeState.unstarting;
            return answerSheet;
        }
        /// <summary>
        /// Builds one sheet per student and deals papers out by index. For example, 5 students and
        /// 3 papers get papers 0,1,2,0,1. Nothing is saved here, and a student with a null UserID
        /// makes .Value throw.
        /// </summary>
        protected IEnumerable<AnswerSheet> AddAnswerSheets(int examId,
            int examSessionId,
            List<ExamStudent> students,
            IList<PaperScoreAndId> paperScoreAndIds,
            Enum_ArrangeMentMode arrangeMode)
        {
            AnswerSheetBLL answerSheetBll = new AnswerSheetBLL();

            ICollection<AnswerSheet> answerSheets = new List<AnswerSheet>();

            int length = paperScoreAndIds.Count;
            for (int j = 0; j < students.Count; j++)
            {
                answerSheets.Add(GetInitAnswerSheet(examId, examSessionId, students[j].ClassID, students[j].UserID.Value, students[j].RealName, paperScoreAndIds[j % length], arrangeMode));
            }
            return answerSheets;
        }
        /// <summary>
        /// Builds a student's sheet and saves it. It returns whatever AnswerSheetBLL.AddAnswerSheet
        /// returns. The schoolName argument is not read, because the school name comes from the
        /// class lookup.
        /// </summary>
        protected int AddAnswerSheet(int examId,
            int examSessionId,
            int? classId,
            string schoolName,
            int studentId,
            string studentName,
            PaperScoreAndId paperScoreAndId,
            Enum_ArrangeMentMode arrangeMode)
        {
            AnswerSheetBLL answerSheetBll = new AnswerSheetBLL();
            AnswerSheet answerSheet = GetInitAnswerSheet(examId, examSessionId, classId, studentId, studentName, paperScoreAndId, arrangeMode);
            return answerSheetBll.AddAnswerSheet(answerSheet);
        }
        /*考生答卷参数，答卷未某考场对应的机位号创建*/
        protected int AddAnswerSheet(
            int examId,
            int examSessionId,
            PaperScoreAndId paperScoreAndId)
        {
            AnswerSheetBLL answerSheetBll = new AnswerSheetBLL();
            AnswerSheet answerSheet = GetInitAnswerSheet(examId, examSessionId, paperScoreAndId);
            return answerSheetBll.AddAnswerSheet(answerSheet);
        }
        /// <summary>
        /// Saves addAnswerSheetCount sheets that belong to no student and collects each save result
        /// in order. A count of 0 returns an empty list.
        /// </summary>
        protected List<int> AddAnswerSheet(
            int examId,
           int examSessionId,
            int addAnswerSheetCount,
            List<PaperScoreAndId> paperScoreAndIds)
        {
            AnswerSheetBLL answerSheetBll = new AnswerSheetBLL();
            // One sheet object is built once and reused on every pass. Only its paper score and
            // paper id change before each save, so with count 4 and 2 papers the saves carry
            // papers 0,1,0,1.
            AnswerSheet answerSheet = GetInitAnswerSheet(examId, examSessionId);
            int length = paperScoreAndIds.Count;
            List<int> temp = new List<int>();
            for (int i = 0; i < addAnswerSheetCount; i++)
            {
                answerSheet.PaperScore = paperScoreAndIds[i % length].PaperScore;
                answerSheet.PaperId = paperScoreAndIds[i % length].PaperId;
                temp.Add( answerSheetBll.AddAnswerSheet(answerSheet));
            }
            return temp;
        }
    }
}
