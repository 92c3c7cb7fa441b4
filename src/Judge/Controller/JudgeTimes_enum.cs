/*
 * Judge times First to Third as values 1 to 3, so the default value 0 names none.
 */
namespace BELDARIO.Exam.BLL.Judge.Controller
{
    public enum JudgeTimes_enum
    {
        First = 1,
        Second,
        Third
    }
}
