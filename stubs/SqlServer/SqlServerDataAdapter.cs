// SQL Server stand-in: an ADO.NET provider that runs the T-SQL this project sends on PostgreSQL 15
// (through Npgsql), for machines without SQL Server. See TSqlRewriter.cs for what it rewrites.

using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// Data adapter; DbDataAdapter.Fill works over any DbCommand, so nothing is overridden.
    /// </summary>
    public sealed class SqlServerDataAdapter : DbDataAdapter
    {
    }
}
