using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 难度比例
    /// </summary>
    [Serializable]
    public class DifficultyProportion
    {
        public int Easy { get; set; }
        public int General { get; set; }
        public int Hard { get; set; }
        public int EasyCount { get; set; }
        public int GeneralCount { get; set; }
        public int HardCount { get; set; }
    }
}
