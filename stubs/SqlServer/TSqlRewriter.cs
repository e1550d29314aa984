// SQL Server stand-in: an ADO.NET provider that runs the T-SQL this project sends on PostgreSQL 15
// (through Npgsql), for machines without SQL Server.
//
// Rewrites done on the command text just before it runs (only the constructs the project sends, see
// shared/notes/schema.md part 2); quoted string literals and comments are masked first and never rewritten:
//   delete T where …                          -> delete from T where …
//   next value for seq                        -> nextval('seq')
//   if [not] exists (…) <statement>           -> do $standin$ begin if [not] exists (…) then <statement>; end if; end $standin$
//   exec GetID                                -> select nextval('seq_id') as id   (PostgreSQL equivalent of procedure GetID)
//   exec pagers page,size,key,fields,table,where,orderBy
//                                             -> select <fields> from <table> [where <where>] <orderBy | order by key>
//                                                limit <size> offset (<page>-1)*<size>  (PostgreSQL equivalent of procedure pagers)
//   dbo.<name>                                -> <name>
// PostgreSQL equivalents created with the database (SqlScript.CreateDatabase): domain datetime, view syscolumns
// (name, id), function object_id(text), and operator ~~ (LIKE) for bigint/int columns against text.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class TSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex Masked = new Regex("\u0001(\\d+)\u0002");
        private static readonly Regex DeleteWithoutFrom = new Regex(@"\bdelete\s+(?!from\b)([\w.]+)\s+where\b", Options);
        private static readonly Regex NextValueFor = new Regex(@"\bnext\s+value\s+for\s+(\w+)", Options);
        private static readonly Regex Dbo = new Regex(@"\bdbo\.", Options);
        private static readonly Regex IfExists = new Regex(@"^\s*if\s+(not\s+)?exists\s*\(", Options);
        private static readonly Regex Exec = new Regex(@"^\s*exec(?:ute)?\s+(\w+)\s*(.*?)[\s;]*$", Options | RegexOptions.Singleline);

        /// <summary>
        /// Returns the PostgreSQL text for a T-SQL command; valueOf gives a parameter's value by name
        /// (needed for the procedure calls, whose PostgreSQL text is built from the argument values).
        /// </summary>
        public static string Rewrite(string sql, Func<string, object> valueOf)
        {
            List<string> pieces = new List<string>();
            string text = Mask(sql, pieces);
            Match exec = Exec.Match(text);
            if (exec.Success)
            {
                return Procedure(exec.Groups[1].Value, exec.Groups[2].Value, pieces, valueOf);
            }
            text = DeleteWithoutFrom.Replace(text, "delete from $1 where");
            text = NextValueFor.Replace(text, "nextval('$1')");
            text = Dbo.Replace(text, "");
            Match ifExists = IfExists.Match(text);
            if (ifExists.Success)
            {
                int close = ClosingParenthesis(text, ifExists.Length - 1);
                string condition = text.Substring(ifExists.Length - 1, close - ifExists.Length + 2);
                string statement = text.Substring(close + 1).Trim().TrimEnd(';');
                text = "do $standin$ begin if " + ifExists.Groups[1].Value + "exists " + condition + " then "
                    + statement + "; end if; end $standin$";
            }
            return Unmask(text, pieces);
        }

        /// <summary>
        /// True when the text (outside literals and comments) matches the pattern.
        /// </summary>
        public static bool Contains(string sql, Regex pattern)
        {
            return pattern.IsMatch(Mask(sql, new List<string>()));
        }

        /// <summary>
        /// Replaces each quoted literal and comment by a marker \u0001n\u0002 and keeps it in pieces[n].
        /// </summary>
        private static string Mask(string sql, List<string> pieces)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int end;
                if (sql[i] == '\'')
                {
                    end = i + 1;
                    while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'')))
                    {
                        end += sql[end] == '\'' ? 2 : 1;
                    }
                    end = Math.Min(end + 1, sql.Length);
                }
                else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                }
                else if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                }
                else
                {
                    sb.Append(sql[i]);
                    i++;
                    continue;
                }
                sb.Append('\u0001').Append(pieces.Count).Append('\u0002');
                pieces.Add(sql.Substring(i, end - i));
                i = end;
            }
            return sb.ToString();
        }

        private static string Unmask(string text, List<string> pieces)
        {
            return Masked.Replace(text, m => pieces[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
        }

        private static int ClosingParenthesis(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new ArgumentException("Unbalanced parentheses in: " + text);
        }

        /// <summary>
        /// The PostgreSQL equivalents of the project's stored procedures GetID and pagers (db/procedures.sql).
        /// </summary>
        private static string Procedure(string name, string arguments, List<string> pieces, Func<string, object> valueOf)
        {
            List<string> args = new List<string>();
            foreach (string argument in arguments.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                args.Add(Argument(Unmask(argument.Trim(), pieces), valueOf));
            }
            if (name.Equals("GetID", StringComparison.OrdinalIgnoreCase) && args.Count == 0)
            {
                return "select nextval('seq_id') as id";
            }
            if (name.Equals("pagers", StringComparison.OrdinalIgnoreCase) && args.Count == 7)
            {
                int page = Math.Max(1, int.Parse(args[0], CultureInfo.InvariantCulture));
                int size = int.Parse(args[1], CultureInfo.InvariantCulture);
                string where = args[5].Trim().Length == 0 ? "" : " where " + args[5];
                string orderBy = args[6].Trim().Length == 0 ? "order by " + args[2] : args[6];
                string sql = "select " + args[3] + " from " + args[4] + where + " " + orderBy
                    + " limit " + size + " offset " + ((page - 1) * size);
                return Rewrite(sql, valueOf);
            }
            throw new NotSupportedException("The SQL Server stand-in has no PostgreSQL equivalent of: exec " + name + " " + arguments);
        }

        /// <summary>
        /// A procedure argument's value as text: a parameter (@p0), a quoted literal or a number.
        /// </summary>
        private static string Argument(string argument, Func<string, object> valueOf)
        {
            if (argument.StartsWith("@", StringComparison.Ordinal))
            {
                return Convert.ToString(valueOf(argument), CultureInfo.InvariantCulture);
            }
            if (argument.StartsWith("'", StringComparison.Ordinal))
            {
                return argument.Substring(1, argument.Length - 2).Replace("''", "'");
            }
            return argument;
        }
    }
}
