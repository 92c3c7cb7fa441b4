using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 组卷方案（表 PaperParam）；方案内容以 Json 存在 PaperParamSolution 中
    /// </summary>
    [Serializable]
    public class PaperParamBasic
    {
        public PaperParamBasic()
        {
        }

        public PaperParamBasic(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public Enum_PaperParamType? ParamType { get; set; }
        public Enum_State? State { get; set; }
        public int? AuthorID { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string GUID { get; set; }
        public int? UsedTimes { get; set; }
        public int? UseageID { get; set; }
        public int? PaperScore { get; set; }
        public bool? IsVague { get; set; }
        public string PaperParamSolution { get; set; }
    }
}
