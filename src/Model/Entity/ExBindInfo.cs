using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学校未绑定考点的考生数
    /// </summary>
    [Serializable]
    public class ExBindInfo
    {
        public string area { get; set; }
        public string school { get; set; }
        public int schoolId { get; set; }
        public int count { get; set; }
    }
}
