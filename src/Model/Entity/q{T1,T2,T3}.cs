using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考试的 Id、名称与及格分
    /// </summary>
    [Serializable]
    public class q<T1, T2, T3>
    {
        public q(T1 id, T2 name, T3 passScore)
        {
            this.id = id;
            this.name = name;
            this.passScore = passScore;
        }

        public T1 id { get; set; }
        public T2 name { get; set; }
        public T3 passScore { get; set; }
    }
}
