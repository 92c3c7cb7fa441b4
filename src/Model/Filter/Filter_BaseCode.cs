using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_BaseCode : Framework.Model.Filter
    {
        public string Code { get; set; }
        public string Code_LtMch { get; set; }
        public string Code_NotEqa { get; set; }
        public string Code_RtMch { get; set; }
        public string Code_RtNotMch { get; set; }
        public string Code_Type { get; set; }
        public string Code_Type_NOT { get; set; }
        public List<string> Codes { get; set; }
    }
}
