using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考生考场编排信息
    /// </summary>
    [Serializable]
    public class ExRoomset
    {
        public int id { get; set; }
        public string kaohao { get; set; }
        public string name { get; set; }
        public string pn { get; set; }
        public string point { get; set; }
        public string room { get; set; }
        public string round { get; set; }
        public string school { get; set; }
    }
}
