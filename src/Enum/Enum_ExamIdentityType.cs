namespace BELDARIO.Exam.Enum
{
    /// <summary>Identity of a user in one exam; 阅卷管理员 is 3 and 管理指定考试的管理员 is 5.</summary>
    public enum Enum_ExamIdentityType
    {
        考试管理员 = 1,
        ZhiJia = 2,
        阅卷管理员 = 3,
        KaiZhuanAdmin = 4,
        管理指定考试的管理员 = 5
    }
}
