using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Invigilaton : Framework.Model.Filter
    {
        public List<int> ExamSessionIds { get; set; }
    }
}
