using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_JudgerAllocate : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        public List<Enum_JudgerType> JudgerTypes { get; set; }
        public int? UserID { get; set; }
    }
}
