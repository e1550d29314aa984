/*
 * Runs SQL on one database through an ADO.NET provider factory, opening a new connection for each
 * statement and closing it before returning. Callers write ? for each value. CreateCommand turns
 * those markers into numbered parameters through BindMarkers and binds args in the same order,
 * with @ for SQL Server and : for Oracle. The row methods build insert, update and delete text
 * from a DataRow's columns and send it through ExecuteNonQuery. Save chooses among them by row
 * state and then accepts all changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace altaTec.Data
{
    /// <summary>
    /// 数据库类型；MsSql 与 SqlServer 为同一值（代码中两个名称都用于 SQL Server）
    /// </summary>
    public enum eDatabaseTypes
    {
        /// <summary>
        /// MsSql and SqlServer share the value 0, so a comparison against either name matches the
        /// same databases.
        /// </summary>
        MsSql = 0,
        SqlServer = 0,
        Oracle = 1
    }

    /// <summary>
    /// 数据库底层操作：经 DbProviderFactories 取得的提供程序执行 SQL，? 为按顺序绑定的参数
    /// </summary>
    public class eDbOperator
    {
        /// <summary>
        /// Creates every connection and data adapter. It is fixed at construction, together with
        /// connectionString.
        /// </summary>
        private DbProviderFactory factory;
        private string connectionString;
        /// <summary>
        /// Chooses the parameter prefix and decides whether ExecuteProcedureTable calls a procedure
        /// directly (Oracle) or through an exec statement.
        /// </summary>
        private eDatabaseTypes dbType;

        public eDbOperator(DbProviderFactory factory, string connectionString, eDatabaseTypes dbType)
        {
            this.factory = factory;
            this.connectionString = connectionString;
            this.dbType = dbType;
        }

        public eDatabaseTypes DbType
        {
            get { return dbType; }
        }

        private string ParameterPrefix
        {
            get { return dbType == eDatabaseTypes.Oracle ? ":" : "@"; }
        }

        /// <summary>
        /// 把引号外的 ? 依次换成命名参数（@p0… / :p0…）；无参数值时 SQL 原样返回
        /// </summary>
        public string BindMarkers(string sql, object[] args)
        {
            // With no values nothing is rewritten, so every ? stays as written.
            if (args == null || args.Length == 0)
            {
                return sql;
            }
            StringBuilder sb = new StringBuilder();
            // A quote flips the state, so a doubled quote inside a literal flips it twice and the
            // literal stays open. For example, where a=? and b='x?' with one value gives where
            // a=@p0 and b='x?'.
            bool quoted = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == '?' && !quoted)
                {
                    // n counts only replaced markers, so the nth unquoted ? becomes pn and pairs
                    // with args[n] in CreateCommand. The number of markers is expected to equal
                    // args.Length.
                    sb.Append(ParameterPrefix + "p" + n++);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private DbConnection Open()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        private DbCommand CreateCommand(DbConnection connection, string sql, CommandType type, object[] args)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandType = type;
            // Only text commands are rewritten. A stored procedure name is sent as it is, and its
            // values are only bound as parameters.
            command.CommandText = type == CommandType.Text ? BindMarkers(sql, args) : sql;
            for (int i = 0; args != null && i < args.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = ParameterPrefix + "p" + i;
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public DataTable ExecuteTable(string sql, params object[] args)
        {
            return ExecuteTable(sql, CommandType.Text, args);
        }

        public DataTable ExecuteTable(string sql, CommandType type, params object[] args)
        {
            // The using block closes the connection after Fill has copied the rows, so the
            // returned DataTable is still usable.
            using (DbConnection connection = Open())
            {
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = CreateCommand(connection, sql, type, args);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 执行存储过程，参数按位置传入，返回其结果集
        /// </summary>
        public DataTable ExecuteProcedureTable(string name, params object[] args)
        {
            // Oracle calls the procedure as CommandType.StoredProcedure. Other databases get text
            // such as exec name ?,?, which becomes exec name @p0,@p1, or just exec name when there
            // are no values.
            if (dbType == eDatabaseTypes.Oracle)
            {
                return ExecuteTable(name, CommandType.StoredProcedure, args);
            }
            List<string> markers = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                markers.Add("?");
            }
            return ExecuteTable("exec " + name + " " + string.Join(",", markers), args);
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            using (DbConnection connection = Open())
            {
                return CreateCommand(connection, sql, CommandType.Text, args).ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            using (DbConnection connection = Open())
            {
                return CreateCommand(connection, sql, CommandType.Text, args).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 插入表中每一未删除的行（不论行状态），只写有值的列，缺省值和自增列由数据库给出
        /// </summary>
        public void Append(DataTable table, string tableName)
        {
            // Row states are not accepted here, so the rows keep their Added or Modified states.
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    Insert(row, tableName);
                }
            }
        }

        private void Insert(DataRow row, string tableName)
        {
            List<string> columns = new List<string>();
            List<string> markers = new List<string>();
            List<object> values = new List<object>();
            foreach (DataColumn column in row.Table.Columns)
            {
                // For example, id=5 and name=DBNull give insert into T (id) values (@p0).
                if (row[column] != DBNull.Value)
                {
                    columns.Add(column.ColumnName);
                    markers.Add("?");
                    values.Add(row[column]);
                }
            }
            ExecuteNonQuery("insert into " + tableName + " (" + string.Join(",", columns) + ") values (" + string.Join(",", markers) + ")", values.ToArray());
        }

        /// <summary>
        /// 按主键更新该行的其它列
        /// </summary>
        public void Update(DataRow row, string tableName, params string[] keyFields)
        {
            List<string> sets = new List<string>();
            List<object> values = new List<object>();
            foreach (DataColumn column in row.Table.Columns)
            {
                // Key columns are matched case-insensitively and left out of the set list. Every
                // other column is written, DBNull included.
                if (Array.FindIndex(keyFields, k => k.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase)) < 0)
                {
                    sets.Add(column.ColumnName + "=?");
                    values.Add(row[column]);
                }
            }
            if (sets.Count == 0)
            {
                return;
            }
            // Key values go after the set values because the where markers follow the set markers.
            // For example, columns id, name and age with key id give update T set name=@p0,age=@p1
            // where id=@p2, bound to name, age and id. Current key values are used.
            values.AddRange(KeyValues(row, keyFields, DataRowVersion.Current));
            ExecuteNonQuery("update " + tableName + " set " + string.Join(",", sets) + " where " + KeyCondition(keyFields), values.ToArray());
        }

        private static string KeyCondition(string[] keyFields)
        {
            // A composite key gives k1=? and k2=?. The order of keyFields fixes the order of the
            // values that KeyValues returns.
            return string.Join(" and ", Array.ConvertAll(keyFields, k => k + "=?"));
        }

        private static object[] KeyValues(DataRow row, string[] keyFields, DataRowVersion version)
        {
            return Array.ConvertAll(keyFields, k => row[k, version]);
        }

        /// <summary>
        /// 按行状态把表的新增、修改、删除写入数据库，然后接受更改
        /// </summary>
        public void Save(DataTable table, string tableName, params string[] keyFields)
        {
            foreach (DataRow row in table.Rows)
            {
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Insert(row, tableName);
                        break;
                    case DataRowState.Modified:
                        Update(row, tableName, keyFields);
                        break;
                    case DataRowState.Deleted:
                        // A deleted row has no Current version, so the key is read from the
                        // Original version.
                        ExecuteNonQuery("delete from " + tableName + " where " + KeyCondition(keyFields), KeyValues(row, keyFields, DataRowVersion.Original));
                        break;
                }
            }
            // This runs only if every row was written without an exception. It removes Deleted
            // rows and marks the rest Unchanged. Each statement uses its own connection, so rows
            // written before a failure stay written while the table keeps its pending states.
            table.AcceptChanges();
        }
    }
}
