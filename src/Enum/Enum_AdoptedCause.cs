namespace BELDARIO.Exam.Enum
{
    public enum Enum_AdoptedCause
    {
        差小,
        差小取差小,
        分差分差处理最高取高
    }
}
