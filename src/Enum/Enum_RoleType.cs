namespace BELDARIO.Exam.Enum
{
    public enum Enum_RoleType
    {
        Custom,
        ExamSolution
    }
}
