using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>Difficulty band of a problem.</summary>
    public enum Enum_HardDegree
    {
        [Description("未知")]
        UNKONW,
        [Description("容易")]
        EASY,
        Easy = EASY,
        [Description("一般")]
        GENERAL,
        General = GENERAL,
        [Description("困难")]
        HARD,
        Hard = HARD
    }
}
