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
    }
}
