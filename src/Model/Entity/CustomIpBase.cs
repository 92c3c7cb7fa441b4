using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 登录IP许可
    /// </summary>
    [Serializable]
    public class CustomIpBase
    {
        public int? Id { get; set; }
        public string Ip { get; set; }
        public Enum_IpPermision? Permision { get; set; }
    }
}
