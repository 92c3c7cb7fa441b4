using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 教师
    /// </summary>
    [Serializable]
    public class TeacherUser : UserInfo
    {
        public bool DeletedOnImporting { get; set; }
        public bool? HasSettedJudger { get; set; }
        public int? NGroup_ID { get; set; }
        public string SchoolCode { get; set; }
    }
}
