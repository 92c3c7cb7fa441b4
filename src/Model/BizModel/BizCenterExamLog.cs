using System;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 结果包中的考点日志（加密）
    /// </summary>
    [Serializable]
    public class BizCenterExamLog
    {
        public string OperationInfo { get; set; }
    }
}
