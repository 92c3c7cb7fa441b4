using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 各地市考点开考数
    /// </summary>
    [Serializable]
    public class ExamCenterOpenStatus
    {
        public string CityName { get; set; }
        public int OpenCount { get; set; }
    }
}
