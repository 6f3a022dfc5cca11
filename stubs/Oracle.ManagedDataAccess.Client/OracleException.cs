// Stand-in for ODP.NET's OracleException (see OracleConnection.cs): a database error raised by
// PostgreSQL reaches the caller as this type.
using System;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleException : DbException
    {
        internal OracleException(string tcMessage, int tnErrorcode, Exception loInner) : base(tcMessage, loInner)
        {
            HResult = tnErrorcode;
        }

        /// <summary>
        /// Runs the database call and raises its server or connection error as an OracleException.
        /// </summary>
        internal static T Run<T>(Func<T> loCall)
        {
            try
            {
                return loCall();
            }
            catch (NpgsqlException loErr)
            {
                throw new OracleException(loErr.Message, loErr.ErrorCode, loErr);
            }
        }

        internal static void Run(Action loCall)
        {
            Run(() => { loCall(); return 0; });
        }
    }
}
