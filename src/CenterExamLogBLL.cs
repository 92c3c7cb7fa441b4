/*
 * Writes encrypted patrol log entries for an exam and reads them back. Each of the three public
 * write methods works out an exam ID, and a session ID where one is known, then calls
 * writeExamRoomLog. That method fetches the exam's package public key and, in the School version,
 * picks an exam room. It then serializes the whole record, RSA-encrypts it with that key and
 * stores the Base64 text in OperationInfo before adding the row. CurrentUserId from the base class
 * is recorded as the operator of every entry.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using Framework.Model;
using BELDARIO.Exam.BLL.Security;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 巡考记录（考试中心日志）操作
    /// </summary>
    public class CenterExamLogBLL:BLL_Root
    {
        /// <summary>
        /// Static, so all instances share one data-access object.
        /// </summary>
        private static CenterExamLogDAL centerExamLogDal= new CenterExamLogDAL();

        /// <summary>
        /// 参数构造函数
        /// </summary>
        /// <param name="currentUserId"></param>
        public CenterExamLogBLL(int currentUserId):base(currentUserId)
        { }

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public CenterExamLogBLL()
        {}

        /// <summary>
        /// 记录考场日志
        /// </summary>
        /// <param name="examSessionId"></param>
        /// <param name="logType"></param>
        /// <param name="logInfo"></param>
        /// <param name="receieverId"></param>
        public void WriteExamSessionLog(int examSessionId,Enum_CenterExamLogType logType, string logInfo, int? receieverId = null)
        {
            // The session is loaded only to learn its exam. The session ID and receiver are passed
            // through unchanged.
            ExamSessionBLL SessionBLL = new ExamSessionBLL(CurrentUserId);
            ExamSession curSession;
            SessionBLL.RetrieveExamSession(examSessionId, out curSession);
            this.writeExamRoomLog((int)curSession.ExamId, logType, logInfo, examSessionId, receieverId);
        }

        /// <summary>
        /// 根据答卷id记录考场日志
        /// </summary>
        /// <param name="answerSheetId"></param>
        /// <param name="logType"></param>
        /// <param name="logInfo"></param>
        public void WriteStudentLog(int answerSheetId, Enum_CenterExamLogType logType, string logInfo)
        {
            AnswerSheetBLL answerSheetBll = new AnswerSheetBLL();
            // Exam and session both come from the answer sheet; student entries carry no receiver.
            AnswerSheet currentAnswerSheet = answerSheetBll.RetrieveByAnswerSheetID(answerSheetId);
            this.writeExamRoomLog((int)currentAnswerSheet.ExamID, logType, logInfo, (int)currentAnswerSheet.ExamSessionID);
        }

        /// <summary>
        /// 记录考试日志
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="logType"></param>
        /// <param name="logInfo"></param>
        /// <param name="receieverId"></param>
        public void WriteExamLog(int examId,Enum_CenterExamLogType logType, string logInfo, int? receieverId = null)
        {
            // Exam-wide entries carry no session ID.
            this.writeExamRoomLog(examId, logType, logInfo, null, receieverId);
        }

        private void writeExamRoomLog(int examId, Enum_CenterExamLogType logType, string logInfo, int? examSessionId = default(int?), int? receieverId = null)
        {
            #region 检索相应的考试信息公钥
            PackageBLL packageServerBll = new PackageBLL();
            // The package is looked up by exam with no room. Its RemotePubKey is the key used to
            // encrypt the entry below.
            string RemotePubKey = packageServerBll.RetrievePackageByExamIdAndExamRoomID(examId, null).RemotePubKey;
            #endregion

            int? examRoomId = null;
            // Only the School version fills in an exam room; other versions leave ExamRoomId null.
            if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                ExamSessionBLL sessionBll = new ExamSessionBLL(CurrentUserId);
                DataAdapter.DataList<BELDARIO.Exam.Model.Entity.ExamSession> curSessions;
                //外键约束会进行检查，此处无需另行检查
                sessionBll.RetrieveExamSessionsByExamId(examId, out curSessions);
                // Uses the room of the first session returned for the exam.
                examRoomId = curSessions.data.rows[0].ExamRoomId;
            }
            CenterExamLog curCenterExamLog = new CenterExamLog()
            {
                OperatorId = CurrentUserId,
                ExamId = examId,
                ExamRoomId = examRoomId,
                ExamSessionId=examSessionId,
                OperateTime = DateTime.Now,
                OperationType = logType,
                ReceiverId = receieverId,
                OperationInfo = logInfo
            };

            #region 对日志参数进行序列化和加密
            // Serialization happens while OperationInfo still holds the plain text, so the
            // ciphertext carries the full record. Only OperationInfo is then overwritten, and the
            // other columns are stored unencrypted.
            string resStr = Convert.ToBase64String(
                RSA.RSAEncrypt(
                    curCenterExamLog.Serialize(), RemotePubKey
                )
            );
            curCenterExamLog.OperationInfo = resStr;
            #endregion

            centerExamLogDal.Add(curCenterExamLog, true);
        }

        /// <summary>
        /// 根据考试ID和用户ID获取相关的考场日志
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IEnumerable<CenterExamLog> RetrieveStudentCenterExamLog(int examId, int userId)
        {
            // Holds the user-side conditions, with ReceiverID and OperatorID both set to userId.
            // They are added as OR criteria below, while the exam condition is added as AND.
            Filter_CenterExamLog forSendingFilter = new Filter_CenterExamLog()
            {
                ReceiverID=userId,
                OperatorID=userId
            };

            Filter_CenterExamLog forReceivingFilter = new Filter_CenterExamLog()
            {
                ExamId=examId
            };

            Query query = new Query();
            query.QueryOperator = Query.Enum_QueryOperator.And;
            query.AddAndCriterion(forReceivingFilter.GetCriterions());
            query.AddOrCriterion(forSendingFilter.GetCriterions());
            // No decryption is done here, so OperationInfo comes back in its stored Base64 form.
            return centerExamLogDal.FindBy(query);
        }
    }
}
