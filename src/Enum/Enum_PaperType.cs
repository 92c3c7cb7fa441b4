namespace BELDARIO.Exam.Enum
{
    /// <summary>Paper source of an exam: one uniform set or papers generated from a scheme.</summary>
    public enum Enum_PaperType
    {
        统一卷,
        Uniform = 统一卷,
        随机卷,
        Random = 随机卷,
        Disorder = 随机卷,
        SimplePaper = 随机卷,
        自选方案 = 随机卷,
        指定试卷 = 随机卷
    }
}
