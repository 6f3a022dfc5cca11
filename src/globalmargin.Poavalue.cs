/*
 * Builds and runs, for the firm in loLdcommon.gcFirmnumber, one large Oracle multi-table INSERT
 * that writes rows into POAVALUE and the staging tables TT_MRINURIN or TT_MARGINFILE, then copies
 * what the command returns into tblPoavalue. Poavalue first checks the shared connection and the
 * process bitness, then reads the firm's commonmaster row. For the personal-stock option it also
 * collects client numbers that become :clientN placeholders. Integer flags decide which SQL
 * fragments are concatenated, and AddTextBind binds only the placeholders present in the final
 * text. Most failures reach the caller through loLdcommon.gcErrormessage and WriteToErrorLog
 * rather than as thrown exceptions.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace globalmarginreporting
{
	public partial class globalmargin : BllDisposable
	{
		/// <summary>
		/// tnMasterstockposition picks between two whole statement shapes. tnEntireclients,
		/// tnPersonalpoastocks, tnExcludeSebimtf, tnIgnoreMarginbenefitflag, tnBentopoolactualcr,
		/// tnLasPoastock, tnBenstocks and tnIgnorecusaaccount are compared with 0 or 1 to add or
		/// drop fragments. Dates that reach the SQL are embedded as dd-MMM-yyyy text, while the
		/// exchange-code strings travel as bind values. Nothing is returned; the outcome is read
		/// from tblPoavalue and loLdcommon.gcErrormessage.
		/// </summary>
		public void Poavalue(DateTime tdMarketdate, int tnDatasessionid, string tcNsefocode, string tcMcxcurcode, string tcNsecurcode, string tcBsefocode, DateTime tdIllstartdate, ldclasslibrary loLdcommon, System.DateTime tdTransactiondate, System.DateTime tdFinancedate, int tnSettlement
			, string tcBackend, string tcOperation, int tnBenstocks, int tnLasPoastock, System.DateTime tdPoadate, string tcBsecomexchange, string tcNsecomexchange, string tcBsecurcode, string tcIcexexchangecode, string tcMcxcomexchange, string tcNcdexcomexchange, string tcMcxfocode, string tcNmceexchange, System.DateTime tdBentopooldate, System.DateTime tdBentopoolenddate, int tnEntireclients, int tnExcludeSebimtf, int tnPersonalpoastocks
			, int tnBentopoolactualcr, int tnIgnorecusaaccount, int tnMasterstockposition, int tnIgnoreMarginbenefitflag)
		{
			// A closed shared connection only records a message here and does not stop the run.
			// The commonmaster reads below still use gcConn, and a data adapter's Fill opens a
			// closed connection itself and closes it again afterwards. On success the message is
			// cleared before the method ends.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Sql connection closed. Util application restart";
			}
			// The bitness check acts only when a 32-bit process runs on 64-bit Windows. A 64-bit
			// process, or any process on a 32-bit system, goes straight on to the queries.
			if (System.Environment.Is64BitOperatingSystem)
			{
				if (System.Environment.Is64BitProcess  == false)
				{
					// The user instructions are left in gcErrormessage for the caller to show. The
					// connection is then closed and the method returns before any SQL is built, so
					// tblPoavalue keeps whatever it held before.
					loLdcommon.gcErrormessage = "IMPORTANT NOTICE FOR UTIL APPLICATON USER - PLEASE READ AND FOLLOW THE INSTRUCTION \r\rWe are noticing that you are opening our Util applications with wrong registry\r\rPlease follow steps mentioned below to resolve the issues \r1. Close the Util apllication.\r2. In your desktop you can see the Util application icon \r3. Right click the Util icon and select 'open file location'. \rThe file explorer will open the application path\r4.From file explorer navigate to the application path and select Properties option for the application file \r5. Select compatiblity tab and uncheck the following 2 options 'Run this program in compatibility mode for ' and  'Windows Xp (service pack 2)'  \r6. Right click the application filename and select ' Run as Administartor' \r\r** Please contact 00-00000000 if you need step by step explanation for the above instruction *** \r e mail support@util-support.example";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return;
				}
			}
			// Declared outside the try so that the general catch can pass the SQL text it last
			// held to the error log. When the commonmaster read fails, that text is still the
			// first, short query.
			string lcSql = String.Empty;
			try
			{
				// The row count of loClients drives both the POAEXCLUDECLIENT INSERT text and the
				// :clientN binds. loClosingpoa serves only the freeze lookup.
				DataTable loClients = new DataTable();
				DataTable loClosingpoa = new DataTable();

				lcSql = string.Empty;
				// Reads the category, the freeze flag (nvl turns a null into N) and the firm
				// number for the current firm alone, bound by name as :firmno.
				lcSql = "select IBSClientCategory CLIENTTYPE," + Environment.NewLine;
				lcSql = lcSql + "       nvl(freeze,'N') freeze," + Environment.NewLine;
				lcSql = lcSql + "       firmnumber client" + Environment.NewLine;
				lcSql = lcSql + "from commonmaster" + Environment.NewLine;
				lcSql = lcSql + "where firmnumber = :firmno" + Environment.NewLine;
				// Each new adapter replaces loLdcommon.moDataadapter. BindByName makes Oracle
				// match parameters by name, so the order of the AddTextBind calls does not matter.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.BindByName = true;
				AddTextBind(loLdcommon.moDataadapter.SelectCommand, "firmno", loLdcommon.gcFirmnumber);
				// Fill brings back the single firm row that the freeze lookup reads next.
				loLdcommon.moDataadapter.Fill(loClosingpoa);
				// Throws when the firm has no commonmaster row (Rows[0]), and the outer catch turns
				// it into an error message and closes the connection. The freeze flag Y reads as 1.
				int lnfreeze = Convert.ToString(loClosingpoa.Rows[0]["freeze"]) == "Y" ? 1 : 0;
				// pcfirms holds an optional extra filter for the second commonmaster read. With
				// tnPersonalpoastocks 1 it adds iccode = :nsefo when tcNsefocode is not empty,
				// otherwise iccode = :nsecur when tcNsecurcode is not empty. It adds nothing when
				// both are null or empty, and nothing for any other flag value.
				string pcfirms=string.Empty;
				if (tnPersonalpoastocks  ==1)
				{
					if (!String.IsNullOrEmpty(tcNsefocode))
					{
						pcfirms = pcfirms + "and iccode = :nsefo" + Environment.NewLine;
					}
					else if (!String.IsNullOrEmpty(tcNsecurcode))
					{
						pcfirms = pcfirms + "and iccode = :nsecur" + Environment.NewLine;
					}
				}
				// The second read repeats the first query plus pcfirms. It returns the same single
				// firm row, or no row when the iccode filter does not match, and its rows become
				// loClients.
				lcSql = string.Empty;
				lcSql = "select IBSClientCategory CLIENTTYPE," + Environment.NewLine;
				lcSql = lcSql + "       nvl(freeze,'N') freeze," + Environment.NewLine;
				lcSql = lcSql + "       firmnumber client" + Environment.NewLine;
				lcSql = lcSql + "from commonmaster" + Environment.NewLine;
				lcSql = lcSql + "where firmnumber = :firmno" + Environment.NewLine;
				// When pcfirms is empty, this text is exactly the first query again.
				lcSql = lcSql + pcfirms;
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.BindByName = true;
				AddTextBind(loLdcommon.moDataadapter.SelectCommand, "firmno", loLdcommon.gcFirmnumber);
				// Both iccode binds are attempted, but AddTextBind adds only the one whose
				// placeholder pcfirms put in the text. With an empty pcfirms, neither is bound.
				AddTextBind(loLdcommon.moDataadapter.SelectCommand, "nsefo", tcNsefocode);
				AddTextBind(loLdcommon.moDataadapter.SelectCommand, "nsecur", tcNsecurcode);
				loLdcommon.moDataadapter.Fill(loClients);
				// lcOtherfirms is an Oracle INSERT ALL that copies every loClients firm number
				// into POAEXCLUDECLIENT. It is built only for tnPersonalpoastocks 1 and is spliced
				// into the main SQL later: in the pool select, and in the MULTIADDDELETE block.
				string lcOtherfirms = String.Empty;
				if (tnPersonalpoastocks == 1)
				{
					lcOtherfirms = lcOtherfirms + "INSERT ALL" + Environment.NewLine;
					bool lpFirstrow = true;
					int lnClient = 0;
					// Emits one INTO line per client row, numbered from 0 so the names match the
					// bind loop near the end. With two rows the text is INSERT ALL, an INTO with
					// :client0, an INTO with :client1, then select 1 from dual. With no rows, only
					// the first and last lines remain.
					while (lnClient <= loClients.Rows.Count - 1)
					{
						// The first row is wrapped in ^~ and ~^ markers and every later row in ^`
						// and `^. The splice points replace only the ~^ marker, so the two kinds
						// of marker come out differently.
						if (lpFirstrow)
						{
							lcOtherfirms = lcOtherfirms + "INTO POAEXCLUDECLIENT(client) VALUES (^~:client" + lnClient.ToString() + "~^)" + Environment.NewLine;
							lpFirstrow = false;
						}
						else
						{
							lcOtherfirms = lcOtherfirms + "INTO POAEXCLUDECLIENT(client) VALUES (^`:client" + lnClient.ToString() + "`^)" + Environment.NewLine;
						}

						lnClient++;
					}
					// Oracle's INSERT ALL needs a closing subquery. Selecting 1 from dual supplies
					// exactly one source row, so each INTO fires once.
					lcOtherfirms = lcOtherfirms + "select 1 from dual";
				}
				lcSql = string.Empty;
				// loClosingpoa2 receives what the final command returns; on success it is copied
				// into tblPoavalue.
				DataTable loClosingpoa2 = new DataTable();
				// Both strings are empty for any tnLasPoastock value. They are appended after
				// several ledger conditions, so they add no SQL text.
				string multiadddeleteexchange = tnLasPoastock == 0 ? "" : "";
				string multiadddeleteexchange2 = tnLasPoastock == 0 ? "" : "";

				lcSql = string.Empty;
				// tnMasterstockposition 0 builds the ledger-based statement that fills TT_MRINURIN
				// and then POAVALUE. Any other value builds the pool-based statement that writes
				// POAVALUE and TT_MARGINFILE from UB_FINALMARGIN, the FIS tables, MSTSHAREEQUITY
				// and the ledger.
				if (tnMasterstockposition == 0)
				{
					// This column list fixes the order nsefocode, mcxfocode, Allclients,
					// starclient, firmnumber, startdate, which every later select in the statement
					// follows.
					lcSql = lcSql + "INSERT INTO TT_MRINURIN(nsefocode,mcxfocode,Allclients,starclient,firmnumber,startdate)" + Environment.NewLine;
					// With tnEntireclients 0 the statement gains date CTEs that the later
					// POAPRINTDATE and TRANSACTION_DATE windows read. With 1, those CTEs and the
					// window conditions are both left out.
					if (tnEntireclients == 0)
					{
						// PQRS keeps, per exchange code, the earliest settlementEnd for settlement
						// number tnSettlement, limited to the twelve codes bound below. A code
						// whose argument is null or empty matches nothing, because Oracle treats
						// an empty string as null and chcode = null is never true.
						lcSql = lcSql + "WITH PQRS AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "           , settlementno SETNO" + Environment.NewLine;
						lcSql = lcSql + "      FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "     WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementEnd IS NOT NULL" + Environment.NewLine;
						// The settlement number is written into the text rather than bound, so 42
						// becomes settlementno = 42 and a negative value keeps its minus sign.
						lcSql = lcSql + "       AND settlementno = " + tnSettlement.ToString() + "";
						// The OR list starts on a new line because the settlement number was
						// appended without one.
						lcSql = lcSql + Environment.NewLine + "       AND (chcode = :nsefo";
						lcSql = lcSql + " or chcode = :nsecur";
						lcSql = lcSql + " or chcode = :bsecur";
						lcSql = lcSql + " or chcode = :bsefo";
						lcSql = lcSql + " or chcode = :mcxcur";
						lcSql = lcSql + " or chcode = :mcxfo";
						lcSql = lcSql + " or chcode = :mcxcom";
						lcSql = lcSql + " or chcode = :ncdexcom";
						lcSql = lcSql + " or chcode = :icex";
						lcSql = lcSql + " or chcode = :nsecom";
						lcSql = lcSql + " or chcode = :bsecom";
						lcSql = lcSql + " or chcode = :nmce)" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						// BATU keeps, per code, the earliest settlementEnd on or before the
						// transaction date. trunc drops the time, so a settlement ending late on
						// that day still counts.
						lcSql = lcSql + "  BATU AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "        FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "       WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						// Dates are embedded as dd-MMM-yyyy text, with the month abbreviation
						// taken from the current .NET culture. Oracle turns the quoted text back
						// into a date using the session's date settings, so the two must agree for
						// the comparison to work.
						lcSql = lcSql + "         AND trunc(settlementEnd) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						// CDEF keeps, per code, the latest settlementStart on or before the
						// transaction date, and CDEFG reduces that to the earliest of those latest
						// starts. For codes whose latest starts fall on day 10 and day 7, ST is
						// day 7.
						lcSql = lcSql + "  CDEF AS (SELECT DISTINCT CHCODE CODE, MAX(settlementStart) DT1" + Environment.NewLine;
						lcSql = lcSql + "          FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "         WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "           AND trunc(settlementStart) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEFG AS (SELECT MIN(DT1) ST FROM CDEF)," + Environment.NewLine;
					}
					// rstuv merges distinct swpclient values from payoutchange with distinct
					// account codes from MULTIADDDELETE, each with a date-only transaction date.
					// UNION drops pairs present in both sources.
					lcSql = lcSql + "rstuv AS (WITH FirstRowConfig as (SELECT DISTINCT swpclient PARAMETERVALUE, trunc(transactiondate) transactiondate" + Environment.NewLine;
					lcSql = lcSql + "     FROM payoutchange)," + Environment.NewLine;
					lcSql = lcSql + "   SecondRowConfig AS (SELECT DISTINCT accountcode PARAMETERVALUE, trunc(transactiondate) transactiondate FROM MULTIADDDELETE)" + Environment.NewLine;
					lcSql = lcSql + "   SELECT PARAMETERVALUE, transactiondate FROM FirstRowConfig" + Environment.NewLine;
					lcSql = lcSql + "   UNION" + Environment.NewLine;
					lcSql = lcSql + "   SELECT DISTINCT PARAMETERVALUE, transactiondate FROM SecondRowConfig)," + Environment.NewLine;
					// ABCD takes distinct code, star client and firm tuples from commonmaster.
					// HIJK keeps one row per NSE code, MCX code and firm with the largest
					// starclientcode, so masters with several star codes collapse to one.
					lcSql = lcSql + "  ABCD AS (SELECT DISTINCT NSEFOCODE, MCXFOCODE, starclientcode, firmnumber FROM commonmaster)," + Environment.NewLine;
					lcSql = lcSql + "  HIJK AS (SELECT NSEFOCODE, MCXFOCODE, MAX(starclientcode) starclientcode, firmnumber FROM ABCD GROUP BY NSEFOCODE, MCXFOCODE, firmnumber)" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						// FIRSTDATE repeats the CDEFG start and LASTDATE takes the latest CDEF
						// start; the two bound the POAPRINTDATE window further down.
						lcSql = lcSql + "  , FIRSTDATE AS (SELECT MIN(ST) ST FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "  , LASTDATE AS (SELECT MAX(DT1) DT1 FROM CDEF)" + Environment.NewLine;
					}
					// HIJK rows need polastrq on or after tdPoadate, compared against the date
					// embedded as text.
					lcSql = lcSql + "SELECT DISTINCT HIJK.NSEFOCODE, HIJK.MCXFOCODE FROM HIJK WHERE HIJK.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND HIJK.polastrq >= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					// 1 = 1 makes the whole bracket true, so the OR terms inside it never remove
					// rows. The same pattern recurs in the POAMMRIN selects below.
					lcSql = lcSql + "   AND (1 = 1" + Environment.NewLine;
					lcSql = lcSql + "         OR HIJK.NSEFOCODE = ABCD.NSEFOCODE" + Environment.NewLine;
					lcSql = lcSql + "         OR HIJK.MCXFOCODE = ABCD.MCXFOCODE)" + Environment.NewLine;
					lcSql = lcSql + "   UNION" + Environment.NewLine;
					// The UNION adds IBSTDYNAMICPOA code pairs. UNION, unlike UNION ALL, removes
					// rows repeated between the two halves.
					lcSql = lcSql + "  SELECT DISTINCT IBSTDYNAMICPOA.NSEFOCODE, IBSTDYNAMICPOA.MCXFOCODE FROM IBSTDYNAMICPOA" + Environment.NewLine;
					// The (+) makes the join outer on the side it marks, so IBSTDYNAMICPOA rows
					// are kept when nothing matches on the other side.
					lcSql = lcSql + "   WHERE (dt.client(+) = IBSTDYNAMICPOA.FIRMNUMBER)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					// Allclients and starclient split rows by code: NSEFOCODE '1' gives 1 and 0,
					// and any other code gives 0 and 1. For code '1', 1 * 100 = 100, round(100, 2)
					// = 100 and 100 / 100 = 1.
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 1 else 0 end) * 100, 2) / 100 Allclients," + Environment.NewLine;
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 0 else 1 end) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "         firmnumber firmnumber," + Environment.NewLine;
					lcSql = lcSql + "         startdate startdate" + Environment.NewLine;
					// POAMMRIN rows are tied to IBSTDYNAMICPOA by firm and NSE code.
					lcSql = lcSql + "    FROM POAMMRIN" + Environment.NewLine;
					lcSql = lcSql + "   WHERE POAMMRIN.firmnumber = IBSTDYNAMICPOA.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "     AND POAMMRIN.NSEFOCODE = IBSTDYNAMICPOA.NSEFOCODE" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						// The print-date window runs from the FIRSTDATE start to the LASTDATE
						// value, both ends inclusive.
						lcSql = lcSql + "     AND POAPRINTDATE >= (SELECT ST FROM FIRSTDATE)" + Environment.NewLine;
						lcSql = lcSql + "     AND POAPRINTDATE <= (SELECT DT1 FROM LASTDATE)" + Environment.NewLine;
					}
					// Grouping by code pair, firm and start date leaves one row per combination.
					lcSql = lcSql + "   GROUP BY NSEFOCODE, MCXFOCODE, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					// This half fixes both amounts at 0 and adds a 'TT' source column, so it only
					// marks which pairs exist.
					lcSql = lcSql + "        round(0, 2) Allclients, round(0, 2) starclient," + Environment.NewLine;
					lcSql = lcSql + "        'TT' source" + Environment.NewLine;
					lcSql = lcSql + "        , firmnumber, startdate FROM POAMMRIN WHERE POAMMRIN.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND polastrq >= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					// tnExcludeSebimtf is written as a number with no trailing newline. The next
					// fragment starts with spaces, so for a flag of 0 the text reads
					// excludesebimtf = 0   AND (1 = 1.
					lcSql = lcSql + "   AND excludesebimtf = " + tnExcludeSebimtf.ToString() + "";
					lcSql = lcSql + "   AND (1 = 1" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM PQRS)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM BATU)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 1 else 0 end) * 100, 2) / 100 Allclients," + Environment.NewLine;
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 0 else 1 end) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "         firmnumber firmnumber," + Environment.NewLine;
					lcSql = lcSql + "         startdate startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM POAMMRIN" + Environment.NewLine;
					lcSql = lcSql + "   WHERE POAMMRIN.firmnumber = IBSTDYNAMICPOA.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "     AND POAMMRIN.NSEFOCODE = IBSTDYNAMICPOA.NSEFOCODE" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						// This window is bounded by the earliest CDEFG start and by tdPoadate
						// itself, rather than by LASTDATE.
						lcSql = lcSql + "     AND POAPRINTDATE >= (SELECT min(ST) FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "     AND POAPRINTDATE <= '" + tdPoadate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					}
					lcSql = lcSql + "   GROUP BY NSEFOCODE, MCXFOCODE, firmnumber" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        round(0, 2) Allclients, round(0, 2) starclient," + Environment.NewLine;
					// The 'CUR' half repeats the pattern for POAMMRIN rows that carry both an MCX
					// code and an NSE code.
					lcSql = lcSql + "        'CUR' source" + Environment.NewLine;
					lcSql = lcSql + "   FROM POAMMRIN" + Environment.NewLine;
					lcSql = lcSql + "  WHERE POAMMRIN.MCXFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "    AND POAMMRIN.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "        , firmnumber, startdate FROM POAMMRIN WHERE POAMMRIN.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND polastrq >= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					// nvl counts a null frozen as 0, so only rows marked with a non-zero frozen
					// value are dropped.
					lcSql = lcSql + "   AND nvl(POAMMRIN.frozen, 0) = 0" + Environment.NewLine;
					lcSql = lcSql + "   AND excludesebimtf = " + tnExcludeSebimtf.ToString() + "";
					lcSql = lcSql + "   AND (1 = 1" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM PQRS)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM BATU)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 1 else 0 end) * 100, 2) / 100 Allclients," + Environment.NewLine;
					lcSql = lcSql + "         round((case when NSEFOCODE = '1' then 0 else 1 end) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "         firmnumber firmnumber," + Environment.NewLine;
					lcSql = lcSql + "         startdate startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM POAMMRIN" + Environment.NewLine;
					lcSql = lcSql + "   WHERE POAMMRIN.firmnumber = IBSTDYNAMICPOA.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "     AND POAMMRIN.NSEFOCODE = IBSTDYNAMICPOA.NSEFOCODE" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "     AND POAPRINTDATE >= (SELECT min(ST) FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "     AND POAPRINTDATE <= '" + tdPoadate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					}
					lcSql = lcSql + "   GROUP BY NSEFOCODE, MCXFOCODE, firmnumber" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        round(0, 2) Allclients, round(0, 2) starclient," + Environment.NewLine;
					// The 'COM' half has no frozen or excludesebimtf condition, unlike the two
					// halves before it.
					lcSql = lcSql + "        'COM' source" + Environment.NewLine;
					lcSql = lcSql + "        , firmnumber, startdate FROM POAMMRIN WHERE POAMMRIN.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND polastrq >= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "   AND (1 = 1" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM PQRS)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM BATU)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.NSEFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       OR POAMMRIN.MCXFOCODE IN (SELECT CODE FROM CDEF)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					// SELECT 1 FROM DUAL ends the TT_MRINURIN insert. A second INSERT ALL into
					// POAVALUE follows in the same text, and everything is sent as one command.
					lcSql = lcSql + "SELECT 1 FROM DUAL" + Environment.NewLine;
					lcSql = lcSql + "  INSERT ALL" + Environment.NewLine;
					lcSql = lcSql + "  INTO POAVALUE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					// QRST pairs every distinct exchange code with every distinct exchange code,
					// so three distinct codes give nine pairs, including each code paired with
					// itself. qrstmin holds the lowest settlement number.
					lcSql = lcSql + "  WITH QRST AS (SELECT DISTINCT nsefocode, mcxfocode" + Environment.NewLine;
					lcSql = lcSql + "   FROM (SELECT DISTINCT chcode mcxfocode FROM exchangesegment)" + Environment.NewLine;
					lcSql = lcSql + "      CROSS JOIN" + Environment.NewLine;
					lcSql = lcSql + "      (SELECT DISTINCT chcode nsefocode FROM exchangesegment))," + Environment.NewLine;
					lcSql = lcSql + " qrstmin AS (SELECT DISTINCT MIN(settlementno) settlementno FROM settlement)" + Environment.NewLine;
					lcSql = lcSql + " select nsefocode dynamic_nsefocode," + Environment.NewLine;
					lcSql = lcSql + "       mcxfocode dynamic_mcxfocode," + Environment.NewLine;
					// Amounts are added per code pair, firm and start date across all unioned
					// sources. Two rows for the same key with Allclients 400 and 150 give 550.
					lcSql = lcSql + "       sum(allclients) Allclients," + Environment.NewLine;
					lcSql = lcSql + "       sum(starclient) starclient," + Environment.NewLine;
					lcSql = lcSql + "       firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  FROM (" + Environment.NewLine;
					lcSql = lcSql + "       SELECT * FROM tt_mrinurin" + Environment.NewLine;
					// gnSpecialnavigation 1 admits TT_MRINURIN rows only when their NSE code
					// appears in QRST with a non-null MCX code. Any other value admits every QRST
					// NSE code.
					if (loLdcommon.gnSpecialnavigation == 1)
					{
						lcSql = lcSql + "       WHERE tt_mrinurin.nsefocode IN (SELECT nsefocode FROM qrst WHERE mcxfocode IS NOT NULL)" + Environment.NewLine;
					}
					else
					{
						lcSql = lcSql + "       WHERE tt_mrinurin.nsefocode IN (SELECT nsefocode FROM qrst)" + Environment.NewLine;
					}
					// Ledger rows give Allclients as total debit minus total credit per CHCODE,
					// MCXCODE, firm and day. Debits of 500 and 200 with a credit of 300 give 400.
					lcSql = lcSql + "SELECT DISTINCT CHCODE NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       MCXCODE MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       SUM(BILL_DEBIT) - SUM(BILL_CREDIT) Allclients," + Environment.NewLine;
					lcSql = lcSql + "       0 starclient," + Environment.NewLine;
					lcSql = lcSql + "       FIRMNUMBER," + Environment.NewLine;
					lcSql = lcSql + "       TRUNC(TRANSACTION_DATE) startdate" + Environment.NewLine;
					lcSql = lcSql + "  FROM LEDGER" + Environment.NewLine;
					// Only unfrozen ledger lines whose registered account number equals the broker
					// account number count.
					lcSql = lcSql + " WHERE LEDGER.FROZEN = '0'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_NREG_ACC_NO = LEDGER.EDI_BROKERACCOUNT_NUMBER" + Environment.NewLine;
					// A ledger line must carry a settlement number found among the firm's
					// SETTLEMENT rows.
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER IN (SELECT SETTLEMENTNO FROM SETTLEMENT" + Environment.NewLine;
					lcSql = lcSql + "   , commonmaster" + Environment.NewLine;
					lcSql = lcSql + "   , exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "  WHERE SETTLEMENT.FIRMNUMBER = LEDGER.FIRMNUMBER)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.TRANSACTION_DATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.BILL_DEBIT IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE = commonmaster.IBSNISE" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.chcode = LEDGER.EDI_IRD_BROKER_CODE" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.instatus = 'ACTIVE'" + Environment.NewLine;
					// The subquery can only return tdMarketdate itself. The effect is to drop
					// ledger lines dated tdMarketdate whenever UB_FINALMARGIN has a row with an
					// NSE code for that day.
					lcSql = lcSql + "   AND trunc(LEDGER.TRANSACTION_DATE) NOT IN (SELECT trunc(STATEUFUDATE) FROM UB_FINALMARGIN" + Environment.NewLine;
					lcSql = lcSql + "     WHERE UB_FINALMARGIN.nsefocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     )" + Environment.NewLine;
					// Settlements listed in fisactive1 for the firm are excluded. With NOT IN, a
					// single null in the subquery would make every comparison unknown; the IS NOT
					// NULL filter keeps nulls out of the list.
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER NOT IN (SELECT settlement_number FROM fisactive1" + Environment.NewLine;
					lcSql = lcSql + "     WHERE fisactive1.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND fisactive1.settlement_number IS NOT NULL)" + Environment.NewLine;
					// Codes that IBSTDYNAMICPOA lists for the firm with a start date on or after
					// tdIllstartdate are left out. The pool branch applies the same rule.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "     WHERE IBSTDYNAMICPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND trunc(IBSTDYNAMICPOA.startdate) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     )" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE IS NOT NULL" + Environment.NewLine;
					// nvl turns a null frozenlegs into '0', which is not among the listed values,
					// so exchange codes without frozenlegs stay eligible.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT chcode FROM exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "     WHERE exchangesegment.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "     AND exchangesegment.chcode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND nvl(frozenlegs,'0') in (2,3,4,5,8,9,10,11))" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.BILL_CREDIT IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.IRD_SERIES IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ebiiseries IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsexchange != 'XXX'" + Environment.NewLine;
					// The commonmaster series date must not be in the future, and the license must
					// be unexpired or absent. Both use trunc, so only the day is compared with
					// sysdate.
					lcSql = lcSql + "   AND trunc(commonmaster.ebiiseries) <= trunc(sysdate)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE != '4001'" + Environment.NewLine;
					lcSql = lcSql + "   AND (trunc(commonmaster.license) >= trunc(sysdate)" + Environment.NewLine;
					lcSql = lcSql + "        OR commonmaster.license IS NULL)" + Environment.NewLine;
					lcSql = lcSql + "   AND trim(LEDGER.segment) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND trim(commonmaster.instatus) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsnise IS NOT NULL" + Environment.NewLine;
					// When tnEntireclients is not 0, this block has no CDEF-based window, and only
					// the tdPoadate lower bound below limits the dates.
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) >= (SELECT min(ST) FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) <= (SELECT max(DT1) FROM CDEF)" + Environment.NewLine;
					}
					lcSql = lcSql + "   AND LEDGER.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(LEDGER.TRANSACTION_DATE) >= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.IRD_SERIES = commonmaster.ebiiseries" + multiadddeleteexchange + "";
					// With tnIgnoreMarginbenefitflag 0, the upload transaction type must equal the
					// commonmaster exchange after both are trimmed. A value of 1 drops that
					// condition.
					if (tnIgnoreMarginbenefitflag == 0)
					{
						lcSql = lcSql + " AND trim(upldplexport.Transtype) = trim(commonmaster.IBSEXCHANGE)" + Environment.NewLine;
					}
					// nvl makes a null personalpoa count as 0. With tnPersonalpoastocks 0, masters
					// lacking the flag are included; with 1, only masters set to 1 are.
					lcSql = lcSql + "   AND nvl(commonmaster.personalpoa, 0) = " + tnPersonalpoastocks.ToString() + "";
					// With tnExcludeSebimtf 1, firms listed in BSEMTFCMX are removed. Each such
					// fragment starts with a newline because the previous fragment ended without
					// one.
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + Environment.NewLine + "   AND commonmaster.firmnumber NOT IN (SELECT CLIENTFIRM FROM BSEMTFCMX)";
					}
					lcSql = lcSql + Environment.NewLine + " GROUP BY CHCODE, MCXCODE, FIRMNUMBER, TRUNC(TRANSACTION_DATE)" + Environment.NewLine;
					// Only days with a non-zero net amount survive, so a debit of 300 against a
					// credit of 300 is dropped.
					lcSql = lcSql + " HAVING SUM(BILL_DEBIT) - SUM(BILL_CREDIT) != 0" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					// Upload rows of type IN carry the margin benefit as starclient, with 0
					// Allclients. round(x * 100, 2) / 100 keeps four decimals: 12.34567 becomes
					// 1234.567, rounds to 1234.57 and returns as 12.3457.
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        0 Allclients," + Environment.NewLine;
					lcSql = lcSql + "        round(nvl(marginbenefit,0) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "        firmnumber," + Environment.NewLine;
					lcSql = lcSql + "        trunc(uploaddatetime) startdate" + Environment.NewLine;
					lcSql = lcSql + "   FROM upldplexport" + Environment.NewLine;
					lcSql = lcSql + "  WHERE exportfrom = 'CMP'" + Environment.NewLine;
					lcSql = lcSql + "    AND TARGETFIELD = 'POA'" + Environment.NewLine;
					lcSql = lcSql + "    AND transactiontype = 'IN'" + Environment.NewLine;
					lcSql = lcSql + "    AND marginbenefit != 0" + Environment.NewLine;
					// BETWEEN needs both bounds. An upload is ignored when the master's license
					// date is null, since a comparison with a null bound is unknown.
					lcSql = lcSql + "    AND upldplexport.created BETWEEN commonmaster.ebiiseries AND commonmaster.license" + Environment.NewLine;
					lcSql = lcSql + "    AND upldplexport.firmnumber = commonmaster.firmnumber" + Environment.NewLine;
					// UNION ALL keeps every row of the following block even when it duplicates one
					// above, so the outer SUM counts such rows each time. The plain UNIONs inside
					// each block drop exact repeats first.
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "  SELECT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "SELECT DISTINCT CHCODE NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       MCXCODE MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       SUM(BILL_DEBIT) - SUM(BILL_CREDIT) Allclients," + Environment.NewLine;
					lcSql = lcSql + "       0 starclient," + Environment.NewLine;
					lcSql = lcSql + "       FIRMNUMBER," + Environment.NewLine;
					lcSql = lcSql + "       TRUNC(TRANSACTION_DATE) startdate" + Environment.NewLine;
					lcSql = lcSql + "  FROM LEDGER" + Environment.NewLine;
					lcSql = lcSql + " WHERE LEDGER.FROZEN = '0'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_NREG_ACC_NO = LEDGER.EDI_BROKERACCOUNT_NUMBER" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER IN (SELECT SETTLEMENTNO FROM SETTLEMENT" + Environment.NewLine;
					// This block reads commonmaster$1 and exchangesegment$1 under the usual
					// aliases, so its conditions are written exactly as in the active block.
					lcSql = lcSql + "   , commonmaster$1 commonmaster" + Environment.NewLine;
					lcSql = lcSql + "   , exchangesegment$1 exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "  WHERE SETTLEMENT.FIRMNUMBER = LEDGER.FIRMNUMBER)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.TRANSACTION_DATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.BILL_DEBIT IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE = commonmaster.IBSNISE" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.chcode = LEDGER.EDI_IRD_BROKER_CODE" + Environment.NewLine;
					// The second ledger block covers inactive masters with no license date and
					// dates strictly after tdPoadate. When the window applies, dates must also
					// fall before the latest BATU end.
					lcSql = lcSql + "   AND commonmaster.instatus = 'INACTIVE'" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(LEDGER.TRANSACTION_DATE) NOT IN (SELECT trunc(STATEUFUDATE) FROM UB_FINALMARGIN" + Environment.NewLine;
					lcSql = lcSql + "     WHERE UB_FINALMARGIN.mcxfocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     )" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER NOT IN (SELECT settlement_number FROM fisactive1" + Environment.NewLine;
					lcSql = lcSql + "     WHERE fisactive1.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND fisactive1.nsefocode IS NOT NULL)" + Environment.NewLine;
					lcSql = lcSql + "     WHERE nvl(frozenlegs,'0') in (2,3,4,5,8,9,10,11))" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SEGMENT IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.FIRMNUMBER IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.CMISNMCX IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.IBSNISE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "     WHERE IBSTDYNAMICPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND trunc(IBSTDYNAMICPOA.startdate) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     )" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsexchange IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT chcode FROM exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "     WHERE exchangesegment.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND exchangesegment.mcxcode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE != '4001'" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ebiiseries IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(commonmaster.ebiiseries) <= trunc(sysdate)" + Environment.NewLine;
					lcSql = lcSql + "   AND trim(LEDGER.segment) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND trim(commonmaster.cmisnmcx) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.license IS NULL" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) >= (SELECT min(ST) FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) < (SELECT max(DT1) FROM BATU)" + Environment.NewLine;
					}
					lcSql = lcSql + "   AND commonmaster.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(LEDGER.TRANSACTION_DATE) > '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.IRD_SERIES = commonmaster.ebiiseries" + multiadddeleteexchange2 + "";
					lcSql = lcSql + "   AND nvl(commonmaster.personalpoa, 0) = " + tnPersonalpoastocks.ToString() + "";
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + Environment.NewLine + "   AND commonmaster.firmnumber NOT IN (SELECT CLIENTFIRM FROM BSEMTFCMX)";
					}
					lcSql = lcSql + Environment.NewLine + " GROUP BY CHCODE, MCXCODE, FIRMNUMBER, TRUNC(TRANSACTION_DATE)" + Environment.NewLine;
					// Here a day stays when its credit total is non-zero, even if debit minus
					// credit is zero.
					lcSql = lcSql + " HAVING SUM(BILL_CREDIT) != 0" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        0 Allclients," + Environment.NewLine;
					lcSql = lcSql + "        round(nvl(marginbenefit,0) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "        firmnumber," + Environment.NewLine;
					lcSql = lcSql + "        trunc(uploaddatetime) startdate" + Environment.NewLine;
					lcSql = lcSql + "   FROM upldplexport" + Environment.NewLine;
					lcSql = lcSql + "  WHERE exportfrom = 'CMP'" + Environment.NewLine;
					lcSql = lcSql + "    AND TARGETFIELD = 'POA'" + Environment.NewLine;
					// Same upload select as above, now for OUT rows.
					lcSql = lcSql + "    AND transactiontype = 'OUT'" + Environment.NewLine;
					lcSql = lcSql + "    AND marginbenefit != 0" + Environment.NewLine;
					lcSql = lcSql + "    AND upldplexport.created BETWEEN commonmaster.ebiiseries AND commonmaster.license" + Environment.NewLine;
					lcSql = lcSql + "    AND upldplexport.firmnumber = commonmaster.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "  SELECT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "SELECT DISTINCT CHCODE NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       MCXCODE MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       SUM(BILL_DEBIT) - SUM(BILL_CREDIT) Allclients," + Environment.NewLine;
					lcSql = lcSql + "       0 starclient," + Environment.NewLine;
					lcSql = lcSql + "       FIRMNUMBER," + Environment.NewLine;
					lcSql = lcSql + "       TRUNC(TRANSACTION_DATE) startdate" + Environment.NewLine;
					lcSql = lcSql + "  FROM LEDGER" + Environment.NewLine;
					lcSql = lcSql + " WHERE LEDGER.FROZEN = '0'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_NREG_ACC_NO = LEDGER.EDI_BROKERACCOUNT_NUMBER" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER IN (SELECT SETTLEMENTNO FROM SETTLEMENT" + Environment.NewLine;
					// The third block reads commonmaster$2 and exchangesegment$2 and requires
					// master and segment codes to match each other. It takes only segments with no
					// frozenlegs value at all.
					lcSql = lcSql + "   , commonmaster$2 commonmaster" + Environment.NewLine;
					lcSql = lcSql + "   , exchangesegment$2 exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "  WHERE SETTLEMENT.FIRMNUMBER = LEDGER.FIRMNUMBER)" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsnise = exchangesegment.chcode" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.cmisnmcx = exchangesegment.mcxcode" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE = commonmaster.IBSNISE" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.settlementno = LEDGER.SETTLEMENT_NUMBER" + Environment.NewLine;
					lcSql = lcSql + "   AND exchangesegment.frozenlegs IS NULL" + Environment.NewLine;
					// Active masters only, with dates up to tdPoadate and, when the window
					// applies, up to the latest PQRS end.
					lcSql = lcSql + "   AND commonmaster.instatus = 'ACTIVE'" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) >= (SELECT min(ST) FROM CDEFG)" + Environment.NewLine;
						lcSql = lcSql + "    AND trunc(LEDGER.TRANSACTION_DATE) <= (SELECT max(DT1) FROM PQRS)" + Environment.NewLine;
					}
					// A code is dropped when UB_FINALMARGIN holds it for the same firm on
					// tdMarketdate.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT nsefocode FROM UB_FINALMARGIN" + Environment.NewLine;
					lcSql = lcSql + "     WHERE UB_FINALMARGIN.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "       AND trunc(UB_FINALMARGIN.STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "       AND UB_FINALMARGIN.nsefocode IS NOT NULL)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM fisactive1" + Environment.NewLine;
					lcSql = lcSql + "     WHERE fisactive1.firmnumber = :firmno" + multiadddeleteexchange + "";
					lcSql = lcSql + "     )" + Environment.NewLine;
					// Removes star client codes touched in MULTIADDDELETE on or after
					// tdIllstartdate, codes with an INCLUDE entry in DYNAMICPARAM, and codes
					// listed in POAEXCLUDECLIENT.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT STARCLIENTCODE FROM MULTIADDDELETE" + Environment.NewLine;
					lcSql = lcSql + "     WHERE MULTIADDDELETE.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND trunc(MULTIADDDELETE.transactiondate) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     )" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM DYNAMICPARAM" + Environment.NewLine;
					lcSql = lcSql + "     WHERE flag = 'INCLUDE')" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					// Lines with a negative debit or credit are ignored in this block.
					lcSql = lcSql + "   AND LEDGER.bill_debit >= 0" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.bill_credit >= 0" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsexchange != 'XXX'" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(commonmaster.ebiiseries) <= trunc(sysdate)" + Environment.NewLine;
					lcSql = lcSql + "   AND (trunc(commonmaster.license) >= trunc(sysdate) OR commonmaster.license IS NULL)" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsnise IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.cmisnmcx IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE != '4001'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(LEDGER.TRANSACTION_DATE) <= '" + tdPoadate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "   AND nvl(commonmaster.personalpoa, 0) = " + tnPersonalpoastocks.ToString() + "" + multiadddeleteexchange;
					if (tnExcludeSebimtf == 1)
					{
						// Here the exclusion goes through the master's IBSNISE code for any
						// BSEMTFCMX firm rather than through the firm number.
						lcSql = lcSql + Environment.NewLine + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT IBSNISE FROM commonmaster, BSEMTFCMX WHERE CLIENTFIRM = commonmaster.firmnumber)";
					}
					lcSql = lcSql + Environment.NewLine + " GROUP BY CHCODE, MCXCODE, FIRMNUMBER, TRUNC(TRANSACTION_DATE)" + Environment.NewLine;
					// This block keeps a day when its debit total is non-zero.
					lcSql = lcSql + " HAVING SUM(BILL_DEBIT) != 0" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + " SELECT DISTINCT NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "        0 Allclients," + Environment.NewLine;
					lcSql = lcSql + "        round(nvl(marginbenefit,0) * 100, 2) / 100 starclient," + Environment.NewLine;
					lcSql = lcSql + "        firmnumber," + Environment.NewLine;
					lcSql = lcSql + "        trunc(uploaddatetime) startdate" + Environment.NewLine;
					lcSql = lcSql + "   FROM upldplexport" + Environment.NewLine;
					lcSql = lcSql + "  WHERE exportfrom = 'CMP'" + Environment.NewLine;
					lcSql = lcSql + "    AND TARGETFIELD = 'POA'" + Environment.NewLine;
					// BEN upload rows close the third block; the two GROUP BY lines below then
					// close the nested selects.
					lcSql = lcSql + "    AND transactiontype = 'BEN'" + Environment.NewLine;
					lcSql = lcSql + "    AND marginbenefit != 0" + Environment.NewLine;
					lcSql = lcSql + "    AND upldplexport.created BETWEEN commonmaster.ebiiseries AND commonmaster.license" + Environment.NewLine;
					lcSql = lcSql + "    AND upldplexport.firmnumber = commonmaster.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "  ) GROUP BY NSEFOCODE, MCXFOCODE, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  ) GROUP BY nsefocode, mcxfocode, firmnumber, startdate" + Environment.NewLine;
					// The final SELECT 1 FROM DUAL ends the POAVALUE insert.
					lcSql = lcSql + "SELECT 1 FROM DUAL";
				}
				else
				{
					// The pool statement is one INSERT ALL whose INTO clauses for POAVALUE and
					// TT_MARGINFILE each read their own select.
					lcSql = lcSql + "   INSERT ALL" + Environment.NewLine;
					lcSql = lcSql + "  INTO POAVALUE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  VALUES (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate FROM (" + Environment.NewLine;
					// tnBentopoolactualcr 1 reports the ledger credit sum from the ACTUAL join as
					// Allclients; 0 reads the Allclients column as it comes.
					if (tnBentopoolactualcr == 0)
					{
						lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					}
					else
					{
						lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, actualcr Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					}
					lcSql = lcSql + "    FROM (" + Environment.NewLine;
					// BENPOOL exposes the UB_FINALMARGIN code pairs and dates, and MARGINPOOL
					// lists only its NSE codes.
					lcSql = lcSql + "      WITH BENPOOL AS (SELECT NSEFOCODE, MCXFOCODE, STATEUFUDATE FROM UB_FINALMARGIN)" + Environment.NewLine;
					lcSql = lcSql + "      , MARGINPOOL AS (SELECT NSEFOCODE FROM BENPOOL)" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						// The date CTEs are repeated so this nested WITH can use them; BENDATE is
						// the earliest CDEFG start.
						lcSql = lcSql + "  , PQRS AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "      FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "     WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementEnd IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementno = " + tnSettlement.ToString() + "";
						lcSql = lcSql + Environment.NewLine + "       AND (chcode = :nsefo";
						lcSql = lcSql + " or chcode = :nsecur";
						lcSql = lcSql + " or chcode = :bsecur";
						lcSql = lcSql + " or chcode = :bsefo";
						lcSql = lcSql + " or chcode = :mcxcur";
						lcSql = lcSql + " or chcode = :mcxfo";
						lcSql = lcSql + " or chcode = :mcxcom";
						lcSql = lcSql + " or chcode = :ncdexcom";
						lcSql = lcSql + " or chcode = :icex";
						lcSql = lcSql + " or chcode = :nsecom";
						lcSql = lcSql + " or chcode = :bsecom";
						lcSql = lcSql + " or chcode = :nmce)" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  BATU AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "        FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "       WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "         AND trunc(settlementEnd) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEF AS (SELECT DISTINCT CHCODE CODE, MAX(settlementStart) DT1" + Environment.NewLine;
						lcSql = lcSql + "          FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "         WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "           AND trunc(settlementStart) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEFG AS (SELECT MIN(DT1) ST FROM CDEF)" + Environment.NewLine;
						lcSql = lcSql + "  , BENDATE AS (SELECT ST FROM CDEFG)" + Environment.NewLine;
					}
					if (tnBentopoolactualcr == 0)
					{
						lcSql = lcSql + "  SELECT BENPOOL.NSEFOCODE, BENPOOL.MCXFOCODE" + Environment.NewLine;
					}
					else
					{
						lcSql = lcSql + "  SELECT BENPOOL.NSEFOCODE, BENPOOL.MCXFOCODE, ACTUAL.actualcr" + Environment.NewLine;
					}
					lcSql = lcSql + "    FROM BENPOOL" + Environment.NewLine;
					lcSql = lcSql + "   WHERE BENPOOL.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					// Takes only pool rows whose date equals tdMarketdate and whose NSE code is
					// set.
					lcSql = lcSql + "     AND trunc(BENPOOL.STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					if (tnBentopoolactualcr == 1)
					{
						// ACTUAL sums positive ledger credits per code pair up to
						// tdTransactiondate and keeps non-zero sums, so credits of 100 and 250
						// give 350. The UNION ALL then adds a 0 row for each pool pair that has
						// both codes.
						lcSql = lcSql + "  LEFT JOIN (SELECT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
						lcSql = lcSql + "                    SUM(actualcr) actualcr" + Environment.NewLine;
						lcSql = lcSql + "               FROM (SELECT NSEFOCODE," + Environment.NewLine;
						lcSql = lcSql + "                            MCXFOCODE," + Environment.NewLine;
						lcSql = lcSql + "                            BILL_CREDIT actualcr" + Environment.NewLine;
						lcSql = lcSql + "                       FROM LEDGER" + Environment.NewLine;
						lcSql = lcSql + "                      WHERE FROZEN = '0'" + Environment.NewLine;
						lcSql = lcSql + "                        AND BILL_CREDIT > 0" + Environment.NewLine;
						lcSql = lcSql + "                        AND EDI_NREG_ACC_NO = EDI_BROKERACCOUNT_NUMBER" + Environment.NewLine;
						lcSql = lcSql + "                        AND SETTLEMENT_NUMBER IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "                        AND EDI_IRD_BROKER_CODE IN (SELECT NSEFOCODE FROM BENPOOL)" + Environment.NewLine;
						// Ledger credits pass the same exclusions used in the ledger blocks:
						// INCLUDE entries, POAEXCLUDECLIENT and the '4001' code.
						lcSql = lcSql + "                        AND EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM DYNAMICPARAM WHERE flag = 'INCLUDE')" + Environment.NewLine;
						lcSql = lcSql + "                        AND EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
						lcSql = lcSql + "                        AND EDI_IRD_BROKER_CODE != '4001'" + Environment.NewLine;
						lcSql = lcSql + "                        AND trim(segment) IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "                        AND IRD_SERIES IS NOT NULL" + Environment.NewLine;
						// No newline follows :firmno, so the next condition continues on the same
						// line after the spaces.
						lcSql = lcSql + "                        AND firmnumber = :firmno ";
						lcSql = lcSql + "                        AND TRANSACTION_DATE IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "                        AND bill_debit >= 0" + Environment.NewLine;
						lcSql = lcSql + "                        AND bill_credit >= 0" + Environment.NewLine;
						lcSql = lcSql + "                        AND EDI_IRD_BROKER_CODE IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "                        AND trunc(TRANSACTION_DATE) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "')" + Environment.NewLine;
						lcSql = lcSql + "              GROUP BY NSEFOCODE, MCXFOCODE" + Environment.NewLine;
						lcSql = lcSql + "             HAVING SUM(actualcr) != 0" + Environment.NewLine;
						lcSql = lcSql + "  )" + Environment.NewLine;
						lcSql = lcSql + "             UNION ALL" + Environment.NewLine;
						lcSql = lcSql + "             SELECT NSEFOCODE, MCXFOCODE, 0 actualcr" + Environment.NewLine;
						lcSql = lcSql + "               FROM BENPOOL" + Environment.NewLine;
						lcSql = lcSql + "              WHERE NSEFOCODE IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "                AND MCXFOCODE IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "             GROUP BY NSEFOCODE, MCXFOCODE" + Environment.NewLine;
						lcSql = lcSql + "             ) ACTUAL" + Environment.NewLine;
						lcSql = lcSql + "    ON ACTUAL.NSEFOCODE = BENPOOL.NSEFOCODE" + Environment.NewLine;
						lcSql = lcSql + "   AND ACTUAL.MCXFOCODE = BENPOOL.MCXFOCODE" + Environment.NewLine;
						// Requiring a non-null actualcr removes pool pairs with no ACTUAL row, so
						// the LEFT JOIN keeps only matched pairs.
						lcSql = lcSql + "  WHERE ACTUAL.actualcr IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "    AND BENPOOL.NSEFOCODE != '4001'" + Environment.NewLine;
					}
					// IBSTDYNAMICPOA codes for the firm starting on or after tdIllstartdate are
					// left out of the pool.
					lcSql = lcSql + "   AND BENPOOL.NSEFOCODE NOT IN (SELECT NSEFOCODE FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "     WHERE IBSTDYNAMICPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND trunc(IBSTDYNAMICPOA.startdate) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "   )" + Environment.NewLine;
					lcSql = lcSql + "   UNION" + Environment.NewLine;
					// FIS codes join the pool with a segment letter: FIS2LATPOA maps NSE-F&O to F
					// and anything else to C.
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 NSEFOCODE, SEGMENT MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "    FROM (SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when segment = 'NSE-F&O' THEN 'F' else 'C' end segment" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND ENDDATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					// The unpivot turns the five FISFOPOANOR columns into one row each. A row with
					// 'N' in the first column, 'A' in the second and nulls elsewhere gives one row
					// with SEGMENT F. The 'A' is filtered out, and Oracle's UNPIVOT skips nulls by
					// default.
					lcSql = lcSql + "          SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when FISSEGFLAG = 'N' THEN 'F' else 'C' END SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5" + Environment.NewLine;
					lcSql = lcSql + "                    FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "                   WHERE trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "                     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "                 )" + Environment.NewLine;
					lcSql = lcSql + "          UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5))" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSEGFLAG IS NOT NULL AND TRIM(FISSEGFLAG) != 'A'" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					// Personal FIS rows need segment N, both marking dates, and a transaction date
					// on or after the first marking date.
					lcSql = lcSql + "          SELECT FISSCRIPCODE1, SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS1BENPERSONAL" + Environment.NewLine;
					lcSql = lcSql + "           WHERE TRIM(SEGMENT) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE2 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' >= trunc(FISMARKINGDATE1) " + Environment.NewLine;
					lcSql = lcSql + "             AND FIS1BENPERSONAL.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "          )" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND SEGMENT IS NOT NULL" + Environment.NewLine;
					// Removes from the FIS set any code containing BEN, plus codes already present
					// as dynamic, included, excluded, share, exchange or multi-add codes.
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT LIKE '%BEN%'" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT NSEFOCODE FROM IBSTDYNAMICPOA)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT CLIENT FROM DYNAMICPARAM WHERE flag = 'INCLUDE')" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT SHA_NISEBCODE FROM MSTSHAREEQUITY)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT chcode FROM exchangesegment)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT mcxcode FROM exchangesegment)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT STARCLIENTCODE FROM MULTIADDDELETE)" + Environment.NewLine;
					// This condition removes the whole FIS block when tdTransactiondate lies after
					// today.
					lcSql = lcSql + "     AND trunc(sysdate) >= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "   UNION" + Environment.NewLine;
					// Share-equity BEN codes enter with MCX code 'XXX' when they are not
					// cash-flagged and their share dates fall inside the bentopool range. nvl
					// makes an absent iscomcash count as Y, which excludes the row.
					lcSql = lcSql + "  SELECT SHA_NISEBCODE NSEFOCODE, 'XXX' MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "    FROM MSTSHAREEQUITY" + Environment.NewLine;
					lcSql = lcSql + "   WHERE MSTSHAREEQUITY.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND TRIM(SHA_NISEBCODE) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND upper(nvl(iscomcash,'Y')) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(SHA_DATE) >= '" + tdBentopooldate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(SHA_ENDDATE) <= '" + tdBentopoolenddate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     AND SHA_NISEBCODE LIKE '%BEN%'";
					// Only the ~^ marker is replaced here. Row 0's (^~:client0~^) becomes
					// (^~:client0'), while later rows keep their ^` and `^ markers.
					if (tnPersonalpoastocks == 1)
					{
						lcSql = lcSql + "" + lcOtherfirms.Replace("~^", "'");
					}
					lcSql = lcSql + Environment.NewLine + "  )" + Environment.NewLine;
					// With tnExcludeSebimtf 1, the outer select drops the NSE codes of any
					// BSEMTFCMX firm.
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + "   WHERE NSEFOCODE NOT IN (SELECT IBSNISE FROM commonmaster, BSEMTFCMX WHERE CLIENTFIRM = commonmaster.firmnumber)" + Environment.NewLine;
					}
					lcSql = lcSql + "  )" + Environment.NewLine;
					// The TT_MARGINFILE clause stores lastpoa as starclient, with Allclients 0.
					lcSql = lcSql + "  INTO TT_MARGINFILE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  VALUES (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM (" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "         0 Allclients," + Environment.NewLine;
					lcSql = lcSql + "         lastpoa starclient," + Environment.NewLine;
					lcSql = lcSql + "         firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM (SELECT NSEFOCODE, MCXFOCODE, lastpoa FROM POAMMRIN" + Environment.NewLine;
					lcSql = lcSql + "          WHERE POAMMRIN.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "    FROM (" + Environment.NewLine;
					lcSql = lcSql + "          WITH LASTPOA AS (SELECT NSEFOCODE, MCXFOCODE, lastpoa FROM POAMMRIN)" + Environment.NewLine;
					// The date CTEs again, here ending with MARGINDATE.
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "  WITH PQRS AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "      FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "     WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementEnd IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementno = " + tnSettlement.ToString() + "";
						lcSql = lcSql + Environment.NewLine + "       AND (chcode = :nsefo";
						lcSql = lcSql + " or chcode = :nsecur";
						lcSql = lcSql + " or chcode = :bsecur";
						lcSql = lcSql + " or chcode = :bsefo";
						lcSql = lcSql + " or chcode = :mcxcur";
						lcSql = lcSql + " or chcode = :mcxfo";
						lcSql = lcSql + " or chcode = :mcxcom";
						lcSql = lcSql + " or chcode = :ncdexcom";
						lcSql = lcSql + " or chcode = :icex";
						lcSql = lcSql + " or chcode = :nsecom";
						lcSql = lcSql + " or chcode = :bsecom";
						lcSql = lcSql + " or chcode = :nmce)" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  BATU AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "        FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "       WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "         AND trunc(settlementEnd) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEF AS (SELECT DISTINCT CHCODE CODE, MAX(settlementStart) DT1" + Environment.NewLine;
						lcSql = lcSql + "          FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "         WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "           AND trunc(settlementStart) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEFG AS (SELECT MIN(DT1) ST FROM CDEF)" + Environment.NewLine;
						lcSql = lcSql + "  , MARGINDATE AS (SELECT ST FROM CDEFG)" + Environment.NewLine;
					}
					lcSql = lcSql + "  SELECT DISTINCT BENPOOL.NSEFOCODE, BENPOOL.MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "    FROM UB_FINALMARGIN BENPOOL" + Environment.NewLine;
					lcSql = lcSql + "   WHERE trunc(BENPOOL.STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND BENPOOL.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					// tnLasPoastock 1 adds share codes whose margin-stock flag is N to this margin
					// list. The FUTPOA list below uses flag Y instead.
					if (tnLasPoastock == 1)
					{
						lcSql = lcSql + "  UNION SELECT SHA_NISEBCODE FROM mstsharequity" + Environment.NewLine;
						lcSql = lcSql + "   WHERE mstsharequity.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "     AND SHA_MARGSTKFLAG = 'N'" + Environment.NewLine;
						lcSql = lcSql + "     AND upper(nvl(ISCOMCASH,'Y')) = 'N'" + Environment.NewLine;
					}
					// Takes active FIS2LATPOA entries in NSE-F&O with a transaction date on or
					// after tdIllstartdate and an end date not before today.
					lcSql = lcSql + "  UNION SELECT FISSCRIPCODE1 FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FIS2LATPOA.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.TRANSACTIONDATE) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.ENDDATE) >= trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "     AND Segment = 'NSE-F&O'" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					// This unpivot covers ten FISFOPOANOR columns, where the pool section used
					// five.
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 FROM" + Environment.NewLine;
					lcSql = lcSql + "    (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5," + Environment.NewLine;
					lcSql = lcSql + "            FISFOPOANOR6, FISFOPOANOR7, FISFOPOANOR8, FISFOPOANOR9, FISFOPOANOR10" + Environment.NewLine;
					lcSql = lcSql + "       FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "      WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "    ) fisbenmaster" + Environment.NewLine;
					lcSql = lcSql + "    UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5," + Environment.NewLine;
					lcSql = lcSql + "             FISFOPOANOR6, FISFOPOANOR7, FISFOPOANOR8, FISFOPOANOR9, FISFOPOANOR10))" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSEGFLAG IS NOT NULL AND TRIM(FISSEGFLAG) != 'A'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 NSEFOCODE, SEGMENT MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND ENDDATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when FISSEGFLAG = 'N' THEN 'F' else 'C' END SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5" + Environment.NewLine;
					lcSql = lcSql + "                    FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "                   WHERE trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "                     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "                 )" + Environment.NewLine;
					lcSql = lcSql + "          UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5))" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1, SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS1BENPERSONAL" + Environment.NewLine;
					lcSql = lcSql + "           WHERE TRIM(SEGMENT) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE2 IS NOT NULL" + Environment.NewLine;
					// FISSCRIPCODE2 values join with MCX code 'XXX' when their segment is not
					// NSE-F&O, their end date has not passed and their transaction date is on or
					// before tdPoadate.
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT FISSCRIPCODE2 NSEFOCODE, 'XXX' MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					lcSql = lcSql + "    FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE2 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT STARCLIENTCODE FROM MULTIADDDELETE)" + Environment.NewLine;
					lcSql = lcSql + "     AND Segment != 'NSE-F&O'" + Environment.NewLine;
					lcSql = lcSql + "     AND ENDDATE >= trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "     AND FIS2LATPOA.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.TRANSACTIONDATE) <= '" + tdPoadate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					// Same transaction-type match as in the ledger block, added only with
					// tnIgnoreMarginbenefitflag 0.
					if (tnIgnoreMarginbenefitflag == 0)
					{
						lcSql = lcSql + " AND trim(upldplexport.Transtype) = trim(commonmaster.IBSEXCHANGE)" + Environment.NewLine;
					}
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + "     AND FISSCRIPCODE2 NOT IN (SELECT CLIENTFIRM FROM BSEMTFCMX)" + Environment.NewLine;
					}
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  GROUP BY NSEFOCODE, MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					// A second TT_MARGINFILE clause stores 0 as Allclients and lastpoa as
					// starclient from the FISFUTPOA selection.
					lcSql = lcSql + "  INTO TT_MARGINFILE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  VALUES (nsefocode, mcxfocode, 0, lastpoa, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT nsefocode, mcxfocode, lastpoa, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM (SELECT NSEFOCODE, MCXFOCODE, lastpoa FROM FISFUTPOA" + Environment.NewLine;
					lcSql = lcSql + "          WHERE FISFUTPOA.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "    FROM (" + Environment.NewLine;
					lcSql = lcSql + "          WITH FUTPOA AS (SELECT NSEFOCODE, MCXFOCODE, lastpoa FROM FISFUTPOA)" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "  WITH PQRS AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "      FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "     WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementEnd IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementno = " + tnSettlement.ToString() + "";
						lcSql = lcSql + Environment.NewLine + "       AND (chcode = :nsefo";
						lcSql = lcSql + " or chcode = :nsecur";
						lcSql = lcSql + " or chcode = :bsecur";
						lcSql = lcSql + " or chcode = :bsefo";
						lcSql = lcSql + " or chcode = :mcxcur";
						lcSql = lcSql + " or chcode = :mcxfo";
						lcSql = lcSql + " or chcode = :mcxcom";
						lcSql = lcSql + " or chcode = :ncdexcom";
						lcSql = lcSql + " or chcode = :icex";
						lcSql = lcSql + " or chcode = :nsecom";
						lcSql = lcSql + " or chcode = :bsecom";
						lcSql = lcSql + " or chcode = :nmce)" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  BATU AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "        FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "       WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "         AND trunc(settlementEnd) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEF AS (SELECT DISTINCT CHCODE CODE, MAX(settlementStart) DT1" + Environment.NewLine;
						lcSql = lcSql + "          FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "         WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "           AND trunc(settlementStart) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEFG AS (SELECT MIN(DT1) ST FROM CDEF)" + Environment.NewLine;
						lcSql = lcSql + "  , FUTUREDATE AS (SELECT ST FROM CDEFG)" + Environment.NewLine;
					}
					// Pool rows for tdMarketdate are kept only when FUTPOA has the same NSE code.
					lcSql = lcSql + "  SELECT DISTINCT BENPOOL.NSEFOCODE, BENPOOL.MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "    FROM UB_FINALMARGIN BENPOOL, FUTPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE trunc(BENPOOL.STATEUFUDATE) = '" + tdMarketdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND BENPOOL.NSEFOCODE = FUTPOA.NSEFOCODE" + Environment.NewLine;
					if (tnLasPoastock == 1)
					{
						lcSql = lcSql + "  UNION SELECT SHA_NISEBCODE FROM mstsharequity" + Environment.NewLine;
						lcSql = lcSql + "   WHERE mstsharequity.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "     AND SHA_MARGSTKFLAG = 'Y'" + Environment.NewLine;
						lcSql = lcSql + "     AND upper(nvl(ISCOMCASH,'Y')) = 'N'" + Environment.NewLine;
					}
					// Unlike the margin list, this list takes FIS2LATPOA entries outside NSE-F&O.
					lcSql = lcSql + "  UNION SELECT FISSCRIPCODE1 FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FIS2LATPOA.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.TRANSACTIONDATE) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.ENDDATE) >= trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "     AND Segment != 'NSE-F&O'" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 FROM" + Environment.NewLine;
					lcSql = lcSql + "    (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5," + Environment.NewLine;
					lcSql = lcSql + "            FISFOPOANOR6, FISFOPOANOR7, FISFOPOANOR8, FISFOPOANOR9, FISFOPOANOR10" + Environment.NewLine;
					lcSql = lcSql + "       FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "      WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "    ) fisbenmaster" + Environment.NewLine;
					lcSql = lcSql + "    UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5," + Environment.NewLine;
					lcSql = lcSql + "             FISFOPOANOR6, FISFOPOANOR7, FISFOPOANOR8, FISFOPOANOR9, FISFOPOANOR10))" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSEGFLAG IS NOT NULL AND TRIM(FISSEGFLAG) != 'A'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 NSEFOCODE, SEGMENT MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND ENDDATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when FISSEGFLAG = 'N' THEN 'F' else 'C' END SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5" + Environment.NewLine;
					lcSql = lcSql + "                    FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "                   WHERE trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "                     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "                 )" + Environment.NewLine;
					lcSql = lcSql + "          UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5))" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1, SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS1BENPERSONAL" + Environment.NewLine;
					lcSql = lcSql + "           WHERE TRIM(SEGMENT) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE2 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					// FISFUTPOA rows need a lastpoa value, a non-zero expiry month and a
					// transaction date on or before tdPoadate.
					lcSql = lcSql + "  SELECT DISTINCT FISFUTPOA.NSEFOCODE, FISFUTPOA.MCXFOCODE" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					lcSql = lcSql + "    FROM FISFUTPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISFUTPOA.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND FISSCRIPCODE1 NOT IN (SELECT STARCLIENTCODE FROM MULTIADDDELETE)" + Environment.NewLine;
					lcSql = lcSql + "     AND FISFUTPOA.LASTPOA IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND FISFUTPOA.EXPIRYMONTH != 0" + Environment.NewLine;
					lcSql = lcSql + "     AND FISFUTPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FISFUTPOA.TRANSACTIONDATE) <= '" + tdPoadate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + "     AND FISSCRIPCODE2 NOT IN (SELECT CLIENTFIRM FROM BSEMTFCMX)" + Environment.NewLine;
					}
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  GROUP BY NSEFOCODE, MCXFOCODE, lastpoa" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					// This POAVALUE clause turns TT_MARGINFILE rows into starclient amounts, with
					// Allclients 0.
					lcSql = lcSql + "  INTO POAVALUE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  VALUES (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, 0 Allclients, starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM (SELECT NSEFOCODE, MCXFOCODE, lastpoa starclient FROM TT_MARGINFILE" + Environment.NewLine;
					lcSql = lcSql + "          WHERE TT_MARGINFILE.NSEFOCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "            AND TT_MARGINFILE.MCXFOCODE IS NOT NULL" + Environment.NewLine;
					if (tnEntireclients == 0)
					{
						lcSql = lcSql + "  , PQRS AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "      FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "     WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementEnd IS NOT NULL" + Environment.NewLine;
						lcSql = lcSql + "       AND settlementno = " + tnSettlement.ToString() + "";
						lcSql = lcSql + Environment.NewLine + "       AND (chcode = :nsefo";
						lcSql = lcSql + " or chcode = :nsecur";
						lcSql = lcSql + " or chcode = :bsecur";
						lcSql = lcSql + " or chcode = :bsefo";
						lcSql = lcSql + " or chcode = :mcxcur";
						lcSql = lcSql + " or chcode = :mcxfo";
						lcSql = lcSql + " or chcode = :mcxcom";
						lcSql = lcSql + " or chcode = :ncdexcom";
						lcSql = lcSql + " or chcode = :icex";
						lcSql = lcSql + " or chcode = :nsecom";
						lcSql = lcSql + " or chcode = :bsecom";
						lcSql = lcSql + " or chcode = :nmce)" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  BATU AS (SELECT DISTINCT CHCODE CODE, MIN(settlementEnd) DT1" + Environment.NewLine;
						lcSql = lcSql + "        FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "       WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "         AND trunc(settlementEnd) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						lcSql = lcSql + "  CDEF AS (SELECT DISTINCT CHCODE CODE, MAX(settlementStart) DT1" + Environment.NewLine;
						lcSql = lcSql + "          FROM EXCHANGESEGMENT" + Environment.NewLine;
						lcSql = lcSql + "         WHERE EXCHANGESEGMENT.firmnumber = :firmno" + Environment.NewLine;
						lcSql = lcSql + "           AND trunc(settlementStart) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
						lcSql = lcSql + "     GROUP BY CHCODE)," + Environment.NewLine;
						// This copy of CDEFG takes the latest of the per-code starts, where every
						// other copy takes the earliest.
						lcSql = lcSql + "  CDEFG AS (SELECT MAX(DT1) ST FROM CDEF)" + Environment.NewLine;
						lcSql = lcSql + "  , BENDATE AS (SELECT ST FROM CDEFG)" + Environment.NewLine;
					}
					lcSql = lcSql + "          )" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + "  SELECT DISTINCT NSEFOCODE, MCXFOCODE, 0 Allclients, lastpoa starclient, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "    FROM MSTSHAREEQUITY" + Environment.NewLine;
					// tnBenstocks 1 limits share-equity rows to codes containing BEN; otherwise
					// every MSTSHAREEQUITY row is offered.
					if (tnBenstocks == 1)
					{
						lcSql = lcSql + "   WHERE SHA_NISEBCODE LIKE '%BEN%'" + Environment.NewLine;
					}
					lcSql = lcSql + "  UNION SELECT FISSCRIPCODE1 FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.TRANSACTIONDATE) >= '" + tdIllstartdate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(FIS2LATPOA.ENDDATE) >= trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					lcSql = lcSql + "  SELECT FISSCRIPCODE1 NSEFOCODE, SEGMENT MCXFOCODE, 0 Allclients, lastpoa starclient" + Environment.NewLine;
					lcSql = lcSql + "                 case when segment = 'NSE-F&O' THEN 'F' else 'C' end segment" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS2LATPOA" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND ENDDATE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when FISSEGFLAG = 'N' THEN 'F' else 'C' END SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5" + Environment.NewLine;
					lcSql = lcSql + "                    FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "                   WHERE trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "                     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "                 )" + Environment.NewLine;
					lcSql = lcSql + "          UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5))" + Environment.NewLine;
					lcSql = lcSql + "           WHERE FISSEGFLAG IS NOT NULL AND TRIM(FISSEGFLAG) != 'A'" + Environment.NewLine;
					lcSql = lcSql + "          UNION" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1, SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS1BENPERSONAL" + Environment.NewLine;
					lcSql = lcSql + "           WHERE TRIM(SEGMENT) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE2 IS NOT NULL" + Environment.NewLine;
					// In this copy, personal FIS rows need tdTransactiondate on or after the first
					// marking date. The copy that follows requires it on or before the second
					// marking date.
					lcSql = lcSql + "             AND '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' >= trunc(FISMARKINGDATE1) " + Environment.NewLine;
					lcSql = lcSql + "             AND FIS1BENPERSONAL.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "          )" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1," + Environment.NewLine;
					lcSql = lcSql + "                 case when FISSEGFLAG = 'N' THEN 'F' else 'C' END SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM (SELECT FISSCRIPCODE1, FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5" + Environment.NewLine;
					lcSql = lcSql + "                    FROM FISMASTER1ADDCODE" + Environment.NewLine;
					lcSql = lcSql + "                   WHERE trunc(fisusertime) <= '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' " + Environment.NewLine;
					lcSql = lcSql + "                     AND FISMASTER1ADDCODE.FIRMNUMBER = :firmno" + Environment.NewLine;
					lcSql = lcSql + "                 )" + Environment.NewLine;
					lcSql = lcSql + "          UNPIVOT (FISSEGFLAG FOR FIS IN (FISFOPOANOR1, FISFOPOANOR2, FISFOPOANOR3, FISFOPOANOR4, FISFOPOANOR5))" + Environment.NewLine;
					lcSql = lcSql + "   WHERE FISSCRIPCODE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          SELECT FISSCRIPCODE1, SEGMENT" + Environment.NewLine;
					lcSql = lcSql + "            FROM FIS1BENPERSONAL" + Environment.NewLine;
					lcSql = lcSql + "           WHERE TRIM(SEGMENT) = 'N'" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE1 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND FISMARKINGDATE2 IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "             AND '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' <= trunc(FISMARKINGDATE2) " + Environment.NewLine;
					lcSql = lcSql + "             AND FISSCRIPCODE1 NOT IN (SELECT CLIENT FROM DYNAMICPARAM WHERE flag = 'INCLUDE')" + Environment.NewLine;
					lcSql = lcSql + "  UNION" + Environment.NewLine;
					// NSE rows from MULTIADDDELETE dated exactly tdTransactiondate enter with
					// their marking type as MCX code and both amounts at 0.
					lcSql = lcSql + "  SELECT DISTINCT STARCLIENTCODE NSEFOCODE, MARKINGTYPE MCXFOCODE, 0 Allclients, 0 starclient" + Environment.NewLine;
					lcSql = lcSql + "    FROM MULTIADDDELETE" + Environment.NewLine;
					lcSql = lcSql + "   WHERE MULTIADDDELETE.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "     AND exchangecode = 'NSE'" + Environment.NewLine;
					lcSql = lcSql + "     AND STARCLIENTCODE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND trunc(transactiondate) = '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "'" + Environment.NewLine;
					lcSql = lcSql + "     AND MARKINGTYPE IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "     AND STARCLIENTCODE != '4001'" + Environment.NewLine;
					// tnIgnorecusaaccount 1 takes precedence: it excludes POAEXCLUDECLIENT codes
					// and skips the lcOtherfirms text even when tnPersonalpoastocks is 1. In this
					// splice, ~^ becomes a quote followed by a space.
					if (tnIgnorecusaaccount == 1)
					{
						lcSql = lcSql + "     AND STARCLIENTCODE NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					}
					else if (tnPersonalpoastocks == 1)
					{
						lcSql = lcSql + "" + lcOtherfirms.Replace("~^", "' ");
					}
					if (tnExcludeSebimtf == 1)
					{
						lcSql = lcSql + "     AND STARCLIENTCODE NOT IN (SELECT IBSNISE FROM commonmaster, BSEMTFCMX WHERE CLIENTFIRM = commonmaster.firmnumber)" + Environment.NewLine;
					}
					lcSql = lcSql + "  )" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					// The last POAVALUE clause adds ledger net amounts with starclient 0, summed
					// per code pair, firm and start date.
					lcSql = lcSql + "  INTO POAVALUE (nsefocode, mcxfocode, Allclients, starclient, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  VALUES (nsefocode, mcxfocode, Allclients, 0, firmnumber, startdate)" + Environment.NewLine;
					lcSql = lcSql + "  SELECT nsefocode, mcxfocode, SUM(Allclients) Allclients, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "  SELECT NSEFOCODE, MCXFOCODE, Allclients, firmnumber, startdate FROM (" + Environment.NewLine;
					lcSql = lcSql + "SELECT DISTINCT CHCODE NSEFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       MCXCODE MCXFOCODE," + Environment.NewLine;
					lcSql = lcSql + "       SUM(BILL_DEBIT) - SUM(BILL_CREDIT) Allclients," + Environment.NewLine;
					lcSql = lcSql + "       0 starclient," + Environment.NewLine;
					lcSql = lcSql + "       FIRMNUMBER," + Environment.NewLine;
					lcSql = lcSql + "       TRUNC(TRANSACTION_DATE) startdate" + Environment.NewLine;
					lcSql = lcSql + "  FROM LEDGER" + Environment.NewLine;
					lcSql = lcSql + " WHERE LEDGER.FROZEN = '0'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_NREG_ACC_NO = LEDGER.EDI_BROKERACCOUNT_NUMBER" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.SETTLEMENT_NUMBER IN (SELECT SETTLEMENTNO FROM SETTLEMENT" + Environment.NewLine;
					// This ledger read uses commonmaster$3 and pairs each line with the firm's
					// upload row whose id equals the settlement number.
					lcSql = lcSql + "   , commonmaster$3 commonmaster" + Environment.NewLine;
					lcSql = lcSql + "   , upldplexport" + Environment.NewLine;
					lcSql = lcSql + "  WHERE SETTLEMENT.FIRMNUMBER = LEDGER.FIRMNUMBER)" + Environment.NewLine;
					lcSql = lcSql + "   AND upldplexport.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND upldplexport.id = LEDGER.SETTLEMENT_NUMBER" + Environment.NewLine;
					// Both codes of each IBSTDYNAMICPOA pair are unpivoted into one fisscripcode1
					// column, so a pair A and B gives two rows, A and B.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE IN (SELECT NSEFOCODE FROM" + Environment.NewLine;
					lcSql = lcSql + "      (SELECT nsefocode, mcxfocode" + Environment.NewLine;
					lcSql = lcSql + "         FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "        WHERE IBSTDYNAMICPOA.nsefocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.mcxfocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "       ) x UNPIVOT (fisscripcode1 FOR exchangecode IN (nsefocode, mcxfocode))" + Environment.NewLine;
					// The left join keeps codes with no INCLUDE entry, or whose INCLUDE entry
					// ended before today. When there is no match, modifiedfrom is null and the row
					// passes.
					lcSql = lcSql + "        LEFT JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					lcSql = lcSql + "                     FROM DYNAMICPARAM" + Environment.NewLine;
					lcSql = lcSql + "                    WHERE flag = 'INCLUDE') DT" + Environment.NewLine;
					lcSql = lcSql + "          ON DT.client = x.fisscripcode1" + Environment.NewLine;
					lcSql = lcSql + "       WHERE DT.modifiedfrom IS NULL" + Environment.NewLine;
					lcSql = lcSql + "          OR DT.to_date < trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM" + Environment.NewLine;
					lcSql = lcSql + "      (SELECT nsefocode, mcxfocode" + Environment.NewLine;
					lcSql = lcSql + "         FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "        WHERE IBSTDYNAMICPOA.nsefocode IS NOT NULL" + Environment.NewLine;
					// This part looks at dynamic rows with MCX code 'XXX', for any firm.
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.mcxfocode = 'XXX'" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.firmnumber IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "        LEFT JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					lcSql = lcSql + "                     FROM DYNAMICPARAM" + Environment.NewLine;
					lcSql = lcSql + "                    WHERE flag = 'INCLUDE') DT" + Environment.NewLine;
					lcSql = lcSql + "          ON DT.client = x.fisscripcode1" + Environment.NewLine;
					lcSql = lcSql + "       WHERE DT.modifiedfrom IS NULL" + Environment.NewLine;
					lcSql = lcSql + "          OR DT.to_date < trunc(SYSDATE)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE IN (SELECT NSEFOCODE FROM" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.bill_debit >= 0" + Environment.NewLine;
					lcSql = lcSql + "      (SELECT nsefocode, mcxfocode" + Environment.NewLine;
					lcSql = lcSql + "         FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "        WHERE IBSTDYNAMICPOA.nsefocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.mcxfocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.startdate IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "       ) x UNPIVOT (fisscripcode1 FOR exchangecode IN (nsefocode, mcxfocode))" + Environment.NewLine;
					lcSql = lcSql + "        LEFT JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					// The inner join keeps only codes that have an INCLUDE entry with modifiedfrom
					// set.
					lcSql = lcSql + "        INNER JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					lcSql = lcSql + "                     FROM DYNAMICPARAM" + Environment.NewLine;
					lcSql = lcSql + "                    WHERE flag = 'INCLUDE') DT" + Environment.NewLine;
					lcSql = lcSql + "          ON DT.client = x.fisscripcode1" + Environment.NewLine;
					lcSql = lcSql + "       WHERE DT.modifiedfrom IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.bill_credit >= 0" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM" + Environment.NewLine;
					lcSql = lcSql + "      (SELECT nsefocode, mcxfocode" + Environment.NewLine;
					lcSql = lcSql + "         FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "        WHERE IBSTDYNAMICPOA.nsefocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.mcxfocode = 'XXX'" + Environment.NewLine;
					lcSql = lcSql + "          AND IBSTDYNAMICPOA.enddate IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "        LEFT JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					lcSql = lcSql + "        INNER JOIN (SELECT client, modifiedfrom, to_date" + Environment.NewLine;
					lcSql = lcSql + "                     FROM DYNAMICPARAM" + Environment.NewLine;
					lcSql = lcSql + "                    WHERE flag = 'INCLUDE') DT" + Environment.NewLine;
					lcSql = lcSql + "          ON DT.client = x.fisscripcode1" + Environment.NewLine;
					lcSql = lcSql + "       WHERE DT.modifiedfrom IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					lcSql = lcSql + "  UNION ALL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.bill_debit >= 0" + Environment.NewLine;
					lcSql = lcSql + "   AND trim(LEDGER.segment) IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.IRD_SERIES = commonmaster.ebiiseries" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE != '4001'" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE = commonmaster.IBSNISE" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.firmnumber = LEDGER.firmnumber" + Environment.NewLine;
					lcSql = lcSql + "   AND commonmaster.ibsexchange != 'XXX'" + Environment.NewLine;
					lcSql = lcSql + "   AND trunc(commonmaster.ebiiseries) <= trunc(sysdate)" + Environment.NewLine;
					lcSql = lcSql + "   AND (trunc(commonmaster.license) >= trunc(sysdate) OR commonmaster.license IS NULL)" + Environment.NewLine;
					// The long NOT IN list removes any code already handled by another source.
					// That covers the pool, FIS, futures, shares, multi-add, exclusions,
					// BSEMTFCMX, and rows already in TT_MARGINFILE or POAVALUE.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE IN (SELECT NSEFOCODE FROM IBSTDYNAMICPOA" + Environment.NewLine;
					lcSql = lcSql + "     WHERE IBSTDYNAMICPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND IBSTDYNAMICPOA.nsefocode IS NOT NULL" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM UB_FINALMARGIN" + Environment.NewLine;
					lcSql = lcSql + "     WHERE UB_FINALMARGIN.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND UB_FINALMARGIN.nsefocode IS NOT NULL)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM fisactive1" + Environment.NewLine;
					lcSql = lcSql + "     WHERE IBSTDYNAMICPOA.firmnumber = :firmno" + Environment.NewLine;
					lcSql = lcSql + "       AND fisactive1.nsefocode IS NOT NULL)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT chcode FROM exchangesegment" + Environment.NewLine;
					lcSql = lcSql + "     WHERE nvl(frozenlegs,'0') in (2,3,4,5,8,9,10,11))" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT STARCLIENTCODE FROM MULTIADDDELETE)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM POAEXCLUDECLIENT)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENT FROM DYNAMICPARAM WHERE flag = 'EXCLUDE')" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT SHA_NISEBCODE FROM MSTSHAREEQUITY)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT FISSCRIPCODE1 FROM FIS2LATPOA)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT FISSCRIPCODE2 FROM FIS2LATPOA)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT FISSCRIPCODE1 FROM FISMASTER1ADDCODE)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT FISSCRIPCODE1 FROM FIS1BENPERSONAL)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM FISFUTPOA)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM TT_MARGINFILE)" + Environment.NewLine;
					// Oracle reads a statement's subqueries as of the moment the statement starts.
					// Rows this INSERT ALL writes into POAVALUE or TT_MARGINFILE are not seen
					// here; only rows stored before the call are excluded.
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT NSEFOCODE FROM POAVALUE)" + Environment.NewLine;
					lcSql = lcSql + "   AND LEDGER.EDI_IRD_BROKER_CODE NOT IN (SELECT CLIENTFIRM FROM BSEMTFCMX)" + Environment.NewLine;
					lcSql = lcSql + "       )" + Environment.NewLine;
					// The inner grouping yields the daily net per code pair, and the outer GROUP
					// BY adds those nets across the UNION ALL parts.
					lcSql = lcSql + " GROUP BY CHCODE, MCXCODE, FIRMNUMBER, TRUNC(TRANSACTION_DATE)" + Environment.NewLine;
					lcSql = lcSql + "  ) GROUP BY NSEFOCODE, MCXFOCODE, firmnumber, startdate" + Environment.NewLine;
					lcSql = lcSql + "  )" + Environment.NewLine;
					// The pool statement ends the same way, with one row from dual.
					lcSql = lcSql + "SELECT 1 FROM DUAL";
				}
				// This adapter gets its own connection string from gcSqlsource, gcUserid and
				// gcPassword, so the statement runs on a separate connection rather than on
				// gcConn. Fill opens and closes that connection itself. The same adapter is also
				// stored in moDataadapter.
				OracleDataAdapter loExecuteSql = loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, "Data Source=" + loLdcommon.gcSqlsource + ";User Id=" + loLdcommon.gcUserid + ";Password=" + loLdcommon.gcPassword + ";");
				try
				{
					OracleCommand loSelectCommand = loExecuteSql.SelectCommand;
					// Every possible name is offered, and AddTextBind skips names the statement
					// text does not contain. As a result, the branch and flag choices need no
					// matching bind logic.
					loSelectCommand.BindByName = true;
					AddTextBind(loSelectCommand, "firmno", loLdcommon.gcFirmnumber);
					AddTextBind(loSelectCommand, "nsefo", tcNsefocode);
					AddTextBind(loSelectCommand, "nsecur", tcNsecurcode);
					AddTextBind(loSelectCommand, "bsecur", tcBsecurcode);
					AddTextBind(loSelectCommand, "bsefo", tcBsefocode);
					AddTextBind(loSelectCommand, "mcxcur", tcMcxcurcode);
					AddTextBind(loSelectCommand, "mcxfo", tcMcxfocode);
					AddTextBind(loSelectCommand, "mcxcom", tcMcxcomexchange);
					AddTextBind(loSelectCommand, "ncdexcom", tcNcdexcomexchange);
					AddTextBind(loSelectCommand, "icex", tcIcexexchangecode);
					AddTextBind(loSelectCommand, "nsecom", tcNsecomexchange);
					AddTextBind(loSelectCommand, "bsecom", tcBsecomexchange);
					AddTextBind(loSelectCommand, "nmce", tcNmceexchange);
					// Binds one value per loClients row, named client0, client1 and so on in row
					// order, matching the placeholders written into lcOtherfirms. When that text
					// was not spliced in, AddTextBind finds no placeholder and binds nothing.
					for (int lnClient = 0; lnClient < loClients.Rows.Count; lnClient++)
					{
						AddTextBind(loSelectCommand, "client" + lnClient.ToString(), Convert.ToString(loClients.Rows[lnClient]["client"]));
					}
					// Fill sends the whole text as one command. The inserts land in the tables
					// named by the INTO clauses, and loClosingpoa2 holds whatever result set the
					// command returns.
					loLdcommon.moDataadapter.Fill(loClosingpoa2);
				}
				finally
				{
					// Disposing in finally releases the adapter even when Fill throws.
					// moDataadapter still references the disposed adapter afterwards.
					if (loExecuteSql != null)
					{
						loExecuteSql.Dispose();
					}
				}

				// A successful run clears any message set earlier, including the closed-connection
				// note from the start.
				loLdcommon.gcErrormessage = "";
				// Copy takes the structure and rows before the source table is disposed below.
				tblPoavalue = loClosingpoa2.Copy();
				// All three tables are disposed, since nothing reads loClients or loClosingpoa
				// once the SQL and binds are done.
				if (loClients != null)
				{
					loClients.Dispose();
					loClients = null;
				}
				if (loClosingpoa != null)
				{
					loClosingpoa.Dispose();
					loClosingpoa = null;
				}
				if (loClosingpoa2 != null)
				{
					loClosingpoa2.Dispose();
					loClosingpoa2 = null;
				}
				lcSql = null;
			}
			catch (System.Threading.ThreadAbortException loEx)
			{
				// ThreadAbortException is only logged, with the current message. On .NET Framework
				// the runtime raises it again at the end of this catch, and gcConn is not closed
				// on this path.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, "", "", "Values:");
			}
			catch (System.Data.OperationAbortedException loEx)
			{
				// An OperationAbortedException is logged the same way and swallowed. The error
				// message is left as it was, and gcConn stays open.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, "", "", "Values:");
			}
			catch (Exception loEx)
			{
				// lnErrorLineNo stays 0 unless a number is parsed.
				int lnErrorLineNo = 0;
				// Tries to read a line number from the first "line N" in the stack trace.
				if ((Regex.IsMatch(loEx.StackTrace, "\r\n")))
				{
					if (Regex.Match(loEx.StackTrace, "\r\n").Index > 0)
					{
						int.TryParse(Regex.Match(loEx.StackTrace, @"line (\d+)").Groups[1].Value, out lnErrorLineNo);
					}
				}
				// The message names the method and the parsed number, where 0 means none was
				// found.
				loLdcommon.gcErrormessage = "Error in this object source control ! " + loEx.Message + Environment.NewLine + "Error while executing " + System.Reflection.MethodBase.GetCurrentMethod().Name + " function : " + lnErrorLineNo.ToString();
				// The log entry carries the firm, the user and the SQL text lcSql held when the
				// failure happened.
				loLdcommon.WriteToErrorLog("Payin/out", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
				// The shared connection is closed on this path only if it is still open.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
			}
		}

		/// <summary>
		/// Adds a Varchar2 input parameter only when the command text contains a colon followed by
		/// the name; a null value becomes DBNull. The check is a plain substring test, so :client1
		/// is also found inside :client10.
		/// </summary>
		private static void AddTextBind(OracleCommand toCommand, string tcName, object toValue)
		{
			if (toCommand.CommandText.IndexOf(":" + tcName, StringComparison.Ordinal) >= 0)
			{
				toCommand.Parameters.Add(new OracleParameter(tcName, OracleDbType.Varchar2, toValue ?? DBNull.Value, ParameterDirection.Input));
			}
		}
	}
}
