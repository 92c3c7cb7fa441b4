using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题扩展属性的类型
    /// </summary>
    [Serializable]
    public class ProblemExtendPropertyType
    {
        public int? Id { get; set; }
        public string ExtendPropertyName { get; set; }
    }
}
