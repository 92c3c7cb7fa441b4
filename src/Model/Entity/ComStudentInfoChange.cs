using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学生信息变更记录
    /// </summary>
    [Serializable]
    public class ComStudentInfoChange
    {
        public int? Id { get; set; }
    }
}
