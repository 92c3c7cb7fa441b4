namespace BELDARIO.Exam.Enum
{
    public enum Enum_DBBackUpState
    {
        进行中,
        成功,
        失败
    }
}
