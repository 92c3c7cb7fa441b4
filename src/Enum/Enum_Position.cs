namespace BELDARIO.Exam.Enum
{
    public enum Enum_Position
    {
    }
}
