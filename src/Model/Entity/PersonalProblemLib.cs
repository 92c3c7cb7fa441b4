using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 个人题库中的一道题
    /// </summary>
    [Serializable]
    public class PersonalProblemLib
    {
        public int? Id { get; set; }
        public Enum_PersonalProblemLibCategory? Category { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int? ProblemId { get; set; }
        public Enum_State? State { get; set; }
        public int? UserId { get; set; }
    }
}
