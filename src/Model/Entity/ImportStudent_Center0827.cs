using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 导入考点考生时文件中的一行
    /// </summary>
    [Serializable]
    public class ImportStudent_Center0827
    {
        public string AddressDetail { get; set; }
        public int? ClasseNumber { get; set; }
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Duty { get; set; }
        public string Email { get; set; }
        public string ExamCenterCode { get; set; }
        public string gender { get; set; }
        public int GradeID { get; set; }
        public string GradeName { get; set; }
        public int? parentOrgId { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public string Realname { get; set; }
        public string SchoolCode { get; set; }
        public int SchoolID { get; set; }
        public string StudentNum { get; set; }
        public string TestCardNum { get; set; }
    }
}
