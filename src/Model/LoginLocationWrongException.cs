using System;

namespace BELDARIO.Exam.Model
{
    /// <summary>
    /// 登录地点不对（如考点管理员须在中心网站登录），Url 为应去的登录地址
    /// </summary>
    [Serializable]
    public class LoginLocationWrongException : Exception
    {
        public LoginLocationWrongException(string url, string message)
            : base(message)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
