// Replacement of the maker's in-house library Framework.Model (Filter base, Range, PropertyException).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Framework.Model
{
    /// <summary>
    /// 所有 Filter_Xxx 的基类。GetCriterions() 用反射读取已赋值（非 null）的公共属性，按属性名生成条件：
    /// Prop 等于；集合属性 IN 单数列（Ids→Id, SchoolIds→SchoolId, Classes→Classe）；后缀 _NE/_NotEqa/_NOT 不等于，
    /// _NotIn/_NI 不在其中，_GE/_LE/_GT/_LT 比较，_IsNull 或 IsNull（true 为空 / false 非空），
    /// _LtMch/_LfMh 以值开头，_RtMch 以值结尾，_RtNotMch 不以值结尾；_Cur 是列名的一部分（ClassID_Cur），
    /// _Cur_NI 为 _Cur 列的不在其中；Range&lt;T&gt; 属性为 Between（属性名末尾的 Range 不计入列名：BackUpTimeRange→BackUpTime）。枚举按 int 值。[Field("列名")] 指定列名。
    /// </summary>
    [Serializable]
    public abstract class Filter
    {
        // 按顺序匹配（长的在前）
        private static readonly string[] Suffixes =
        {
            "_Cur_NI", "_RtNotMch", "_NotEqa", "_IsNull", "_NotIn", "_LtMch", "_RtMch", "_LfMh",
            "IsNull", "_NOT", "_NE", "_NI", "_GE", "_LE", "_GT", "_LT"
        };

        public virtual List<Criterion> GetCriterions()
        {
            var result = new List<Criterion>();
            foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                    continue;
                object value = prop.GetValue(this, null);
                if (value == null)
                    continue;
                Criterion c = ToCriterion(prop, value);
                if (c != null)
                    result.Add(c);
            }
            return result;
        }

        public Query ConvertToQuery()
        {
            var query = new Query();
            query.AddAndCriterion(GetCriterions());
            return query;
        }

        /// <summary>把所有可写属性恢复为默认值（null）</summary>
        public void Clear()
        {
            foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite || prop.GetIndexParameters().Length > 0)
                    continue;
                Type t = prop.PropertyType;
                prop.SetValue(this, t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null, null);
            }
        }

        private static Criterion ToCriterion(PropertyInfo prop, object value)
        {
            string name = prop.Name;
            string suffix = Suffixes.FirstOrDefault(s => name.Length > s.Length && name.EndsWith(s, StringComparison.Ordinal));
            if (suffix == "IsNull" && !(value is bool))
                suffix = null;
            string baseName = suffix == null ? name : name.Substring(0, name.Length - suffix.Length);
            bool isList = value is IEnumerable && !(value is string) && !(value is byte[]);

            string field;
            var attr = (FieldAttribute)Attribute.GetCustomAttribute(prop, typeof(FieldAttribute));
            if (attr != null)
                field = attr.Name;
            else if (value is IRange && suffix == null && name.EndsWith("Range", StringComparison.Ordinal) && name.Length > 5)
                field = name.Substring(0, name.Length - 5);
            else if (suffix == "_Cur_NI")
                field = Singular(baseName) + "_Cur";
            else if (isList)
                field = baseName.EndsWith("_Cur", StringComparison.Ordinal)
                    ? Singular(baseName.Substring(0, baseName.Length - 4)) + "_Cur"
                    : Singular(baseName);
            else
                field = baseName;

            if (value is IRange)
            {
                var range = (IRange)value;
                if (range.Min == null && range.Max == null)
                    return null;
                return new Criterion(field, CriterionOperator.Between, ToValue(range.Min), ToValue(range.Max));
            }

            switch (suffix)
            {
                case "_IsNull":
                case "IsNull":
                    return new Criterion(field, Convert.ToBoolean(value) ? CriterionOperator.IsNull : CriterionOperator.IsNotNull);
                case "_Cur_NI":
                case "_NotIn":
                case "_NI":
                    return new Criterion(field, isList ? CriterionOperator.NotIn : CriterionOperator.NotEqual, ToValue(value));
                case "_NE":
                case "_NotEqa":
                case "_NOT":
                    return new Criterion(field, isList ? CriterionOperator.NotIn : CriterionOperator.NotEqual, ToValue(value));
                case "_GE":
                    return new Criterion(field, CriterionOperator.GreaterOrEqual, ToValue(value));
                case "_LE":
                    return new Criterion(field, CriterionOperator.LessOrEqual, ToValue(value));
                case "_GT":
                    return new Criterion(field, CriterionOperator.Greater, ToValue(value));
                case "_LT":
                    return new Criterion(field, CriterionOperator.Less, ToValue(value));
                case "_LtMch":
                case "_LfMh":
                    return new Criterion(field, CriterionOperator.Like, value + "%");
                case "_RtMch":
                    return new Criterion(field, CriterionOperator.Like, "%" + value);
                case "_RtNotMch":
                    return new Criterion(field, CriterionOperator.NotLike, "%" + value);
                default:
                    return new Criterion(field, isList ? CriterionOperator.In : CriterionOperator.Equal, ToValue(value));
            }
        }

        /// <summary>复数属性名变为单数列名：Ids→Id，Categories→Category，Classes→Classe；以 ss 结尾的不变</summary>
        private static string Singular(string name)
        {
            if (name.EndsWith("ies", StringComparison.Ordinal))
                return name.Substring(0, name.Length - 3) + "y";
            if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && !name.EndsWith("ss", StringComparison.OrdinalIgnoreCase))
                return name.Substring(0, name.Length - 1);
            return name;
        }

        /// <summary>枚举转 int；集合逐项转换成 List&lt;object&gt;</summary>
        private static object ToValue(object value)
        {
            if (value == null)
                return null;
            if (value is Enum)
                return Convert.ToInt32(value);
            if (value is IEnumerable && !(value is string) && !(value is byte[]))
                return ((IEnumerable)value).Cast<object>().Select(ToValue).ToList();
            return value;
        }
    }

    internal interface IRange
    {
        object Min { get; }
        object Max { get; }
    }

    /// <summary>
    /// 取值范围（含两端）。Min/Max 声明为 object：调用方可以赋字符串形式的数值（如设置项 "0.3"），
    /// setter 把它转换成 T 保存，读取时得到 T 的值（未赋值为 null）。
    /// </summary>
    [Serializable]
    public class Range<T> : IRange
    {
        private object _min;
        private object _max;

        public object Min
        {
            get { return _min; }
            set { _min = ToT(value); }
        }

        public object Max
        {
            get { return _max; }
            set { _max = ToT(value); }
        }

        private static object ToT(object value)
        {
            if (value == null || value is T)
                return value;
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is string && string.IsNullOrWhiteSpace((string)value))
                return null;
            return Convert.ChangeType(value, t);
        }
    }

    /// <summary>实体属性值不合法时抛出</summary>
    [Serializable]
    public class PropertyException : Exception
    {
        public PropertyException(string message)
            : base(message)
        {
        }
    }
}
