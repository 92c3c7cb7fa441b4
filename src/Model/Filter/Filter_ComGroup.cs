using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ComGroup : Framework.Model.Filter
    {
        public string AreaCode { get; set; }
        public List<string> AreaCodes { get; set; }
        public string Code { get; set; }
        public Enum_GroupFlags? Group_Flag { get; set; }
        public int? Id { get; set; }
        public List<int> Ids { get; set; }
        public int? Parent_ID { get; set; }
        public List<int> Parent_IDs { get; set; }
        public string Path { get; set; }
        public bool? Path_IsNull { get; set; }
        public string Path_LfMh { get; set; }
    }
}
