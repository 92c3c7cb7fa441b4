using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 人事变动记录
    /// </summary>
    [Serializable]
    public class ComPersonnelChange
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        /// <summary>调动到的组别（用户的 Group_ID）</summary>
        public int? Group_ID { get; set; }
    }
}
