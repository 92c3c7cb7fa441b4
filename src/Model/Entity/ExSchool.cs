using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考点及其绑定单位
    /// </summary>
    [Serializable]
    public class ExSchool
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public int schoolId { get; set; }
        public string schoolName { get; set; }
        public int rooms { get; set; }
        public int studentsAttachCount { get; set; }
        public int compayAttachCount { get; set; }
        public List<object> binder { get; set; }
    }
}
