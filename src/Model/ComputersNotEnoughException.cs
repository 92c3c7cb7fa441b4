using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 考点机位数不足
    /// </summary>
    [Serializable]
    public class ComputersNotEnoughException : Exception
    {
        public ComputersNotEnoughException(string message)
            : base(message)
        {
        }
    }
}
