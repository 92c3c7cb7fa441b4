namespace BELDARIO.Exam.Model.Enum
{
    public enum Enum_OperateType
    {
        查看
    }
}
