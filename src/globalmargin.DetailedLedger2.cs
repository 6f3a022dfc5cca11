/*
 * Builds one Oracle aggregate query for a reporting session, runs it, and stores the shaped result
 * in tblLedger2 for the rest of the partial class. The query works out a per-session row of
 * reference dates and year bounds. It combines historic and customer transaction rows, maps them
 * to chart-of-accounts heads and expense patterns, and sums balances and mark-to-market columns
 * per group. The two flags choose which columns appear. After the fill, description columns are
 * folded into EXPENSE1 and dropped. Any failure is written to gcErrormessage and the error log
 * instead of being thrown.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Text.RegularExpressions;

using Ldcommon;

namespace globalmarginreporting
{
	public partial class globalmargin : BLL.BllDisposable
	{

		#region Public methods

		/// <summary>
		/// The output columns change with the flags: SUM_DEBIT only when tnNetMtmcredit is 0, FXRVS
		/// and CBVS_ACCRUALS only when it is non-zero, and NETMTMCRED only when tnExcludeSebimtf is
		/// 1. tnDatasessionid selects the rows of every *_TEMP table and of DGLT_HIST used for the
		/// year bounds.
		/// </summary>
		public void DetailedLedger2(Ldcommon.ldclasslibrary loLdcommon, System.DateTime tdMtmplus2financedate, System.DateTime tdMtmFinancedate, int tnDatasessionid, int tnExcludeSebimtf, int tnNetMtmcredit)
		{
			// This only records a message; execution carries on, and the query below opens its own
			// connection from the stored credentials rather than using gcConn.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Connection Terminated by User";
			}
			// A 32-bit process on a 64-bit OS gets a message and the shared connection closed. The
			// method still goes on to build and run the query.
			if (Environment.Is64BitOperatingSystem)
			{
				if (!Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = "Make sure that the project is configured to use 64-bit port.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
				}
			}

			// Declared outside the try so the general catch can log the SQL text built so far.
			string lcSqlstring = string.Empty;
			try
			{
				DataTable loData = new DataTable();
				string lcFinancialsort;
				lcFinancialsort = loLdcommon.gcFinancialsorting.Trim() == "DATE" ? "TRX_DATE" : "TENDER";

				//*GET TRANSACTIONS
				lcSqlstring = "SELECT (CASE WHEN AMDOS_TYPE = 'S' THEN 'Profit & Loss' ELSE 'Balance Sheet' END) CATEGORY,";
				// Null account descriptions fall back to the database function
				// fxn_Cstm_lucl_acct_desc, called with -1 to -4 for the four levels.
				lcSqlstring = lcSqlstring + " (CASE WHEN DCOA1_DESC IS NULL THEN fxn_Cstm_lucl_acct_desc(-1) ELSE DCOA1_DESC END) HEAD, ";
				lcSqlstring = lcSqlstring + " (CASE WHEN DCOA2_DESC IS NULL THEN fxn_Cstm_lucl_acct_desc(-2) ELSE DCOA2_DESC END) HEAD2, ";
				lcSqlstring = lcSqlstring + " (CASE WHEN DCOA3_DESC IS NULL THEN fxn_Cstm_lucl_acct_desc(-3) ELSE DCOA3_DESC END) HEAD3, ";
				lcSqlstring = lcSqlstring + " (CASE WHEN DCOA4_DESC IS NULL THEN fxn_Cstm_lucl_acct_desc(-4) ELSE DCOA4_DESC END) HEAD4, ";
				lcSqlstring = lcSqlstring + " T1.DPEXP_EXPNSEID, ";
				lcSqlstring = lcSqlstring + " (CASE WHEN DPEXP_DESC IS NULL THEN fxn_Cstm_luex_acct_desc(-100) ELSE DPEXP_DESC END) EXPENSE, ";
				// Sums negated TOT_AMT for transactions on or before T4.LastYearEnd, rounded to
				// four decimals.
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE <= T4.LastYearEnd THEN(-TOT_AMT) ELSE 0 END),4) AS ClosingBalance, ";
				// MtmValue5 to MtmValue1 each sum one reference date from T4. When either STACURR
				// or UNDERLYINGASSETCURRENCY is not 'USD' the converted value is used, for example
				// EUR/USD gives -value_today_usdcnv. A null value counts as 0, and a null
				// LastDateN matches no row, so that column sums to 0.
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = T4.LastDate5 THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue5, ";
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = T4.LastDate4 THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue4, ";
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = T4.LastDate3 THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue3, ";
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = T4.LastDate2 THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue2, ";
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = T4.LastDate1 THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue1, ";
				// The C# dates are pasted in as 'dd-MMM-yyyy' text, with the month abbreviation
				// from the current culture. Oracle then has to convert that text using the
				// session's date settings.
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue0, ";
				lcSqlstring = lcSqlstring + " ROUND(SUM(CASE WHEN TRX_DATE = '" + tdMtmplus2financedate.ToString("dd-MMM-yyyy") + "' THEN(COALESCE(CASE WHEN(STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN(-value_today_usdcnv) ELSE(-value_today) END, 0)) ELSE 0 END),4) MtmValue02, ";
				// deron_lndbrw is in the GROUP BY, so the CASE can sit outside SUM. A 'B' group
				// gets 0 here.
				if (tnNetMtmcredit == 0)
				{
					lcSqlstring = lcSqlstring + " (CASE WHEN deron_lndbrw = 'D' THEN ROUND(SUM(TOT_AMT),4) ELSE ROUND(SUM(0),4) END) SUM_DEBIT, ";
				}

				// :firmnumber is bound by name further down; FY is pasted in as a literal string.
				lcSqlstring = lcSqlstring + " :firmnumber FIRM_NUMBER";
				lcSqlstring = lcSqlstring + ", '" + loLdcommon.gnFinancialyear.ToString() + "' FY";
				if (tnNetMtmcredit == 0)
				{
					// CBVS takes rows up to the MTM date, unless they have positive NETMTMCREDIT,
					// non-null Sebi_Mifid_Ii and a document number starting with '41'. With USD on
					// both sides, TOT_AMT 100 and value_today 30, a 'D' row adds -100 + -30 =
					// -130, and any other row adds 100 + 30 = 130.
					lcSqlstring = lcSqlstring + ", ROUND(SUM(CASE WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_Mifid_Ii IS NULL OR STA_DOC_NO NOT LIKE '41%') THEN (CASE WHEN deron_lndbrw = 'D' THEN (-TOT_AMT) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)) ELSE ((-TOT_AMT)*-1) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)*-1) END) ELSE 0 END),4) CBVS ";
				}
				else
				{
					lcSqlstring = lcSqlstring + ", ROUND(SUM(CASE WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_Mifid_Ii IS NULL OR STA_DOC_NO NOT LIKE '41%') THEN (CASE WHEN deron_lndbrw = 'D' THEN ((-TOT_AMT) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0))) ELSE ((-TOT_AMT)*-1) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0) * -1) END) ELSE 0 END),4) CBVS ";
					// FXRVS is the mark-to-market part of CBVS alone, using the same filter and
					// the same sign flip for rows other than 'D'.
					lcSqlstring = lcSqlstring + ", ROUND(SUM(CASE WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_Mifid_Ii IS NULL OR STA_DOC_NO NOT LIKE '41%') THEN (CASE WHEN deron_lndbrw = 'D' THEN (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)) ELSE (((COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)*-1))) END) ELSE 0 END),4) FXRVS ";
					// CBVS_ACCRUALS subtracts each row's CBVS contribution from tot_amt_con, which
					// is TOT_AMT plus ACCRUEDINTEREST. For a 'D' row with TOT_AMT 100, interest 5
					// and value_today 30: 105 - (-130) = 235. Rows whose flag is neither 'D' nor
					// 'B' give NULL, which SUM ignores.
					lcSqlstring = lcSqlstring + ", ROUND(SUM(CASE WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_Mifid_Ii IS NULL OR STA_DOC_NO NOT LIKE '41%') and DERON_LNDBRW = 'D' then (tot_amt_con-((-TOT_AMT) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)))) ";
					lcSqlstring = lcSqlstring + " WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_MIFid_Ii Is NULL OR STA_DOC_NO NOT LIKE '41%') and DERON_LNDBRW = 'B' THEN (tot_amt_con-(((-TOT_AMT) + (COALESCE(CASE WHEN (STACURR <> 'USD' or UNDERLYINGASSETCURRENCY <> 'USD') THEN (-value_today_usdcnv) ELSE (-value_today) END,0)) * -1))) END ";
					lcSqlstring = lcSqlstring + "),4) CBVS_ACCRUALS  ";
				}
				if (tnExcludeSebimtf == 1)
				{
					// Signed TOT_AMT under the same filter as CBVS: positive for 'D', negated
					// otherwise, with no MTM part.
					lcSqlstring = lcSqlstring + " , ROUND(SUM(CASE WHEN TRX_DATE <= '" + tdMtmFinancedate.ToString("dd-MMM-yyyy") + "' and (NETMTMCREDIT <= 0 OR Sebi_Mifid_Ii IS NULL OR STA_DOC_NO NOT LIKE '41%') THEN (CASE WHEN deron_lndbrw = 'D' THEN (TOT_AMT) ELSE (TOT_AMT*-1) END) ELSE 0 END),4) NETMTMCRED ";
				}
				lcSqlstring = lcSqlstring + "FROM (SELECT * FROM (";
				// The expression reduces to TRUNC(DECA2_DATE,'W') minus one day.
				lcSqlstring = lcSqlstring + "SELECT T2.FinancialYearStart, T2.FinancialYearEnd, ((TRUNC(T1.DECA2_DATE)-(TRUNC(T1.DECA2_DATE)-TRUNC(T1.DECA2_DATE, 'W')+1))) Last_week_start, ";
				lcSqlstring = lcSqlstring + "TRUNC(T1.DECA2_DATE, 'W')+5 Last_week_end, ";
				// Last day of the month before DECA2_DATE, for example 15-Mar gives the end of
				// February.
				lcSqlstring = lcSqlstring + "TRUNC(T1.DECA2_DATE, 'MM')-1 Mon_end, ";
				// One day after the last day of the following month, for example 15-Mar gives
				// 1-May.
				lcSqlstring = lcSqlstring + "TRUNC(last_day(add_months(T1.DECA2_DATE,1)))+1 Next_Mon_begin, ";
				// LastDate1 to LastDate5 rank DGLT_HIST rows dated on or before DECA2_DATE, newest
				// first, and take DGL_DATES2 of rank N. Fewer than N rows yields NULL.
				lcSqlstring = lcSqlstring + "(SELECT DGL_DATES2 FROM (SELECT ROW_NUMBER() OVER(ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL)WHERE NUMBER_RANGE = 1) LastDate1, ";
				lcSqlstring = lcSqlstring + "(SELECT DGL_DATES2 FROM (SELECT ROW_NUMBER() OVER(ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL)WHERE NUMBER_RANGE = 2) LastDate2, ";
				lcSqlstring = lcSqlstring + "(SELECT DGL_DATES2 FROM (SELECT ROW_NUMBER() OVER(ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL)WHERE NUMBER_RANGE = 3) LastDate3, ";
				lcSqlstring = lcSqlstring + "(SELECT DGL_DATES2 FROM (SELECT ROW_NUMBER() OVER(ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL)WHERE NUMBER_RANGE = 4) LastDate4, ";
				lcSqlstring = lcSqlstring + "(SELECT DGL_DATES2 FROM (SELECT ROW_NUMBER() OVER(ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL)WHERE NUMBER_RANGE = 5) LastDate5, ";
				// Unlike the ranks above, this uses a strict "before DECA2_DATE" comparison and
				// reads DGL_FLD6.
				lcSqlstring = lcSqlstring + "(SELECT DGL_FLD6 FROM (SELECT ROW_NUMBER() OVER (ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES < T1.DECA2_DATE AND DGL_DATES IS NOT NULL) WHERE NUMBER_RANGE = 1) LastYearStart, ";
				// Uses the same ranking as LastDate5, so the closing balance cutoff comes from the
				// fifth most recent row's DGL_CLOSE_DATE.
				lcSqlstring = lcSqlstring + "(SELECT DGL_CLOSE_DATE FROM (SELECT ROW_NUMBER() OVER (ORDER BY DGL_DATES DESC)AS NUMBER_RANGE,A.* FROM DGLT_HIST A WHERE DGL_DATES <= T1.DECA2_DATE AND DGL_DATES IS NOT NULL) WHERE NUMBER_RANGE = 5) LastYearEnd FROM ";
				// T1 gives one row per distinct session date. If there is more than one distinct
				// date, every transaction joins to each of them.
				lcSqlstring = lcSqlstring + "(SELECT DISTINCT DECA2_SESSION_ID, DECA2_DATE, DECA2_NEXT_BGN FROM DECA2_TEMP WHERE DECA2_SESSION_ID = " + tnDatasessionid.ToString() + ") T1 LEFT JOIN (SELECT DGL_SESSION_ID, ";
				// MAX over CASE turns the PeriodStart and PeriodEnd rows into two columns. Each
				// value is parsed as DD/MM/YYYY first, with MM/DD/YYYY used when that gives NULL.
				lcSqlstring = lcSqlstring + "MAX(CASE WHEN DGL_FLD = 'PeriodStart' THEN(CASE WHEN TO_DATE(DGL_FLD4,'DD/MM/YYYY') IS NULL THEN TO_DATE(DGL_FLD4, 'MM/DD/YYYY') ELSE TO_DATE(DGL_FLD4, 'DD/MM/YYYY') END) END) FinancialYearStart, ";
				lcSqlstring = lcSqlstring + "MAX(CASE WHEN DGL_FLD = 'PeriodEnd' THEN(CASE WHEN TO_DATE(DGL_FLD4, 'DD/MM/YYYY') IS NULL THEN TO_DATE(DGL_FLD4, 'MM/DD/YYYY') ELSE TO_DATE(DGL_FLD4, 'DD/MM/YYYY') END) END) FinancialYearEnd FROM DGLT_HIST ";
				// A LEFT JOIN keeps the date row even when the session has no period rows; the
				// year bounds are then NULL.
				lcSqlstring = lcSqlstring + "WHERE DGL_SESSION_ID = " + tnDatasessionid.ToString() + " AND DGL_FLD IN ('PeriodStart', 'PeriodEnd') GROUP BY DGL_SESSION_ID) T2 ON T1.DECA2_SESSION_ID = T2.DGL_SESSION_ID)) T4 ";
				lcSqlstring = lcSqlstring + "LEFT JOIN (SELECT TRX_DATE, TENDER, SETTLEMENT_DATE, TOT_AMT, NETMTMCREDIT, DERON_LNDBRW, MARKET_ID,BOOK,STACURR,value_today,value_today_usdcnv,ACCRUEDINTEREST, ";
				// :mtmplus2financedate occurs in both branches of the UNION ALL. TOT_AMT_CON
				// becomes NULL if either addend is NULL.
				lcSqlstring = lcSqlstring + "(TOT_AMT+ACCRUEDINTEREST) TOT_AMT_CON, STA_DOC_NO,SEBI_MIFID_II,SOURCE,ACCT_ID,UNDERLYINGASSETCURRENCY FROM KGCF_HIST WHERE TRX_DATE <= :mtmplus2financedate  UNION ALL ";
				lcSqlstring = lcSqlstring + "SELECT TRX_DATE, TENDER, SETTLEMENT_DATE, TOT_AMT, NETMTMCREDIT, DERON_LNDBRW, MARKET_ID,BOOK,STACURR,value_today,value_today_usdcnv,ACCRUEDINTEREST, ";
				// A transaction joins when its date falls inside the financial year or its
				// SETTLEMENT_DATE is NULL. With NULL year bounds, only the second case can match.
				lcSqlstring = lcSqlstring + "(TOT_AMT+ACCRUEDINTEREST) TOT_AMT_CON, STA_DOC_NO,SEBI_MIFID_II,SOURCE,ACCT_ID,UNDERLYINGASSETCURRENCY FROM KGCF_CUST_UL WHERE TRX_DATE <= :mtmplus2financedate)T8 ON (T8.TRX_DATE BETWEEN T4.FinancialYearStart AND T4.FinancialYearEnd) OR T8.SETTLEMENT_DATE IS NULL ";
				lcSqlstring = lcSqlstring + "LEFT JOIN (SELECT distinct DEAMH_ACCT_ID, DEAMO_SBSYSCODE FROM DEAMO_TEMP WHERE DEAMO_SESSION_ID =  " + tnDatasessionid.ToString() + " AND DEAMO_SBSYSCODE IS NOT NULL) T5 ON T5.DEAMH_ACCT_ID = T8.ACCT_ID ";
				// The session filter sits in the ON clause, so transactions without an account row
				// are kept, with NULL subsystem code.
				lcSqlstring = lcSqlstring + "LEFT JOIN DEAMO_TEMP T9 ON T9.DEAMO_ACCT_ID = T8.ACCT_ID AND DEAMO_SESSION_ID = " + tnDatasessionid.ToString() + "	";
				// Inner join on the first four characters of the book, compared as text; Oracle
				// treats SUBSTR position 0 as 1. Books outside every range are dropped, and a book
				// inside several ranges appears once per range.
				lcSqlstring = lcSqlstring + "JOIN DECOA_TEMP T2 ON T2.DECOA_SESSION_ID = " + tnDatasessionid.ToString() + " AND substr(T8.BOOK, 0, 4) BETWEEN substr(T2.DECOA_ACCT_FROM, 0, 4) AND substr(T2.DECOA_ACCT_TO, 0, 4) ";
				lcSqlstring = lcSqlstring + "JOIN (SELECT DCOA1_SESSION_ID, DCOA2_SESSION_ID, DCOA3_SESSION_ID, DCOA4_DESC, DCOA3_DESC, DCOA2_DESC, DCOA1_DESC, DCOA4_CODE, DCOA3_CODE, DCOA2_CODE, DCOA1_CODE FROM (SELECT DCOA1_SESSION_ID, DCOA2_SESSION_ID, DCOA3_SESSION_ID, DCOA4_DESC, DCOA3_DESC, DCOA2_DESC, DCOA1_DESC, ";
				// Each level's code is cut to a fixed prefix: 5, 4, 3 and 2 characters for levels
				// 4 to 1. A NULL prefix or one equal to '99' becomes all nines of that length, for
				// example DCOA3_CODE '99' becomes '9999'.
				lcSqlstring = lcSqlstring + "(case when substr(DCOA4_CODE,0,5)is null or substr(DCOA4_CODE,0,5) = '99' then substr('99999', 0, 5) else substr(DCOA4_CODE, 0, 5) end) DCOA4_CODE, ";
				lcSqlstring = lcSqlstring + "(case when substr(DCOA3_CODE,0,4)is null or substr(DCOA3_CODE,0,4) = '99' then substr('9999', 0, 4) else substr(DCOA3_CODE, 0, 4) end) DCOA3_CODE, ";
				lcSqlstring = lcSqlstring + "(case when substr(DCOA2_CODE,0,3)is null or substr(DCOA2_CODE,0,3) = '99' then substr('999', 0, 3) else substr(DCOA2_CODE, 0, 3) end) DCOA2_CODE, ";
				lcSqlstring = lcSqlstring + "(case when substr(DCOA1_CODE,0,2)is null or substr(DCOA1_CODE,0,2) = '99' then substr('99', 0, 2) else substr(DCOA1_CODE, 0, 2) end) DCOA1_CODE ";
				lcSqlstring = lcSqlstring + "FROM (SELECT DCOA1_SESSION_ID, DCOA2_SESSION_ID, DCOA3_SESSION_ID, DCOA4_DESC, DCOA3_DESC, DCOA2_DESC, DCOA1_DESC, DCOA4_CODE, DCOA3_CODE, DCOA2_CODE, DCOA1_CODE, DCOA_TYP FROM DCOA_TEMP ";
				lcSqlstring = lcSqlstring + "WHERE DCOA1_SESSION_ID IN ( " + tnDatasessionid.ToString() + ")) WHERE DCOA_TYP = 1)) T6 ";
				// Matches the code levels to prefixes of the account's subsystem code, so
				// '1234567' needs codes '12', '123', '1234' and '12345'. Being an inner join, it
				// drops rows with a NULL subsystem code.
				lcSqlstring = lcSqlstring + "ON T6.DCOA1_CODE = substr(T9.DEAMO_SBSYSCODE, 0, 2) AND T6.DCOA2_CODE = substr(T9.DEAMO_SBSYSCODE, 0, 3) AND T6.DCOA3_CODE = substr(T9.DEAMO_SBSYSCODE, 0, 4) AND T6.DCOA4_CODE = substr(T9.DEAMO_SBSYSCODE, 0, 5)";
				// Takes the book up to its seventh word character and tests it against DPEXP_BOOK
				// as a regular expression. With fewer than seven word characters the prefix is
				// NULL and nothing matches. Several matching patterns duplicate the row.
				lcSqlstring = lcSqlstring + "LEFT JOIN DPEXP_TEMP T1 ON REGEXP_LIKE(SUBSTR(T8.BOOK, 1, REGEXP_INSTR(T8.BOOK, '\\w', 1 , 7)), DPEXP_BOOK) ";
				// Filtering the left-joined table here removes transactions that matched no
				// expense pattern.
				lcSqlstring = lcSqlstring + "WHERE DPEXP_SESSION_ID = " + tnDatasessionid.ToString() + " ";
				// Grouping on DERON_LNDBRW keeps 'D' and 'B' totals in separate rows for the same
				// heads and expense.
				lcSqlstring = lcSqlstring + "GROUP BY T9.DEAMO_SBSYSCODE, DCOA1_DESC, DCOA2_DESC, DCOA3_DESC, DCOA4_DESC, DPEXP_DESC, AMDOS_TYPE, T1.DPEXP_EXPNSEID, DERON_LNDBRW";

				//*For coverting DPEXP_DESC
				string lcValue;
				string lcValue2;
				string lcValue3;
				string lcValue4;

				// The adapter is stored on loLdcommon and disposed at the end of the using block.
				// Fill opens and closes its own connection.
				using (loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, "Data Source=" + loLdcommon.gcSqlsource + ";Persist Security Info=True;User ID=" + loLdcommon.gcUserid + ";Password=" + loLdcommon.gcPassword + ""))
				{
					// Needed because the query has three placeholders but two parameters, one of
					// them used twice; positional binding would not line them up.
					loLdcommon.moDataadapter.SelectCommand.BindByName = true;
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("mtmplus2financedate", tdMtmplus2financedate);
					loLdcommon.moDataadapter.Fill(loData);
				}
				// Added after the fill, so rows skipped by the loop keep a null EXPENSE1.
				loData.Columns.Add("EXPENSE1", typeof(string));

				// Reset once, not per row; each row that passes both checks overwrites all four
				// values before use.
				lcValue = "";
				lcValue2 = "";
				lcValue3 = "";
				lcValue4 = "";

				// EXPENSE1 is set only for rows with a non-blank EXPENSE and an expense id other
				// than -1. Id 1 resolves each part through TranslateText, and other ids use the raw
				// text. HEAD4 is never part of the combined value.
				for (int liRetcnt = 0; liRetcnt <= loData.Rows.Count - 1; liRetcnt++)
				{
					// Convert.ToString turns DBNull into an empty string, so a null EXPENSE is
					// skipped like a blank one.
					if (Convert.ToString(loData.Rows[liRetcnt]["EXPENSE"]).Trim() != "")
					{
						if (Convert.ToInt32(loData.Rows[liRetcnt]["DPEXP_EXPNSEID"]) != -1)
						{
							if (Convert.ToInt32(loData.Rows[liRetcnt]["DPEXP_EXPNSEID"]) == 1)
							{
								lcValue = TranslateText(loData.Rows[liRetcnt]["EXPENSE"].ToString(), tnDatasessionid, loLdcommon);
								lcValue2 = TranslateText(loData.Rows[liRetcnt]["HEAD"].ToString(), tnDatasessionid, loLdcommon);
								lcValue3 = TranslateText(loData.Rows[liRetcnt]["HEAD2"].ToString(), tnDatasessionid, loLdcommon);
								lcValue4 = TranslateText(loData.Rows[liRetcnt]["HEAD3"].ToString(), tnDatasessionid, loLdcommon);
							}
							else
							{
								lcValue = Convert.ToString(loData.Rows[liRetcnt]["EXPENSE"]);
								lcValue2 = Convert.ToString(loData.Rows[liRetcnt]["HEAD"]);
								lcValue3 = Convert.ToString(loData.Rows[liRetcnt]["HEAD2"]);
								lcValue4 = Convert.ToString(loData.Rows[liRetcnt]["HEAD3"]);
							}

							// Parts are trimmed and joined with no separator, for example "Fees "
							// and "Ops" give "FeesOps" followed by the two other heads.
							loData.Rows[liRetcnt]["EXPENSE1"] = lcValue.Trim() + "" + lcValue2.Trim() + "" + lcValue3.Trim() + "" + lcValue4.Trim() + "";
						}
					}
				}

				// Marks every row unchanged, so the copy handed on carries no pending edits.
				loData.AcceptChanges();
				// Only the folded description columns are removed; HEAD4, CATEGORY, the expense id
				// and the totals stay.
				loData.Columns.Remove("EXPENSE");
				loData.Columns.Remove("HEAD");
				loData.Columns.Remove("HEAD2");
				loData.Columns.Remove("HEAD3");

				// An empty result is still copied into tblLedger2; callers see the message as well
				// as an empty table.
				if (loData.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "No records";
				}

				// Copy brings both schema and rows, so tblLedger2 stays usable after the local
				// table is disposed.
				tblLedger2 = loData.Copy();
				loData?.Dispose();
				loData = null;
				lcSqlstring = null;
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				// Logs the message already in gcErrormessage rather than the exception text, and
				// leaves the connection as it is.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "");
			}
			catch (OperationAbortedException ex)
			{
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "");
			}
			catch (Exception exp)
			{
				// Stays 0 unless the stack trace carries line numbers.
				int liLine = 0;
				if (Regex.IsMatch(exp.StackTrace, @"line\s\d+"))
				{
					if (Regex.Match(exp.StackTrace, @"line\s\d+").Index > 0)
					{
						liLine = Convert.ToInt32(Regex.Match(exp.StackTrace, @"line\s\d+").Value.Substring(5));
					}
				}
				loLdcommon.gcErrormessage = "Procedure: DetailedLedger2 - VB.NET Exception :" + exp.Message + Environment.NewLine + "Program=" + System.Reflection.MethodBase.GetCurrentMethod().Name + "; Line No = " + liLine;
				// lcSqlstring may be partial here if the failure happened while the SQL was still
				// being built.
				loLdcommon.WriteToErrorLog("^^ globalmargin_library_ ^^", exp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstring);
				// Only the general catch closes the shared connection; the two abort handlers
				// above do not.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
			}
		}

		#endregion
	}
}
