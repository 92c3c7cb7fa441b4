namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ComCampusBaseInfo : Framework.Model.Filter
    {
    }
}
