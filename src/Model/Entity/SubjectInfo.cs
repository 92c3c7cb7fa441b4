using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 科目
    /// </summary>
    [Serializable]
    public class SubjectInfo
    {
        public int? Id { get; set; }
    }
}
