using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 用户在考试中的身份
    /// </summary>
    [Serializable]
    public class ExamIdentityUserBindInfos
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public Enum_ExamIdentityType? IdentityType { get; set; }
    }
}
