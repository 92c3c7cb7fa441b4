using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 工作简历
    /// </summary>
    [Serializable]
    public class ComWorkResume
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
    }
}
