/*
 * Judge states for an answer detail, numbered 1 to 3, so the default value 0 names none.
 */
namespace BELDARIO.Exam.BLL.Judge.Controller
{
    public enum Enum_AnswerDetailJudgeState
    {
        Prepare = 1,
        Judging,
        Judged
    }
}
