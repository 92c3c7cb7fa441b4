using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 操作日志
    /// </summary>
    [Serializable]
    public class Log
    {
        public int? Id { get; set; }
        public string ClientIP { get; set; }
        public string LogInfo { get; set; }
        public DateTime? LogTime { get; set; }
        public Enum_AllOperaion? Operation { get; set; }
        public string UserID { get; set; }
        public Enum_UserType? UserType { get; set; }
    }
}
