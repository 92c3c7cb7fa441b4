using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题附件
    /// </summary>
    [Serializable]
    public class ProblemAttach
    {
        public int? Id { get; set; }
        public string FilePath { get; set; }
        public byte[] ProblemAttachment { get; set; }
        public int? ProblemID { get; set; }
    }
}
