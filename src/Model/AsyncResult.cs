using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 后台任务（如自动编排）的进度与结果，供调用方轮询
    /// </summary>
    [Serializable]
    public class AsyncResult
    {
        /// <summary>
        /// 进度，0 到 1
        /// </summary>
        public double Progress { get; set; }
        public bool IsCompleted { get; set; }
        public string[] Errors { get; set; }
    }
}
