using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ImportInfo : Framework.Model.Filter
    {
        public IEnumerable<int> Ids { get; set; }
        public int? ImporterId { get; set; }
        public Enum_ImportType? ImportType { get; set; }
        public bool? IsClosed { get; set; }
        public Enum_ImportResult? Result { get; set; }
    }
}
