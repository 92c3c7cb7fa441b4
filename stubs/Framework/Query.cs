// Replacement of the maker's in-house library Framework.Model (Query, OrderByClause, Criterion).
using System;
using System.Collections.Generic;

namespace Framework.Model
{
    /// <summary>
    /// 查询条件：And 条件组、Or 条件组与排序。数据层把它转换成带参数的 SQL。
    /// WHERE = (And 条件以 AND 连接) QueryOperator (Or 条件以 OR 连接)；只有一组时只用该组。
    /// 排序 = 显式排序子句，然后 IsRandom 时随机，然后按 OrderByIdAsc 以 Id 升/降序（null 不按 Id 排序）。
    /// </summary>
    [Serializable]
    public class Query
    {
        public enum Enum_QueryOperator
        {
            And,
            Or,
            and = And
        }

        /// <param name="isRandom">true：结果按随机顺序（组卷抽题）</param>
        /// <param name="orderByIdAsc">true 按 Id 升序（默认），false 按 Id 降序（取最新），null 不按 Id 排序</param>
        public Query(bool isRandom = false, bool? orderByIdAsc = true)
        {
            IsRandom = isRandom;
            OrderByIdAsc = orderByIdAsc;
            AndCriterias = new List<Criterion>();
            OrCriterias = new List<Criterion>();
            OrderByClauses = new List<OrderByClause>();
            QueryOperator = Enum_QueryOperator.And;
        }

        public Query(List<OrderByClause> orderByClauses)
            : this()
        {
            if (orderByClauses != null)
                OrderByClauses.AddRange(orderByClauses);
        }

        public bool IsRandom { get; private set; }

        public bool? OrderByIdAsc { get; private set; }

        public List<Criterion> AndCriterias { get; private set; }

        public List<Criterion> OrCriterias { get; private set; }

        public List<OrderByClause> OrderByClauses { get; private set; }

        /// <summary>And 条件组与 Or 条件组之间的连接方式</summary>
        public Enum_QueryOperator QueryOperator { get; set; }

        public void AddAndCriterion(IEnumerable<Criterion> criterions)
        {
            if (criterions != null)
                AndCriterias.AddRange(criterions);
        }

        public void AddAndCriterion(Criterion criterion)
        {
            if (criterion != null)
                AndCriterias.Add(criterion);
        }

        public void AddOrCriterion(IEnumerable<Criterion> criterions)
        {
            if (criterions != null)
                OrCriterias.AddRange(criterions);
        }

        public void AddOrCriterion(Criterion criterion)
        {
            if (criterion != null)
                OrCriterias.Add(criterion);
        }

        public void AddOrderByClause(OrderByClause clause)
        {
            if (clause != null)
                OrderByClauses.Add(clause);
        }
    }

    public enum SortOrder
    {
        Unspecified = -1,
        Ascending = 0,
        Descending = 1
    }

    [Serializable]
    public class OrderByClause
    {
        public OrderByClause(string field, bool asc = true)
        {
            Field = field;
            Asc = asc;
        }

        public OrderByClause(string field, SortOrder sortOrder)
            : this(field, sortOrder != SortOrder.Descending)
        {
        }

        public string Field { get; private set; }

        public bool Asc { get; private set; }
    }

    public enum CriterionOperator
    {
        Equal,
        NotEqual,
        In,
        NotIn,
        GreaterOrEqual,
        LessOrEqual,
        Greater,
        Less,
        IsNull,
        IsNotNull,
        Like,
        NotLike,
        Between,
        Sql
    }

    /// <summary>
    /// 一个列条件。Field 为列名（不区分大小写）；In/NotIn 的 Value 为集合；Like/NotLike 的 Value 是含 % 的完整模式；
    /// Between 用 Value（下限）与 Value2（上限），任一为 null 时只按另一端比较；Sql 为不带参数的原始 SQL 条件。
    /// </summary>
    [Serializable]
    public class Criterion
    {
        public string Field;
        public CriterionOperator Operator;
        public object Value;
        public object Value2;
        public string Sql;

        public Criterion(string field, CriterionOperator op, object value = null, object value2 = null)
        {
            Field = field;
            Operator = op;
            Value = value;
            Value2 = value2;
        }
    }

    /// <summary>给过滤器属性指定列名（命名规则推不出列名时使用）</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAttribute : Attribute
    {
        public FieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
