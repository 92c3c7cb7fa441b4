using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 实操成绩导出记录
    /// </summary>
    [Serializable]
    public class SubScoreExportInfo
    {
        public int? Id { get; set; }
        public DateTime? ExportTime { get; set; }
        public string IDCard { get; set; }
        public DateTime? SubPassTime { get; set; }
    }
}
