using System;
using System.Data;
using System.IO;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// The jobs share one database, so their tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace globalmarginreporting.Tests
{
    /// <summary>
    /// The database that db/start.sh starts, reached through the Oracle client as the jobs reach
    /// it, and the XML files that the back-office program hands to the jobs.
    /// </summary>
    internal static class TestDatabase
    {
        internal static readonly string gcSqlsource = Setting("GMR_SQLSOURCE", "localhost:5432/contractmgnt");

        internal static readonly string gcUserid = Setting("GMR_DBUSER", "contractmgnt");

        internal static readonly string gcPassword = Setting("GMR_DBPASSWORD", "contractmgnt");

        internal static readonly string gcOracledmpdir = Setting("GMR_DMPDIR", "/var/tmp/contractmgnt_dmp");

        private static string Setting(string tcName, string tcDefault)
        {
            return Environment.GetEnvironmentVariable(tcName) ?? tcDefault;
        }

        internal static OracleConnection Connect()
        {
            OracleConnection loConnection = new OracleConnection("Data Source=" + gcSqlsource + ";User Id=" + gcUserid + ";Password=" + gcPassword + ";");
            loConnection.Open();
            return loConnection;
        }

        /// <summary>
        /// The context the back-office program hands to a job: firm, user, settings and an open
        /// connection.
        /// </summary>
        internal static ldclasslibrary NewLibrary(string tcFirmnumber)
        {
            return new ldclasslibrary
            {
                gcConn = Connect(),
                gcFirmnumber = tcFirmnumber,
                gcUserid = gcUserid,
                gcPassword = gcPassword,
                gcSqlsource = gcSqlsource,
                gcFinancialyear = "2026-2027",
                gnFinancialyear = 2026,
                gcOracledmpdir = gcOracledmpdir
            };
        }

        internal static void Execute(string tcSql, params object[] taValues)
        {
            using (OracleConnection loConnection = Connect())
            using (OracleCommand loCommand = new OracleCommand(tcSql, loConnection))
            {
                Bind(loCommand, taValues);
                loCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one row with the values in the table's column order.
        /// </summary>
        internal static void Insert(string tcTable, params object[] taValues)
        {
            string[] laBinds = new string[taValues.Length];
            for (int lnIndex = 0; lnIndex < taValues.Length; lnIndex++)
            {
                laBinds[lnIndex] = ":p" + lnIndex.ToString();
            }
            Execute("INSERT INTO " + tcTable + " VALUES (" + string.Join(", ", laBinds) + ")", taValues);
        }

        internal static DataTable Query(string tcSql, params object[] taValues)
        {
            using (OracleConnection loConnection = Connect())
            using (OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, loConnection))
            {
                Bind(loAdapter.SelectCommand, taValues);
                DataTable loTable = new DataTable();
                loAdapter.Fill(loTable);
                return loTable;
            }
        }

        /// <summary>
        /// Binds the values in order to :p0, :p1 and so on.
        /// </summary>
        private static void Bind(OracleCommand loCommand, object[] taValues)
        {
            for (int lnIndex = 0; lnIndex < taValues.Length; lnIndex++)
            {
                loCommand.Parameters.Add("p" + lnIndex.ToString(), taValues[lnIndex]);
            }
        }

        /// <summary>
        /// A table with the given columns and rows, each row's values in column order; the first
        /// row's values give the column types.
        /// </summary>
        internal static DataTable Table(string tcName, string[] taColumns, params object[][] taRows)
        {
            DataTable loTable = new DataTable(tcName);
            for (int lnIndex = 0; lnIndex < taColumns.Length; lnIndex++)
            {
                loTable.Columns.Add(taColumns[lnIndex], taRows[0][lnIndex].GetType());
            }
            foreach (object[] laRow in taRows)
            {
                loTable.Rows.Add(laRow);
            }
            return loTable;
        }

        /// <summary>
        /// Writes the table to a new XML file with its schema, as the back-office program does.
        /// </summary>
        internal static string WriteXml(DataTable loTable)
        {
            string lcFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }
    }
}
