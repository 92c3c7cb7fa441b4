using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机构及其明细（学校或单位）
    /// </summary>
    [Serializable]
    public class ComGroup<T> : ComGroup
    {
        public T Detail { get; set; }
    }
}
