using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Users : Framework.Model.Filter
    {
        public Enum_ActiveFlag? Active_Flag_NE { get; set; }
        public int? Id_NE { get; set; }
        public string UserName { get; set; }
    }
}
