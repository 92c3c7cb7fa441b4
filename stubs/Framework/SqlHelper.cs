// Replacement of the maker's in-house library Framework.SQL (SqlHelper), running on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using Npgsql;

namespace Framework.SQL
{
    /// <summary>读取方式（PostgreSQL 下两者相同）</summary>
    public enum Enum_ReadType
    {
        SQLTXN,
        History
    }

    /// <summary>
    /// 在 PostgreSQL 上执行业务层给出的 SQL Server 语句。连接串是 Npgsql 连接串。
    /// CommandType.Text：语句先经 ToPostgreSql 转换（[名称] 引用、dbo. 前缀、ISNULL、TOP n、
    /// JudgeManageBLL 中“游标逐行找第一条”的批处理），再发送。
    /// CommandType.StoredProcedure：执行 CALL 名称(@参数1, @参数2, ...)，参数按传入的顺序按位置传递，
    /// 因此数据库里每个按名调用的存储过程都写成 PostgreSQL 的 PROCEDURE（名称小写，参数顺序与调用处一致）。
    /// SqlParameter 转换成同值的 NpgsqlParameter。有环境事务（TransactionScope）时连接自动加入。
    /// </summary>
    public static class SqlHelper
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> readCommitted = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();

        /// <summary>
        /// 打开连接（有环境事务时加入）。环境事务为 Serializable（TransactionScope 的默认）时，该事务在 PostgreSQL 上
        /// 按 READ COMMITTED 运行：SQL Server 在这一级别上让并发的写等待，PostgreSQL 却以 40001 中止事务。
        /// </summary>
        public static NpgsqlConnection Open(string connectionString)
        {
            var conn = new NpgsqlConnection(connectionString);
            conn.Open();
            var tx = Transaction.Current;
            if (tx != null && tx.IsolationLevel == System.Transactions.IsolationLevel.Serializable
                && readCommitted.TryAdd(tx.TransactionInformation.LocalIdentifier, true))
            {
                string id = tx.TransactionInformation.LocalIdentifier;
                tx.TransactionCompleted += (sender, e) => readCommitted.TryRemove(id, out bool _);
                using (var cmd = new NpgsqlCommand("SET TRANSACTION ISOLATION LEVEL READ COMMITTED", conn))
                    cmd.ExecuteNonQuery();
            }
            return conn;
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            return ExecuteNonQuery(connectionString, commandType, commandText, parameters, false);
        }

        /// <param name="useTransaction">true：没有环境事务时在本地事务中执行</param>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, SqlParameter[] parameters, bool useTransaction)
        {
            using (var conn = Open(connectionString))
            {
                NpgsqlTransaction tran = useTransaction && Transaction.Current == null ? conn.BeginTransaction() : null;
                using (var cmd = BuildCommand(conn, commandType, commandText, parameters))
                {
                    cmd.Transaction = tran;
                    int n = cmd.ExecuteNonQuery();
                    if (tran != null)
                        tran.Commit();
                    return n;
                }
            }
        }

