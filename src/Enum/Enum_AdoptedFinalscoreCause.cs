namespace BELDARIO.Exam.Enum
{
    public enum Enum_AdoptedFinalscoreCause
    {
        第一次评审,
        第二次评审,
        判卷中_阅卷组长力排众议,
        组长判卷后_专家力排众议
    }
}
