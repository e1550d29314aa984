// SQL Server stand-in: an ADO.NET provider that runs the T-SQL this project sends on PostgreSQL 15
// (through Npgsql), for machines without SQL Server. This file stands in for sqlcmd: it creates the
// database with the PostgreSQL equivalents of what PostgreSQL lacks, and runs T-SQL scripts split at GO.

using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public static class SqlScript
    {
        /// <summary>
        /// What SQL Server has and PostgreSQL lacks, for the T-SQL this project sends: the type name datetime,
        /// syscolumns (name, id) and object_id(name) for "if not exists (select * from syscolumns where
        /// id=object_id('T') and name='c')", and LIKE on a numeric column. Each statement can run again.
        /// The sequence seq_id is left to the schema (db/tables.sql creates it).
        /// </summary>
        private const string Equivalents = @"
do $$ begin
    if to_regtype('datetime') is null then
        create domain datetime as timestamp;
    end if;
end $$;
create or replace function object_id(name text) returns bigint language sql stable
    as $$ select to_regclass(regexp_replace(lower(name), '^dbo\.', ''))::oid::bigint $$;
create or replace view syscolumns as
    select a.attname::varchar as name, a.attrelid::bigint as id
    from pg_attribute a
    where a.attnum > 0 and not a.attisdropped;
create or replace function standin_like(bigint, text) returns boolean language sql immutable
    as $$ select $1::text like $2 $$;
do $$ begin
    if not exists (select 1 from pg_operator where oprname = '~~' and oprleft = 'bigint'::regtype) then
        create operator ~~ (leftarg = bigint, rightarg = text, function = standin_like);
    end if;
end $$;
";

        private static readonly Regex Go = new Regex(@"^[ \t]*go[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private static readonly Regex Procedure = new Regex(@"\b(create|alter|drop)\s+proc(edure)?\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Creates the database named in the (Npgsql-style) connection string when missing, dropping it first
        /// when dropExisting, then creates the PostgreSQL equivalents in it.
        /// </summary>
        public static void CreateDatabase(string connectionString, bool dropExisting)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connectionString);
            string name = builder.Database;
            builder.Database = "postgres";
            builder.Pooling = false;
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                string quoted = "\"" + name.Replace("\"", "\"\"") + "\"";
                if (dropExisting)
                {
                    NpgsqlConnection.ClearAllPools();
                    Execute(connection, "select pg_terminate_backend(pid) from pg_stat_activity where datname = @name and pid <> pg_backend_pid()", name);
                    Execute(connection, "drop database if exists " + quoted, null);
                }
                if (Execute(connection, "select count(*) from pg_database where datname = @name", name).ToString() == "0")
                {
                    Execute(connection, "create database " + quoted, null);
                }
            }
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                Execute(connection, Equivalents, null);
            }
        }

        /// <summary>
        /// Runs a T-SQL script file (UTF-8) through the stand-in, batch by batch (split at lines that are just GO).
        /// Batches that create, alter or drop a procedure are skipped: the stand-in carries its own PostgreSQL
        /// equivalents of the procedures GetID and pagers (see TSqlRewriter).
        /// </summary>
        public static void Run(string connectionString, string path)
        {
            string script = File.ReadAllText(path, Encoding.UTF8);
            using (SqlServerConnection connection = new SqlServerConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                foreach (string batch in Go.Split(script))
                {
                    if (batch.Trim().Length == 0 || TSqlRewriter.Contains(batch, Procedure))
                    {
                        continue;
                    }
                    using (System.Data.Common.DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = batch;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static object Execute(NpgsqlConnection connection, string sql, string name)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                if (name != null)
                {
                    command.Parameters.AddWithValue("name", name);
                }
                return command.ExecuteScalar();
            }
        }
    }
}
