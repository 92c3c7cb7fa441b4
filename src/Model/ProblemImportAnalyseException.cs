using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 导入工具分析 Word 文件失败
    /// </summary>
    [Serializable]
    public class ProblemImportAnalyseException : Exception
    {
        public ProblemImportAnalyseException(string message)
            : base(message)
        {
        }
    }
}
