// SQL Server stand-in: an ADO.NET provider that runs the T-SQL this project sends on PostgreSQL 15
// (through Npgsql), for machines without SQL Server. See TSqlRewriter.cs for what it rewrites.

using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// Provider factory, registered in config under the invariant name "SqlServerStandIn".
    /// </summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        private SqlServerFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqlServerParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }
    }
}
