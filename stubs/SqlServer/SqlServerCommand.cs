// SQL Server stand-in: an ADO.NET provider that runs the T-SQL this project sends on PostgreSQL 15
// (through Npgsql), for machines without SQL Server. See TSqlRewriter.cs for what it rewrites.

using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>
    /// Command: rewrites its T-SQL text for PostgreSQL just before it runs, and binds the parameters.
    /// String values (and nulls) are bound with NpgsqlDbType.Unknown, so PostgreSQL infers their type
    /// from the context, as SQL Server converts implicitly (e.g. '5' against a bigint column).
    /// </summary>
    public sealed class SqlServerCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private readonly SqlServerParameterCollection parameters = new SqlServerParameterCollection();
        private SqlServerConnection connection;
        private DbTransaction transaction;

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlServerConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        /// <summary>
        /// Does nothing in this stub, unlike SqlClient's SqlCommand.Prepare, which prepares the
        /// command on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlServerParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Build().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Build().ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Build().ExecuteReader(behavior);
        }

        private NpgsqlCommand Build()
        {
            // This stub runs only text commands and rejects CommandType.StoredProcedure with
            // NotSupportedException, which SqlClient's SqlCommand runs.
            if (CommandType != CommandType.Text)
            {
                throw new NotSupportedException("The SQL Server stand-in runs CommandType.Text only.");
            }
            inner.Connection = connection == null ? null : connection.Inner;
            inner.Transaction = transaction as NpgsqlTransaction;
            inner.CommandText = TSqlRewriter.Rewrite(CommandText, ValueOf);
            inner.Parameters.Clear();
            // Every parameter is bound as input whatever its Direction, so output and return
            // values are never written back, unlike SqlClient.
            foreach (DbParameter p in parameters)
            {
                object value = p.Value ?? DBNull.Value;
                NpgsqlParameter np = new NpgsqlParameter { ParameterName = p.ParameterName.TrimStart('@'), Value = value };
                if (value is string || value == DBNull.Value)
                {
                    np.NpgsqlDbType = NpgsqlDbType.Unknown;
                }
                inner.Parameters.Add(np);
            }
            return inner;
        }

        private object ValueOf(string name)
        {
            foreach (DbParameter p in parameters)
            {
                if (SqlServerParameterCollection.SameName(p.ParameterName, name))
                {
                    return p.Value ?? DBNull.Value;
                }
            }
            throw new ArgumentException("No value for parameter " + name + ".");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
