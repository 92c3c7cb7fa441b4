using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_School : Framework.Model.Filter
    {
        public string Code { get; set; }
        public List<string> Codes { get; set; }
        public int? ID { get; set; }
        public int? Id_NE { get; set; }
        public List<int> Ids { get; set; }
        public string Name { get; set; }
        public string RegionCode { get; set; }
    }
}
