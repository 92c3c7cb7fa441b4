namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Setting : Framework.Model.Filter
    {
        public string CfgName { get; set; }
    }
}
