// Stand-in for ODP.NET's Oracle.ManagedDataAccess.Client, which needs an Oracle server that cannot
// be had here: each class hands its work on to Npgsql and a PostgreSQL database with orafce.
// Data Source is read in Oracle's easy-connect form host:port/database.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            DbConnectionStringBuilder loOracle = new DbConnectionStringBuilder { ConnectionString = tcConnectionstring };
            // Only host, an optional :port and an optional /database are accepted. A TNS alias or
            // connect descriptor, which ODP.NET takes, makes this stub throw ArgumentException. An
            // omitted port means Npgsql's 5432, not Oracle's 1521.
            Match loSource = Regex.Match(Convert.ToString(loOracle["Data Source"]), @"^\s*([^:/\s]+)(?::(\d+))?(?:/(\S+?))?\s*$");
            if (!loSource.Success)
            {
                throw new ArgumentException("Data Source must read host:port/database");
            }
            NpgsqlConnectionStringBuilder loPostgres = new NpgsqlConnectionStringBuilder
            {
                Host = loSource.Groups[1].Value,
                Database = loSource.Groups[3].Success ? loSource.Groups[3].Value : null,
                Username = loOracle.TryGetValue("User Id", out object loUser) ? Convert.ToString(loUser) : null,
                Password = loOracle.TryGetValue("Password", out object loPassword) ? Convert.ToString(loPassword) : null
            };
            if (loSource.Groups[2].Success)
            {
                loPostgres.Port = Convert.ToInt32(loSource.Groups[2].Value);
            }
            moConnection = new NpgsqlConnection(loPostgres.ConnectionString);
        }

        public ConnectionState State
        {
            get { return moConnection.State; }
        }

        public void Open()
        {
            OracleException.Run(() => moConnection.Open());
        }

        public void Close()
        {
            moConnection.Close();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(this, OracleException.Run(() => moConnection.BeginTransaction()));
        }

        public void Dispose()
        {
            moConnection.Dispose();
        }
    }
}
