namespace BELDARIO.Exam.Enum
{
    public enum Enum_SpreadSheetExtension
    {
        CSV,
        XLS,
        xls = XLS,
        XLSX,
        xlsx = XLSX,
        txt
    }
}
