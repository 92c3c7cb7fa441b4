using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 单位
    /// </summary>
    [Serializable]
    public class ComOrganization : Groups
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string EnglishName { get; set; }
        public string Address { get; set; }
        public string HoldTypeCode { get; set; }
        public string ResponsiblePersonName { get; set; }
        public int? SuperiorNo { get; set; }
    }
}
