// Stand-in for ODP.NET's OracleDataAdapter (see OracleConnection.cs): Fill runs the select
// command through Npgsql's data adapter, which opens and closes a closed connection itself.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleConnection moOwnconnection;

        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(string tcSql, OracleConnection loConnection)
        {
            SelectCommand = new OracleCommand(tcSql, loConnection);
        }

        /// <summary>
        /// The adapter makes and owns a connection of its own from the connection string.
        /// </summary>
        public OracleDataAdapter(string tcSql, string tcConnectionstring)
        {
            moOwnconnection = new OracleConnection(tcConnectionstring);
            SelectCommand = new OracleCommand(tcSql, moOwnconnection);
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable loTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.ToPostgres(0))
            using (NpgsqlDataAdapter loAdapter = new NpgsqlDataAdapter(loCommand))
            {
                return OracleException.Run(() => loAdapter.Fill(loTable));
            }
        }

        public void Dispose()
        {
            moOwnconnection?.Dispose();
        }
    }
}
