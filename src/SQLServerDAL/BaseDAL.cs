using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;
using Framework.Model;
using Framework.SQL;
using Npgsql;

namespace BELDARIO.Exam.SQLServerDAL
{
    /// <summary>
    /// 当前使用的数据库连接串（Npgsql 连接串），由 SystemBiz.SetUsingDB 设置。
    /// </summary>
    public static class ConnectionClass
    {
        public static string ConnectionString { get; set; }
    }

    /// <summary>
    /// 数据访问基础：实体属性对应表/视图中同名（小写）的列，表中没有的属性忽略；枚举按 int 存取，
    /// 布尔值按列类型存为 boolean 或 0/1。列信息第一次使用时从 information_schema 读取并缓存。
    /// 所有值都以参数传入。这里放通用的重载（字段列表为 IEnumerable&lt;string&gt;、总数为 out 的分页）；
    /// BaseDAL&lt;T&gt; 放更具体的重载（单个字段名、params 字段、总数为 ref 的分页）。C# 先在派生类中找可用的重载，
    /// 所以 FindBy(q, null, false) 选 BaseDAL 中的 (Query, string, bool)，而 ref/out 两种分页能同名共存。
    /// </summary>
    public abstract class DALBase<T> where T : class, new()
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> ColumnCache =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>T 的可映射属性（简单类型、可读写），按小写列名分组</summary>
        private static readonly Dictionary<string, PropertyInfo[]> PropertyMap = typeof(T)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
            .GroupBy(p => p.Name.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => g.ToArray());

        protected DALBase(string tableName)
        {
            TableName = (tableName ?? typeof(T).Name).ToLowerInvariant();
        }

        /// <summary>表或视图名（小写）</summary>
        protected string TableName { get; private set; }

        /// <summary>读取方式；PostgreSQL 下不影响结果</summary>
        public Enum_ReadType ReadType { get; set; }

        #region 通用重载

        public List<T> FindBy(Query query, IEnumerable<string> fields)
        {
            return Select(query, fields, false, null, 0, null);
        }

        public List<T> FindBy(Query query, IEnumerable<string> fields, bool isDistinct)
        {
            return Select(query, fields, isDistinct, null, 0, null);
        }

        public List<T> FindBy(Query query, IEnumerable<string> fields, bool isDistinct, int commandTimeout)
        {
            return Select(query, fields, isDistinct, null, 0, commandTimeout);
        }

        public List<T> FindBy(Query query, int top, IEnumerable<string> fields)
        {
            return Select(query, fields, false, top > 0 ? top : (int?)null, 0, null);
        }

        public T FindBy(int id, IEnumerable<string> fields)
        {
            return FindById(id, fields, false);
        }

        public T FindBy(int id, IEnumerable<string> fields, bool isDistinct)
        {
            return FindById(id, fields, isDistinct);
        }

        /// <summary>分页：startRow 从 1 开始，rows 为本页行数，total 为符合条件的总数</summary>
        public List<T> FindBy(Query query, int startRow, int rows, out int total)
        {
            return Page(query, startRow, rows, out total, null, false);
        }

        public List<T> FindBy(Query query, int startRow, int rows, out int total, IEnumerable<string> fields)
        {
            return Page(query, startRow, rows, out total, fields, false);
        }

        public List<T> FindBy(int startRow, int rows, out int total, Query query, IEnumerable<string> fields = null)
        {
            return Page(query, startRow, rows, out total, fields, false);
        }

        public List<T> FindAll(IEnumerable<string> fields)
        {
            return Select(null, fields, false, null, 0, null);
        }

        public List<T> FindAll(IEnumerable<string> fields, bool isDistinct)
        {
            return Select(null, fields, isDistinct, null, 0, null);
        }

        public List<T> FindAll(IEnumerable<string> fields, bool isDistinct, int commandTimeout)
        {
            return Select(null, fields, isDistinct, null, 0, commandTimeout);
        }

        public List<T> FindAll(int startRow, int rows, out int total)
        {
            return Page(null, startRow, rows, out total, null, false);
        }

        #endregion

        #region 查询

        protected T FindById(int id, IEnumerable<string> fields, bool isDistinct)
        {
            var query = new Query(false, null);
            query.AddAndCriterion(new Criterion("id", CriterionOperator.Equal, id));
            return Select(query, fields, isDistinct, 1, 0, null).FirstOrDefault();
        }

