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
    }
}