        /// <summary>返回第一行第一列；没有行或值为 NULL 时返回 null。bigint 在 int 范围内时返回 int（与 SQL Server 的 COUNT 一致）。</summary>
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (var conn = Open(connectionString))
            {
                using (var cmd = BuildCommand(conn, commandType, commandText, parameters))
                {
                    object v = cmd.ExecuteScalar();
                    if (v == null || v is DBNull)
                        return null;
                    if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue)
                        return (int)(long)v;
                    return v;
                }
            }
        }

        /// <summary>能连接时返回 true；连接失败时抛出异常</summary>
        public static bool TestConnect(string connectionString)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                return true;
            }
        }

        private static NpgsqlCommand BuildCommand(NpgsqlConnection conn, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            var cmd = conn.CreateCommand();
            var ps = (parameters ?? new SqlParameter[0]).Where(p => p != null).ToList();
            if (commandType == CommandType.StoredProcedure)
            {
                var names = new List<string>();
                for (int i = 0; i < ps.Count; i++)
                {
                    names.Add("@p" + i);
                    cmd.Parameters.Add(ToNpgsql(ps[i], "p" + i));
                }
                cmd.CommandText = "CALL " + ProcName(commandText) + "(" + string.Join(", ", names) + ")";
            }
            else
            {
                cmd.CommandText = ToPostgreSql(commandText);
                foreach (var p in ps)
                    cmd.Parameters.Add(ToNpgsql(p, p.ParameterName.TrimStart('@')));
            }
            return cmd;
        }

        private static string ProcName(string name)
        {
            return string.Join(".", name.Split('.').Select(n => n.Trim().Trim('[', ']').ToLowerInvariant()).Where(n => n != "dbo"));
        }

        private static NpgsqlParameter ToNpgsql(SqlParameter p, string name)
        {
            object value = p.Value;
            var nullable = value as INullable;
            if (nullable != null)
                value = nullable.IsNull ? null : value.GetType().GetProperty("Value").GetValue(value, null);
            var np = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (value == null || value is DBNull)
                np.DbType = p.DbType;
            np.Direction = p.Direction;
            return np;
        }

        #region T-SQL → PostgreSQL

        private static readonly Regex CursorFirstMatch = new Regex(
            @"^\s*declare\s+(?<var>@\w+)\s+\w+(\s*=\s*null)?\s*;\s*" +
            @"declare\s+(?<cur>\w+)\s+cursor\s+for\s+(?<sel>[^;]+?)\s*;\s*" +
            @"open\s+\k<cur>\s*;\s*fetch\s+next\s+from\s+\k<cur>\s+into\s+\k<var>\s*;\s*" +
            @"while\s+@@fetch_status\s*=\s*0\s*begin\s+if\s+not\s+exists\s*\((?<cond>.+)\)\s*" +
            @"begin\s+select\s+\k<var>\s+as\s+(?<alias>\w+)\s*;\s*break\s*;\s*end\s*;\s*" +
            @"fetch\s+next\s+from\s+\k<cur>\s+into\s+\k<var>\s*;\s*end\s*;\s*" +
            @"close\s+\k<cur>\s*;\s*deallocate\s+\k<cur>\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex LeadingTop = new Regex(@"^(\s*select\s+(distinct\s+)?)top\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);

        /// <summary>
        /// 把 src 中的 T-SQL 写法转成 PostgreSQL：[名称] → "名称"（小写），去掉 [dbo]./dbo. 前缀，ISNULL( → COALESCE(，
        /// 语句开头的 SELECT TOP n → 末尾 LIMIT n，“declare 游标 … while @@FETCH_STATUS … select @v … break”
        /// 找第一条的批处理 → 一条 SELECT … WHERE NOT EXISTS … LIMIT 1。字符串常量不变。
        /// </summary>
        public static string ToPostgreSql(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            sql = MapOutsideLiterals(sql, part =>
            {
                part = Regex.Replace(part, @"\.?(\[dbo\]|\bdbo)\s*\.", "", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\[([^\]]+)\]", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
                part = Regex.Replace(part, @"\bisnull\s*\(", "COALESCE(", RegexOptions.IgnoreCase);
                return part;
            });

            Match cursor = CursorFirstMatch.Match(sql);
            if (cursor.Success)
                sql = RewriteCursor(cursor);

            Match top = LeadingTop.Match(sql);
            if (top.Success)
            {
                string rest = sql.Substring(top.Length).TrimEnd();
                bool semicolon = rest.EndsWith(";");
                if (semicolon)
                    rest = rest.Substring(0, rest.Length - 1);
                sql = top.Groups[1].Value + rest + " LIMIT " + top.Groups[3].Value + (semicolon ? ";" : "");
            }
            return sql;
        }

        private static string RewriteCursor(Match m)
        {
            string sel = m.Groups["sel"].Value.Trim();
            string variable = m.Groups["var"].Value;
            string cond = Regex.Replace(m.Groups["cond"].Value, Regex.Escape(variable) + @"\b", "_c.v", RegexOptions.IgnoreCase);
            string outerOrder = "";
            Match col = Regex.Match(sel, @"^select\s+(?<col>.+?)\s+from\s", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match ob = Regex.Match(sel, @"\sorder\s+by\s+(?<ob>[^,]+?)\s*(?<dir>asc|desc)?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (col.Success && ob.Success && Normalize(col.Groups["col"].Value) == Normalize(ob.Groups["ob"].Value))
            {
                sel = sel.Substring(0, ob.Index);
                outerOrder = " ORDER BY _c.v " + (ob.Groups["dir"].Success ? ob.Groups["dir"].Value.ToUpperInvariant() : "ASC");
            }
            return "SELECT _c.v AS " + m.Groups["alias"].Value + " FROM (" + sel + ") AS _c(v) WHERE NOT EXISTS (" + cond + ")" + outerOrder + " LIMIT 1";
        }

        private static string Normalize(string s)
        {
            return Regex.Replace(s, @"[\s""]", "").ToLowerInvariant();
        }

        /// <summary>只对字符串常量（'...'）之外的部分做替换</summary>
        private static string MapOutsideLiterals(string sql, Func<string, string> map)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int q = sql.IndexOf('\'', i);
                if (q < 0)
                {
                    sb.Append(map(sql.Substring(i)));
                    break;
                }
                sb.Append(map(sql.Substring(i, q - i)));
                int end = q + 1;
                while (end < sql.Length)
                {
                    if (sql[end] == '\'')
                    {
                        if (end + 1 < sql.Length && sql[end + 1] == '\'')
                        {
                            end += 2;
                            continue;
                        }
                        break;
                    }
                    end++;
                }
                end = Math.Min(end + 1, sql.Length);
                sb.Append(sql, q, end - q);
                i = end;
            }
            return sb.ToString();
        }

        #endregion
    }
}
