/*
 * Declares one operation that takes an exam center, an exam, paper scores with ids and session
 * times, returns an int, and may replace the answer-sheet list and session count passed by
 * reference.
 */
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;
using ExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigExamSessionsTime = BELDARIO.Exam.Model.BizModel.BigExam.BigExamSessionsTime;
using BELDARIO.Exam.Model;

namespace BELDARIO.Exam.BLL
{
    public interface IAutoArrangement
    {
        int AutoArrange(ExamCenter examCenter,
           Exams exam,
             IList<ExamBLLBase.PaperScoreAndId> paperScoreAndIds,
         List<BigExamSessionsTime> examSessionTime, ref List<AnswerSheet> answerSheets,
            ref int examSessionCount, AsyncResult asyncResult);
    }
}
