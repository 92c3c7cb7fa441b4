using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Role : Framework.Model.Filter
    {
        public List<int> Ids { get; set; }
    }
}
