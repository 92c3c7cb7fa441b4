namespace BELDARIO.Exam.Enum
{
    public enum Enum_IpPermision
    {
        Enable
    }
}
