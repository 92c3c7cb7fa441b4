using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    public enum Enum_Sex
    {
        [Description("男")]
        Male,
        [Description("女")]
        Female
    }
}
