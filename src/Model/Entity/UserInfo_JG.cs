using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组中的一位阅卷老师及其分配量
    /// </summary>
    [Serializable]
    public class UserInfo_JG
    {
        public int UserID { get; set; }
        public string UserNameAndRealName { get; set; }
        public int Total { get; set; }
    }
}
