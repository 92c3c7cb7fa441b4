namespace BELDARIO.Exam.Enum
{
    public enum Enum_DBBackUpType
    {
        完整,
        差异
    }
}
