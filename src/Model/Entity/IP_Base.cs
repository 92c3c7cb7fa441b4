using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 允许登录的 IP 段
    /// </summary>
    [Serializable]
    public class IP_Base
    {
        public int? Id { get; set; }
        public string IP_End { get; set; }
        public string IP_Start { get; set; }
    }
}
