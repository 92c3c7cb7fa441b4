using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamRoom : Framework.Model.Filter
    {
        public int? ExamCenterId { get; set; }
        public IList<int> ExamCenterIds { get; set; }
        public int? ExamId { get; set; }
        public List<int> ExamIds { get; set; }
        public List<int> Ids { get; set; }
    }
}
