// Replacement of the maker's in-house library Framework (fluent property setter).
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Framework
{
    public static class FluentExtensions
    {
        /// <summary>
        /// 设置 selector 指向的属性并返回对象本身：new X().FluentSetProperty(m => m.Id, 3)。
        /// 值的类型与属性不同时转换：枚举之间按 int 值，其余用 Convert.ChangeType。
        /// </summary>
        public static T FluentSetProperty<T>(this T obj, Expression<Func<T, object>> selector, object value)
        {
            Expression body = selector.Body;
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            var member = body as MemberExpression;
            var prop = member == null ? null : member.Member as PropertyInfo;
            if (prop == null)
                throw new ArgumentException("selector must name a property", "selector");
            Type t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            if (value != null && !t.IsInstanceOfType(value))
                value = t.IsEnum ? Enum.ToObject(t, Convert.ToInt64(value)) : Convert.ChangeType(value, t);
            prop.SetValue(obj, value, null);
            return obj;
        }
    }
}
