using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试卷的标准属性
    /// </summary>
    [Serializable]
    public class PaperStandardProperty
    {
        public PaperStandardProperty()
        {
        }

        /// <summary>
        /// 取试卷的标准属性（Id 为试卷的 MetaID）
        /// </summary>
        public PaperStandardProperty(Paper paper)
        {
            Id = paper.MetaID;
            PaperID = paper.Id;
            Author = paper.Author;
        }

        public int? Id { get; set; }
        public int? PaperID { get; set; }
        public string Author { get; set; }
    }
}
