// Stand-in for the maker's Ldcommon assembly, which cannot be had: the context that the back-office
// program hands to each job, with the members the jobs use. The program opens gcConn before the
// call; the jobs dispose gcConn and moDataadapter when they end.
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        public OracleConnection gcConn;

        public OracleDataAdapter moDataadapter = new OracleDataAdapter();

        public string gcErrormessage = string.Empty;

        public string gcFirmnumber = string.Empty;

        public string gcUserid = string.Empty;

        public string gcPassword = string.Empty;

        /// <summary>
        /// The database, as Oracle's easy-connect host:port/database.
        /// </summary>
        public string gcSqlsource = string.Empty;

        public string gcLoginipaddress = string.Empty;

        public string gcFinancialyear = string.Empty;

        public int gnFinancialyear;

        public string gcFinancialsorting = string.Empty;

        public int gnSpecialnavigation;

        /// <summary>
        /// The database server's directory that uploaded files land in.
        /// </summary>
        public string gcOracledmpdir = string.Empty;

        /// <summary>
        /// Appends one entry to ErrorLog.txt beside the program.
        /// </summary>
        public void WriteToErrorLog(string tcSource, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"),
                DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | " + tcSource + " | " + tcFirmnumber + " | " + tcUser + Environment.NewLine +
                tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSql + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Creates the folder; an empty path has nothing to create. On failure the reason is in
        /// gcErrormessage and the result is false.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(tcPath))
                {
                    Directory.CreateDirectory(tcPath.Trim());
                }
                return true;
            }
            catch (Exception loErr)
            {
                gcErrormessage = "Could not create folder " + tcPath + ": " + loErr.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends one tab-separated line with the import's figures to ImportFilesstat.txt beside
        /// the program.
        /// </summary>
        public void setUserImportFilesstat(DateTime tdImportdate, string tcImporttype, string tcFilename, string tcExchange, string tcSegment,
            int tnFileheader, long tnTotalrecords, long tnImportedrecords, long tnFilesize, DateTime tdFiledate, int tnRejected, double tnAmount)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ImportFilesstat.txt"), string.Join("\t",
                tdImportdate.ToString("dd/MM/yyyy HH:mm:ss"), gcFirmnumber, gcUserid, tcImporttype, tcFilename, tcExchange, tcSegment,
                tnFileheader, tnTotalrecords, tnImportedrecords, tnFilesize, tdFiledate.ToString("dd/MM/yyyy HH:mm:ss"), tnRejected, tnAmount) + Environment.NewLine);
        }
    }
}
