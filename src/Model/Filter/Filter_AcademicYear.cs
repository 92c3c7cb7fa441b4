namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_AcademicYear : Framework.Model.Filter
    {
        public int? ID_NE { get; set; }
        public bool? IsCurrent { get; set; }
        public int? StartYear { get; set; }
    }
}
