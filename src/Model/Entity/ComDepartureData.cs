using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 离校信息
    /// </summary>
    [Serializable]
    public class ComDepartureData
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
    }
}
