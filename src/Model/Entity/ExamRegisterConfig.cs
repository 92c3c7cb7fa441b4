using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试报名配置
    /// </summary>
    [Serializable]
    public class ExamRegisterConfig
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public string ExamName { get; set; }
        public bool? RegisterIsOpen { get; set; }
    }
}
