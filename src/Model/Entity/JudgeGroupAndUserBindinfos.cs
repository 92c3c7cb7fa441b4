using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组与阅卷老师的对应及其阅卷量
    /// </summary>
    [Serializable]
    public class JudgeGroupAndUserBindinfos
    {
        public int? Id { get; set; }
        public int? AllocatedTotalASD { get; set; }
        public string ComGroupName { get; set; }
        public int? DoneASD { get; set; }
        public int? DonePercent { get; set; }
        public int? ExamID { get; set; }
        public bool? IsOnline { get; set; }
        public int? JudgeGroupID { get; set; }
        public string RealName { get; set; }
        public int? RemainderPercent { get; set; }
        public int? UserID { get; set; }
        public string UserName { get; set; }
    }
}
