using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Log : Framework.Model.Filter
    {
        public Enum_AllOperaion? Operation { get; set; }
        public string UserID { get; set; }
    }
}
