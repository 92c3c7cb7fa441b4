namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_UserRoleRangeBindInfos : Framework.Model.Filter
    {
        public int? UserID { get; set; }
    }
}
