/*
 * Adds one member to the partial globalmargin class that builds a long Oracle query from text
 * fragments held in lmz, fills a local DataTable with it, and copies the post-processed result
 * into tblLedger. The query is assembled in a fixed order, and parameter values are spliced into
 * the text between fragments. After the fill, each qualifying row gets four text columns merged
 * into one combined column, and the four source columns are then dropped. loLdcommon is the shared
 * state throughout: it supplies the credentials, firm, year and sort setting, holds the adapter,
 * and receives the status message in gcErrormessage.
 */
using Ldcommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Threading;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;

namespace globalmarginreporting
{
    public partial class globalmargin : BLL.BllDisposable
    {


        /// <summary>
        /// Fills tblLedger for the firm and financial year held in loLdcommon. tnNetMtmcredit 0 and
        /// non-zero pick different query branches, tnExcludeSebimtf 1 adds one more filter, and
        /// tnDatasessionid is passed on to TranslateText. Failures are caught and logged here,
        /// not rethrown, so on failure tblLedger keeps whatever it held before.
        /// </summary>
        public void DetailedLedger(Ldcommon.ldclasslibrary loLdcommon, DateTime tdFinancedate, DateTime tdMtmFinancedate,
            Int32 tnDatasessionid, Int32 tnExcludeSebimtf, Int32 tnNetMtmcredit)
        {
            // A closed gcConn only sets the message and the method carries on. The query later
            // runs on the adapter's own connection string, not on gcConn.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            { loLdcommon.gcErrormessage = lmz.MED005; }

            // A 32-bit process on a 64-bit OS sets MED013 and closes gcConn, but nothing returns
            // here, so the query is still built and run.
            if (Environment.Is64BitOperatingSystem == true)
            { // Check to see if we are running under the 64-Bit CLR (DOTNET)

                if (Environment.Is64BitProcess == false)
                { // Check to see if the .EXE is a 32-Bit Thread
                    loLdcommon.gcErrormessage = lmz.MED013;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                }
            }
            // Declared outside the try so the general catch can pass the partly or fully built SQL
            // text to the error log.
            string lcSqlstatement=string.Empty;

            try {
                // Results go into a local table first, and tblLedger is assigned only once every
                // step has succeeded.
                DataTable ltblLedger = new DataTable();

                //--14-12-23
                string lcFinsorting = loLdcommon.gcFinancialsorting.Trim();
                // The chosen fragment depends on whether the trimmed gcFinancialsorting equals
                // MED018, and it is appended at three later points. A null gcFinancialsorting
                // throws at Trim inside the try and reaches the general catch.
                string lcFinancialsort = null;
                lcFinancialsort = lcFinsorting == lmz.MED018 ? lmz.A66422 : lmz.A66801;
                
                // These fragments are concatenated as plain text, so their order is the order of
                // the SQL. Inserting, dropping or reordering any one of them changes the
                // statement.
                lcSqlstatement = lmz.A114534;
                lcSqlstatement = lcSqlstatement + lmz.A114615;
                lcSqlstatement = lcSqlstatement + lmz.A114704;
                lcSqlstatement = lcSqlstatement + lmz.A114781;
                lcSqlstatement = lcSqlstatement + lmz.A114852;
                lcSqlstatement = lcSqlstatement + lmz.A114933;
                lcSqlstatement = lcSqlstatement + lmz.A114999;
                lcSqlstatement = lcSqlstatement + lmz.A115080;
                lcSqlstatement = lcSqlstatement + lmz.A115161;
                lcSqlstatement = lcSqlstatement + lmz.A115252;
                lcSqlstatement = lcSqlstatement + lmz.A115344;
                lcSqlstatement = lcSqlstatement + lmz.A115436;
                lcSqlstatement = lcSqlstatement + lmz.A115548;
                lcSqlstatement = lcSqlstatement + lmz.A115599;
                lcSqlstatement = lcSqlstatement + lmz.A115724;
                lcSqlstatement = lcSqlstatement + lmz.A58584;
                lcSqlstatement = lcSqlstatement + lmz.A115808;
                lcSqlstatement = lcSqlstatement + lmz.A115907;
                lcSqlstatement = lcSqlstatement + lmz.A115988;
                lcSqlstatement = lcSqlstatement + lmz.A116079;
                lcSqlstatement = lcSqlstatement + lmz.A116172;
                lcSqlstatement = lcSqlstatement + lmz.A116265;
                lcSqlstatement = lcSqlstatement + lmz.A116358;
                lcSqlstatement = lcSqlstatement + lmz.A116463;
                lcSqlstatement = lcSqlstatement + lmz.A116552;
                lcSqlstatement = lcSqlstatement + lmz.A116635;
                lcSqlstatement = lcSqlstatement + lmz.A116734;
                lcSqlstatement = lcSqlstatement + lmz.A116823;
                lcSqlstatement = lcSqlstatement + lmz.A116918;
                lcSqlstatement = lcSqlstatement + lmz.A117024;
                lcSqlstatement = lcSqlstatement + lmz.A117135;
                lcSqlstatement = lcSqlstatement + lmz.A117246;
                lcSqlstatement = lcSqlstatement + lmz.A117357;
                lcSqlstatement = lcSqlstatement + lmz.A117472;
                lcSqlstatement = lcSqlstatement + lmz.A117569;
                lcSqlstatement = lcSqlstatement + lmz.A117690;
                lcSqlstatement = lcSqlstatement + lmz.A117805;
                lcSqlstatement = lcSqlstatement + lmz.A117918;
                lcSqlstatement = lcSqlstatement + lmz.A118031;
                lcSqlstatement = lcSqlstatement + lmz.A118144;
                lcSqlstatement = lcSqlstatement + lmz.A118265;
                lcSqlstatement = lcSqlstatement + lmz.A118322;
                lcSqlstatement = lcSqlstatement + lmz.A118437;
                lcSqlstatement = lcSqlstatement + lmz.A118562;
                lcSqlstatement = lcSqlstatement + lmz.A118677;
                lcSqlstatement = lcSqlstatement + lmz.A118788;
                lcSqlstatement = lcSqlstatement + lmz.A118903;
                lcSqlstatement = lcSqlstatement + lmz.A119045;
                lcSqlstatement = lcSqlstatement + lmz.A119130;
                lcSqlstatement = lcSqlstatement + lmz.A119239;
                lcSqlstatement = lcSqlstatement + lmz.A119340;
                lcSqlstatement = lcSqlstatement + lmz.A119443;
                lcSqlstatement = lcSqlstatement + lmz.A119534;
                lcSqlstatement = lcSqlstatement + lmz.A119611;
                lcSqlstatement = lcSqlstatement + lmz.A119720;
                lcSqlstatement = lcSqlstatement + lmz.A119821;
                lcSqlstatement = lcSqlstatement + lmz.A119910;
                lcSqlstatement = lcSqlstatement + lmz.A119995;
                lcSqlstatement = lcSqlstatement + lmz.A120110;
                lcSqlstatement = lcSqlstatement + lmz.A120217;
                lcSqlstatement = lcSqlstatement + lmz.A120328;
                lcSqlstatement = lcSqlstatement + lmz.A120423;
                lcSqlstatement = lcSqlstatement + lmz.A120500;
                lcSqlstatement = lcSqlstatement + lmz.A120615;
                lcSqlstatement = lcSqlstatement + lmz.A120714;
                lcSqlstatement = lcSqlstatement + lmz.A120813;
                lcSqlstatement = lcSqlstatement + lmz.A120894;
                lcSqlstatement = lcSqlstatement + lmz.A121013;
                lcSqlstatement = lcSqlstatement + lmz.A121120;
                lcSqlstatement = lcSqlstatement + lmz.A59691;
                lcSqlstatement = lcSqlstatement + lmz.A121209;

                // Both dates are formatted with the lmz.A2323 pattern and written into the text as
                // literals. Each date has its own closing fragment after it.
                lcSqlstatement = lcSqlstatement + lmz.A121332 + tdFinancedate.ToString(lmz.A2323) + lmz.A143212;
                lcSqlstatement = lcSqlstatement + lmz.A121413 + tdMtmFinancedate.ToString(lmz.A2323) + lmz.A128133;
                // The fragment added here and the branch below both test tnNetMtmcredit ==
                // 0. A change to one condition must be matched in the other, or the query text
                // becomes inconsistent.
                if (tnNetMtmcredit == 0)
                {
                    // This fragment is added only when tnNetMtmcredit is 0. It must stay in step
                    // with the second test of the same value below.
                    lcSqlstatement = lcSqlstatement + lmz.A121482;

                }
                // A null firm number becomes an empty string, and each single quote is doubled to
                // keep the literal intact. For example, AB'C becomes AB''C.
                lcSqlstatement = lcSqlstatement + lmz.A121686+(loLdcommon.gcFirmnumber ?? "").Replace("'", "''")+lmz.A67535 ;
                // gnFinancialyear goes in through its default ToString with no quoting. The
                // closing fragment A17011 is the same one used as the separator in the combined
                // column below.
                lcSqlstatement = lcSqlstatement + lmz.A121753+loLdcommon.gnFinancialyear+lmz.A17011;
                if (tnNetMtmcredit == 0)
                {
                    lcSqlstatement = lcSqlstatement + lmz.A121830;
                    lcSqlstatement = lcSqlstatement + lmz.A122080;
                    lcSqlstatement = lcSqlstatement + lmz.A122380;
                    lcSqlstatement = lcSqlstatement + lmz.A122469;
                }
                else
                {
                    // The non-zero branch covers every value other than 0, negatives included, and
                    // adds a different set of four fragments.
                    lcSqlstatement = lcSqlstatement + lmz.A122649;
                    lcSqlstatement = lcSqlstatement + lmz.A122859;
                    lcSqlstatement = lcSqlstatement + lmz.A123159;
                    lcSqlstatement = lcSqlstatement + lmz.A123323;
                }
                // Only the exact value 1 adds the extra filter. A value of 0, 2 or any other
                // number leaves it out.
                if (tnExcludeSebimtf == 1)
                {
                    lcSqlstatement = lcSqlstatement + lmz.A72191;
                }
                // The tail fragments below follow whichever branch was taken, so each branch's
                // fragments must leave the text in a state these can continue.
                lcSqlstatement = lcSqlstatement + lmz.A123463;
                lcSqlstatement = lcSqlstatement + lmz.A123474;
                lcSqlstatement = lcSqlstatement + lmz.A123557;
                lcSqlstatement = lcSqlstatement + lmz.A123636;
                lcSqlstatement = lcSqlstatement + lmz.A123661;
                lcSqlstatement = lcSqlstatement + lmz.A123885;
                lcSqlstatement = lcSqlstatement + lmz.A123992;
                lcSqlstatement = lcSqlstatement + lmz.A124218;
                lcSqlstatement = lcSqlstatement + lmz.A124253;
                lcSqlstatement = lcSqlstatement + lmz.A124284;
                lcSqlstatement = lcSqlstatement + lmz.A124353;
                // lmz.A123636 is appended here a second time, the same fragment as above.
                lcSqlstatement = lcSqlstatement + lmz.A123636;
                lcSqlstatement = lcSqlstatement + lmz.A124402;
                lcSqlstatement = lcSqlstatement + lmz.A124626;
                lcSqlstatement = lcSqlstatement + lmz.A124733;
                lcSqlstatement = lcSqlstatement + lmz.A124959;
                lcSqlstatement = lcSqlstatement + lmz.A124994;
                lcSqlstatement = lcSqlstatement + lmz.A125700;
                lcSqlstatement = lcSqlstatement + lmz.A125769;
                lcSqlstatement = lcSqlstatement + lmz.A125818;
                // lcFinancialsort is appended right after this fragment and again after two later
                // ones, so all three spots use the same sort choice.
                lcSqlstatement = lcSqlstatement + lmz.A125952 + lcFinancialsort;
                lcSqlstatement = lcSqlstatement + lmz.A126011;
                lcSqlstatement = lcSqlstatement + lmz.A126062;
                lcSqlstatement = lcSqlstatement + lmz.A126192 + lcFinancialsort;
                lcSqlstatement = lcSqlstatement + lmz.A126237;
                lcSqlstatement = lcSqlstatement + lmz.A126304;
                lcSqlstatement = lcSqlstatement + lmz.A126337;
                lcSqlstatement = lcSqlstatement + lmz.A126367 + lcFinancialsort;
                lcSqlstatement = lcSqlstatement + lmz.A126448;
                lcSqlstatement = lcSqlstatement + lmz.A126491;
                lcSqlstatement = lcSqlstatement + lmz.A126581;
                lcSqlstatement = lcSqlstatement + lmz.A126662;
                lcSqlstatement = lcSqlstatement + lmz.A126739;
                lcSqlstatement = lcSqlstatement + lmz.A126816;
                lcSqlstatement = lcSqlstatement + lmz.A126897;
                lcSqlstatement = lcSqlstatement + lmz.A126970;
                lcSqlstatement = lcSqlstatement + lmz.A127001;
                lcSqlstatement = lcSqlstatement + lmz.A127074;
                lcSqlstatement = lcSqlstatement + lmz.A127121;
                lcSqlstatement = lcSqlstatement + lmz.A127192;
                lcSqlstatement = lcSqlstatement + lmz.A127265;
                lcSqlstatement = lcSqlstatement + lmz.A86274;
                lcSqlstatement = lcSqlstatement + lmz.A127332;
                lcSqlstatement = lcSqlstatement + lmz.A127420;
                lcSqlstatement = lcSqlstatement + lmz.A127485;
                lcSqlstatement = lcSqlstatement + lmz.A127528;
                lcSqlstatement = lcSqlstatement + lmz.A127599;
                lcSqlstatement = lcSqlstatement + lmz.A127672;
                lcSqlstatement = lcSqlstatement + lmz.A127733;
                lcSqlstatement = lcSqlstatement + lmz.A127818;
                lcSqlstatement = lcSqlstatement + lmz.A127885;
                lcSqlstatement = lcSqlstatement + lmz.A127972;
                lcSqlstatement = lcSqlstatement + lmz.A128053;

                // Last fragment. Nothing is appended after it, so it must close the statement.
                lcSqlstatement = lcSqlstatement + lmz.A128148;
                // The adapter gets a connection string built from gcSqlsource, gcUserid and
                // gcPassword, and keeps it on loLdcommon. Fill opens and closes that connection
                // itself.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, "Data Source=" + loLdcommon.gcSqlsource + ";User ID=" + loLdcommon.gcUserid + ";Password=" + loLdcommon.gcPassword + "");

                // The using block disposes the adapter after Fill, but loLdcommon.moDataadapter
                // still refers to the disposed object afterwards. A query returning no rows leaves
                // the schema in place, and the loop below then does nothing.
                using (loLdcommon.moDataadapter) { loLdcommon.moDataadapter.Fill(ltblLedger); }
                
                // These are declared once outside the loop, but every processed row assigns all
                // four before reading them, so no value carries over between rows.
                string lcOffsetid = "";
                string lcReferenceno = "";
                string lcNarration = "";
                string lcTranvchid = "";
                // Rows are visited by index from 0 to Count-1. Rows that are skipped keep their
                // combined column exactly as fetched.
                for (Int32 lnRowindex = 0; lnRowindex <= ltblLedger.Rows.Count - 1; lnRowindex++)
                {
                    // Rows whose trimmed CINDICATION equals A128227 are left untouched.
                    if (Convert.ToString(ltblLedger.Rows[lnRowindex]["CINDICATION"]).Trim() != lmz.A128227)
                    {
                        // An NLEDGER_ID of -1 is skipped. A DBNull here makes Convert.ToInt32
                        // throw InvalidCastException, which lands in the general catch.
                        if (Convert.ToInt32(ltblLedger.Rows[lnRowindex]["NLEDGER_ID"]) != -1)
                        {
                            // Only ledger id 1 sends its four text fields through
                            // TranslateText. Every other id copies them unchanged.
                            if (Convert.ToInt32(ltblLedger.Rows[lnRowindex]["NLEDGER_ID"]) == 1)
                            {
                                // The cell's ToString turns DBNull into an empty string before it
                                // reaches TranslateText, together with the session id and
                                // loLdcommon.
                                lcOffsetid = TranslateText(ltblLedger.Rows[lnRowindex][lmz.A128283].ToString(), tnDatasessionid, loLdcommon);
                                lcReferenceno = TranslateText(ltblLedger.Rows[lnRowindex][lmz.A128304].ToString(), tnDatasessionid, loLdcommon);
                                lcNarration = TranslateText(ltblLedger.Rows[lnRowindex][lmz.A128325].ToString(), tnDatasessionid, loLdcommon);
                                lcTranvchid = TranslateText(ltblLedger.Rows[lnRowindex][lmz.A128346].ToString(), tnDatasessionid, loLdcommon);
                            }
                            else
                            {
                                // Convert.ToString also yields an empty string for DBNull, so both
                                // branches feed empty text rather than null into the join below.
                                lcOffsetid = Convert.ToString(ltblLedger.Rows[lnRowindex][lmz.A128283]);
                                lcReferenceno = Convert.ToString(ltblLedger.Rows[lnRowindex][lmz.A128304]);
                                lcNarration = Convert.ToString(ltblLedger.Rows[lnRowindex][lmz.A128325]);
                                lcTranvchid = Convert.ToString(ltblLedger.Rows[lnRowindex][lmz.A128346]);
                            }

                            // Each trimmed piece is followed by A17011, trailing one included.
                            // Pieces X, Y, empty, Z give X+s+Y+s+s+Z+s, where s is that fragment,
                            // so an empty piece still leaves its separator.
                            ltblLedger.Rows[lnRowindex][lmz.A128367] = (lcOffsetid.Trim() +lmz.A17011 + lcReferenceno.Trim() + lmz.A17011 + lcNarration.Trim() + lmz.A17011 + lcTranvchid.Trim() + lmz.A17011);
                        }
                    }
                }
                // Marks the row edits as accepted, so the copied table carries no pending changes.
                ltblLedger.AcceptChanges();


                // Past this point the general catch logs a null SQL value.
                lcSqlstatement = null;

                // This must come after the row loop, which still reads these four columns. Remove
                // throws ArgumentException if a column name is absent from the result.
                ltblLedger.Columns.Remove(lmz.A128283);
                ltblLedger.Columns.Remove(lmz.A128304);
                ltblLedger.Columns.Remove(lmz.A128325);
                ltblLedger.Columns.Remove(lmz.A128346);

                


                // Success sets MED065, which overwrites any message set earlier by the connection
                // or bitness checks.
                loLdcommon.gcErrormessage = lmz.MED065;
                // Copy gives tblLedger a separate table with the same schema and rows, so
                // disposing the local one does not affect it.
                tblLedger = ltblLedger.Copy();//--14-12-23
                ltblLedger?.Dispose();
                ltblLedger = null;//--14-12-23
            }
            catch (System.Threading.ThreadAbortException tx)
            {
                // The log gets the method name, the stack trace and the current message, with no
                // SQL. The message is not changed and gcConn is not closed in this path.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, tx.StackTrace, loLdcommon.gcErrormessage, "", lmz.A17011, "");
            }
            catch (OperationAbortedException ox)
            {
                // Handled the same way as the thread abort: the error is logged, the message is
                // left as it was, and the connection stays as it is.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ox.StackTrace, loLdcommon.gcErrormessage, "", lmz.A17011, "");
            }
            catch (Exception ex)
            {
             
                // The line number is only used in the message text. If it can't be found, the
                // message shows 0.
                int lnResult = 0;
                // lnResult stays 0 unless the stack trace matches lmz.A30175 at an index greater
                // than 0. In that case it is the first number in the text 6 characters after
                // lmz.A30186.
                if(System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, lmz.A30175))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, lmz.A30175).Index > 0)
                    {
                        // If A30186 is absent, IndexOf gives -1, so the search starts at index 5.
                        // If no digits follow, TryParse fails and lnResult stays 0.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(lmz.A30186, 0) + 6), @"\d+").Value, out lnResult);
                    }
                }

                // Builds the message from MED067, the exception text, a new line, ME5060, the
                // method name, MED066 and the number found above.
                loLdcommon.gcErrormessage = lmz.MED067 + ex.Message + System.Environment.NewLine + lmz.ME5060 + System.Reflection.MethodBase.GetCurrentMethod().Name  + lmz.MED066 + lnResult.ToString();
               // lcSqlstatement holds the query built so far when the failure came before it is
               // cleared after the row loop, and null if it came after. So the log carries the
               // failing SQL only for build and fill errors.
               loLdcommon.WriteToErrorLog(lmz.A128386, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstatement);
                // Only this catch closes gcConn, and only if it is still open.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
               
            }
        }

    }

}
