using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 学校
    /// </summary>
    [Serializable]
    public class School : Groups
    {
        public int? Id { get; set; }
        public string Address { get; set; }
        public string Code { get; set; }
        public string CompenentAuthoritiesCode { get; set; }
        public string Email { get; set; }
        public int? GroupId { get; set; }
        public string HoldTypeCode { get; set; }
        public string HomePage { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string PrincipalName { get; set; }
        public string QQ { get; set; }
        public string RegionCode { get; set; }
    }
}
