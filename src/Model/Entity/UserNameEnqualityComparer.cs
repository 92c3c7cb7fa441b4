using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 按用户名判断是否同一用户
    /// </summary>
    public class UserNameEnqualityComparer : IEqualityComparer<UserInfo>
    {
        public bool Equals(UserInfo x, UserInfo y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.UserName == y.UserName;
        }

        public int GetHashCode(UserInfo obj)
        {
            return obj.UserName == null ? 0 : obj.UserName.GetHashCode();
        }
    }
}
