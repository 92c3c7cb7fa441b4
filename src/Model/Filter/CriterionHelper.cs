using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    /// <summary>
    /// For filters with properties that are not plain column tests: they take the base's criteria
    /// without those properties and add their own.
    /// </summary>
    internal static class CriterionHelper
    {
        /// <summary>
        /// Calls the base's GetCriterions with the named properties set to null, then sets them back,
        /// so the base makes no criterion of its own for them.
        /// </summary>
        public static List<Criterion> BaseWithout(Framework.Model.Filter filter, Func<List<Criterion>> baseCriterions, params string[] names)
        {
            var props = names.Select(name => filter.GetType().GetProperty(name)).ToArray();
            var values = props.Select(p => p.GetValue(filter, null)).ToArray();
            try
            {
                foreach (var p in props)
                {
                    p.SetValue(filter, null, null);
                }
                return baseCriterions();
            }
            finally
            {
                for (int i = 0; i < props.Length; i++)
                {
                    props[i].SetValue(filter, values[i], null);
                }
            }
        }

        /// <summary>
        /// Adds "the column is none of the values"; an empty list adds nothing.
        /// </summary>
        public static void AddNotIn<T>(List<Criterion> criterions, string field, IEnumerable<T> values)
        {
            var list = values.ToList();
            if (list.Count > 0)
            {
                criterions.Add(new Criterion(field, CriterionOperator.NotIn, list));
            }
        }
    }
}
