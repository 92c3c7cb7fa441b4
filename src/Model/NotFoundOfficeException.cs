using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 找不到 Office（Word）组件
    /// </summary>
    [Serializable]
    public class NotFoundOfficeException : Exception
    {
        public NotFoundOfficeException()
        {
        }
    }
}
