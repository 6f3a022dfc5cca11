/*
 * Turns two XML files into a caret-separated text file, uploads it, and runs the PRO_XMLBASEDGMR
 * stored procedure to load it into Oracle. The margin file is keyed by glsegid, and each row of
 * the breakup file is looked up in it to choose the line layout. A firm setting read from cld_env
 * picks between a short and a long layout for matched rows. Results and errors go back to the
 * caller through loLdcommon.gcErrormessage. Once the try block starts, every path ends by
 * disposing the shared connection and setting gcConn to null, so each call needs a fresh open
 * connection.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using BLL;

namespace globalmarginreporting
{
	public partial class globalmargin: BllDisposable
	{
		public bool globalmarginsave(ldclasslibrary loLdcommon, DateTime tdTransactiondate, string tcXmlmarginfile, string tcMarginbreakupXmlfile, string tcFilepath, ldclasslibrary loLdAddon)
		{
			OracleTransaction loTransaction = default(OracleTransaction);
			System.IO.StreamWriter loSw = default(System.IO.StreamWriter);
			string lcSql = string.Empty;
			DataTable ldtEnvparameter;
			int lnValue;
			DataTable ldtSegmedata;
			DataTable ldtBreakupdata = default(DataTable);
			string lcFile = string.Empty;
			string lcFullpath = string.Empty;
			string lcBackupfilename = string.Empty;

			// The connection must already be open when this is called; it is never opened here.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Unable to connect to Oracle Database";
				return false;
			}

			// A 32-bit process on a 64-bit OS is rejected before any file or database work. These
			// early returns come before the try block, so the finally block does not dispose the
			// connection on these paths.
			if (Environment.Is64BitOperatingSystem == true)
			{
				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "Load Client is not loaded properly. Contact Support Team";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
					{
						loLdcommon.gcConn.Close();
					}
					return false;
				}
			}

			try
			{
				// Both XML files are checked up front so that a missing file gives a named message
				// rather than a ReadXml exception.
				if (System.IO.File.Exists(tcXmlmarginfile) == false)
				{
					loLdcommon.gcErrormessage = "XML File-'" + tcXmlmarginfile.Trim() + "' does not exist";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
					{
						loLdcommon.gcConn.Close();
					}
					return false;
				}
				if (System.IO.File.Exists(tcMarginbreakupXmlfile) == false)
				{
					loLdcommon.gcErrormessage = "XML File-'" + tcMarginbreakupXmlfile.Trim() + "' does not exist";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
					{
						loLdcommon.gcConn.Close();
					}
					return false;
				}

				ldtEnvparameter = new DataTable();
				lcSql = string.Empty;
				// row_number over pk_no keeps only the lowest-keyed FUNC9270 row for the firm, and
				// nvl turns a null col1 into 0.
				lcSql = "SELECT nvl(col1,0) as  col1 FROM (";
				lcSql = lcSql + " SELECT row_number() over (order by pk_no) as pk_no,col1";
				lcSql = lcSql + " FROM cld_env";
				lcSql = lcSql + " WHERE firmnumber = :firmnumber";
				lcSql = lcSql + " AND colname='FUNC9270')";
				lcSql = lcSql + " WHERE pk_no = 1";
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.Fill(ldtEnvparameter);
				// If the firm has no FUNC9270 row, Rows[0] throws and the general catch reports
				// it. A value of 1 selects the short layout; any other value, including 0, selects
				// the long one.
				lnValue = Convert.ToInt16(ldtEnvparameter.Rows[0]["col1"]);

				ldtSegmedata = new DataTable();
				ldtSegmedata.ReadXml(tcXmlmarginfile);
				// The key on glsegid is what lets Rows.Find match breakup rows. Duplicate glsegid
				// values in the margin file make this assignment throw.
				ldtSegmedata.PrimaryKey = new DataColumn[] {ldtSegmedata.Columns["glsegid"]};//Set PK in xmlfile

				ldtBreakupdata = new DataTable();
				ldtBreakupdata.ReadXml(tcMarginbreakupXmlfile);
				lcFile = string.Empty;

				if (loLdcommon.Createdirectory(tcFilepath) == false)
				{
					loLdcommon.gcErrormessage = "Could not create data folder";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
					{
						loLdcommon.gcConn.Close();
					}
					return false;
				}
				// A blank path falls back to the system temp folder for the local text file.
				if (tcFilepath.Trim() == "")
				{
					lcFullpath = System.IO.Path.GetTempPath();
				}
				else
				{
					lcFullpath = tcFilepath.Trim();
				}

				// The local file gets a random name under the chosen folder, joined with a
				// backslash.
				lcBackupfilename = lcFullpath + @"\" + System.IO.Path.GetRandomFileName() + ".txt";
				loSw = new System.IO.StreamWriter(lcBackupfilename);
				for (var lnCount = 0; lnCount <= ldtBreakupdata.Rows.Count - 1; lnCount++)
				{//Breakup for loop stratrs
					// Find returns null when the breakup row's glsegid is not in the margin file.
					var loRow = ldtSegmedata.Rows.Find(new object[] { ldtBreakupdata.Rows[lnCount]["glsegid"] });//Find matches with PK field value
					if (loRow == null)
					{//No matches
						loSw.WriteLine(tdTransactiondate.ToString("dd/MM/yyyy") + "^" + Convert.ToString(ldtBreakupdata.Rows[lnCount]["glsegid"]) + "^" + Convert.ToString(Convert.ToDouble(ldtBreakupdata.Rows[lnCount]["qnos"])) + "^" + Convert.ToString(System.DBNull.Value));
					}
					else if (lnValue == 1)
					{
						// The short layout writes 16 fields: the same first three, a computed
						// field, then six previous/current pairs from prqn1st/qn1st through
						// prsnos2nd/sn2nd, with a trailing caret.
						loSw.WriteLine(tdTransactiondate.ToString("dd/MM/yyyy") + "^" + Convert.ToString(ldtBreakupdata.Rows[lnCount]["glsegid"]) + "^" + Convert.ToString(Convert.ToDouble(ldtBreakupdata.Rows[lnCount]["qnos"])) + "^" + (Convert.ToDecimal(loRow["prqn1st"]) > Convert.ToDecimal(loRow["qn1st"]) || Convert.ToDecimal(loRow["prqn2nd"]) > Convert.ToDecimal(loRow["qn2nd"]) || Convert.ToDecimal(loRow["prqn3rd"]) > Convert.ToDecimal(loRow["qn3rd"]) || Convert.ToDecimal(loRow["prqn4th"]) > Convert.ToDecimal(loRow["qn4th"]) || Convert.ToDecimal(loRow["prsnos1st"]) > Convert.ToDecimal(loRow["sn1st"]) || Convert.ToDecimal(loRow["prsnos2nd"]) > Convert.ToDecimal(loRow["sn2nd"]) ? "" : "") + "^" + Convert.ToString(loRow["prqn1st"]) + "^" + Convert.ToString(loRow["qn1st"]) + "^" + Convert.ToString(loRow["prqn2nd"]) + "^" + Convert.ToString(loRow["qn2nd"]) + "^" + Convert.ToString(loRow["prqn3rd"]) + "^" + Convert.ToString(loRow["qn3rd"]) + "^" + Convert.ToString(loRow["prqn4th"]) + "^" + Convert.ToString(loRow["qn4th"]) + "^" + Convert.ToString(loRow["prsnos1st"]) + "^" + Convert.ToString(loRow["sn1st"]) + "^" + Convert.ToString(loRow["prsnos2nd"]) + "^" + Convert.ToString(loRow["sn2nd"]) + "^");
					}
					else
					{
						// The long layout repeats prqns once against each of qn1 to qn6. It then
						// has the same six pairs as layout 1, and two time pairs, for 32 fields.
						// Times are written in seconds, so hh 1, mm 30, ss 0 is written as 5400.
						loSw.WriteLine(tdTransactiondate.ToString("dd/MM/yyyy") + "^" + Convert.ToString(ldtBreakupdata.Rows[lnCount]["glsegid"]) + "^" + Convert.ToString(Convert.ToDouble(ldtBreakupdata.Rows[lnCount]["qnos"])) + "^" + (Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn1"]) || Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn2"]) || Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn3"]) || Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn4"]) || Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn5"]) || Convert.ToDecimal(loRow["prqns"]) > Convert.ToDecimal(loRow["qn6"]) || Convert.ToDecimal(loRow["prqn1st"]) > Convert.ToDecimal(loRow["qn1st"]) || Convert.ToDecimal(loRow["prqn2nd"]) > Convert.ToDecimal(loRow["qn2nd"]) || Convert.ToDecimal(loRow["prqn3rd"]) > Convert.ToDecimal(loRow["qn3rd"]) || Convert.ToDecimal(loRow["prqn4th"]) > Convert.ToDecimal(loRow["qn4th"]) || Convert.ToDecimal(loRow["prsnos1st"]) > Convert.ToDecimal(loRow["sn1st"]) || Convert.ToDecimal(loRow["prsnos2nd"]) > Convert.ToDecimal(loRow["sn2nd"]) || (Convert.ToDecimal(loRow["hh"]) * 3600 + Convert.ToDecimal(loRow["mm"]) * 60 + Convert.ToDecimal(loRow["ss"])) > Convert.ToDecimal(loRow["prhhs"]) || (Convert.ToDecimal(loRow["prhh"]) * 3600 + Convert.ToDecimal(loRow["prmm"]) * 60 + Convert.ToDecimal(loRow["prss"])) > Convert.ToDecimal(loRow["hhs"]) ? "" : "") + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn1"]) + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn2"]) + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn3"]) + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn4"]) + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn5"]) + "^" + Convert.ToString(loRow["prqns"]) + "^" + Convert.ToString(loRow["qn6"]) + "^" + Convert.ToString(loRow["prqn1st"]) + "^" + Convert.ToString(loRow["qn1st"]) + "^" + Convert.ToString(loRow["prqn2nd"]) + "^" + Convert.ToString(loRow["qn2nd"]) + "^" + Convert.ToString(loRow["prqn3rd"]) + "^" + Convert.ToString(loRow["qn3rd"]) + "^" + Convert.ToString(loRow["prqn4th"]) + "^" + Convert.ToString(loRow["qn4th"]) + "^" + Convert.ToString(loRow["prsnos1st"]) + "^" + Convert.ToString(loRow["sn1st"]) + "^" + Convert.ToString(loRow["prsnos2nd"]) + "^" + Convert.ToString(loRow["sn2nd"]) + "^" + Convert.ToString(Convert.ToDouble(loRow["hh"]) * 3600 + Convert.ToDouble(loRow["mm"]) * 60 + Convert.ToDouble(loRow["ss"])) + "^" + Convert.ToString(loRow["prhhs"]) + "^" + Convert.ToString(Convert.ToDouble(loRow["prhh"]) * 3600 + Convert.ToDouble(loRow["prmm"]) * 60 + Convert.ToDouble(loRow["prss"])) + "^" + Convert.ToString(loRow["hhs"]) + "^");
					}
				} //-Breakup for  loop ends
				// Closing flushes the writer, so the file is complete before the upload reads it.
				if (loSw != null)
				{
					loSw.Close();
				}
				// The uploaded copy gets its own random name, and that remote name is what the
				// procedure is given.
				lcFile = System.IO.Path.GetRandomFileName() + ".txt";
				ftpservertransfer.WebRequestput.Serverfileupload("", lcBackupfilename, lcFile, loLdcommon);

				// The upload reports its outcome through gcErrormessage, which must start with
				// "OK". A message shorter than two characters makes Substring throw into the
				// general catch. Returning here still runs the finally block that disposes the
				// connection.
				if (!(loLdcommon.gcErrormessage.Substring(0, 2) == "OK"))
				{
					return false;
				}
				// The transaction covers only the procedure call, because the text file has
				// already been uploaded.
				loTransaction = loLdcommon.gcConn.BeginTransaction();
				OracleCommand loCmd = new OracleCommand();
				loCmd.CommandText = "PRO_XMLBASEDGMR";
				loCmd.CommandType = CommandType.StoredProcedure;
				loCmd.Connection = loLdcommon.gcConn;
				loCmd.Transaction = loTransaction;

				// ODP.NET binds parameters by position unless BindByName is set, so the order
				// these four are added must match the procedure's parameter order. The Char sizes
				// are 10, 9, 100 and 100.
				var loFirmnumber = new OracleParameter("gcFirmnumber", OracleDbType.Char, 10);
				loCmd.Parameters.Add(loFirmnumber).Value = loLdcommon.gcFirmnumber;
				var loFinancialyear = new OracleParameter("gcFinancialyear", OracleDbType.Char, 9);
				loCmd.Parameters.Add(loFinancialyear).Value = loLdcommon.gcFinancialyear;
				var loFilename = new OracleParameter("lcfileName", OracleDbType.Char, 100);
				loCmd.Parameters.Add(loFilename).Value = lcFile;
				var loOracledmpdir = new OracleParameter("gcOracledmpdir", OracleDbType.Char, 100);
				loCmd.Parameters.Add(loOracledmpdir).Value = loLdcommon.gcOracledmpdir;
				loCmd.ExecuteNonQuery();
				// Commit comes right after the procedure; any Oracle error before it is rolled
				// back in the Oracle catch.
				loTransaction.Commit();
				loCmd.Parameters.Clear();
				loCmd.Dispose();
				loTransaction.Dispose();
				loTransaction = null;
				loSw.Dispose();
				loSw = null;
				ldtEnvparameter.Dispose();
				ldtEnvparameter = null;
				ldtSegmedata.Dispose();
				ldtSegmedata = null;

				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
				{
					loLdcommon.gcConn.Close();
				}
				// The success text replaces the upload's "OK" message in gcErrormessage.
				loLdcommon.gcErrormessage = "Successfully Saved";
				return true;
			}
			catch (OracleException loOraex)//Oracle Error Part
			{
				// The Oracle error code and message are captured for the error log before rollback
				// and connection cleanup.
				string DbExceptionInnerInfo = "Message:" + loOraex.ErrorCode.ToString() + "  " + loOraex.Message;
				// The transaction is still null if the failure came from the cld_env query, so
				// there is nothing to roll back.
				if (loTransaction == null)
				{
					// DON'T ROLLBACK
				}
				else
				{
					// Rollback is attempted only while the transaction still has a connection.
					if (loTransaction.Connection != null)
					{
						loTransaction.Rollback();
					}
				}
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
				{
					loLdcommon.gcConn.Close();
				}
				// Oraclegenericerror receives the raw Oracle message and loLdcommon before the log
				// call reads gcErrormessage.
				OracleErrortrap.oraerror.Oraclegenericerror(loOraex.Message, loLdcommon);
				loLdcommon.WriteToErrorLog("", loOraex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, DbExceptionInnerInfo);
				return false;
			}
			catch (Exception ex)
			{
				// The line number stays 0 unless the stack trace carries file and line
				// information.
				int lnlinenumber = 0;
				if (Regex.IsMatch(ex.StackTrace, @"line"))
				{//Error from legitimate lines
					if (Regex.Match(ex.StackTrace, @"line").Index > 0)
					{
						int.TryParse(Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value, out lnlinenumber);
					}
				}
				loLdcommon.gcErrormessage = "Unable to Save." + ex.Message + Environment.NewLine + "Problem in line.no-" + MethodBase.GetCurrentMethod().Name + " : " + lnlinenumber.ToString();
				// lcSql still holds the cld_env query text, so that query is what gets logged with
				// the error.
				loLdcommon.WriteToErrorLog("", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);//Write the error to txt file
				// Closing the writer releases the local file if the failure happened while it was
				// being written.
				if (loSw != null)
				{
					loSw.Close();
				}
				if (loTransaction == null)
				{
					// DON'T ROLLBACK
				}
				else
				{
					if (loTransaction.Connection != null)
					{
						loTransaction.Rollback();
					}
				}
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) // CONNECTION STILL OPEN
				{
					loLdcommon.gcConn.Close();
				}
				return false;
			}
			finally
			{
				// The finally block runs on every return inside the try, successful or not. It
				// disposes the adapter and the connection and clears both fields on loLdcommon.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
