using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 内部调动记录
    /// </summary>
    [Serializable]
    public class ComInterDepartmental
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        /// <summary>调任到的单位（用户的 NGroup_ID）</summary>
        public int? NGroup_ID { get; set; }
    }
}
