using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 加密狗验证失败
    /// </summary>
    [Serializable]
    public class SoftDogException : Exception
    {
        public SoftDogException()
        {
        }
    }
}
