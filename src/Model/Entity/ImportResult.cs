using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 一次导入的记录及导入得到的试题
    /// </summary>
    [Serializable]
    public class ImportResult
    {
        public ImportInfo ImportInfo { get; set; }
        public List<Problem> Problems { get; set; }
    }
}
