namespace BELDARIO.Exam.Enum
{
    public enum Enum_DeleteStudentResult
    {
        Default,
        AllowToDelete,
        AllowToDeleteByPass,
        NotAllowToDelete_0
    }
}
