namespace BELDARIO.Exam.Enum
{
    public enum Enum_PersonalProblemLibCategory
    {
        试题栏
    }
}
