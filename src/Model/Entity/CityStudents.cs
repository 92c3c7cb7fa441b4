using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 各地市考生人数
    /// </summary>
    [Serializable]
    public class CityStudents
    {
        public string CityName { get; set; }
        public int Count { get; set; }
    }
}
