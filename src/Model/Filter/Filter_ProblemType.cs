using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ProblemType : Framework.Model.Filter
    {
        public string Name { get; set; }
        public Enum_State? State { get; set; }
    }
}
