// clas prosedure  globalmargin

// namespace pembuat
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using BLL;

using System.Reflection;
using System.Text.RegularExpressions;

// namespace pemanggil
namespace globalmarginreporting
{
    public partial class globalmargin : BllDisposable

    {

        /// <summary>
        /// Builds an SQL query from the results of calls with fixed numeric arguments, splicing in
        /// the market date, the start date, the transaction date and loLdcommon's firm number, and
        /// adds one more piece only when tnIgnorecusaaccount is 1. The query runs through an
        /// OracleDataAdapter whose connection string is assembled from loLdcommon's source, user id
        /// and password, and a copy of the filled table becomes the class member tblCuspapledge.
        /// Two checks first may set loLdcommon.gcErrormessage or close the shared connection, but
        /// neither returns early, so the query is still attempted. Errors are caught and logged
        /// through loLdcommon.WriteToErrorLog rather than thrown, and only the general-exception
        /// path also records a composed message and closes the shared connection.
        /// </summary>
        public void Cuspapledge(DateTime tdMarketdate, DateTime tdIllstartdate, Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, int tnIgnorecusaaccount)
        {
            // Only sets the error message; the adapter below builds its own connection from a
            // connection string, so a closed gcConn does not by itself stop the fill.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(1);
            }

            // A 32-bit process on a 64-bit operating system replaces any earlier message and
            // closes the shared connection, yet the method carries on to build and run the query.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(205);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
            }


            // Declared outside the try so the general catch can log the query text; it holds the
            // full query when the fill fails, or only the pieces appended so far when building
            // fails.
            String lcSqlstring = string.Empty;

            try
            {
                // Table population procedure.
                lcSqlstring = string.Empty;

                // Temporary table filled by the adapter; only its copy outlives this method.
                DataTable ltbCuspapledge = new DataTable();

                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(117194);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(222690);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74043);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74130);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74203);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74306);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74405);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74518);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74625);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(74736);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(108016);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(222791);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(75080);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(222888);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223140);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223251);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223294);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223462);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223892);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(223969);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224026);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224135);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224248);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224337);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224471);
                // Every date here and below uses the same format argument and the same closing
                // piece, so all three dates reach the query in one textual form.
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224584) + tdMarketdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29619)) + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29640);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224669);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224730);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224839);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(224954);
                // The firm number is spliced in as text with the same closing piece, and the same
                // is done again further down, so both spots always carry the same value.
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225019) + loLdcommon.gcFirmnumber + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(11354);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225106) + tdIllstartdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29619)) + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29640);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225211);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225302);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225446);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225531);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225658);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225775);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225900);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225981) + loLdcommon.gcFirmnumber + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(11354);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226062) + tdTransactiondate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29619)) + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(29640);
                // Only the exact value 1 adds this piece; 0 or any other number leaves the query
                // without it.
                if (tnIgnorecusaaccount == 1)
                {
                    lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226157);
                }
                // The remaining pieces are appended whichever branch was taken, so the query
                // always ends the same way.
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(70509);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226230);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226307);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226372);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226423);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226504);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226587);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226674);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226761);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226850);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(226941);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(227038);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(227095);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(70593);
                lcSqlstring = lcSqlstring + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(227168);

                // The chained assignment also stores the adapter in loLdcommon.moDataadapter, so
                // that shared field refers to a disposed adapter once the using block ends.
                using (OracleDataAdapter loDatabuilder = loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164516) + loLdcommon.gcSqlsource + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164541) + loLdcommon.gcUserid + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164560) + loLdcommon.gcPassword + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164581)))
                {
                    // Fill opens the adapter's own connection, runs the query, loads the rows and
                    // closes that connection again, leaving gcConn untouched.
                    loLdcommon.moDataadapter.Fill(ltbCuspapledge);
                }
                // Copy gives tblCuspapledge its own schema and rows, so disposing the local table
                // next does not empty it; on failure the member keeps whatever value it had
                // before.
                tblCuspapledge = ltbCuspapledge.Copy();
                ltbCuspapledge?.Dispose();
                ltbCuspapledge = null;

                lcSqlstring = null;
            }
            catch (System.Threading.ThreadAbortException aex)
            {
                // Logged with the current gcErrormessage, which may still hold a message from the
                // checks above; on .NET Framework the runtime raises a ThreadAbortException again
                // when this block ends.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, aex.StackTrace, loLdcommon.gcErrormessage, "", A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(8191), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164682));
            }
            catch (System.Data.OperationAbortedException aex)
            {
                // Logged the same way as the thread abort, and the exception goes no further; the
                // shared connection is left as it is.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, aex.StackTrace, loLdcommon.gcErrormessage, "", A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(8191), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(164682));
            }
            catch (Exception ex)
            {
                // Stays 0 when the stack trace lacks the marker, when the match starts at index 0,
                // or when no digits follow.
                int lnPos = 0;

                if (Regex.IsMatch(ex.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30175)))
                {
                    // Requires the match to start after the first character, so a marker at the
                    // very start of the stack trace leaves the number at 0.
                    if (Regex.Match(ex.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30175)).Index > 0)
                    {
                        // Takes the first number from six characters past the marker.
                        int.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30186), 0) + 6), @"\d+").Value, out lnPos);
                    }
                }

                // Replaces any earlier message with one built from the exception text, this
                // method's name and the parsed number.
                loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30199) + ex.Message + Environment.NewLine + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30246) + MethodInfo.GetCurrentMethod().Name + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30265) + lnPos.ToString();

                // The log gets the firm number, the user id and the query text as far as it was
                // built, so a failing query can be read back from the log.
                loLdcommon.WriteToErrorLog(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(227314), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstring);
                // Only this path closes the shared connection; the two abort paths above leave it
                // in whatever state it had.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
            }
        }
    }
}
