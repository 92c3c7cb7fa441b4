namespace BELDARIO.Exam.Enum
{
    public enum Enum_ImportType
    {
        Problem,
        Paper
    }
}
