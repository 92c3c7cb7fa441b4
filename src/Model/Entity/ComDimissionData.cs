using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 离职信息
    /// </summary>
    [Serializable]
    public class ComDimissionData
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
    }
}
