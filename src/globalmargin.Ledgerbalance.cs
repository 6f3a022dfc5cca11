/*
 * Builds one large Oracle query that returns, for the current firm and financial year, the client
 * rows of the equity and derivative contape work tables. Each row carries per-segment ledger
 * balances, optional bounce debits and margin fields, and the result is stored in tblClfinance.
 * Ledgerbalance first counts and reads the firm's contape rows to choose a futures and an options
 * segment code and, when personal POA stocks are on, a list of account codes. Both then shape the
 * joins and filters of a four-branch UNION ALL. The caller's loLdcommon object supplies the shared
 * connection, firm, year and credentials, and receives the adapter and any error text. SqlText and
 * SqlName guard each value spliced into the SQL, and most failures are caught, written through
 * WriteToErrorLog and left in gcErrormessage.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
namespace globalmarginreporting
{
    public partial class globalmargin : BllDisposable
    {

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal by doubling each apostrophe,
        /// so A'B becomes A''B and the quote cannot end the literal early. Null stays null, and
        /// string concatenation then adds nothing, which yields the literal '' in the query; Oracle
        /// reads '' as NULL.
        /// </summary>
        private static string SqlText(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Checks a segment code before it is spliced into SQL as part of a name such as
        /// SEG_&lt;code&gt;, where quoting cannot help. Codes made only of letters, digits,
        /// underscore, dollar and hash pass unchanged, and null or empty also pass, giving the bare
        /// name SEG_. Anything else throws ArgumentException, which the general catch of
        /// Ledgerbalance turns into an error message and a log entry.
        /// </summary>
        private static string SqlName(string tcValue)
        {
            // The \z anchor matches only at the very end of the string, so a code with a trailing
            // newline fails the test, whereas $ would let one through.
            if (!string.IsNullOrEmpty(tcValue) && !Regex.IsMatch(tcValue, @"^[A-Za-z0-9_$#]+\z"))
            {
                throw new ArgumentException("Invalid segment code: " + tcValue);
            }
            return tcValue;
        }

        /// <summary>
        /// Builds and runs the global margin query for the firm in loLdcommon.gcFirmnumber and the
        /// year in gnFinancialyear, leaving the rows in tblClfinance. The segment code arguments
        /// are used both as quoted literals and inside join names, so each must pass SqlName.
        /// Integer flags take effect only when equal to 1, except tnEntireclients, which limits
        /// rows to active accounts when it is 0. tdFinancedate bounds the ledger, bounce and MTM
        /// data, while tdTransactiondate bounds the active-account lists.
        /// </summary>
        public void Ledgerbalance(string tcNsefocode,string tcMcxcurcode,string tcNsecurcode,string tcBsefocode, Ldcommon.ldclasslibrary loLdcommon,DateTime tdTransactiondate, DateTime tdFinancedate,int tnSettlement,string tcMcxfocode,int tnEntireclients,
 string tcBsecurcode,int tnClearbalance,int tnMasterstockposition,string  tcMcxcomexchange,string tcNcdexcomexchange,string tcNmceexchange,
int tnApplybouncedebit,DateTime tdMtmFinancedate,int tnIgnorespan,int tnPersonalpoastocks,
	int tnExcludecashmargin,int tnExcludeSebimtf,string tcIcexexchangecode,
	string tcBsecomexchange,string tcNsecomexchange,string tcBsecashexchange,string tcNsecashexchange,
	int tnCashsettlement,DateTime tdMtmplus2financedate,int tnExcludefomargin)

        {
          
            // Only sets gcErrormessage for the caller; control goes on into the queries, whose
            // outcome decides the final message.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "CONNECTION WITH ORACLE DATA SOURCE IS NOT OPEN, PLEASE CLOSE THIS PROGRAM AND TRY AGAIN.";
            }

            // A 32-bit process on a 64-bit system gets a message and has the shared connection
            // closed. Both checks run before the try, so nothing here is written through
            // WriteToErrorLog.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "YOU ARE USING WRONG BIT VERSION OF THE APPLICATION FOR 64-BIT OPERATING SYSTEM, PLEASE USE 64-BIT VERSION OF THE APPLICATION & TRY AGAIN";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                }
            }
           

            // Declared outside the try so the general catch can hand the SQL text to the error
            // log; after a failure it holds the query that was being built or run.
            string lcSql = string.Empty;


            try
            {

                
                // loContape receives the distinct contape keys, loGlobalmargin the final result
                // and ctable the single-row count.
                System.Data.DataTable loContape = new System.Data.DataTable();
                System.Data.DataTable loGlobalmargin = new System.Data.DataTable();
                System.Data.DataTable ctable = new System.Data.DataTable();
                lcSql = string.Empty;


                // Counts the firm's rows across both contape work tables, and UNION ALL keeps
                // duplicates so every row counts. COUNT(*) returns one row even when nothing
                // matches, so Rows[0] below always exists, with CNT 0 for an empty firm.
                lcSql = "SELECT COUNT(*) CNT FROM (";
                lcSql = lcSql + " SELECT FIRMNO FROM GTMP_FINEQCONTAPE";
                lcSql = lcSql + " UNION ALL";
                lcSql = lcSql + " SELECT FIRMNO FROM GTMP_FIN_DERI_CONTAPE)";
                lcSql = lcSql + " WHERE FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                
                
                
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ctable);

                // nRecordsCount selects which rule the loop below uses to pick the futures and
                // options segment codes.
                int nRecordsCount = Convert.ToInt32(ctable.Rows[0]["CNT"]);
                string lckeycondition = string.Empty;
                
                // With personal POA stocks on, the contape read is narrowed to codes that begin
                // with tcNsefocode, or with tcNsecurcode when tcNsefocode is null or empty. A
                // prefix of NF keeps both NF and NF2.
                if (tnPersonalpoastocks == 1)
                {
                    if (!string.IsNullOrEmpty( tcNsefocode))
                    {
                        lckeycondition = lckeycondition + " AND commoncurcode LIKE  '" + SqlText(tcNsefocode) + "%' ";
                    }
                    else if (!string.IsNullOrEmpty(tcNsecurcode))
                    {
                        lckeycondition = lckeycondition + " AND commoncurcode LIKE  '" + SqlText(tcNsecurcode) + "%' ";
                    }
                   
                }
                
                lcSql = string.Empty;
                // Reads the distinct contape keys for the firm from both work tables, where
                // DISTINCT removes rows repeated within or across the tables. lckeycondition is
                // appended after the firm filter and stays empty unless personal POA stocks are
                // on.
                lcSql = "SELECT distinct  commoncurcode,commoncurtype,firmno,commonexch,clientcode,acid,custcategory,clientlp";
                lcSql = lcSql + " FROM (SELECT commoncurcode,commoncurtype,firmno,commonexch,clientcode,acid,custcategory,clientlp FROM GTMP_FINEQCONTAPE";
                lcSql = lcSql + " UNION ALL";
                lcSql = lcSql + " SELECT commoncurcode,commoncurtype,firmno,commonexch,clientcode,acid,custcategory,clientlp FROM GTMP_FIN_DERI_CONTAPE)";
                lcSql = lcSql + " WHERE firmno='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                lcSql = lcSql + lckeycondition;

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loContape);

                string lcFutsegcode = string.Empty;
                string lcOptsegcode = string.Empty;

              
                // Scans every contape row. A later qualifying row overwrites an earlier one, so
                // the last FUT match and the last OPT match decide the codes, and each code stays
                // empty when no row qualifies.
                for (int I = 0; I <= loContape.Rows.Count - 1; I++)
                {
                    // In this branch a row must come from an exchange other than NSE, and its
                    // trimmed firmno must be at most three characters. The code is then taken from
                    // firmno, stored untrimmed, instead of from commoncurcode.
                    if (nRecordsCount == 0)
                    {
                        if ((Convert.ToString(loContape.Rows[I]["commoncurtype"]) == "FUT")
                            && (Convert.ToString(loContape.Rows[I]["commonexch"]) != "NSE")
                            )
                        {
                            if (Convert.ToString(loContape.Rows[I]["firmno"]).Trim().Length <= 3)
                            {
                                lcFutsegcode = loContape.Rows[I]["firmno"].ToString();
                                continue;
                            }

                        }
                  
                       
                        if  (Convert.ToString(loContape.Rows[I]["commoncurtype"]) == "OPT")
                        {
                            if  (Convert.ToString(loContape.Rows[I]["commonexch"]) != "NSE") 
                            {
                                if (Convert.ToString(loContape.Rows[I]["firmno"]).Trim().Length <= 3)
                                { 
                                    lcOptsegcode = loContape.Rows[I]["firmno"].ToString();
                                    continue;
                                }
                            }
                        }

                    }
                    else
                    {
                        
                        // When rows exist, only NSE rows qualify: FUT rows set lcFutsegcode and OPT
                        // rows set lcOptsegcode.
                        if (Convert.ToString(loContape.Rows[I]["commoncurtype"]) == "FUT")
                        {
                            if (Convert.ToString(loContape.Rows[I]["commonexch"]) == "NSE")
                            {
                                // Rows (FUT, NSE, NF) and (OPT, NSE, NO) set lcFutsegcode to NF
                                // and lcOptsegcode to NO. These values feed the FUT ledger join,
                                // the non-NSE OPT ledger join and the NOT IN lists below.
                                lcFutsegcode = loContape.Rows[I]["commoncurcode"].ToString();
                                continue;
                            }
                        }

                        if (Convert.ToString(loContape.Rows[I]["commoncurtype"]) == "OPT")
                        {
                            if (Convert.ToString(loContape.Rows[I]["commonexch"]) == "NSE")
                            {
                                lcOptsegcode = loContape.Rows[I]["commoncurcode"].ToString();
                                continue;
                            }
                        }

                    }



                }


                // sb holds the personal-POA account-code filter and stays empty when
                // tnPersonalpoastocks is not 1, so the WHERE clauses below then get nothing extra.
                StringBuilder sb = new StringBuilder();
              
               
               
                
                bool lpFirstrow = true;
                // Builds an extra condition that is appended to the WHERE clause of each branch.
                // Each contape row adds CommonCurcode='<commoncurcode>', and the lpFirstrow flag keeps OR off
                // the first term. For example, rows A and B give " AND ( CommonCurcode='A' OR
                // CommonCurcode='B' )".
                if (tnPersonalpoastocks == 1)
                {
                    sb.Append(" AND (");
                    lpFirstrow = true;


                    for (int k = 0; k <= loContape.Rows.Count - 1; k++)
                    {
                        if (lpFirstrow == true)
                        {
                            sb.Append(" CommonCurcode='" + SqlText(Convert.ToString(loContape.Rows[k]["commoncurcode"])) + "' ");
                            lpFirstrow = false;
                        }
                        else
                        {
                            sb.Append(" OR CommonCurcode='" + SqlText(Convert.ToString(loContape.Rows[k]["commoncurcode"])) + "' ");
                        }
                    }
                    // With no contape rows no code matches.
                    if (lpFirstrow == true)
                    {
                        sb.Append(" 1=0 ");
                    }

                    sb.Append(")");
                  
                }

              

                lcSql = string.Empty;
                loGlobalmargin = new System.Data.DataTable();
                lcSql = string.Empty;
                // First UNION ALL branch: equity contape rows tagged NSEEQ. UNION ALL matches
                // columns by position and names them from this branch, so all four branches must
                // list the same number of columns in the same order, and a column added here must
                // be added to every branch.
                lcSql = lcSql + "SELECT 'NSEEQ' TABLE_REF,CUSTCATEGORY,TMCODE,CLIENTCD CLIENTCODE,STATENAME STATE,";
                lcSql = lcSql + " ACID,ACNAME,CMBP_ID,CLEARINGMEMBERID,CLEARINGMEMBERPROID,";
                lcSql = lcSql + " PRIMARYSEBIID,SEBIPRIMEDPID,CUSTOMERPRIMDPID,CUSTPARTICIPATECD,";
                lcSql = lcSql + " CLIENTLP LOCATIONPAN ,ACCTYPE,CLIENTUNIQUECODE,SHORTCD,COMMONEXCH,";
                lcSql = lcSql + " COMMONCURCODE,COMMONCURTYPE,INJVALUE,EXPVALUE,FINAL,MARGINPER,";
                lcSql = lcSql + " INITIALMARGINREQUIRED,EXPOSUREREQUIRED,REQUIREDMARGIN,";
                lcSql = lcSql + " RELEASEMARGIN,BLOCKEDMARGIN,UTILIZEDAMOUNT,";
                lcSql = lcSql + " NETQTY,VALUE,INSTRUMENTFIRST,SYMBOL,EXPIRYDT,STRIKEPRC,OPTIONTYPE,";
                lcSql = lcSql + " CPPERCENTAGE,CELLSELECT,COLLVALUE,EXPOSURE,TRENDVALUE,";
                lcSql = lcSql + " INJURYPERCENT,EXPOSUREPERCENT,TRENDPERCENT,";
                if (tnApplybouncedebit == 1)
                {
                    // With bounce debits on, the ledger balance includes the account's bounce
                    // total, so a ledger of 1000 and a bounce of 200 give 1200, and the bounce
                    // amount is also shown on its own. Only this branch adds the bounce to
                    // LEDGERBALANCE.
                    lcSql = lcSql + " NVL(LEDGERBALANCE,0)+NVL(BD.BOUNCEAMT,0) LEDGERBALANCE,";
                    lcSql = lcSql + " NVL(BD.BOUNCEAMT,0) BOUNCEDEBIT,";
                }
                else
                {
                    // Without bounce debits BOUNCEDEBIT is the constant 0, and no BD join is added
                    // below.
                    lcSql = lcSql + " NVL(LEDGERBALANCE,0) LEDGERBALANCE,";
                    lcSql = lcSql + " 0 BOUNCEDEBIT,";
                }
                lcSql = lcSql + " nvl(BAALVAL,0) BAALVAL,";
                // BAALPER is REQUIREDMARGIN as a whole percentage of BAALVAL, rounded down, so
                // 2500 against 10000 gives 25. DECODE returns 0 when BAALVAL is null or zero, so
                // no division by zero happens.
                lcSql = lcSql + " DECODE(NVL(BAALVAL,0),0,0,floor((NVL(REQUIREDMARGIN,0)/BAALVAL)*100)) BAALPER,";
                lcSql = lcSql + " 0 BALANCEHOLDING,0 HOLDINGVALUE,";
                // A client with no CLIENT1 row reads as ACTV, matching the NVL default used in the
                // closed-status filter.
                lcSql = lcSql + " PARENTCLIENTCD,nvl(cli.CLSTATUS,'ACTV') ACDISABLEDA,AC.firmno,CP.groupcode,";
                lcSql = lcSql + " 'NA' adhoc_margin, cmedecrbd MasterDecsription,";
                // These balance columns read BAL or VAL from aliases such as NSEFO and OTH, and
                // NVL turns a missing left-join match into 0.
                lcSql = lcSql + " NVL(NSEFO.BAL,0) NSEFOBALANCE,";
                lcSql = lcSql + " NVL(BSEFO.BAL,0) BSEFOBALANCE,";
                lcSql = lcSql + " NVL(NSECUR.BAL,0) NSECURBALANCE,";
                lcSql = lcSql + " NVL(MCXFO.BAL,0) MCXFOBALANCE,";
                lcSql = lcSql + " 0 OTHERBAL,";
                lcSql = lcSql + " NVL(OTH.BAL,0) OTHERSEGBALANCE,";
                lcSql = lcSql + " NVL(MCXCUR.BAL,0) MCXCURBALANCE,";
                lcSql = lcSql + " NVL(BSECUR.BAL,0) BSECURBALANCE,";
                lcSql = lcSql + " NVL(CLR.BAL,0) CLEARBALANCE,";
                lcSql = lcSql + " NVL(COLL.VAL,0) COLLATERALVALUE,";
                lcSql = lcSql + " NVL(MTF.VAL,0) MTFVALUE,";
                lcSql = lcSql + " NVL(HOLD.VAL,0) HOLDINGVAL,";
                lcSql = lcSql + " NVL(UNCL.VAL,0) UNCLEAREDVALUE,";
                lcSql = lcSql + " NVL(POA.VAL,0) POAVALUE,";
                lcSql = lcSql + " NVL(PEND.VAL,0) PENDINGVALUE";
                // AC is the equity contape work table. Every join below is a left join, so an
                // account row is kept even when a joined source has nothing for it.
                lcSql = lcSql + " ,'EQ' SEGMENTTYPE FROM GTMP_FINEQCONTAPE AC";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN BOUNCEDEBITVIEW BDV ON BDV.ACID=AC.ACID";
                }

                // Each segment subquery totals debits minus credits per account for one segment
                // code up to the finance date, so debits of 500 and credits of 200 give 300. This
                // one uses the derived futures code and joins only FUT rows.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(lcFutsegcode) + "'";
                // The date is formatted with the current culture's month abbreviation and sent as
                // a plain string, so its comparison with VOUCHERDT depends on the column type and
                // the session's date settings. The bounce subqueries instead wrap the same text in
                // TO_DATE with DD/MON/YYYY.
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                // The alias is SEG_ plus the code and is part of the SQL text itself, which is why
                // it goes through SqlName rather than SqlText.
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='FUT'";

                // Totals for tcBsefocode, joined only to rows of type OPT.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcBsefocode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='OPT'";

                // Totals for the derived options code, joined to rows that have a firm number and
                // an exchange other than NSE.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(lcOptsegcode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH<>'NSE'";

                // Totals for tcNsefocode, joined to NSE rows. The next four blocks do the same for
                // tcNsecurcode, tcMcxfocode, tcMcxcurcode and tcBsecurcode, using the exchanges
                // NSECUR, MCX, MCXCUR and BSECUR.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcNsefocode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSE'";

                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcNsecurcode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSECUR'";

                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcMcxfocode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCX'";

                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcMcxcurcode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCXCUR'";

                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL";
                lcSql = lcSql + " FROM LEDGERDETAILS WHERE SEGCODE='" + SqlText(tcBsecurcode) + "'";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='BSECUR'";

                // Totals every segment outside the eight codes used above, giving the
                // other-segment balance per account.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " (SELECT ACID, SUM(NVL(DRAMT,0)-NVL(CRAMT,0)) BAL FROM LEDGERDETAILS";
                // If any of the eight codes is null or empty, SqlText yields '' here, which Oracle
                // treats as NULL. NOT IN against a list that holds NULL is never true, so this
                // subquery then returns no rows and every other-segment balance reads 0.
                lcSql = lcSql + " WHERE SEGCODE NOT IN ('" + SqlText(lcFutsegcode) + "','" + SqlText(lcOptsegcode) + "','" + SqlText(tcNsefocode) + "','";
                lcSql = lcSql + SqlText(tcNsecurcode) + "','" + SqlText(tcMcxcurcode) + "','" + SqlText(tcBsefocode) + "','" + SqlText(tcMcxfocode) + "','" + SqlText(tcBsecurcode) + "')";
                lcSql = lcSql + " AND VOUCHERDT<='" + tdFinancedate.ToString("dd/MMM/yyyy") + "'";
                lcSql = lcSql + " GROUP BY ACID)";
                lcSql = lcSql + " OTH ON AC.ACID=OTH.ACID AND OTH.SEGCODE NOT IN ('" + SqlText(lcFutsegcode) + "','" + SqlText(lcOptsegcode) + "','" + SqlText(tcNsefocode) + "','";
                lcSql = lcSql + SqlText(tcNsecurcode) + "','" + SqlText(tcMcxcurcode) + "','" + SqlText(tcBsefocode) + "','" + SqlText(tcMcxfocode) + "','" + SqlText(tcBsecurcode) + "')";
                lcSql = lcSql + " AND 1=1";
                // Company parameters matched by firm supply groupcode, and CLIENT1 matched on
                // ACCAT supplies the client status.
                lcSql = lcSql + " LEFT OUTER JOIN COMPANYPARAMETER CP ON AC.FIRMNO=CP.FIRMNO LEFT OUTER JOIN CLIENT1 CLI ON AC.ACID=CLI.ACCAT";
                if (tnApplybouncedebit == 1)
                {
                    // Bounce total per account from three sources joined by UNION ALL, so equal
                    // amounts from two sources both count. GROUP BY leaves one row per account, so
                    // this join adds no duplicate contape rows.
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    lcSql = lcSql + " (SELECT ACID, SUM(AMOUNT) BOUNCEAMT FROM";
                    lcSql = lcSql + " (SELECT CH.ACID, CH.AMOUNT";
                    lcSql = lcSql + " FROM CHEQUEDETAILS CH";
                    // First source: the firm's bounced receipt cheques that are not reversed, up
                    // to the finance date by bounce date.
                    lcSql = lcSql + " WHERE CH.STATUS='BOUNCED'";
                    lcSql = lcSql + " AND CH.TYPE='RECEIPT'";
                    lcSql = lcSql + " AND NVL(CH.REVERSED,0)=0";
                    lcSql = lcSql + " AND CH.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    lcSql = lcSql + " AND CH.BOUNCEDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " UNION ALL";
                    // Second source: the firm's open, uncleared bounce debit entries with a
                    // nonzero amount, up to the finance date by entry date. Both FINYEAR and
                    // YEARCODE must equal the current year.
                    lcSql = lcSql + " SELECT BD.ACID, BD.AMOUNT";
                    lcSql = lcSql + " FROM BOUNCEDEBITDETAILS BD";
                    lcSql = lcSql + " WHERE BD.STATUS='OPEN'";
                    lcSql = lcSql + " AND NVL(BD.CLEARED,0)=0";
                    lcSql = lcSql + " AND BD.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " AND BD.ACID IS NOT NULL";
                    lcSql = lcSql + " AND BD.AMOUNT<>0";
                    lcSql = lcSql + " AND BD.ENTRYDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " AND BD.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    lcSql = lcSql + " AND BD.YEARCODE='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " UNION ALL";
                    // Third source: uncancelled journal lines with a nonzero amount whose
                    // narration contains BOUNCE anywhere. LIKE is case-sensitive under Oracle's
                    // default settings, and these lines are filtered by neither firm nor date.
                    lcSql = lcSql + " SELECT JV.ACID, JV.AMOUNT FROM JOURNALDETAILS JV";
                    lcSql = lcSql + " WHERE JV.NARRATION LIKE '%BOUNCE%'";
                    lcSql = lcSql + " AND NVL(JV.CANCELLED,0)=0";
                    lcSql = lcSql + " AND JV.AMOUNT<>0";
                    lcSql = lcSql + " )";
                    lcSql = lcSql + " GROUP BY ACID";
                    lcSql = lcSql + " ) BD ON BD.ACID=AC.ACID";
                }

                // With tnEntireclients 0 a list of active accounts is joined, and a later test
                // keeps only rows that found a match, turning the left join into a filter.
                if(tnEntireclients==0)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    // An account is active if it has equity contape rows with a nonzero ledger
                    // balance for the given settlement type and a code that is none of the twelve
                    // listed. It is also active with derivative contape rows holding a nonzero
                    // balance updated by the transaction date, or with NSE client details showing
                    // a positive position effective by that date.
                    lcSql = lcSql + " (SELECT DISTINCT ACID FROM GTMP_FINEQCONTAPE";
                    lcSql = lcSql + " WHERE FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LEDGERBALANCE<>0";
                    // The settlement number is compared as a quoted string, so Oracle converts one
                    // side to the type of the other.
                    lcSql = lcSql + "   AND NSESETT_TYPE='" + tnSettlement.ToString() + "' ";
                    // An empty code here yields COMMONCURCODE<>'' in the SQL, which Oracle
                    // evaluates as unknown for every row, so the whole equity part of this list is
                    // then empty.
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxfocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNcdexcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcIcexexchangecode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNmceexchange) + "' ";
                    // UNION, unlike UNION ALL, removes duplicate ACIDs, so an account active in
                    // several sources joins once and its rows are not repeated.
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM GTMP_FIN_DERI_CONTAPE";
                    lcSql = lcSql + " WHERE LEDGERBALANCE<>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LASTUPDATEDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM NSECLIENTDETAILS";
                    lcSql = lcSql + " WHERE POSITION>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND EFFECTDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " ) ACT ON ACT.ACID=AC.ACID";
                }
                // Joins the MTM margin total per account for the finance date, and GROUP BY keeps
                // it to one row per ACID.
                lcSql = lcSql + " LEFT OUTER JOIN (SELECT ACID, SUM(MARGIN) MTMMARGIN FROM MTMDETAILS WHERE MTMDT='" + tdFinancedate.ToString("dd/MMM/yyyy") + "' GROUP BY ACID) MTM ON MTM.ACID=AC.ACID";
                // Every branch filters on the caller's firm and financial year and drops rows
                // without an ACID.
                lcSql = lcSql + " WHERE AC.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                lcSql = lcSql + " AND AC.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "' ";
                lcSql = lcSql + " AND AC.ACID IS NOT NULL";
                // sb is appended right after this test, so with personal POA stocks on, the list
                // of codes is ANDed in here.
                lcSql = lcSql + " AND NVL(AC.PERSONALPOA,0)=0" + sb.ToString();
                // Closed clients are dropped, and a client missing from CLIENT1 counts as active.
                lcSql = lcSql + " AND NVL(CLI.CLSTATUS,'ACTV')<>'CLOSED'";
                // The parenthesis opened here closes after the optional bounce term, so the type,
                // suspended, dormant, MTF and active-account tests all sit inside it.
                lcSql = lcSql + " AND (AC.COMMONCURTYPE<>'NA'";
                lcSql = lcSql + " AND NVL(AC.SUSPENDED,0)=0";
                lcSql = lcSql + " AND NVL(AC.DORMANT,0)=0";
                if (tnExcludeSebimtf == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.SEBIMTF,0)=0";
                }
                if (tnEntireclients == 0)
                {
                    lcSql = lcSql + " AND ACT.ACID IS NOT NULL";
                }
                // The bounce term widens only the conditions after the closed-status test, so an
                // account with a nonzero bounce amount is kept when it is the firm's, of the year
                // and not closed.
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " OR NVL(BD.BOUNCEAMT,0)<>0";
                }
                lcSql = lcSql + ")";
                // Keeps only rows with a nonzero ledger balance.
                if (tnClearbalance == 1)
                {
                    lcSql = lcSql + " AND NVL(LEDGERBALANCE,0)<>0";
                }

                // Second branch: derivative contape rows of type FUT or OPT, tagged FO, whose
                // LEDGERBALANCE is taken as stored, without the bounce amount.
                lcSql = lcSql + " UNION ALL";
                lcSql = lcSql + " SELECT 'FO' TABLE_REF,CUSTCATEGORY,TMCODE,CLIENTCD CLIENTCODE,STATENAME STATE,";
                lcSql = lcSql + " ACID,ACNAME,CMBP_ID,CLEARINGMEMBERID,CLEARINGMEMBERPROID,";
                lcSql = lcSql + " PRIMARYSEBIID,SEBIPRIMEDPID,CUSTOMERPRIMDPID,CUSTPARTICIPATECD,";
                lcSql = lcSql + " CLIENTLP LOCATIONPAN ,ACCTYPE,CLIENTUNIQUECODE,SHORTCD,COMMONEXCH,";
                lcSql = lcSql + " COMMONCURCODE,COMMONCURTYPE,INJVALUE,EXPVALUE,FINAL,MARGINPER,";
                lcSql = lcSql + " INITIALMARGINREQUIRED,EXPOSUREREQUIRED,REQUIREDMARGIN,";
                lcSql = lcSql + " RELEASEMARGIN,BLOCKEDMARGIN,UTILIZEDAMOUNT,";
                lcSql = lcSql + " NETQTY,VALUE,INSTRUMENTFIRST,SYMBOL,EXPIRYDT,STRIKEPRC,OPTIONTYPE,";
                lcSql = lcSql + " CPPERCENTAGE,CELLSELECT,COLLVALUE,EXPOSURE,TRENDVALUE,";
                lcSql = lcSql + " INJURYPERCENT,EXPOSUREPERCENT,TRENDPERCENT,NVL(LEDGERBALANCE,0) LEDGERBALANCE,";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " NVL(BD.BOUNCEAMT,0) BOUNCEDEBIT,";
                }
                else
                {
                    lcSql = lcSql + " 0 BOUNCEDEBIT,";
                }
                // BAALPER is 0 in this branch, though BAALVAL is still read.
                lcSql = lcSql + " nvl(BAALVAL,0) BAALVAL,0 BAALPER,0 BALANCEHOLDING,0 HOLDINGVALUE,";
                lcSql = lcSql + " PARENTCLIENTCD,nvl(cli.CLSTATUS,'ACTV') ACDISABLEDA,AC.firmno,CP.groupcode,'NA' adhoc_margin, cmedecrbd MasterDecsription,";
                lcSql = lcSql + " NVL(NSEFO.BAL,0) NSEFOBALANCE,";
                lcSql = lcSql + " NVL(BSEFO.BAL,0) BSEFOBALANCE,";
                lcSql = lcSql + " NVL(NSECUR.BAL,0) NSECURBALANCE,";
                lcSql = lcSql + " NVL(MCXFO.BAL,0) MCXFOBALANCE,";
                lcSql = lcSql + " 0 OTHERBAL,";
                lcSql = lcSql + " NVL(OTH.BAL,0) OTHERSEGBALANCE,";
                lcSql = lcSql + " NVL(MCXCUR.BAL,0) MCXCURBALANCE,";
                lcSql = lcSql + " NVL(BSECUR.BAL,0) BSECURBALANCE,";
                lcSql = lcSql + " NVL(CLR.BAL,0) CLEARBALANCE,";
                lcSql = lcSql + " NVL(COLL.VAL,0) COLLATERALVALUE,";
                lcSql = lcSql + " NVL(MTF.VAL,0) MTFVALUE,";
                lcSql = lcSql + " NVL(HOLD.VAL,0) HOLDINGVAL,";
                lcSql = lcSql + " NVL(UNCL.VAL,0) UNCLEAREDVALUE,";
                lcSql = lcSql + " NVL(POA.VAL,0) POAVALUE,";
                lcSql = lcSql + " NVL(PEND.VAL,0) PENDINGVALUE";
                lcSql = lcSql + " ,'FO' SEGMENTTYPE FROM GTMP_FIN_DERI_CONTAPE AC";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN BOUNCEDEBITVIEW BDV ON BDV.ACID=AC.ACID";
                }
                // These joins use the SEG_ names as table or view names, because aliases defined
                // inside the first branch are not visible in another UNION branch. Each name here
                // must therefore exist as an object in the schema.
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='FUT'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='OPT'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH<>'NSE'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSE'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSECUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCX'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCXCUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='BSECUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                // OTH is likewise resolved as a name in the schema here, not as the first branch's
                // subquery.
                lcSql = lcSql + " OTH ON AC.ACID=OTH.ACID AND OTH.SEGCODE NOT IN ('" + SqlText(lcFutsegcode) + "','" + SqlText(lcOptsegcode) + "','" + SqlText(tcNsefocode) + "','";
                lcSql = lcSql + SqlText(tcNsecurcode) + "','" + SqlText(tcMcxcurcode) + "','" + SqlText(tcBsefocode) + "','" + SqlText(tcMcxfocode) + "','" + SqlText(tcBsecurcode) + "')";
                lcSql = lcSql + " AND 1=1";
                lcSql = lcSql + " LEFT OUTER JOIN COMPANYPARAMETER CP ON AC.FIRMNO=CP.FIRMNO LEFT OUTER JOIN CLIENT1 CLI ON AC.ACID=CLI.ACCAT";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    lcSql = lcSql + " (SELECT ACID, SUM(AMOUNT) BOUNCEAMT FROM";
                    lcSql = lcSql + " (SELECT CH.ACID, CH.AMOUNT";
                    lcSql = lcSql + " FROM CHEQUEDETAILS CH";
                    lcSql = lcSql + " WHERE CH.STATUS='BOUNCED'";
                    lcSql = lcSql + " AND CH.TYPE='RECEIPT'";
                    lcSql = lcSql + " AND NVL(CH.REVERSED,0)=0";
                    lcSql = lcSql + " AND CH.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    // This copy selects bounced cheques by entry date, not by bounce date as in
                    // the first branch.
                    lcSql = lcSql + " AND CH.ENTRYDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " UNION ALL";
                    lcSql = lcSql + " SELECT BD.ACID, BD.AMOUNT";
                    lcSql = lcSql + " FROM BOUNCEDEBITDETAILS BD";
                    lcSql = lcSql + " WHERE BD.STATUS='OPEN'";
                    lcSql = lcSql + " AND NVL(BD.CLEARED,0)=0";
                    lcSql = lcSql + " AND BD.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " AND BD.ACID IS NOT NULL";
                    lcSql = lcSql + " AND BD.AMOUNT<>0";
                    lcSql = lcSql + " AND BD.ENTRYDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " AND BD.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    lcSql = lcSql + " AND BD.YEARCODE='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " UNION ALL";
                    lcSql = lcSql + " SELECT JV.ACID, JV.AMOUNT FROM JOURNALDETAILS JV";
                    lcSql = lcSql + " WHERE JV.NARRATION LIKE '%BOUNCE%'";
                    lcSql = lcSql + " AND NVL(JV.CANCELLED,0)=0";
                    lcSql = lcSql + " AND JV.AMOUNT<>0";
                    lcSql = lcSql + " )";
                    lcSql = lcSql + " GROUP BY ACID";
                    lcSql = lcSql + " ) BD ON BD.ACID=AC.ACID";
                }
                // The same active-account list as in the first branch, aliased ACTF here. Its
                // filter is applied after the bounce and exclusion terms.
                if (tnEntireclients == 0)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    lcSql = lcSql + " (SELECT DISTINCT ACID FROM GTMP_FINEQCONTAPE";
                    lcSql = lcSql + " WHERE FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LEDGERBALANCE<>0";
                    lcSql = lcSql + "   AND NSESETT_TYPE='" + tnSettlement.ToString() + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxfocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNcdexcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcIcexexchangecode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNmceexchange) + "' ";
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM GTMP_FIN_DERI_CONTAPE";
                    lcSql = lcSql + " WHERE LEDGERBALANCE<>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LASTUPDATEDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM NSECLIENTDETAILS";
                    lcSql = lcSql + " WHERE POSITION>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND EFFECTDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " ) ACTF ON ACTF.ACID=AC.ACID";
                }
                // This branch reads MTM totals from FOMTMDETAILS rather than MTMDETAILS.
                lcSql = lcSql + " LEFT OUTER JOIN (SELECT ACID, SUM(MARGIN) MTMMARGIN FROM FOMTMDETAILS WHERE MTMDT='" + tdFinancedate.ToString("dd/MMM/yyyy") + "' GROUP BY ACID) MTM ON MTM.ACID=AC.ACID";
                lcSql = lcSql + " WHERE AC.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                lcSql = lcSql + " AND AC.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "' ";
                lcSql = lcSql + " AND AC.ACID IS NOT NULL";
                // Only FUT and OPT rows take part in this branch.
                lcSql = lcSql + " AND AC.COMMONCURTYPE IN ('FUT','OPT')";
                lcSql = lcSql + " AND NVL(CLI.CLSTATUS,'ACTV')<>'CLOSED'";
                // Here the parenthesis starts at the personal POA test, so a positive bounce total
                // overrides the personal POA, suspended, dormant and MTF tests. It does not
                // override the closed-status, type, year or firm tests.
                lcSql = lcSql + " AND (NVL(AC.PERSONALPOA,0)=0" + sb.ToString();
                lcSql = lcSql + " AND NVL(AC.SUSPENDED,0)=0";
                lcSql = lcSql + " AND NVL(AC.DORMANT,0)=0";
                if (tnExcludeSebimtf == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.SEBIMTF,0)=0";
                }
                if (tnApplybouncedebit == 1)
                {
                    // Only a positive bounce total keeps a row here, while the first branch
                    // accepts any nonzero total and the third only a negative one.
                    lcSql = lcSql + " OR NVL(BD.BOUNCEAMT,0)>0";
                }
                lcSql = lcSql + ")";
                // With flag 1, drops rows whose EXCLUDEMARGIN, with null read as 0, is 1. With flag
                // 0, no row is dropped.
                if (tnExcludefomargin == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.EXCLUDEMARGIN,0)<>'" + tnExcludefomargin.ToString() + "' ";
                }
                // These filters lie outside the parenthesis, so they also hold for rows kept by
                // the bounce term.
                if (tnClearbalance == 1)
                {
                    lcSql = lcSql + " AND NVL(LEDGERBALANCE,0)<>0";
                }
                if (tnEntireclients == 0)
                {
                    lcSql = lcSql + " AND ACTF.ACID IS NOT NULL";
                }

                // Third branch: derivative contape rows of type STK, tagged EQ in TABLE_REF but FO
                // in SEGMENTTYPE, using the same joins as the second branch.
                lcSql = lcSql + " UNION ALL";
                lcSql = lcSql + " SELECT 'EQ' TABLE_REF,CUSTCATEGORY,TMCODE,CLIENTCD CLIENTCODE,STATENAME STATE,";
                lcSql = lcSql + " ACID,ACNAME,CMBP_ID,CLEARINGMEMBERID,CLEARINGMEMBERPROID,";
                lcSql = lcSql + " PRIMARYSEBIID,SEBIPRIMEDPID,CUSTOMERPRIMDPID,CUSTPARTICIPATECD,";
                lcSql = lcSql + " CLIENTLP LOCATIONPAN ,ACCTYPE,CLIENTUNIQUECODE,SHORTCD,COMMONEXCH,";
                lcSql = lcSql + " COMMONCURCODE,COMMONCURTYPE,INJVALUE,EXPVALUE,FINAL,MARGINPER,";
                lcSql = lcSql + " INITIALMARGINREQUIRED,EXPOSUREREQUIRED,REQUIREDMARGIN,";
                lcSql = lcSql + " RELEASEMARGIN,BLOCKEDMARGIN,UTILIZEDAMOUNT,";
                lcSql = lcSql + " NETQTY,VALUE,INSTRUMENTFIRST,SYMBOL,EXPIRYDT,STRIKEPRC,OPTIONTYPE,";
                lcSql = lcSql + " CPPERCENTAGE,CELLSELECT,COLLVALUE,EXPOSURE,TRENDVALUE,";
                lcSql = lcSql + " INJURYPERCENT,EXPOSUREPERCENT,TRENDPERCENT,NVL(LEDGERBALANCE,0) LEDGERBALANCE,";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " NVL(BD.BOUNCEAMT,0) BOUNCEDEBIT,";
                }
                else
                {
                    lcSql = lcSql + " 0 BOUNCEDEBIT,";
                }
                lcSql = lcSql + " nvl(BAALVAL,0) BAALVAL,0 BAALPER,0 BALANCEHOLDING,0 HOLDINGVALUE,";
                lcSql = lcSql + " PARENTCLIENTCD,nvl(cli.CLSTATUS,'ACTV') ACDISABLEDA,AC.firmno,CP.groupcode,'NA' adhoc_margin, cmedecrbd MasterDecsription,";
                lcSql = lcSql + " NVL(NSEFO.BAL,0) NSEFOBALANCE,";
                lcSql = lcSql + " NVL(BSEFO.BAL,0) BSEFOBALANCE,";
                lcSql = lcSql + " NVL(NSECUR.BAL,0) NSECURBALANCE,";
                lcSql = lcSql + " NVL(MCXFO.BAL,0) MCXFOBALANCE,";
                lcSql = lcSql + " 0 OTHERBAL,";
                lcSql = lcSql + " NVL(OTH.BAL,0) OTHERSEGBALANCE,";
                lcSql = lcSql + " NVL(MCXCUR.BAL,0) MCXCURBALANCE,";
                lcSql = lcSql + " NVL(BSECUR.BAL,0) BSECURBALANCE,";
                lcSql = lcSql + " NVL(CLR.BAL,0) CLEARBALANCE,";
                lcSql = lcSql + " NVL(COLL.VAL,0) COLLATERALVALUE,";
                lcSql = lcSql + " NVL(MTF.VAL,0) MTFVALUE,";
                lcSql = lcSql + " NVL(HOLD.VAL,0) HOLDINGVAL,";
                lcSql = lcSql + " NVL(UNCL.VAL,0) UNCLEAREDVALUE,";
                lcSql = lcSql + " NVL(POA.VAL,0) POAVALUE,";
                lcSql = lcSql + " NVL(PEND.VAL,0) PENDINGVALUE";
                lcSql = lcSql + " ,'FO' SEGMENTTYPE FROM GTMP_FIN_DERI_CONTAPE AC";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN BOUNCEDEBITVIEW BDV ON BDV.ACID=AC.ACID";
                }
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcFutsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='FUT'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.COMMONCURTYPE='OPT'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(lcOptsegcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH<>'NSE'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsefocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSE'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcNsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='NSECUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxfocode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCX'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcMcxcurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='MCXCUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + " ON";
                lcSql = lcSql + " AC.ACID=";
                lcSql = lcSql + " SEG_" + SqlName(tcBsecurcode) + ".ACID";
                lcSql = lcSql + " AND AC.FIRMNO IS NOT NULL";
                lcSql = lcSql + " AND AC.COMMONEXCH='BSECUR'";
                lcSql = lcSql + " LEFT OUTER JOIN";
                lcSql = lcSql + " OTH ON AC.ACID=OTH.ACID AND OTH.SEGCODE NOT IN ('" + SqlText(lcFutsegcode) + "','" + SqlText(lcOptsegcode) + "','" + SqlText(tcNsefocode) + "','";
                lcSql = lcSql + SqlText(tcNsecurcode) + "','" + SqlText(tcMcxcurcode) + "','" + SqlText(tcBsefocode) + "','" + SqlText(tcMcxfocode) + "','" + SqlText(tcBsecurcode) + "')";
                lcSql = lcSql + " AND 1=1";
                lcSql = lcSql + " LEFT OUTER JOIN COMPANYPARAMETER CP ON AC.FIRMNO=CP.FIRMNO LEFT OUTER JOIN CLIENT1 CLI ON AC.ACID=CLI.ACCAT";
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    lcSql = lcSql + " (SELECT ACID, SUM(AMOUNT) BOUNCEAMT FROM";
                    lcSql = lcSql + " (SELECT CH.ACID, CH.AMOUNT";
                    lcSql = lcSql + " FROM CHEQUEDETAILS CH";
                    lcSql = lcSql + " WHERE CH.STATUS='BOUNCED'";
                    lcSql = lcSql + " AND CH.TYPE='RECEIPT'";
                    lcSql = lcSql + " AND NVL(CH.REVERSED,0)=0";
                    lcSql = lcSql + " AND CH.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    lcSql = lcSql + " AND CH.ENTRYDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " UNION ALL";
                    lcSql = lcSql + " SELECT BD.ACID, BD.AMOUNT";
                    lcSql = lcSql + " FROM BOUNCEDEBITDETAILS BD";
                    lcSql = lcSql + " WHERE BD.STATUS='OPEN'";
                    lcSql = lcSql + " AND NVL(BD.CLEARED,0)=0";
                    lcSql = lcSql + " AND BD.ACID IS NOT NULL";
                    lcSql = lcSql + " AND BD.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " AND BD.AMOUNT<>0";
                    lcSql = lcSql + " AND BD.ENTRYDT<=TO_DATE('" + tdFinancedate.ToString("dd/MMM/yyyy") + "','DD/MON/YYYY')";
                    lcSql = lcSql + " AND BD.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "'";
                    lcSql = lcSql + " AND BD.YEARCODE='" + loLdcommon.gnFinancialyear.ToString() + "'";
                    lcSql = lcSql + " UNION ALL";
                    lcSql = lcSql + " SELECT JV.ACID, JV.AMOUNT FROM JOURNALDETAILS JV";
                    lcSql = lcSql + " WHERE JV.NARRATION LIKE '%BOUNCE%'";
                    lcSql = lcSql + " AND NVL(JV.CANCELLED,0)=0";
                    lcSql = lcSql + " AND JV.AMOUNT<>0";
                    lcSql = lcSql + " )";
                    lcSql = lcSql + " GROUP BY ACID";
                    lcSql = lcSql + " ) BD ON BD.ACID=AC.ACID";
                }
                if (tnEntireclients == 0)
                {
                    lcSql = lcSql + " LEFT OUTER JOIN";
                    lcSql = lcSql + " (SELECT DISTINCT ACID FROM GTMP_FINEQCONTAPE";
                    lcSql = lcSql + " WHERE FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LEDGERBALANCE<>0";
                    lcSql = lcSql + "   AND NSESETT_TYPE='" + tnSettlement.ToString() + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsefocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcurcode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxfocode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcMcxcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNcdexcomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcIcexexchangecode) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcBsecomexchange) + "' ";
                    lcSql = lcSql + "   AND COMMONCURCODE<>'" + SqlText(tcNmceexchange) + "' ";
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM GTMP_FIN_DERI_CONTAPE";
                    lcSql = lcSql + " WHERE LEDGERBALANCE<>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND LASTUPDATEDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " UNION";
                    lcSql = lcSql + " SELECT DISTINCT ACID FROM NSECLIENTDETAILS";
                    lcSql = lcSql + " WHERE POSITION>0";
                    lcSql = lcSql + " AND FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                    lcSql = lcSql + " AND EFFECTDT<='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSql = lcSql + " ) ACT ON ACT.ACID=AC.ACID";
                }
                // MTM totals again come from FOMTMDETAILS for the finance date.
                lcSql = lcSql + " LEFT OUTER JOIN (SELECT ACID, SUM(MARGIN) MTMMARGIN FROM FOMTMDETAILS WHERE MTMDT='" + tdFinancedate.ToString("dd/MMM/yyyy") + "' GROUP BY ACID) MTM ON MTM.ACID=AC.ACID";
                lcSql = lcSql + " WHERE AC.FIRMNO='" + SqlText(loLdcommon.gcFirmnumber) + "' ";
                lcSql = lcSql + " AND AC.FINYEAR='" + loLdcommon.gnFinancialyear.ToString() + "' ";
                lcSql = lcSql + " AND AC.ACID IS NOT NULL";
                // This branch takes only cash rows of type STK. Its exclusion flag is
                // tnExcludecashmargin, and it follows the same rule as the derivatives branch.
                lcSql = lcSql + " AND AC.COMMONCURTYPE='STK'";
                if (tnExcludecashmargin == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.EXCLUDEMARGIN,0)<>'" + tnExcludecashmargin.ToString() + "' ";
                }
                // As in the second branch, closed clients are dropped before the parenthesis
                // opens.
                lcSql = lcSql + " AND NVL(CLI.CLSTATUS,'ACTV')<>'CLOSED'";
                // The parenthesis holds only the personal POA test and the sb codes, so a negative
                // bounce total overrides just those two.
                lcSql = lcSql + " AND (NVL(AC.PERSONALPOA,0)=0" + sb.ToString();
                if (tnApplybouncedebit == 1)
                {
                    lcSql = lcSql + " OR NVL(BD.BOUNCEAMT,0)<0";
                }
                lcSql = lcSql + ")";
                // When tnClearbalance is 1, this branch tests the contape's CLEARBALANCE column
                // rather than the ledger balance.
                if (tnClearbalance == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.CLEARBALANCE,0)<>0";
                }
                if (tnEntireclients == 0)
                {
                    lcSql = lcSql + " AND ACT.ACID IS NOT NULL AND 1=1";
                }
                // The suspended, dormant and MTF tests follow the parenthesis here, so in this
                // branch a bounce total cannot override them.
                lcSql = lcSql + " AND NVL(AC.SUSPENDED,0)=0";
                lcSql = lcSql + " AND NVL(AC.DORMANT,0)=0";
                if (tnExcludeSebimtf == 1)
                {
                    lcSql = lcSql + " AND NVL(AC.SEBIMTF,0)=0";
                }

                // Fourth branch: equity contape rows with constant zero and default columns.
                // FIRMNO IS NULL together with 1=0 lets no row pass, so the branch adds no rows,
                // yet it must still match the other branches column for column.
                lcSql = lcSql + " UNION ALL";
                lcSql = lcSql + " SELECT 'EQ' TABLE_REF,CUSTCATEGORY,TMCODE,CLIENTCD CLIENTCODE,STATENAME STATE,";
                lcSql = lcSql + " ACID,ACNAME,CMBP_ID,CLEARINGMEMBERID,CLEARINGMEMBERPROID,";
                lcSql = lcSql + " PRIMARYSEBIID,SEBIPRIMEDPID,CUSTOMERPRIMDPID,CUSTPARTICIPATECD,";
                lcSql = lcSql + " CLIENTLP LOCATIONPAN ,ACCTYPE,CLIENTUNIQUECODE,SHORTCD,COMMONEXCH,";
                lcSql = lcSql + " COMMONCURCODE,COMMONCURTYPE,INJVALUE,EXPVALUE,FINAL,MARGINPER,";
                lcSql = lcSql + " INITIALMARGINREQUIRED,EXPOSUREREQUIRED,REQUIREDMARGIN,";
                lcSql = lcSql + " RELEASEMARGIN,BLOCKEDMARGIN,UTILIZEDAMOUNT,";
                lcSql = lcSql + " NETQTY,VALUE,INSTRUMENTFIRST,SYMBOL,EXPIRYDT,STRIKEPRC,OPTIONTYPE,";
                lcSql = lcSql + " CPPERCENTAGE,CELLSELECT,COLLVALUE,EXPOSURE,TRENDVALUE,";
                lcSql = lcSql + " INJURYPERCENT,EXPOSUREPERCENT,TRENDPERCENT,NVL(LEDGERBALANCE,0) LEDGERBALANCE,";
                lcSql = lcSql + " 0 BOUNCEDEBIT,0 BAALVAL,0 BAALPER,0 BALANCEHOLDING,0 HOLDINGVALUE";
                lcSql = lcSql + " ,PARENTCLIENTCD";
                lcSql = lcSql + " ,'ACTV' ACDISABLEDA";
                lcSql = lcSql + " ,AC.FIRMNO,CP.GROUPCODE";
                lcSql = lcSql + " ,'NA' adhoc_margin";
                lcSql = lcSql + " ,NULL MasterDecsription";
                lcSql = lcSql + " ,0 NSEFOBALANCE,0 BSEFOBALANCE,0 NSECURBALANCE,0 MCXFOBALANCE,0 OTHERBAL,0 OTHERSEGBALANCE";
                lcSql = lcSql + " ,0 MCXCURBALANCE,0 BSECURBALANCE,0 CLEARBALANCE,0 COLLATERALVALUE,0 MTFVALUE,0 HOLDINGVAL";
                lcSql = lcSql + " ,0 UNCLEAREDVALUE,0 POAVALUE,0 PENDINGVALUE,'EQ' SEGMENTTYPE";
                lcSql = lcSql + " FROM GTMP_FINEQCONTAPE AC";
                lcSql = lcSql + " LEFT OUTER JOIN COMPANYPARAMETER CP";
                lcSql = lcSql + " ON AC.FIRMNO=CP.FIRMNO";
                lcSql = lcSql + " WHERE AC.FIRMNO IS NULL";
                lcSql = lcSql + " AND 1=0";
                lcSql = lcSql + " ";
                // ORDER BY sorts the whole union by exchange, firm, category and account. NULLS
                // LAST applies only to ACID, the key it follows.
                lcSql = lcSql + " ORDER BY COMMONEXCH,FIRMNO,CUSTCATEGORY,ACID";
                lcSql = lcSql + " NULLS LAST";


                // The final query runs on a new adapter with its own connection string built from
                // gcSqlsource, gcUserid and gcPassword, not on gcConn, and Fill opens and closes
                // that connection itself. loLdcommon.moDataadapter is left pointing at this
                // adapter, which is disposed when the block ends.
                using (OracleDataAdapter oda = loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, "Data Source=" +loLdcommon.gcSqlsource + ";User Id="+loLdcommon.gcUserid+ ";Password=" + loLdcommon.gcPassword + ";"))
                {
                    // Fill adds the rows to loGlobalmargin and builds its columns from the result
                    // names of the first branch.
                    loLdcommon.moDataadapter.Fill(loGlobalmargin);
                }
                //copy DataTable 
                tblClfinance = loGlobalmargin.Copy();



                //clear variable data
                loContape?.Dispose();
                // The result has already been copied into tblClfinance, which holds its own schema
                // and rows, so disposing these work tables leaves it intact.
                loContape = null;
                loGlobalmargin?.Dispose();
                loGlobalmargin = null;

                //dispose variable
                ctable?.Dispose();
                ctable = null;


                // A successful run clears any message left by the startup checks.
                loLdcommon.gcErrormessage = "";
                lcSql = null;

            }

            catch (System.Threading.ThreadAbortException ex)
            {
                // A thread abort is only logged, with the method name, its stack trace and the
                // current message, which is not replaced. On .NET Framework the runtime raises the
                // abort again when this block ends.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "1.0.0.9");
            }
            catch (OperationAbortedException ex)
            {
                // The exception's message replaces gcErrormessage before logging, so the caller
                // sees it.
                loLdcommon.gcErrormessage = ex.Message;
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "1.0.0.9");
            }
            catch (Exception ex)
            {
                // lnErrlinenumber stays 0 unless the stack trace carries file and line data.
                int lnErrlinenumber = 0;
                
                // In these first two tests the dot matches any character. The final pattern needs
                // a literal dot, then a space and digits, and TryParse leaves 0 when they are
                // absent. The Index > 0 check skips a match at the very start of the trace.
                if (Regex.IsMatch(ex.StackTrace, ".cs:line"))
                {
                    if (Regex.Match(ex.StackTrace, ".cs:line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @"\.cs:line (\d+)").Groups[1].Value, out lnErrlinenumber);
                    }
                }
                
               // The message has three lines: the exception text, the method name from reflection
               // and the parsed line number.
               loLdcommon.gcErrormessage =  "Error Message :-" + ex.Message
                            + Environment.NewLine + "Source        :-" + MethodBase.GetCurrentMethod().Name
                            + Environment.NewLine + "Line No.      :-" + lnErrlinenumber.ToString();

                // This log call passes the firm, the user and the SQL text in lcSql, so the log
                // shows the query built when the failure occurred.
                loLdcommon.WriteToErrorLog("globalMarginReporting", ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                // Closes the shared connection after a failure, so callers must reopen gcConn
                // before they run another query on it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }

        }
    }
}
