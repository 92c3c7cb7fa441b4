using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 公告
    /// </summary>
    [Serializable]
    public class Notice
    {
        public int? Id { get; set; }
        public DateTime? CreateTime { get; set; }
        public DateTime? DisplayIndex { get; set; }
    }
}
