/*
 * Writes BTST rows read from an XML file to a tab-separated text export, and separately loads
 * closing balances from XML into Oracle through stored procedures. Both methods use the open
 * connection held by loLdcommon and report their outcome through its gcErrormessage. Each refuses
 * to run in a 32-bit process on a 64-bit OS. Their finally blocks dispose and null gcConn and
 * moDataadapter, so the caller must supply a fresh open connection for each call. Btstcalccloseout
 * runs Btstclosingbalance and then an array-bound Update_opening_ledger call inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using BLL;
using Ldcommon;

using Oracle.ManagedDataAccess.Client;
namespace globalmarginreporting
{
    public partial class globalmargin : BllDisposable
    {
        /// <summary>
        /// Writes a header carrying tdTransactiondate, then one line per XML row and an EOF trailer
        /// with the row count. tblFilename returns the Imp_master rows with File_header 0 plus one
        /// row for the export path. It is null after any validation failure or error, so callers
        /// must test for null and then read gcErrormessage.
        /// </summary>
        public void Asianbtstexport(string tcFilepath, out DataTable tblFilename, ldclasslibrary loLdcommon, string tcBtstfile
	        , DateTime tdTransactiondate, string tcBtstexportfile)
        {
            // The out parameter must be assigned before any return, so it gets an empty table
            // first and is nulled on each failure path.
            tblFilename = new DataTable();

	        // These checks sit above the try, so returning here skips the finally block and leaves
	        // gcConn undisposed.
	        if(loLdcommon.gcConn.State != ConnectionState.Open)
	        {
		        loLdcommon.gcErrormessage = global::Resources.Resource.Databaseconnecterr;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
		        {
			        loLdcommon.gcConn.Close();
		        }

		        tblFilename = null;
		        return;
	        }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = global::Resources.Resource.No32;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }
            }

            StreamWriter loStreamwriter = null;
            string lcSql = string.Empty;

            try
            {
                // The export file name is checked before the XML is read, so a missing name costs
                // no file I/O.
                if (string.IsNullOrEmpty(tcBtstexportfile))
                {
                    loLdcommon.gcErrormessage = global::Resources.Resource.EmptyFieldsErr;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }

                DataTable loBtstdata = new DataTable();
                // DataTable.ReadXml needs a schema it can load from the file. A missing or
                // schema-less file throws and ends in the catch block.
                loBtstdata.ReadXml(tcBtstfile);

                string ptExportpath;

			    // A blank path falls back to the user's temp folder. A null tcFilepath throws here
			    // and is handled by the catch.
			    if (tcFilepath.Trim() == "")
			    {
				    ptExportpath = Path.GetTempPath();
			    }
			    else
			    {
				    ptExportpath = tcFilepath.Trim();
			    }

                if (!Directory.Exists(ptExportpath))
                {
                    // When Createdirectory returns false, the method returns null without setting
                    // a message here. Because this return is inside the try, the finally still
                    // disposes the connection.
                    if (!loLdcommon.Createdirectory(ptExportpath))
                    {
                        tblFilename = null;
                        return;
                    }
                }

                // Paths are joined with a literal backslash, so "D:\exp" and "btst.txt" give
                // "D:\exp\btst.txt". A trailing backslash on tcFilepath doubles the separator.
                string btstexport = ptExportpath + "\\" + tcBtstexportfile;

                lcSql = "Select  File_name, Is_excel, Padded_width  ";
                lcSql += "from    Imp_master  ";
                lcSql += "Where   File_header = 0 ";
                lcSql += "ORDER BY Importnum ";

                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                // Columns are set by position: column 0 (File_name) gets the full export path and
                // column 1 (Is_excel) gets 0. Padded_width stays DBNull.
                DataRow dr = tblFilename.NewRow();
                dr[0] = btstexport;
                dr[1] = 0;
                tblFilename.Rows.Add(dr);

                // StreamWriter creates the file or overwrites an existing one.
                loStreamwriter = new StreamWriter(btstexport);
                // The month abbreviation from MMM follows the current culture, so the header text
                // varies with locale.
                loStreamwriter.WriteLine("#EXPORT BTST [" + tdTransactiondate.ToString("dd/MMM/yyyy") + "]");
                long lnFiletotrecs = 0;
                long lnFiletotdblrecs = 0;

                // Both counters rise once per row, so each ends equal to the row count, and the
                // trailer repeats that count.
                for (int i = 0; i <= loBtstdata.Rows.Count - 1; i++)
                {
                    lnFiletotrecs += 1;
                    // Every data line starts with a tab. A missing column name throws
                    // ArgumentException, which leaves a partial file behind.
                    loStreamwriter.WriteLine("	" + Convert.ToString(loBtstdata.Rows[i]["asian_id"]).Trim() + "	" +
                        Convert.ToString(loBtstdata.Rows[i]["btst_date"]).Trim() + "	" +
                        Convert.ToString(loBtstdata.Rows[i]["send_bank"]).Trim() + "	" +
                        Convert.ToString(loBtstdata.Rows[i]["MEMBERBALANCE"]).Trim());
                    lnFiletotdblrecs += 1;
                }

                loStreamwriter.WriteLine("#EOF||Total No of records: " + loBtstdata.Rows.Count.ToString());

                // The writer is closed before FileInfo and GetLastWriteTime read the file, so the
                // recorded length includes all flushed lines.
                loStreamwriter?.Close();
                // The timestamp is the transaction date plus the current time of day. Both record
                // counters are passed alongside the file size and write time.
                loLdcommon.setUserImportFilesstat(tdTransactiondate.Add(DateTime.Now.TimeOfDay), "History Data: Asian Firm", btstexport,
                    string.Empty, string.Empty, 0, lnFiletotrecs, lnFiletotdblrecs, new FileInfo(btstexport).Length, File.GetLastWriteTime(btstexport), 0, 0d);

                loLdcommon.gcErrormessage = global::Resources.Resource.Sucessfullimport;
		        loStreamwriter?.Dispose();
		        loStreamwriter = null;

                // The connection is closed here, but the finally block still disposes it and nulls
                // the shared field.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
		        loBtstdata?.Rows?.Clear();
		        loBtstdata?.Dispose();
		        loBtstdata = null;
		        lcSql = null;
            }
            catch (Exception loErr)
        {
	        int lnLineNo = 0;

	        if (Regex.IsMatch(loErr.StackTrace, "line"))
	        {
		        if (Regex.Match(loErr.StackTrace, "line").Index > 0)
		        {
			        int.TryParse(Regex.Match(loErr.StackTrace, @"line (\d+)").Groups[1].Value, out lnLineNo);
		        }
	        }

	        // The writer is closed on failure so the partial export file is not left locked.
	        if (loStreamwriter != null) { loStreamwriter.Close(); }

                loStreamwriter?.Dispose();
                loStreamwriter = null;
                tblFilename = null;

            loLdcommon.gcErrormessage = "Error   : " + loErr.Message + Environment.NewLine +
				            "Source  : " + System.Reflection.MethodBase.GetCurrentMethod().Name +
				            "  Line No: " + lnLineNo.ToString();

	        // lcSql holds the Imp_master query only when the failure came after it was built.
	        // Otherwise it is empty.
	        loLdcommon.WriteToErrorLog("Asian BTST Exports: File", loErr.StackTrace, loLdcommon.gcErrormessage,
		        "", string.Empty, lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
            }
        finally
        {
	        // This runs after every return inside the try as well as after the catch. It leaves
	        // loLdcommon without a connection.
	        loLdcommon.moDataadapter?.Dispose();
	        loLdcommon.moDataadapter = null;
	        loLdcommon.gcConn.Dispose();
	        loLdcommon.gcConn = null;
        }
        }

        /// <summary>
        /// Returns true only after both procedure calls commit. It returns false with
        /// gcErrormessage set when the connection is not open, the process is 32-bit on a 64-bit
        /// OS, the XML file is missing, or any step throws.
        /// </summary>
        public bool Btstcalccloseout(string tcXmlfile, ldclasslibrary loLdcommon, DateTime tdTransactiondate)
        {
            string lcSql = string.Empty;
            OracleCommand loOraclecmd = loLdcommon.gcConn.CreateCommand();
            OracleTransaction objSqltrans = null;
            DataTable tblXmldata;
            List<string> ptFirmnumber;
            List<string> ptTransactiondate;
            List<string> ptUpdatememberacno;
            List<double> ptEodbalance;
            List<double> ptPoabalance;
            List<double> ptGmclbalance;
            List<double> ptEffbalance;
            List<double> ptCreditlimit;
            OracleParameter loFirm;
            OracleParameter loUpdatememberacno;
            OracleParameter loTransactiondate;
            OracleParameter loEodbalance;
            OracleParameter loPoa;
            OracleParameter loGmcl;
            OracleParameter loEffbalance;
            OracleParameter loCreditlimit;

            try
            {
                // This check is inside the try, so the finally block disposes the connection even
                // on this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = global::Resources.Resource.Databaseconnecterr;
                    return false;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = global::Resources.Resource.No32;
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        return false;
                    }
                }

                // The existence check gives a readable message instead of a ReadXml exception.
                if (!File.Exists(tcXmlfile))
                {
                    loLdcommon.gcErrormessage = global::Resources.Resource.Filenotfound + tcXmlfile.Trim() + global::Resources.Resource.Importer;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return false;
                }

                tblXmldata = new DataTable();
                tblXmldata.ReadXml(tcXmlfile);

                loOraclecmd.CommandType = CommandType.Text;
                // Both ExecuteNonQuery calls share this transaction, so the closing-balance call
                // is undone if the ledger update fails.
                objSqltrans = loLdcommon.gcConn.BeginTransaction();
                loOraclecmd.Transaction = objSqltrans;

                loOraclecmd.CommandText = "Begin ";
               // Only the firm number is bound. The transaction date is embedded as text in the
               // "dd/MMM/yyyy HH:mm:ss" format inside TO_DATE.
               loOraclecmd.CommandText = loOraclecmd.CommandText + " contractmgnt.contractsettlement.Btstclosingbalance(:PNFIRMNUMBER" +   ",TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy HH:mm:ss") + "')); end;";

                loOraclecmd.Parameters?.Clear();
                loOraclecmd.Parameters.Add(":PNFIRMNUMBER", loLdcommon.gcFirmnumber);

                loOraclecmd.ExecuteNonQuery();

                ptFirmnumber = new List<string>();
                ptTransactiondate = new List<string>();
                ptUpdatememberacno = new List<string>();
                ptEodbalance = new List<double>();
                ptPoabalance = new List<double>();
                ptGmclbalance = new List<double>();
                ptEffbalance = new List<double>();
                ptCreditlimit = new List<double>();


                for (int i = 0; i <= tblXmldata.Rows.Count - 1; i++)
                {
                    ptFirmnumber.Add(loLdcommon.gcFirmnumber);
                    ptTransactiondate.Add(Convert.ToString(tblXmldata.Rows[i]["ACCOUNTDATE"]));
                    ptUpdatememberacno.Add(Convert.ToString(tblXmldata.Rows[i]["member_acc_no"]));
                    ptEodbalance.Add(Convert.ToDouble(tblXmldata.Rows[i]["MEMBERBALANCE"]));
                    ptPoabalance.Add(Convert.ToDouble(tblXmldata.Rows[i]["POABALANCE"]));
                    ptGmclbalance.Add(Convert.ToDouble(tblXmldata.Rows[i]["GLOBALMARGINBALANCE"]));
                    ptEffbalance.Add(Convert.ToDouble(tblXmldata.Rows[i]["EFFECTIVEBALANCE"]));
                    ptCreditlimit.Add(Convert.ToDouble(tblXmldata.Rows[i]["asiancl"]));
                }

                // The three Char parameters are sized 10. Firm numbers and account numbers travel
                // as fixed-width text.
                loFirm = new OracleParameter("PNFIRMNUMBER", OracleDbType.Char, 10, ParameterDirection.Input);
                loTransactiondate = new OracleParameter("PDTRANSACTIONDATE", OracleDbType.Char, 10, ParameterDirection.Input);
                loUpdatememberacno = new OracleParameter("PCMEMBERACCNO", OracleDbType.Char, 10, ParameterDirection.Input);
                loEodbalance = new OracleParameter("PNMEMBERBALANCE", OracleDbType.Double);
                loPoa = new OracleParameter("PNPOABALANCE", OracleDbType.Double);
                loGmcl = new OracleParameter("PNBROKERBALANCE", OracleDbType.Double);
                loEffbalance = new OracleParameter("PNEFFBAL", OracleDbType.Double);
                loCreditlimit = new OracleParameter("PNCREDITLIMIT", OracleDbType.Double);

        lcSql = string.Empty;
                lcSql = @"Begin Contractmgnt.contractsettlement";
                lcSql = lcSql + ".Update_opening_ledger(:PNFIRMNUMBER" +
                    ", :PCMEMBERACCNO" + ",TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy HH:mm:ss") + @"')";
                lcSql += ", :PNMEMBERBALANCE" +
                    ", :PNPOABALANCE " + ", :PNBROKERBALANCE" + ", :PNEFFBAL" + ", :PNCREDITLIMIT" + "); end;";


                loOraclecmd.CommandText = lcSql;
                loOraclecmd.CommandType = CommandType.Text;
                // With BindByName set, parameters match placeholders by name, so their Add order
                // below does not need to follow the SQL text.
                loOraclecmd.BindByName = true;
                // ArrayBindCount tells the driver that each parameter Value is an array of this
                // length. The single ExecuteNonQuery below then runs the PL/SQL block once per
                // row.
                loOraclecmd.ArrayBindCount = ptFirmnumber.Count;
                loFirm.Value = ptFirmnumber.ToArray();
                loTransactiondate.Value = ptTransactiondate.ToArray();
                loUpdatememberacno.Value = ptUpdatememberacno.ToArray();
                loEodbalance.Value = ptEodbalance.ToArray();
                loPoa.Value = ptPoabalance.ToArray();
                loGmcl.Value = ptGmclbalance.ToArray();
                loEffbalance.Value = ptEffbalance.ToArray();
                loCreditlimit.Value = ptCreditlimit.ToArray();

                // This clears the :PNFIRMNUMBER parameter left from the Btstclosingbalance call
                // before the array parameters are added.
                loOraclecmd.Parameters?.Clear();
                OracleParameter tloFirm = loOraclecmd.Parameters.Add(loFirm);
                OracleParameter tloUpdatememberacno = loOraclecmd.Parameters.Add(loUpdatememberacno);
                OracleParameter tloTransactiondate = loOraclecmd.Parameters.Add(loTransactiondate); 
                OracleParameter tloEodbalance = loOraclecmd.Parameters.Add(loEodbalance);
                OracleParameter tloPoa = loOraclecmd.Parameters.Add(loPoa);
                OracleParameter tloGmcl = loOraclecmd.Parameters.Add(loGmcl);
                OracleParameter tloEffbalance = loOraclecmd.Parameters.Add(loEffbalance);
                OracleParameter tloCreditlimit = loOraclecmd.Parameters.Add(loCreditlimit);

                loOraclecmd.ExecuteNonQuery();

                // The commit makes both the closing-balance call and every array-bound ledger row
                // permanent together.
                objSqltrans?.Commit();

                // The row count is appended to the success text, so a file of 40 rows reports the
                // message followed by 40.
                loLdcommon.gcErrormessage = global::Resources.Resource.Sucessfullimport + tblXmldata.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                objSqltrans?.Dispose();
                objSqltrans = null;

                loOraclecmd.Parameters.Clear();
                loOraclecmd?.Dispose();
                loOraclecmd = null;

                tloFirm?.Dispose();
                tloUpdatememberacno?.Dispose();
                tloTransactiondate?.Dispose();
                tloEodbalance?.Dispose();
                tloPoa?.Dispose();
                tloGmcl?.Dispose();
                tloEffbalance?.Dispose();
                tloCreditlimit?.Dispose();

                tloFirm = null;
                tloUpdatememberacno = null;
                tloTransactiondate = null;
                tloEodbalance = null;
                tloPoa = null;
                tloGmcl = null;
                tloEffbalance = null;
                tloCreditlimit = null;

                ptFirmnumber?.Clear();
                ptTransactiondate?.Clear();
                ptUpdatememberacno?.Clear();
                ptEodbalance?.Clear();
                ptPoabalance?.Clear();
                ptGmclbalance?.Clear();
                ptEffbalance?.Clear();
                ptCreditlimit?.Clear();

                ptFirmnumber = null;
                ptTransactiondate = null;
                ptUpdatememberacno = null;
                ptEodbalance = null;
                ptPoabalance = null;
                ptGmclbalance = null;
                ptEffbalance = null;
                ptCreditlimit = null;

                tblXmldata?.Rows?.Clear();
                tblXmldata?.Dispose();
                tblXmldata = null;

                return true;
            }
            catch (Exception loErr)
            {
                // Same stack-trace parse as in the export method: the first "line N" gives N,
                // otherwise 0.
                int lnLineNo = 0;
                if (Regex.IsMatch(loErr.StackTrace, "line"))
                {
                    if (Regex.Match(loErr.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(loErr.StackTrace, @"line (\d+)").Groups[1].Value, out lnLineNo);
                    }
                }

                loLdcommon.gcErrormessage = "Error   : " + loErr.Message + Environment.NewLine +
                    "Source  : " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    "  Line No: " + lnLineNo.ToString();

                // The log entry includes the firm number and whichever SQL text lcSql held when
                // the failure happened.
                loLdcommon.WriteToErrorLog("BTST Closing Balance Import: File", loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    "",
                    lcSql);

                // Rollback runs only when a transaction was begun and still reports a connection.
                // It undoes the Btstclosingbalance call along with any ledger rows.
                if (objSqltrans != null)
                {
                    if (objSqltrans.Connection != null)
                    {
                        objSqltrans.Rollback();
                    }
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                return false;
            }

        finally
        {
	        // As in the export method, the shared adapter and connection are always disposed and
	        // nulled here, so later calls need a new connection on loLdcommon.
	        loLdcommon.moDataadapter?.Dispose();
	        loLdcommon.moDataadapter = null;
	        loLdcommon.gcConn.Dispose();
	        loLdcommon.gcConn = null;
        }
        }
       
    }
}
