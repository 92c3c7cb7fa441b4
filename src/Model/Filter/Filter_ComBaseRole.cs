using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ComBaseRole : Framework.Model.Filter
    {
        public int? Group_id { get; set; }
        public List<int> Group_Ids { get; set; }
        public int? User_id { get; set; }
    }
}