        protected List<T> Page(Query query, int startRow, int rows, out int total, IEnumerable<string> fields, bool isDistinct)
        {
            total = isDistinct ? CountDistinct(query, SelectColumns(fields)) : CountRows(query);
            return Select(query, fields, isDistinct, Math.Max(rows, 0), Math.Max(startRow - 1, 0), null);
        }

        protected List<T> Select(Query query, IEnumerable<string> fields, bool isDistinct, int? limit, int offset, int? commandTimeout)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                List<string> cols = SelectColumns(fields);
                var sql = new StringBuilder("SELECT ");
                if (isDistinct)
                    sql.Append("DISTINCT ");
                sql.Append(string.Join(", ", cols.Select(Quote)));
                sql.Append(" FROM ").Append(Quote(TableName));
                sql.Append(Where(query, cmd));
                sql.Append(OrderBy(query, isDistinct ? cols : null));
                if (limit != null)
                    sql.Append(" LIMIT ").Append(limit.Value);
                if (offset > 0)
                    sql.Append(" OFFSET ").Append(offset);
                cmd.CommandText = sql.ToString();
                if (commandTimeout != null)
                    cmd.CommandTimeout = commandTimeout.Value;
                return Read(cmd);
            }
        }

        protected int CountRows(Query query)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM " + Quote(TableName) + Where(query, cmd);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        protected int CountDistinct(Query query, IEnumerable<string> columns)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + string.Join(", ", columns.Select(Quote)) +
                    " FROM " + Quote(TableName) + Where(query, cmd) + ") AS d";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>执行一条 PostgreSQL 查询并按列名映射成实体（供各 DAL 的专用方法使用）</summary>
        protected List<T> SelectSql(string sql, params NpgsqlParameter[] parameters)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(parameters);
                return Read(cmd);
            }
        }

        private List<T> Read(NpgsqlCommand cmd)
        {
            var result = new List<T>();
            using (var reader = cmd.ExecuteReader())
            {
                var props = new PropertyInfo[reader.FieldCount][];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo[] p;
                    PropertyMap.TryGetValue(reader.GetName(i).ToLowerInvariant(), out p);
                    props[i] = p;
                }
                while (reader.Read())
                {
                    var entity = new T();
                    for (int i = 0; i < props.Length; i++)
                    {
                        if (props[i] == null || reader.IsDBNull(i))
                            continue;
                        object value = reader.GetValue(i);
                        foreach (var p in props[i])
                            p.SetValue(entity, FromDb(value, p.PropertyType), null);
                    }
                    result.Add(entity);
                }
            }
            return result;
        }

        #endregion

        #region 写入

        protected int Insert(NpgsqlConnection conn, T entity, bool isIdIgnore, out bool explicitId)
        {
            var values = Values(entity);
            explicitId = !isIdIgnore && values.ContainsKey("id");
            if (!explicitId)
                values.Remove("id");
            using (var cmd = conn.CreateCommand())
            {
                var sql = new StringBuilder("INSERT INTO ").Append(Quote(TableName));
                if (values.Count == 0)
                    sql.Append(" DEFAULT VALUES");
                else
                {
                    sql.Append(" (").Append(string.Join(", ", values.Keys.Select(Quote))).Append(") VALUES (");
                    sql.Append(string.Join(", ", values.Select(kv => AddParameter(cmd, kv.Value, kv.Key)))).Append(")");
                }
                bool hasId = Columns.ContainsKey("id");
                if (hasId)
                    sql.Append(" RETURNING ").Append(Quote("id"));
                cmd.CommandText = sql.ToString();
                if (!hasId)
                    return cmd.ExecuteNonQuery();
                int id = Convert.ToInt32(cmd.ExecuteScalar());
                PropertyInfo[] idProps;
                if (PropertyMap.TryGetValue("id", out idProps))
                    foreach (var p in idProps)
                        p.SetValue(entity, FromDb(id, p.PropertyType), null);
                return id;
            }
        }

        /// <summary>显式写入 Id 后，让自增序列越过已有的最大 Id（Id 可以是 0，如单选题题型）</summary>
        protected void SyncIdSequence(NpgsqlConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT setval(pg_get_serial_sequence(@t, 'id'), GREATEST(m, 1), m >= 1) FROM (SELECT MAX(" + Quote("id") + ") AS m FROM " + Quote(TableName) + ") AS t";
                cmd.Parameters.AddWithValue("t", Quote(TableName));
                cmd.ExecuteScalar();
            }
        }

        /// <summary>只写非 null 的属性；query 为 null 时按实体的 Id 更新</summary>
        protected int Update(NpgsqlConnection conn, T entity, Query query)
        {
            var values = Values(entity);
            object id;
            values.TryGetValue("id", out id);
            values.Remove("id");
            if (values.Count == 0)
                return 0;
            using (var cmd = conn.CreateCommand())
            {
                var sql = new StringBuilder("UPDATE ").Append(Quote(TableName)).Append(" SET ");
                sql.Append(string.Join(", ", values.Select(kv => Quote(kv.Key) + " = " + AddParameter(cmd, kv.Value, kv.Key))));
                if (query == null)
                {
                    if (id == null)
                        throw new ArgumentException("保存时实体的 Id 不能为 null：" + typeof(T).Name);
                    sql.Append(" WHERE ").Append(Quote("id")).Append(" = ").Append(AddParameter(cmd, id, "id"));
                }
                else
                    sql.Append(Where(query, cmd));
                cmd.CommandText = sql.ToString();
                return cmd.ExecuteNonQuery();
            }
        }

        protected int Delete(Query query)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + Quote(TableName) + Where(query, cmd);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>实体中非 null 且表中有对应列的属性值（同一列有几个属性时取第一个非 null 的）</summary>
        private Dictionary<string, object> Values(T entity)
        {
            var result = new Dictionary<string, object>();
            foreach (var kv in PropertyMap)
            {
                if (!Columns.ContainsKey(kv.Key))
                    continue;
                foreach (var p in kv.Value)
                {
                    object v = p.GetValue(entity, null);
                    if (v != null)
                    {
                        result[kv.Key] = v;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>执行一组写操作：同一连接；没有环境事务时放在一个本地事务中</summary>
        protected void InTransaction(Action<NpgsqlConnection> work)
        {
            using (var conn = Open())
            {
                if (Transaction.Current != null)
                {
                    work(conn);
                    return;
                }
                using (var tran = conn.BeginTransaction())
                {
                    work(conn);
                    tran.Commit();
                }
            }
        }

        #endregion

        #region SQL 组装

        /// <summary>表/视图的列（小写列名 → data_type）</summary>
        protected Dictionary<string, string> Columns
        {
            get
            {
                string key = ConnectionClass.ConnectionString + "|" + TableName;
                Dictionary<string, string> cols;
                if (ColumnCache.TryGetValue(key, out cols))
                    return cols;
                cols = new Dictionary<string, string>();
                // 列信息不随事务变化：用不加入环境事务的连接读取，免得在事务中多开一个连接而升级为分布式事务
                using (var conn = new NpgsqlConnection(ConnectionClass.ConnectionString + ";Enlist=false"))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    cmd.CommandText = "SELECT column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @t";
                    cmd.Parameters.AddWithValue("t", TableName);
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            cols[reader.GetString(0).ToLowerInvariant()] = reader.GetString(1);
                }
                if (cols.Count == 0)
                    throw new InvalidOperationException("数据库中没有表或视图 " + TableName);
                ColumnCache[key] = cols;
                return cols;
            }
        }

        private List<string> SelectColumns(IEnumerable<string> fields)
        {
            var cols = Columns;
            List<string> result = fields == null ? new List<string>()
                : fields.Where(f => f != null).Select(f => f.ToLowerInvariant()).Where(cols.ContainsKey).Distinct().ToList();
            if (result.Count == 0)
                result = cols.Keys.Where(PropertyMap.ContainsKey).ToList();
            if (result.Count == 0)
                result = cols.Keys.ToList();
            return result;
        }

        protected string Column(string field)
        {
            string col = (field ?? "").Trim().Trim('[', ']', '"').ToLowerInvariant();
            if (!Columns.ContainsKey(col))
                throw new InvalidOperationException("表或视图 " + TableName + " 中没有列 " + field);
            return col;
        }

        protected string Where(Query query, NpgsqlCommand cmd)
        {
            if (query == null)
                return "";
            string and = string.Join(" AND ", query.AndCriterias.Select(c => Condition(c, cmd)));
            string or = string.Join(" OR ", query.OrCriterias.Select(c => Condition(c, cmd)));
            string where;
            if (and.Length > 0 && or.Length > 0)
                where = "(" + and + ") " + (query.QueryOperator == Query.Enum_QueryOperator.Or ? "OR" : "AND") + " (" + or + ")";
            else
                where = and.Length > 0 ? and : or;
            return where.Length > 0 ? " WHERE " + where : "";
        }

        private string Condition(Criterion c, NpgsqlCommand cmd)
        {
            if (c.Operator == CriterionOperator.Sql)
                return "(" + SqlHelper.ToPostgreSql(c.Sql) + ")";
            string col = Column(c.Field);
            string type = Columns[col];
            string q = Quote(col);
            switch (c.Operator)
            {
                case CriterionOperator.IsNull:
                    return q + " IS NULL";
                case CriterionOperator.IsNotNull:
                    return q + " IS NOT NULL";
                case CriterionOperator.Equal:
                case CriterionOperator.NotEqual:
                    if (c.Value == null)
                        return q + (c.Operator == CriterionOperator.Equal ? " IS NULL" : " IS NOT NULL");
                    if (IsList(c.Value))
                        return InList(q, type, (IEnumerable)c.Value, c.Operator == CriterionOperator.NotEqual, cmd);
                    return q + (c.Operator == CriterionOperator.Equal ? " = " : " <> ") + AddParameter(cmd, c.Value, col);
                case CriterionOperator.In:
                case CriterionOperator.NotIn:
                    IEnumerable list = IsList(c.Value) ? (IEnumerable)c.Value : new[] { c.Value };
                    return InList(q, type, list, c.Operator == CriterionOperator.NotIn, cmd);
                case CriterionOperator.GreaterOrEqual:
                    return q + " >= " + AddParameter(cmd, c.Value, col);
                case CriterionOperator.LessOrEqual:
                    return q + " <= " + AddParameter(cmd, c.Value, col);
                case CriterionOperator.Greater:
                    return q + " > " + AddParameter(cmd, c.Value, col);
                case CriterionOperator.Less:
                    return q + " < " + AddParameter(cmd, c.Value, col);
                case CriterionOperator.Like:
                case CriterionOperator.NotLike:
                    // SQL Server 默认排序规则下 LIKE 不区分大小写
                    return (IsText(type) ? q : "CAST(" + q + " AS text)") + (c.Operator == CriterionOperator.Like ? " ILIKE " : " NOT ILIKE ")
                        + AddParameter(cmd, Convert.ToString(c.Value, CultureInfo.InvariantCulture), null);
                case CriterionOperator.Between:
                    if (c.Value == null && c.Value2 == null)
                        return "1 = 1";
                    if (c.Value == null)
                        return q + " <= " + AddParameter(cmd, c.Value2, col);
                    if (c.Value2 == null)
                        return q + " >= " + AddParameter(cmd, c.Value, col);
                    return q + " BETWEEN " + AddParameter(cmd, c.Value, col) + " AND " + AddParameter(cmd, c.Value2, col);
            }
            throw new NotSupportedException(c.Operator.ToString());
        }

        private string InList(string q, string type, IEnumerable values, bool not, NpgsqlCommand cmd)
        {
            var items = values.Cast<object>().Where(v => v != null).ToList();
            if (items.Count == 0)
                return not ? "1 = 1" : "1 = 0";
            Type clr = ClrType(type);
            string left = q;
            if (clr == null)
            {
                clr = typeof(string);
                left = "CAST(" + q + " AS text)";
            }
            Array array = Array.CreateInstance(clr, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(clr == typeof(string) ? Convert.ToString(ToDb(items[i], type), CultureInfo.InvariantCulture) : ToDb(items[i], type), i);
            string p = AddParameter(cmd, array, null);
            return not ? "NOT (" + left + " = ANY(" + p + "))" : left + " = ANY(" + p + ")";
        }

        private string OrderBy(Query query, List<string> distinctColumns)
        {
            if (query == null)
                return "";
            var items = new List<string>();
            var used = new HashSet<string>();
            foreach (var clause in query.OrderByClauses)
            {
                string col = Column(clause.Field);
                if (used.Add(col) && (distinctColumns == null || distinctColumns.Contains(col)))
                    items.Add(Quote(col) + (clause.Asc ? " ASC" : " DESC"));
            }
            if (query.IsRandom && distinctColumns == null)
                items.Add("random()");
            if (query.OrderByIdAsc != null && Columns.ContainsKey("id") && used.Add("id") && (distinctColumns == null || distinctColumns.Contains("id")))
                items.Add(Quote("id") + (query.OrderByIdAsc.Value ? " ASC" : " DESC"));
            return items.Count == 0 ? "" : " ORDER BY " + string.Join(", ", items);
        }

        /// <summary>加一个参数，返回占位符；column 不为 null 时按该列的类型转换值</summary>
        private string AddParameter(NpgsqlCommand cmd, object value, string column)
        {
            string name = "p" + cmd.Parameters.Count;
            object v = column == null ? value : ToDb(value, Columns[column]);
            cmd.Parameters.AddWithValue(name, v ?? DBNull.Value);
            return "@" + name;
        }

        protected static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        protected NpgsqlConnection Open()
        {
            return Framework.SQL.SqlHelper.Open(ConnectionClass.ConnectionString);
        }

        #endregion

        #region 类型转换

        private static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(TimeSpan) || t == typeof(DateTimeOffset);
        }

        private static bool IsList(object value)
        {
            return value is IEnumerable && !(value is string) && !(value is byte[]);
        }

        private static bool IsText(string dataType)
        {
            return dataType == "text" || dataType == "character varying" || dataType == "character";
        }

        private static Type ClrType(string dataType)
        {
            switch (dataType)
            {
                case "integer": return typeof(int);
                case "smallint": return typeof(short);
                case "bigint": return typeof(long);
                case "boolean": return typeof(bool);
                case "numeric": return typeof(decimal);
                case "real": return typeof(float);
                case "double precision": return typeof(double);
                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone": return typeof(DateTime);
                case "uuid": return typeof(Guid);
                case "text":
                case "character varying":
                case "character": return typeof(string);
                default: return null;
            }
        }

        /// <summary>把 .NET 值转换成该列类型对应的值</summary>
        protected static object ToDb(object value, string dataType)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            if (value is System.Enum)
                value = Convert.ToInt64(value, inv);
            switch (dataType)
            {
                case "integer":
                    return value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt32(value, inv);
                case "smallint":
                    return value is bool ? (short)((bool)value ? 1 : 0) : Convert.ToInt16(value, inv);
                case "bigint":
                    return value is bool ? ((bool)value ? 1L : 0L) : Convert.ToInt64(value, inv);
                case "boolean":
                    if (value is bool)
                        return value;
                    if (value is string)
                        return (string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase);
                    return Convert.ToInt64(value, inv) != 0;
                case "numeric":
                    return Convert.ToDecimal(value, inv);
                case "real":
                    return Convert.ToSingle(value, inv);
                case "double precision":
                    return Convert.ToDouble(value, inv);
                case "text":
                case "character varying":
                case "character":
                    return value as string ?? Convert.ToString(value, inv);
                case "date":
                case "timestamp without time zone":
                    return value is DateTime ? value : Convert.ToDateTime(value, CultureInfo.CurrentCulture);
                case "timestamp with time zone":
                    DateTime dt = value is DateTime ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.CurrentCulture);
                    return dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
                case "uuid":
                    return value is Guid ? value : Guid.Parse(value.ToString());
                default:
                    return value;
            }
        }

        /// <summary>把读出的值转换成属性类型</summary>
        protected static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
                return null;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value))
                return value;
            var inv = CultureInfo.InvariantCulture;
            if (t.IsEnum)
                return value is string ? System.Enum.Parse(t, (string)value) : System.Enum.ToObject(t, Convert.ToInt64(value, inv));
            if (t == typeof(bool))
                return value is string ? ((string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(value, inv) != 0;
            if (t == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (t == typeof(string))
                return Convert.ToString(value, inv);
            if (t == typeof(DateTime) && value is DateTimeOffset)
                return ((DateTimeOffset)value).LocalDateTime;
            return Convert.ChangeType(value, t, inv);
        }

        #endregion
    }

    /// <summary>
    /// 所有 XxxDAL 的基类：按 Id 或 Query 查询、分页、计数、合计、增删改。表名默认为实体类名。
    /// </summary>
    public class BaseDAL<T> : DALBase<T> where T : class, new()
    {
        public BaseDAL()
            : this(null)
        {
        }

        public BaseDAL(string tableName)
            : base(tableName)
        {
        }

        #region 查询

        public T FindBy(int id)
        {
            return FindById(id, null, false);
        }

        public T FindBy(int id, params string[] fields)
        {
            return FindById(id, fields, false);
        }

        public List<T> FindBy(Query query)
        {
            return Select(query, null, false, null, 0, null);
        }

        public List<T> FindBy(Query query, params string[] fields)
        {
            return Select(query, fields, false, null, 0, null);
        }

        public List<T> FindBy(Query query, int top)
        {
            return Select(query, null, false, top > 0 ? top : (int?)null, 0, null);
        }

        /// <summary>field 为 null 时取全部列；isDistinct 时去重</summary>
        public List<T> FindBy(Query query, string field, bool isDistinct)
        {
            return Select(query, field == null ? null : new[] { field }, isDistinct, null, 0, null);
        }

        /// <summary>分页：startRow 从 1 开始（第 n 页为 rows*(n-1)+1），rows 为本页行数，total 为符合条件的总数</summary>
        public List<T> FindBy(Query query, int startRow, int rows, ref int total)
        {
            return Page(query, startRow, rows, out total, null, false);
        }

        public List<T> FindBy(Query query, int startRow, int rows, ref int total, IEnumerable<string> fields)
        {
            return Page(query, startRow, rows, out total, fields, false);
        }

        public List<T> FindBy(Query query, int startRow, int rows, ref int total, IEnumerable<string> fields, bool isDistinct)
        {
            return Page(query, startRow, rows, out total, fields, isDistinct);
        }

        public List<T> FindAll(params string[] fields)
        {
            return Select(null, fields, false, null, 0, null);
        }

        #endregion

        #region 统计

        public int Count()
        {
            return CountRows(null);
        }

        public int Count(Query query)
        {
            return CountRows(query);
        }

        /// <summary>指定列去重后的行数</summary>
        public int CountWithDistinct(Query query, IEnumerable<string> fields)
        {
            return CountDistinct(query, fields.Select(f => f.ToLowerInvariant()).Where(Columns.ContainsKey).Distinct().ToList());
        }

        /// <summary>在表中计数（与 Count 相同）</summary>
        public int CountInTable(Query query)
        {
            return CountRows(query);
        }

        /// <summary>符合条件的行中某列的合计，没有行时为 0</summary>
        public int Sum(Query query, string field)
        {
            using (var conn = Open())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COALESCE(SUM(" + Quote(Column(field)) + "), 0) FROM " + Quote(TableName) + Where(query, cmd);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        #endregion

        #region 增删改

        /// <summary>新增并返回新 Id（也写回实体的 Id）。isIdIgnore 为 false 且实体带 Id 时按该 Id 插入。</summary>
        public int Add(T entity, bool isIdIgnore = true)
        {
            int id = 0;
            InTransaction(conn =>
            {
                bool explicitId;
                id = Insert(conn, entity, isIdIgnore, out explicitId);
                if (explicitId)
                    SyncIdSequence(conn);
            });
            return id;
        }

        /// <summary>批量新增，返回新增的行数</summary>
        public int Add(IEnumerable<T> entities, bool isIdIgnore = true)
        {
            var list = entities.ToList();
            InTransaction(conn =>
            {
                bool anyExplicit = false;
                foreach (var entity in list)
                {
                    bool explicitId;
                    Insert(conn, entity, isIdIgnore, out explicitId);
                    anyExplicit |= explicitId;
                }
                if (anyExplicit)
                    SyncIdSequence(conn);
            });
            return list.Count;
        }

        /// <summary>按 Id 更新实体中不为 null 的属性</summary>
        public int Save(T entity)
        {
            using (var conn = Open())
                return Update(conn, entity, null);
        }

        /// <summary>把实体中不为 null 的属性（Id 除外）写入符合条件的所有行</summary>
        public int Save(T entity, Query query)
        {
            using (var conn = Open())
                return Update(conn, entity, query ?? new Query());
        }

        public int Save(IEnumerable<T> entities)
        {
            return Save(entities, int.MaxValue);
        }

        /// <summary>逐个按 Id 更新，每 batchSize 个一个事务（有环境事务时都在其中）</summary>
        public int Save(IEnumerable<T> entities, int batchSize)
        {
            int n = 0;
            var list = entities.ToList();
            for (int start = 0; start < list.Count; start += Math.Max(batchSize, 1))
            {
                var batch = list.Skip(start).Take(Math.Max(batchSize, 1)).ToList();
                InTransaction(conn => batch.ForEach(e => n += Update(conn, e, null)));
            }
            return n;
        }

        public int Remove(int id)
        {
            var query = new Query(false, null);
            query.AddAndCriterion(new Criterion("id", CriterionOperator.Equal, id));
            return Delete(query);
        }

        public int Remove(Query query)
        {
            return Delete(query);
        }

        /// <summary>删除全部行</summary>
        public int Remove()
        {
            return Delete(null);
        }

        /// <summary>删除全部行</summary>
        public int RemoveAll()
        {
            return Delete(null);
        }

        #endregion
    }
}
