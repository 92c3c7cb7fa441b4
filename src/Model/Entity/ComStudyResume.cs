using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学习简历
    /// </summary>
    [Serializable]
    public class ComStudyResume
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
    }
}
