using System;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 专家阅卷模式下内存中的一条阅卷记录（谁在阅或已阅哪道答题详情）
    /// </summary>
    [Serializable]
    public class RecordStatus
    {
        public int DetailID { get; set; }
        public int ExamID { get; set; }
        public int ProbID { get; set; }
        public int Judger { get; set; }
        public double Score { get; set; }
    }
}
