namespace BELDARIO.Exam.Enum
{
    /// <summary>Base code category; the numbers follow BaseCodeBLL.GetCodeType.</summary>
    public enum Enum_CodeType
    {
        DWLB = 0,
        DWBB = 1,
        SFBZ = 2,
        XZQH = 3,
        MZ = 4,
        GJDQ = 5,
        SFZJLX = 6,
        HYZK = 7,
        GATQW = 8,
        ZZMM = 9,
        JKZK = 10,
        ZJXY = 11,
        XX = 12,
        XW = 13,
        ZYJSZW = 14,
        BXLX = 15,
        XXJYJGJBZ = 16,
        XSLB = 17,
        XSDQZT = 18,
        XJYDLB = 19,
        XJYDYY = 20,
        JZGLY = 21,
        GXJZGLY = 22,
        GBZW = 23,
        ZYJSZW_New = 24,
        XKFL = 25,
        LZYY = 26,
        LGYY = 27,
        NJ = 28,
        SEX = 29,
        USERTYPE = 30,
        XZ = 31,
        // GradeBLL and CClassBLL read the preset grade list (NJ) under these two names
        INT_Grade = NJ,
        Grade = NJ
    }
}
