using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BELDARIO.Exam.Enum
{
    /// <summary>
    /// Display text of an enum value: the [Description] of a member with that value, else the
    /// first Chinese member name with that value, else the member name.
    /// </summary>
    public static class EnumDescription
    {
        public class EnumInfo
        {
            public string EnumValue { get; set; }
            public string Description { get; set; }
        }

        public static string ToDescription(this System.Enum value)
        {
            if (value == null)
                return "";
            string chineseName = null;
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!value.Equals(field.GetValue(null)))
                    continue;
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                    return attribute.Description;
                if (chineseName == null && field.Name.Any(c => c > 127))
                    chineseName = field.Name;
            }
            return chineseName ?? value.ToString();
        }

        /// <summary>One entry per distinct value, in declaration order; EnumValue is the number.</summary>
        public static List<EnumInfo> GetEnumInfo(Type type)
        {
            var result = new List<EnumInfo>();
            var seen = new HashSet<long>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var value = (System.Enum)field.GetValue(null);
                long number = Convert.ToInt64(value);
                if (seen.Add(number))
                    result.Add(new EnumInfo { EnumValue = number.ToString(), Description = value.ToDescription() });
            }
            return result;
        }
    }
}
