using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 实操成绩
    /// </summary>
    [Serializable]
    public class SubScore
    {
        public int? Id { get; set; }
        public DateTime? DateTime { get; set; }
        public string IdCardNumber { get; set; }
        public string Name { get; set; }
        public int? OrgId { get; set; }
        public bool? Passed { get; set; }
        public double? PassScore { get; set; }
        public double? Score { get; set; }
    }
}
