using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试中各试题的难度信息
    /// </summary>
    [Serializable]
    public class TestedProblemIDAndHardRateInfo
    {
    }
}
