/*
 * Produces admission-ticket PDFs. It appends query parameters for a testCard.html page, drawn from
 * the exam, student, session, exam room, exam centers, groups and answer sheets, then gives that
 * URL and an output path to Html2Pdf. The first overload looks the student up by test card number,
 * requires the exam to be Released, writes to a GUID-named file and returns its path. The second
 * overload receives loaded records and a caller-supplied base URL, names the file by student
 * number, and returns early if that file exists.
 */
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Model.Entity;
using System;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// 生成准考证工具类
    /// </summary>
    public class TestCardCreater
    {
        /// <summary>
        /// 导出考生准考证
        /// </summary>
        /// <param name="webRootUrl">网站根地址</param>
        /// <param name="testcardNumber">准考证号</param>
        /// <param name="directory">输出目录</param>
        /// <returns></returns>
        public static string ExportTestCard(string webRootUrl, string testcardNumber, string directory)
        {
            var examStudentBLL = new ExamStudentBLL();
            var examStudent = examStudentBLL.RetrieveStudentByTestCardName(testcardNumber);
            // The base ends in "?" so each parameter can be appended directly.
            var url = webRootUrl + "/testCard.html?";
            var examBLL = new ExamBLL();
            var exam = examBLL.RetrieveExamById(examStudent.ExamID.Value);
            if (exam.ExamState.Value != Enum.Enum_ExamState.Released)
            {
                // Raised before any URL building or PDF work when the exam state is not Released.
                throw new ApplicationException("只能下载已发布状态考试准考证");
            }

            // Free-text values are escaped with Uri.EscapeDataString. The test card number,
            // student number and exam id are appended unescaped.
            url += "examName=" + Uri.EscapeDataString(exam.ExamName ?? "");
            url += "&testcardNumber=" + testcardNumber;
            url += "&name=" + Uri.EscapeDataString(examStudent.RealName ?? "");
            url += "&idcardNumber=" + examStudent.StudentNum;
            // The gender enum is sent as its description text rather than its numeric value.
            url += "&sex=" + Enum.EnumDescription.ToDescription(examStudent.Gender.Value);
            var examCenter = new ExamCenterBLL();

            // The address comes from the school linked to the student's exam center. The company
            // name comes from the group in the student's own SchoolID.
            int schoolID = examCenter.RetrieveExamCenterByID(examStudent.ExamCenterID.Value).SchoolId.Value;
            var grpBLL = new ComGroupBLL();
            ComGroup<School> school;
            grpBLL.Retrieve<School>(schoolID, out school);
            var company = grpBLL.Retrieve(examStudent.SchoolID.Value);
            url += "&company=" + Uri.EscapeDataString(company.Name ?? "");

            var examSessionBLL = new ExamSessionBLL();
            var session = examSessionBLL.Retrieve(examStudent.ExamSessionID.Value);

            // Both times use year, month and day without leading zeros and 24-hour time, joined by
            // " ~ ".
            url += "&examTime=" + session.StartTime.Value.ToString("yyyy年M月d日HH:mm") + " ~ " + session.EndTime.Value.ToString("yyyy年M月d日HH:mm");

            url += "&examRoom=" + Uri.EscapeDataString(session.RoomName ?? "");



            url += "&examId=" + exam.Id;

            var examCenterBLL = new ExamCenterBLL();
            var examRoomBLL = new ExamRoomBLL();
            var examRoom = examRoomBLL.RetrieveExamRoomById(session.ExamRoomId.Value);
            // The center name is resolved through the session's exam room, not through the
            // student's ExamCenterID.
            url += "&examCenter=" + Uri.EscapeDataString(examCenterBLL.RetrieveExamCenterByID(examRoom.ExamCenterId.Value).Name ?? "");
            url += "&address=" + Uri.EscapeDataString(school.Detail.Address ?? "");

            var answerSheetBLL = new AnswerSheetBLL();
            var answerSheet = answerSheetBLL.RetrieveByExamSessionId(session.Id.Value, (int)Exam.Enum.EnumDistributedMode.FixationDistribute);
            var studentSheet = answerSheetBLL.RetrieveByStudentIdAndExamId(examStudent.UserID.Value, examStudent.ExamID.Value);
            // The seat number is the offset of the student's answer sheet id from the sheet
            // returned for the session, plus one. For example, session sheet 500 and student sheet
            // 512 give seat 13, assuming sheets in a session have consecutive ids.
            url += "&seatNo=" + (studentSheet.Id.Value - answerSheet.Id.Value + 1);


            // Newlines become "<br />" before escaping, so the page receives explicit line breaks.
            url += "&note=" + Uri.EscapeDataString(exam.ExamNote.Replace("\n", "<br />"));

            // The "N" format gives 32 hex digits without hyphens, so every call writes a new file.
            var filename = directory + "/" + Guid.NewGuid().ToString("N") + ".pdf";
            // The third argument points Html2Pdf at the dlls folder under the application root.
            Html2Pdf.HtmlToPdf(url, filename, GlobleVariable.RootPath + "/bin/dlls");

            return filename;
        }

        public static void ExportTestCard(Exams exam, ExamStudent examStudent, string directory, string url)
        {
            // One file per student number. An existing file is returned untouched, so regenerating
            // requires deleting it first.
            var filename = directory + "/" + examStudent.StudentNum + ".pdf";
            if (System.IO.File.Exists(filename))
                return;
            var examStudentBLL = new ExamStudentBLL();
            // This overload throws when the state equals Enum_ExamState.Release.
            if (exam.ExamState.Value == Enum.Enum_ExamState.Release)
            {
                throw new ApplicationException("只能下载已发布状态考试准考证");
            }

            // "examName=" is appended directly, so the caller's url must already end with "?" or
            // "&".
            url += "examName=" + Uri.EscapeDataString(exam.ExamName ?? "");
            url += "&testcardNumber=" + examStudent.TestCardNum;
            url += "&name=" + Uri.EscapeDataString(examStudent.RealName ?? "");
            url += "&idcardNumber=" + examStudent.StudentNum;
            url += "&sex=" + Enum.EnumDescription.ToDescription(examStudent.Gender.Value);
            var examCenter = new ExamCenterBLL();

            int schoolID = examCenter.RetrieveExamCenterByID(examStudent.ExamCenterID.Value).SchoolId.Value;
            var grpBLL = new ComGroupBLL();
            ComGroup<School> school;
            grpBLL.Retrieve<School>(schoolID, out school);
            var company = grpBLL.Retrieve(examStudent.SchoolID.Value);
            url += "&company=" + Uri.EscapeDataString(company.Name ?? "");

            var examSessionBLL = new ExamSessionBLL();
            var session = examSessionBLL.Retrieve(examStudent.ExamSessionID.Value);

            url += "&examTime=" + session.StartTime.Value.ToString("yyyy年M月d日HH:mm") + " ~ " + session.EndTime.Value.ToString("yyyy年M月d日HH:mm");

            url += "&examRoom=" + Uri.EscapeDataString(session.RoomName ?? "");

            url += "&examId=" + exam.Id;

            var examCenterBLL = new ExamCenterBLL();
            var examRoomBLL = new ExamRoomBLL();
            var examRoom = examRoomBLL.RetrieveExamRoomById(session.ExamRoomId.Value);
            url += "&examCenter=" + Uri.EscapeDataString(examCenterBLL.RetrieveExamCenterByID(examRoom.ExamCenterId.Value).Name ?? "");
            url += "&address=" + Uri.EscapeDataString(school.Detail.Address ?? "");

            var answerSheetBLL = new AnswerSheetBLL();
            var answerSheet = answerSheetBLL.RetrieveByExamSessionId(session.Id.Value, (int)Exam.Enum.EnumDistributedMode.FixationDistribute);
            var studentSheet = answerSheetBLL.RetrieveByStudentIdAndExamId(examStudent.UserID.Value, examStudent.ExamID.Value);
            // Same seat derivation as the first overload: the sheet id offset plus one.
            url += "&seatNo=" + (studentSheet.Id.Value - answerSheet.Id.Value + 1);


            url += "&note=" + Uri.EscapeDataString(exam.ExamNote.Replace("\n", "<br />"));


            // Nothing is returned; callers locate the result at directory/StudentNum.pdf.
            Html2Pdf.HtmlToPdf(url, filename, GlobleVariable.RootPath + "/bin/dlls");

        }
    }

}
