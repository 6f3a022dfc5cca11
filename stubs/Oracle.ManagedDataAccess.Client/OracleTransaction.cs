// Stand-in for ODP.NET's OracleTransaction (see OracleConnection.cs), over an NpgsqlTransaction.
using System;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleTransaction : IDisposable
    {
        internal readonly NpgsqlTransaction moTransaction;

        private OracleConnection moConnection;

        internal OracleTransaction(OracleConnection loConnection, NpgsqlTransaction loTransaction)
        {
            moConnection = loConnection;
            moTransaction = loTransaction;
        }

        /// <summary>
        /// The connection, or null once the transaction is committed or rolled back.
        /// </summary>
        public OracleConnection Connection
        {
            get { return moConnection; }
        }

        public void Commit()
        {
            OracleException.Run(() => moTransaction.Commit());
            moConnection = null;
        }

        public void Rollback()
        {
            OracleException.Run(() => moTransaction.Rollback());
            moConnection = null;
        }

        public void Dispose()
        {
            moTransaction.Dispose();
        }
    }
}
