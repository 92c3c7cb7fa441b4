using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 所需文件不存在（如导入工具）
    /// </summary>
    [Serializable]
    public class FileExistException : Exception
    {
        public FileExistException(string message)
            : base(message)
        {
        }
    }
}
