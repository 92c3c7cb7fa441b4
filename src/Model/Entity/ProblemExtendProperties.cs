using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题的扩展属性
    /// </summary>
    [Serializable]
    public class ProblemExtendProperties
    {
        public int? Id { get; set; }
    }
}
