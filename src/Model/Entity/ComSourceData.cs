using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 来源信息
    /// </summary>
    [Serializable]
    public class ComSourceData
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
    }
}
