using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Paper : Framework.Model.Filter
    {
        public int? CreaterID { get; set; }
        public List<int> Ids { get; set; }
        public string PaperName { get; set; }
        public Enum_UniPaperType? PaperType { get; set; }
        public Enum_State? State { get; set; }
    }
}
