namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PaperStandardProperty : Framework.Model.Filter
    {
        public int? PaperID { get; set; }
    }
}
