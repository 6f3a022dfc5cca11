/*
 * Builds and runs one large Oracle query for a firm and returns its rows as a DataTable. On
 * failure it returns null and leaves the reason in loLdcommon.gcErrormessage. Btstcalc checks the
 * shared connection held on the ldclasslibrary object, then assembles the SQL text from numbered
 * StringTable fragments. It splices in the firm number, dates and the tnOnlyTdaybalance flag, and
 * fills the table through an OracleDataAdapter. Whatever the outcome inside the try block, the
 * adapter and connection stored on loLdcommon are disposed and set to null, so each call needs a
 * fresh open connection.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using System.ComponentModel.Design;
using Ldcommon;
using System.Reflection;
using EmbeddedResources;

namespace globalmarginreporting
{
    /// <summary>
    /// globalmargin business values
    /// </summary>
    public partial class globalmargin : BLL.BllDisposable
    {
        /// <summary>
        /// btstcalc
        /// </summary>
        /// <param name="loLdcommon"></param>
        /// <param name="tdTransactiondate"></param>
        /// <param name="tdTranmindate"></param>
        /// <param name="tnOnlyTdaybalance"></param>
        /// <returns>dt</returns>
        public System.Data.DataTable Btstcalc(ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdTranmindate, int tnOnlyTdaybalance)
        {
            // ensure that the SQL connection is open
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                // The connection is only checked here, never opened, so the caller must open
                // gcConn first. Returning at this point, before the try, leaves the connection
                // untouched and not disposed.
                loLdcommon.gcErrormessage = StringTable.ReadString(1);
                return null;
            }

            // Only a 32-bit process on a 64-bit operating system is turned away; a 64-bit process,
            // or any process on a 32-bit system, goes on to the query. On refusal the connection
            // is closed, but because this is outside the try it is not disposed or cleared.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = StringTable.ReadString(205);
                    // Close connection to Oracle
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // Declared outside the try so the catch block can send whatever SQL had been assembled
            // at the moment of failure to the error log.
            string lcSql = string.Empty;

            try
            {
                // The result table is created before the SQL is built and is returned only if Fill
                // completes.
                DataTable dt = new DataTable();

                lcSql = string.Empty;

                // The query text is the concatenation, in order, of StringTable fragments read by
                // numeric id, so the order of these lines is the order of the SQL. Several ids
                // recur (for example 313490, 428727, 92698 and 86472), so editing one table entry
                // changes every place it is used.
                lcSql += StringTable.ReadString(428504);
                lcSql += StringTable.ReadString(428547);
                lcSql += StringTable.ReadString(428638);
                lcSql += StringTable.ReadString(313490);
                lcSql += StringTable.ReadString(428727);
                lcSql += StringTable.ReadString(428826);
                lcSql += StringTable.ReadString(92698);
                lcSql += StringTable.ReadString(428909);
                lcSql += StringTable.ReadString(428998);
                lcSql += StringTable.ReadString(313490);
                lcSql += StringTable.ReadString(428727);
                lcSql += StringTable.ReadString(429077);
                lcSql += StringTable.ReadString(92698);
                lcSql += StringTable.ReadString(429186);
                lcSql += StringTable.ReadString(429301);
                lcSql += StringTable.ReadString(429382);
                lcSql += StringTable.ReadString(429445);
                lcSql += StringTable.ReadString(429532);
                lcSql += StringTable.ReadString(429653);
                lcSql += StringTable.ReadString(429766);
                lcSql += StringTable.ReadString(429877);
                // The firm number is spliced in here and at seven later points, each time after
                // EscapeSqlLiteral and each time followed by the same closing fragment 11354.
                lcSql += StringTable.ReadString(429980) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(430053);

                // The flag picks which date bounds this part of the query. A value of 0 uses
                // tdTranmindate with fragment 430138, and any other value uses tdTransactiondate
                // with fragment 114129. Both branches format the date with the format string read
                // from entry 29619.
                if (tnOnlyTdaybalance == 0)
                {
                    lcSql += StringTable.ReadString(430138) + tdTranmindate.ToString(StringTable.ReadString(29619)) + StringTable.ReadString(29640);
                    lcSql += StringTable.ReadString(430221);
                }
                else
                {
                    // For example, tnOnlyTdaybalance = 1 takes this branch, and the second test on
                    // the same flag later takes its non-zero fragment too, so the two conditional
                    // blocks always agree on the case.
                    lcSql += StringTable.ReadString(114129) + tdTransactiondate.ToString(StringTable.ReadString(29619)) + StringTable.ReadString(29640);
                    lcSql += StringTable.ReadString(430391);
                }

                lcSql += StringTable.ReadString(86472);
                lcSql += StringTable.ReadString(430521);
                lcSql += StringTable.ReadString(430592);
                lcSql += StringTable.ReadString(430667);
                lcSql += StringTable.ReadString(430708);
                lcSql += StringTable.ReadString(296370);
                lcSql += StringTable.ReadString(430910);
                lcSql += StringTable.ReadString(430965);
                lcSql += StringTable.ReadString(431064);
                lcSql += StringTable.ReadString(259166);
                lcSql += StringTable.ReadString(431161);
                lcSql += StringTable.ReadString(431262);
                lcSql += StringTable.ReadString(210886);
                lcSql += StringTable.ReadString(431347);
                lcSql += StringTable.ReadString(431438);
                lcSql += StringTable.ReadString(259166);
                lcSql += StringTable.ReadString(431519);
                lcSql += StringTable.ReadString(431620);
                lcSql += StringTable.ReadString(210886);
                lcSql += StringTable.ReadString(431731);
                lcSql += StringTable.ReadString(431848);
                lcSql += StringTable.ReadString(429382);
                lcSql += StringTable.ReadString(431931);
                lcSql += StringTable.ReadString(429532);
                lcSql += StringTable.ReadString(429653);
                lcSql += StringTable.ReadString(429766);
                lcSql += StringTable.ReadString(429877);
                lcSql += StringTable.ReadString(432020) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                // From here on the transaction date is used whatever the flag is, at this point
                // and at two later ones.
                lcSql += StringTable.ReadString(432089) + tdTransactiondate.ToString(StringTable.ReadString(29619)) + StringTable.ReadString(29640);
                lcSql += StringTable.ReadString(432174);
                // The flag is also written into the SQL as its integer text. A value such as 2
                // appears literally as 2 here and at two later points, rather than being reduced
                // to 0 or 1 as in the branches.
                lcSql += StringTable.ReadString(142763) + tnOnlyTdaybalance.ToString() + StringTable.ReadString(8191);
                lcSql += StringTable.ReadString(86472);
                lcSql += StringTable.ReadString(432338);
                lcSql += StringTable.ReadString(432409);
                lcSql += StringTable.ReadString(286205);
                lcSql += StringTable.ReadString(432484);
                lcSql += StringTable.ReadString(328015);
                lcSql += StringTable.ReadString(432682);
                lcSql += StringTable.ReadString(432745);
                lcSql += StringTable.ReadString(432852);
                lcSql += StringTable.ReadString(432957);
                lcSql += StringTable.ReadString(433121);
                lcSql += StringTable.ReadString(433202) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(433289) + tdTransactiondate.ToString(StringTable.ReadString(29619)) + StringTable.ReadString(29640);
                lcSql += StringTable.ReadString(433388) + tnOnlyTdaybalance.ToString() + StringTable.ReadString(8191);
                lcSql += StringTable.ReadString(86472);
                lcSql += StringTable.ReadString(433435);
                lcSql += StringTable.ReadString(433514);
                lcSql += StringTable.ReadString(433597);
                lcSql += StringTable.ReadString(433634);
                lcSql += StringTable.ReadString(433764);
                lcSql += StringTable.ReadString(433889);
                lcSql += StringTable.ReadString(434021);
                lcSql += StringTable.ReadString(434134) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(434237) + tdTransactiondate.ToString(StringTable.ReadString(29619)) + StringTable.ReadString(29640);
                lcSql += StringTable.ReadString(433388) + tnOnlyTdaybalance.ToString() + StringTable.ReadString(8191);
                lcSql += StringTable.ReadString(171704);
                lcSql += StringTable.ReadString(434367);
                lcSql += StringTable.ReadString(434472);
                lcSql += StringTable.ReadString(434573);
                lcSql += StringTable.ReadString(434612);
                lcSql += StringTable.ReadString(434663);
                lcSql += StringTable.ReadString(434784);
                lcSql += StringTable.ReadString(434901);
                lcSql += StringTable.ReadString(435022);
                lcSql += StringTable.ReadString(336663);
                lcSql += StringTable.ReadString(435131);
                lcSql += StringTable.ReadString(435236);
                lcSql += StringTable.ReadString(85961);
                lcSql += StringTable.ReadString(435337);
                lcSql += StringTable.ReadString(435382);
                lcSql += StringTable.ReadString(435509);
                lcSql += StringTable.ReadString(435604);
                lcSql += StringTable.ReadString(435651);
                lcSql += StringTable.ReadString(435736) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(435809);
                lcSql += StringTable.ReadString(372595);
                lcSql += StringTable.ReadString(435910);
                lcSql += StringTable.ReadString(81017);
                lcSql += StringTable.ReadString(435965);
                lcSql += StringTable.ReadString(436000);
                lcSql += StringTable.ReadString(436095);
                lcSql += StringTable.ReadString(436241);
                lcSql += StringTable.ReadString(436296) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(436377);
                lcSql += StringTable.ReadString(436476);
                lcSql += StringTable.ReadString(436577);
                lcSql += StringTable.ReadString(142804);
                lcSql += StringTable.ReadString(436680);
                lcSql += StringTable.ReadString(436745);
                lcSql += StringTable.ReadString(436770);
                lcSql += StringTable.ReadString(436821);
                lcSql += StringTable.ReadString(436896);
                lcSql += StringTable.ReadString(436969);
                lcSql += StringTable.ReadString(437127);
                lcSql += StringTable.ReadString(437385);
                lcSql += StringTable.ReadString(437444);
                lcSql += StringTable.ReadString(437537);
                lcSql += StringTable.ReadString(437675);
                lcSql += StringTable.ReadString(437807);
                lcSql += StringTable.ReadString(437957);
                lcSql += StringTable.ReadString(437984);
                lcSql += StringTable.ReadString(438087);
                lcSql += StringTable.ReadString(438178);
                lcSql += StringTable.ReadString(438299);
                lcSql += StringTable.ReadString(438416);
                lcSql += StringTable.ReadString(438548);
                lcSql += StringTable.ReadString(438673);
                lcSql += StringTable.ReadString(438803);
                lcSql += StringTable.ReadString(438935);
                lcSql += StringTable.ReadString(439083);
                lcSql += StringTable.ReadString(439190);
                lcSql += StringTable.ReadString(439289);
                lcSql += StringTable.ReadString(439392);
                lcSql += StringTable.ReadString(439487);
                lcSql += StringTable.ReadString(439608);
                lcSql += StringTable.ReadString(439697);
                lcSql += StringTable.ReadString(439802);
                lcSql += StringTable.ReadString(439843);
                lcSql += StringTable.ReadString(439997);
                lcSql += StringTable.ReadString(440082);
                lcSql += StringTable.ReadString(440129);
                lcSql += StringTable.ReadString(440319);
                lcSql += StringTable.ReadString(439802);
                lcSql += StringTable.ReadString(440394);
                lcSql += StringTable.ReadString(440540);
                lcSql += StringTable.ReadString(440082);
                lcSql += StringTable.ReadString(440631);
                lcSql += StringTable.ReadString(440827);
                lcSql += StringTable.ReadString(440910);
                lcSql += StringTable.ReadString(440955);
                lcSql += StringTable.ReadString(441105);
                lcSql += StringTable.ReadString(270893);
                lcSql += StringTable.ReadString(441194);
                lcSql += StringTable.ReadString(441388);
                lcSql += StringTable.ReadString(441435);
                lcSql += StringTable.ReadString(441480);
                lcSql += StringTable.ReadString(441638);
                lcSql += StringTable.ReadString(270893);
                lcSql += StringTable.ReadString(441733);
                lcSql += StringTable.ReadString(309308);
                lcSql += StringTable.ReadString(441933);
                lcSql += StringTable.ReadString(442018);

                // This is the second branch on the same flag: 0 appends fragment 442085 and any
                // other value appends 442156, matching the choice made at the first branch.
                if (tnOnlyTdaybalance == 0)
                {
                    lcSql += StringTable.ReadString(442085);
                }
                else
                {
                    lcSql += StringTable.ReadString(442156);
                }

                lcSql += StringTable.ReadString(442237);
                lcSql += StringTable.ReadString(442369);
                lcSql += StringTable.ReadString(442505);
                lcSql += StringTable.ReadString(442590) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(442673);
                lcSql += StringTable.ReadString(442790);
                lcSql += StringTable.ReadString(442881);
                lcSql += StringTable.ReadString(443011);
                lcSql += StringTable.ReadString(443094);
                lcSql += StringTable.ReadString(443219);
                lcSql += StringTable.ReadString(443308) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.ReadString(11354);
                lcSql += StringTable.ReadString(443393);
                lcSql += StringTable.ReadString(443510);
                lcSql += StringTable.ReadString(443555);
                lcSql += StringTable.ReadString(443628);

                // The adapter is stored on loLdcommon so the finally block can dispose it. Because
                // the connection is already open, Fill leaves it open, which is why it is closed
                // explicitly below.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dt);
                // After a successful fill, gcErrormessage is overwritten with a fixed table entry,
                // so a message left from an earlier call does not remain.
                loLdcommon.gcErrormessage = StringTable.ReadString(152056);

                // Close connection to Oracle
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Cleared only on success. If an exception is thrown before this point, lcSql
                // still holds the query text for the log.
                lcSql = null;

                // The finally block still runs after this return and disposes the adapter and
                // connection.
                return dt;
            }
            catch (Exception tr_Exception)
            {
                // Stays 0 if the stack trace yields no number, because long.TryParse also writes 0
                // when parsing fails.
                Int64 lnMethodCodeLineNumber = 0;

                // The marker pattern from entry 30175 must match somewhere after the first
                // character of the stack trace; a match at index 0, or no match at all, leaves the
                // number at 0. The starting offset is then taken from a separate entry, 30186,
                // located with IndexOf.
                if (System.Text.RegularExpressions.Regex.IsMatch(tr_Exception.StackTrace, StringTable.ReadString(30175)))
                {
                    if (Regex.Match(tr_Exception.StackTrace, StringTable.ReadString(30175)).Index > 0)
                    {
                        // Reads the first number from six characters past the start of the marker.
                        long.TryParse(Regex.Match(tr_Exception.StackTrace.Substring(tr_Exception.StackTrace.IndexOf(StringTable.ReadString(30186), 0) + 6), @"\d+").Value, out lnMethodCodeLineNumber);
                    }
                }

                // The message joins a fixed prefix, the exception message, a newline, the running
                // method's name obtained through reflection, and the extracted number.
                loLdcommon.gcErrormessage = StringTable.ReadString(30199) + tr_Exception.Message + Environment.NewLine + StringTable.ReadString(30246) + MethodInfo.GetCurrentMethod().Name + StringTable.ReadString(30265) + lnMethodCodeLineNumber.ToString();
                // The log receives the stack trace, the composed message, the firm and user ids,
                // and lcSql. That text may be only part of the query if a StringTable read or
                // another step threw partway through the build.
                loLdcommon.WriteToErrorLog(StringTable.ReadString(443701), tr_Exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                // Close connection to Oracle
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // null tells the caller the query failed; the detail is in gcErrormessage.
                return null;
            }
            finally
            {
                // This block runs after the returns in both the try and the catch. The
                // null-conditional covers a failure that happened before the adapter was created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                // The connection is disposed and cleared on every path that entered the try, so
                // loLdcommon must be given a new open connection before Btstcalc runs again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles each single quote, the SQL way of writing a quote inside a string literal: AB'C
        /// becomes AB''C. A null input returns null, and concatenating null in C# adds nothing, so
        /// a null firm number leaves nothing between the surrounding fragments.
        /// </summary>
        private static string EscapeSqlLiteral(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }    
}
