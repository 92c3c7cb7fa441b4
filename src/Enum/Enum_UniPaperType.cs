namespace BELDARIO.Exam.Enum
{
    public enum Enum_UniPaperType
    {
        Fixed,
        GeneratedPaper,
        PreparedByTeacher
    }
}
