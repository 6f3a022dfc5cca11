// Stand-in for ODP.NET's OracleCommand (see OracleConnection.cs). It turns the Oracle statement
// into PostgreSQL's and runs it through Npgsql:
// - a :name placeholder becomes $n, bound by name when BindByName is set, else by position;
//   a parameter that the statement does not name is not sent;
// - an anonymous block "Begin <call>; end;" and a stored procedure run as CALL;
// - a subquery in FROM without an alias gets one, as PostgreSQL 15 requires;
// - with ArrayBindCount set, the statement runs once per element of the array values.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleCommand : IDisposable
    {
        private static readonly string[] maClauses = { "WHERE", "GROUP", "ORDER", "UNION" };

        public OracleCommand()
        {
        }

        public OracleCommand(string tcSql, OracleConnection loConnection)
        {
            CommandText = tcSql;
            Connection = loConnection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OracleConnection Connection { get; set; }

        public OracleTransaction Transaction { get; set; }

        public bool BindByName { get; set; }

        public int ArrayBindCount { get; set; }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            int lnRows = 0;
            for (int lnRun = 0; lnRun < Math.Max(ArrayBindCount, 1); lnRun++)
            {
                using (NpgsqlCommand loCommand = ToPostgres(lnRun))
                {
                    lnRows += OracleException.Run(() => loCommand.ExecuteNonQuery());
                }
            }
            return lnRows;
        }

        /// <summary>
        /// The PostgreSQL command for one run: tnRun picks the element of array-bound values.
        /// </summary>
        internal NpgsqlCommand ToPostgres(int tnRun)
        {
            string lcSql = CommandText;
            if (CommandType == CommandType.StoredProcedure)
            {
                lcSql = "CALL " + lcSql + "(" + string.Join(", ", Parameters.Select(loParameter => ":" + loParameter.ParameterName.TrimStart(':'))) + ")";
            }
            Match loBlock = Regex.Match(lcSql, @"^\s*Begin\s+(.*?);\s*end;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (loBlock.Success)
            {
                lcSql = "CALL " + loBlock.Groups[1].Value;
            }
            lcSql = AliasSubqueries(lcSql);

            NpgsqlCommand loCommand = new NpgsqlCommand { Connection = Connection.moConnection, Transaction = Transaction?.moTransaction };
            List<string> laNames = new List<string>();
            // String literals are matched first so that a colon inside one, as in a time, stays text.
            loCommand.CommandText = Regex.Replace(lcSql, @"'[^']*'|(?<!:):([A-Za-z_][A-Za-z0-9_$#]*)", loMatch =>
            {
                if (!loMatch.Groups[1].Success)
                {
                    return loMatch.Value;
                }
                string lcName = loMatch.Groups[1].Value.ToUpperInvariant();
                if (!laNames.Contains(lcName))
                {
                    laNames.Add(lcName);
                }
                return "$" + (laNames.IndexOf(lcName) + 1).ToString();
            });
            for (int lnIndex = 0; lnIndex < laNames.Count; lnIndex++)
            {
                OracleParameter loParameter = BindByName
                    ? Parameters.FirstOrDefault(loItem => loItem.ParameterName.TrimStart(':').ToUpperInvariant() == laNames[lnIndex])
                    : Parameters.ElementAtOrDefault(lnIndex);
                if (loParameter == null)
                {
                    throw new OracleException("ORA-01008: not all variables bound: " + laNames[lnIndex], 1008, null);
                }
                object loValue = ArrayBindCount > 0 && loParameter.Value is Array laValues ? laValues.GetValue(tnRun) : loParameter.Value;
                loCommand.Parameters.Add(new NpgsqlParameter { Value = loValue ?? DBNull.Value });
            }
            return loCommand;
        }

        /// <summary>
        /// Gives an alias to each subquery in FROM that a clause follows directly.
        /// </summary>
        private static string AliasSubqueries(string tcSql)
        {
            foreach (Match loFrom in Regex.Matches(tcSql, @"\bFROM\s*\(", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                int lnDepth = 0;
                int lnEnd = loFrom.Index + loFrom.Length - 1;
                for (; lnEnd < tcSql.Length; lnEnd++)
                {
                    lnDepth += tcSql[lnEnd] == '(' ? 1 : tcSql[lnEnd] == ')' ? -1 : 0;
                    if (lnDepth == 0)
                    {
                        break;
                    }
                }
                string lcNext = Regex.Match(tcSql.Substring(Math.Min(lnEnd + 1, tcSql.Length)), @"^\s*(\w*)").Groups[1].Value;
                if (lnEnd < tcSql.Length && (lcNext == "" || maClauses.Contains(lcNext.ToUpperInvariant())))
                {
                    tcSql = tcSql.Insert(lnEnd + 1, " subquery" + loFrom.Index.ToString() + " ");
                }
            }
            return tcSql;
        }

        public void Dispose()
        {
        }
    }
}
