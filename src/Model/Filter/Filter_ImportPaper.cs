namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ImportPaper : Framework.Model.Filter
    {
        public int? ImportInfoId { get; set; }
    }
}
