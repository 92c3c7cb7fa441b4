using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组中的一道阅卷试题及其答题总数
    /// </summary>
    [Serializable]
    public class KPInfo_JG
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
    }
}
