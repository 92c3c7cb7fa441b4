namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 组卷方案内容的基类（常规、快速、专业）
    /// </summary>
    public class PaperParamType
    {
    }
}
