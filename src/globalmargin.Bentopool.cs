/*
 * Builds one large Oracle query from the firm's margin and collateral data and loads its result
 * into the class field tblBentopool. Bentopool first runs two small queries on the shared
 * connection held by loLdcommon. One returns a hedge count and the other returns short positions,
 * and together they pick a cash symbol that narrows the main query when tnPersonalpoastocks is 1.
 * The main query text is put together from stored fragments, with dates, the escaped firm number
 * and flag values spliced in between them, and tnBentopoolactualcr chooses between alternative
 * fragment sets. Failures are written to loLdcommon's error log rather than thrown, and
 * EscapeSqlValue doubles quotes in the text values placed between quotes.
 */
namespace globalmarginreporting {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.VisualBasic;
    using Oracle.ManagedDataAccess.Client;
    
    
    public partial class globalmargin : BLL.BllDisposable
    {
        /// <summary>
        /// Returns nothing. The result only becomes visible when tblBentopool is assigned, which
        /// happens at the end of the try block. Any exception leaves tblBentopool holding whatever
        /// it held before the call. The caller must therefore read loLdcommon.gcErrormessage, or
        /// check the table, to tell whether the run succeeded.
        /// </summary>
        public void Bentopool(System.DateTime tdMarketdate, int tnDatasessionid, string tcNsefocode, string tcMcxcurcode, string tcNsecurcode, string tcBsefocode, System.DateTime tdIllstartdate, Ldcommon.ldclasslibrary loLdcommon, System.DateTime tdTransactiondate, int tnSettlement, string tcBackend, string tcOperation, int tnBenstocks, System.DateTime tdBentopooldate, System.DateTime tdBentopoolenddate, string tcMcxfocode, int tnEntireclients, string tcBsecurcode, string tcBsecomexchange, string tcNsecomexchange, string tcIcexexchangecode, string tcMcxcomexchange, string tcNmceexchange, string tcNcdexcomexchange, int tnBentopoolactualcr, int tnExcludeSebimtf, int tnPersonalpoastocks, int tnIncludet1credit) {
            // Only records a message when the shared connection is not open. Execution carries on
            // into the queries below, so a failure there is reported through the catch blocks.
            if ((loLdcommon.gcConn.State != System.Data.ConnectionState.Open)) {
                loLdcommon.gcErrormessage = "Failed to connect to oracle instance connection is not in open state";
            }
            // A 32-bit process on a 64-bit OS gets a message and the shared connection is closed.
            // The method still continues afterwards; it does not return here.
            if (System.Environment.Is64BitOperatingSystem) {
                if ((System.Environment.Is64BitProcess == false)) {
                    loLdcommon.gcErrormessage = "Oracle client cannot be connected use x64 on x64";
                    if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                        loLdcommon.gcConn.Close();
                    }
                }
            }
            // Declared outside the try so that the general catch can pass the query text built so
            // far to the error log. That lets a failure be matched to the statement being built or
            // run when it happened.
            string lcSelect = string.Empty;
            try {
                // Escaped once and reused wherever the firm number sits between quotes: the first
                // two queries and several places in the main query. For example, a firm number of
                // AB'C becomes AB''C.
                string lcFirmnumber = EscapeSqlValue(loLdcommon.gcFirmnumber);
                System.Data.DataTable loTable = new System.Data.DataTable();
                System.Data.DataTable loTable1 = new System.Data.DataTable();
                System.Data.DataTable loFoExchange = new System.Data.DataTable();
                lcSelect = string.Empty;
                // The hedge query reads rec_type 10 rows in segments D, U, F and O for this firm.
                // Its single result column is aliased hedge and is read from row 0 below.
                lcSelect = "select nvl(count(trim(segment)), 0) as hedge from " ;
                lcSelect = (lcSelect + "( ");
                lcSelect = (lcSelect + "select a.segment from bccdata.marketdataupload a where ");
                lcSelect = (lcSelect + "a.rec_type in (\'10\') and a.segment in (\'D\',\'U\',\'F\',\'O\') and ");
                lcSelect = (lcSelect + (" a.firmnumber=\'" 
                            + (lcFirmnumber + "\'")));
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelect, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loFoExchange);
                // Converting to a 16-bit integer means a count above 32767 raises an overflow.
                // That exception ends up in the general catch and tblBentopool is left unchanged.
                short lnHedge = System.Convert.ToInt16(loFoExchange.Rows[0]["hedge"]);
                string lcCashsymbolfilter = string.Empty;
                // The extra cashsymbol filter applies only in personal stock mode. tcNsefocode is
                // preferred, and tcNsecurcode is used only when tcNsefocode is null or empty. With
                // both empty, no filter is added and all matching rows are read.
                if ((tnPersonalpoastocks == 1)) {
                    if ((string.IsNullOrEmpty(tcNsefocode) == false)) {
                        lcCashsymbolfilter = (lcCashsymbolfilter + (" and cashsymbol =\'" 
                                    + (EscapeSqlValue(tcNsefocode) + "\'")));
                    }
                    else {
                        if ((string.IsNullOrEmpty(tcNsecurcode) == false)) {
                            lcCashsymbolfilter = (lcCashsymbolfilter + (" and cashsymbol =\'" 
                                        + (EscapeSqlValue(tcNsecurcode) + "\'")));
                        }
                    }
                }
                lcSelect = string.Empty;
                // Reads rec_type 30 rows with a positive short quantity for this firm in the same
                // four segments. The optional cashsymbol condition is appended at the end, after
                // the firm condition.
                lcSelect = "select a.company, a.segment, a.classification, a.phy_posit, a.phy_value, ";
                lcSelect = (lcSelect + "a.short_quantity, a.short_value, a.long_quantity, a.long_value, ");
                lcSelect = (lcSelect + "a.symbol, a.cashsymbol, a.expirydate, a.strikeprice ");
                lcSelect = (lcSelect + "from bccdata.marketdataupload a where ");
                lcSelect = (lcSelect + "a.rec_type in (\'30\') and a.segment in (\'D\',\'U\',\'F\',\'O\') and a.short_quantity>0 ");
                lcSelect = (lcSelect + (" and a.firmnumber=\'" 
                            + (lcFirmnumber + "\'")));
                lcSelect = (lcSelect + lcCashsymbolfilter);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelect, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable1);
                string lcTNsecurcode = string.Empty;
                int lnOuter = 0;
                // Scans every short-position row, and each row that qualifies overwrites
                // lcTNsecurcode, so the last qualifying row wins. With no qualifying row the value
                // stays at its initial value.
                for (lnOuter = 0; (lnOuter 
                            <= (loTable1.Rows.Count - 1)); lnOuter = (lnOuter + 1)) {
                    // With a hedge count of 0, a row qualifies when its segment is D, its
                    // classification is anything but NIFM, and its trimmed symbol has at most
                    // three characters. For example, rows AB and XYZW, both in segment D with
                    // another classification, leave AB, because XYZW is too long. Note that the
                    // untrimmed symbol is what gets stored.
                    if ((lnHedge == 0)) {
                        if (((System.Convert.ToString(loTable1.Rows[lnOuter]["segment"]) == "D") 
                                    && (System.Convert.ToString(loTable1.Rows[lnOuter]["classification"]) != "NIFM"))) {
                            if ((loTable1.Rows[lnOuter]["symbol"].ToString().Trim().Length <= 3)) {
                                lcTNsecurcode = loTable1.Rows[lnOuter]["symbol"].ToString();
                            }
                        }
                    }
                    else {
                        // With a non-zero hedge count, only segment D rows classified as NIFM
                        // qualify, and no length limit applies.
                        if (((System.Convert.ToString(loTable1.Rows[lnOuter]["segment"]) == "D") 
                                    && (System.Convert.ToString(loTable1.Rows[lnOuter]["classification"]) == "NIFM"))) {
                            lcTNsecurcode = loTable1.Rows[lnOuter]["symbol"].ToString();
                        }
                    }
                }
                string lcList = string.Empty;
                if ((tnPersonalpoastocks == 1)) {
                    lcList = (lcList + "(\'");
                    bool lpFirstrow = true;
                    for (lnOuter = 0; (lnOuter <= (loTable1.Rows.Count - 1)); lnOuter = (lnOuter + 1)) {
                        if (lpFirstrow) {
                            lcList = (lcList + ("\'" 
                                        + (EscapeSqlValue(System.Convert.ToString(loTable1.Rows[lnOuter]["symbol"])) + "\'")));
                            lpFirstrow = false;
                        }
                        else {
                            lcList = (lcList + (",\'" 
                                        + (EscapeSqlValue(System.Convert.ToString(loTable1.Rows[lnOuter]["symbol"])) + "\'")));
                        }
                    }
                    lcList = (lcList + ")");
                }
                lcSelect = string.Empty;
                if ((tnPersonalpoastocks == 1)) {
                    // In personal stock mode the main query is narrowed to rows whose cash_symbol
                    // matches the symbol picked above, or whose fo_symbol matches either of the
                    // two exchange codes. All three values are escaped first. Outside personal
                    // mode lcList is empty, and nothing is spliced in where it is used.
                    lcList = ("  and (c.cash_symbol = \'" 
                                + (EscapeSqlValue(lcTNsecurcode) + ("\' or c.fo_symbol = \'" 
                                + (EscapeSqlValue(tcNsecurcode) + ("\' or c.fo_symbol = \'" 
                                + (EscapeSqlValue(tcNsefocode) + "\' )  "))))));
                }
                // Every date spliced into the main query goes through this one format string.
                // Changing the format means all date comparisons in the query change together.
                string lcDateformat = StringTable.Get(29619);
                lcSelect = (lcSelect + "select rma.firmnumber,rma.company,rma.ud_company,rma.cash_symbol ,rma.exchangecode,rma.token,rma.fo_symbol, ");
                lcSelect = (lcSelect + "rma.isin,rma.fo_elm,rma.fo_additionalvarspan,rma.fo_deliveryvarspan,rma.fo_spreadcredit,rma.crore, rma.poavalue, ");
                // net_fo_requirement is computed in the query as span margin plus extreme loss
                // plus delvsly_mtm. For example, 100 + 20 + (-5) gives 115.
                lcSelect = (lcSelect + "rma.fo_mmvarmargins,(rma.fo_spanmargin+ rma.fo_extremeloss+ rma.delvsly_mtm) net_fo_requirement, ");
                lcSelect = (lcSelect + "rma.isec_margin,rma.cash_elm,rma.cash_spreadcredit,rma.cash_bseelm,rma.cash_extramargins,(rma.cash_ledgerbalance) cash_actualims, ");
                lcSelect = (lcSelect + "   rma.cash_mtm,rma.nonresult_cash,rma.net_cash_requirement,rma.cash_elympregmargin,rma.cash_pendgsale,(rma.cash_votherdeposit) cash_othersdeposit, ");
                lcSelect = (lcSelect + "rma.cash_othersignedimt,rma.bse_equitycoll,rma.nse_equitycoll,rma.reserve_exposuremargins,rma.commu_totalcshcoll, ");
                lcSelect = (lcSelect + "rma.notional_cash_deposit,rma.fd_deposit,rma.fd_interestearned,rma.pda_amount,rma.commu_totalfodeposit, ");
                // totalcashtransferdata adds the bank deposit, PDA against stocks, notional cash,
                // FD deposit, FD interest, PDA amount, MTM, and the ledger balance net of the
                // set-off ledger, then subtracts nonresult_cash. For example, a ledger of 50 and a
                // set-off of 10 contribute 40.
                lcSelect = (lcSelect + "(rma.cash_bankdeposit+nse_pda_against_stocks+notional_cash_deposit+fd_deposit+fd_interestearned+pda_amount+(cash_ledgerbalance-cash_setoffledger)+cash_mtm - nonresult_cash) totalcashtransferdata, ");
                lcSelect = (lcSelect + "totalcreditforfo, rma.totalusablefo, rma.bse_equity_notusable, rma.nse_equity_notusable, rma.commu_dir_mfss, ");
                lcSelect = (lcSelect + "rma.commu_dir_nsc, rma.reservedir_liquidmargin, nse_debtsignedimt nse_debtcollateral, bse_debtsignedimt bse_debtcollateral, rma.reservedir_placements, rma.exchangedirect, rma.intermediarydirect, ");
                // creditcomponent is always returned as the constant 0 in this query, whatever the
                // data holds.
                lcSelect = (lcSelect + "           reservedir_totalvalue, rma.reservedir_reservelessmargin, 0 creditcomponent, rma.creditdefault, rma.reservedir_creditamount, rma.requiredcolateral, ");
                lcSelect = (lcSelect + "           rma.dirmargin_volatility, rma.dirmargin_mtm, rma.dir_marginamount, rma.varmargin,rma.cash_balvarmargin, rma.lateralmargin, rma.spansurcharge,");
                lcSelect = (lcSelect + StringTable.Get(57300));
                lcSelect = (lcSelect + StringTable.Get(154640));
                lcSelect = (lcSelect + StringTable.Get(216019));
                lcSelect = (lcSelect + StringTable.Get(216120));
                lcSelect = (lcSelect + StringTable.Get(155352));
                lcSelect = (lcSelect + StringTable.Get(210420));
                // The pool start and end dates bound the period in the fragments around them. Each
                // date is wrapped by the fragments that follow it, so the two pieces must stay
                // together in this order.
                lcSelect = (lcSelect + (StringTable.Get(216185) + (tdBentopooldate.ToString(lcDateformat) + StringTable.Get(55081))));
                lcSelect = (lcSelect + (StringTable.Get(216298) + (tdBentopoolenddate.ToString(lcDateformat) + StringTable.Get(87657))));
                lcSelect = (lcSelect + StringTable.Get(216419));
                lcSelect = (lcSelect + StringTable.Get(210886));
                lcSelect = (lcSelect + StringTable.Get(216500));
                lcSelect = (lcSelect + StringTable.Get(212494));
                lcSelect = (lcSelect + StringTable.Get(216559));
                // tnBentopoolactualcr picks the fragment set at several points: here, and again
                // below for the joins, the filters and the closing parts. Some tests compare with
                // 0 and some with 1. A value other than 0 or 1 therefore takes the else branches
                // of the tests against 0 and skips the blocks guarded by tests against 1.
                if ((tnBentopoolactualcr == 0)) {
                    lcSelect = (lcSelect + StringTable.Get(57381));
                    lcSelect = (lcSelect + StringTable.Get(173334));
                    lcSelect = (lcSelect + StringTable.Get(154640));
                    lcSelect = (lcSelect + StringTable.Get(216019));
                    lcSelect = (lcSelect + StringTable.Get(216620));
                    lcSelect = (lcSelect + StringTable.Get(155352));
                    lcSelect = (lcSelect + StringTable.Get(210420));
                    lcSelect = (lcSelect + (StringTable.Get(216185) + (tdBentopooldate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + (StringTable.Get(216298) + (tdBentopoolenddate.ToString(lcDateformat) + StringTable.Get(87657))));
                    lcSelect = (lcSelect + StringTable.Get(216826));
                    lcSelect = (lcSelect + StringTable.Get(210886));
                    lcSelect = (lcSelect + StringTable.Get(216500));
                    lcSelect = (lcSelect + StringTable.Get(212494));
                    lcSelect = (lcSelect + StringTable.Get(217050));
                }
                else {
                    lcSelect = (lcSelect + StringTable.Get(217111));
                    lcSelect = (lcSelect + StringTable.Get(217206));
                    lcSelect = (lcSelect + StringTable.Get(217255));
                    lcSelect = (lcSelect + StringTable.Get(217310));
                    lcSelect = (lcSelect + StringTable.Get(217433));
                    lcSelect = (lcSelect + StringTable.Get(217575));
                    lcSelect = (lcSelect + StringTable.Get(217636));
                    lcSelect = (lcSelect + (StringTable.Get(217707) + (tdBentopooldate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + (StringTable.Get(217843) + (tdBentopoolenddate.ToString(lcDateformat) + StringTable.Get(87657))));
                    lcSelect = (lcSelect + StringTable.Get(217979));
                    lcSelect = (lcSelect + StringTable.Get(218137));
                    lcSelect = (lcSelect + StringTable.Get(218214));
                    lcSelect = (lcSelect + StringTable.Get(218295));
                    lcSelect = (lcSelect + StringTable.Get(218364));
                }
                lcSelect = (lcSelect + StringTable.Get(218445));
                lcSelect = (lcSelect + StringTable.Get(218603));
                lcSelect = (lcSelect + StringTable.Get(62671));
                lcSelect = (lcSelect + StringTable.Get(62809));
                // The escaped firm number is closed with a quote added here rather than by the
                // next fragment.
                lcSelect = (lcSelect + (StringTable.Get(62870) + (lcFirmnumber + "\'")));
                lcSelect = (lcSelect + StringTable.Get(62941));
                lcSelect = (lcSelect + StringTable.Get(63028));
                // This block is added only when tnBentopoolactualcr is exactly 1. It places the
                // firm number and the transaction date inside its own fragment sequence.
                if ((tnBentopoolactualcr == 1)) {
                    lcSelect = (lcSelect + StringTable.Get(218833));
                    lcSelect = (lcSelect + StringTable.Get(186488));
                    lcSelect = (lcSelect + StringTable.Get(186599));
                    lcSelect = (lcSelect + StringTable.Get(186698));
                    lcSelect = (lcSelect + StringTable.Get(186793));
                    lcSelect = (lcSelect + StringTable.Get(186888));
                    lcSelect = (lcSelect + StringTable.Get(186985));
                    lcSelect = (lcSelect + StringTable.Get(187090));
                    lcSelect = (lcSelect + StringTable.Get(187238));
                    lcSelect = (lcSelect + StringTable.Get(187337));
                    lcSelect = (lcSelect + StringTable.Get(187477));
                    lcSelect = (lcSelect + StringTable.Get(187667));
                    lcSelect = (lcSelect + StringTable.Get(187778));
                    lcSelect = (lcSelect + StringTable.Get(187926));
                    lcSelect = (lcSelect + StringTable.Get(188096));
                    lcSelect = (lcSelect + StringTable.Get(188304));
                    lcSelect = (lcSelect + (StringTable.Get(188391) + (lcFirmnumber + StringTable.Get(45845))));
                    lcSelect = (lcSelect + StringTable.Get(188474));
                    lcSelect = (lcSelect + StringTable.Get(188599));
                    lcSelect = (lcSelect + StringTable.Get(188729));
                    lcSelect = (lcSelect + StringTable.Get(188869));
                    // The transaction date is formatted with the shared date format and wrapped by
                    // the fragments on either side.
                    lcSelect = (lcSelect + (StringTable.Get(188990) + (tdTransactiondate.ToString(lcDateformat) + StringTable.Get(157421))));
                    lcSelect = (lcSelect + StringTable.Get(189097));
                    lcSelect = (lcSelect + StringTable.Get(189196));
                    lcSelect = (lcSelect + StringTable.Get(142804));
                    lcSelect = (lcSelect + StringTable.Get(189287));
                    lcSelect = (lcSelect + StringTable.Get(189368));
                    lcSelect = (lcSelect + StringTable.Get(189457));
                    lcSelect = (lcSelect + StringTable.Get(189534));
                    lcSelect = (lcSelect + StringTable.Get(189603));
                    lcSelect = (lcSelect + StringTable.Get(189670));
                    lcSelect = (lcSelect + StringTable.Get(189709));
                }
                // The firm number is spliced in again, and closed with a quote, for the part of
                // the query that follows.
                lcSelect = (lcSelect + (StringTable.Get(218934) + (lcFirmnumber + "\'")));
                lcSelect = (lcSelect + StringTable.Get(218983));
                lcSelect = (lcSelect + StringTable.Get(219046));
                lcSelect = (lcSelect + StringTable.Get(219111));
                lcSelect = (lcSelect + StringTable.Get(219154));
                lcSelect = (lcSelect + StringTable.Get(219231));
                lcSelect = (lcSelect + StringTable.Get(219318));
                lcSelect = (lcSelect + StringTable.Get(219389));
                lcSelect = (lcSelect + StringTable.Get(219480));
                // tnIncludet1credit is inserted as its plain integer text between two fragments,
                // so the query receives the number itself, for example 0 or 1, rather than a
                // quoted string.
                lcSelect = (lcSelect + (StringTable.Get(219569) + (tnIncludet1credit.ToString() + StringTable.Get(219616))));
                if ((tnBentopoolactualcr == 0)) {
                    lcSelect = (lcSelect + StringTable.Get(219671));
                    lcSelect = (lcSelect + StringTable.Get(219768));
                    // The market date and lcList are spliced in here. This is the only place the
                    // personal-mode symbol condition enters the main query. The two branches
                    // differ only in the surrounding fragments.
                    lcSelect = (lcSelect + (StringTable.Get(219849) + (tdMarketdate.ToString(lcDateformat) + (StringTable.Get(55081) + (lcList + StringTable.Get(8191))))));
                }
                else {
                    lcSelect = (lcSelect + StringTable.Get(219926));
                    lcSelect = (lcSelect + StringTable.Get(220031));
                    lcSelect = (lcSelect + (StringTable.Get(220120) + (tdMarketdate.ToString(lcDateformat) + (StringTable.Get(55081) + (lcList + StringTable.Get(8191))))));
                }
                lcSelect = (lcSelect + StringTable.Get(220203));
                lcSelect = (lcSelect + StringTable.Get(220248));
                lcSelect = (lcSelect + StringTable.Get(220341));
                // One extra fragment is added only when tnExcludeSebimtf is 1. Any other value
                // adds nothing.
                if ((tnExcludeSebimtf == 1)) {
                    lcSelect = (lcSelect + StringTable.Get(55954));
                }
                if ((tnBentopoolactualcr == 1)) {
                    lcSelect = (lcSelect + StringTable.Get(220440));
                    lcSelect = (lcSelect + StringTable.Get(220521));
                    lcSelect = (lcSelect + StringTable.Get(220594));
                    lcSelect = (lcSelect + StringTable.Get(220667));
                    lcSelect = (lcSelect + StringTable.Get(220754));
                }
                // The firm number and tdIllstartdate enter through different fragments depending
                // on the mode. In mode 0 the firm number is closed by a fragment; otherwise it is
                // closed by a literal quote.
                if ((tnBentopoolactualcr == 0)) {
                    lcSelect = (lcSelect + (StringTable.Get(220835) + (lcFirmnumber + StringTable.Get(60408))));
                    lcSelect = (lcSelect + (StringTable.Get(220920) + (tdIllstartdate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + StringTable.Get(221023));
                }
                else {
                    lcSelect = (lcSelect + (StringTable.Get(221134) + (lcFirmnumber + "\'")));
                    lcSelect = (lcSelect + (StringTable.Get(221225) + (tdIllstartdate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + StringTable.Get(221334));
                }
                lcSelect = (lcSelect + StringTable.Get(221453));
                lcSelect = (lcSelect + StringTable.Get(221536));
                lcSelect = (lcSelect + StringTable.Get(221611));
                lcSelect = (lcSelect + StringTable.Get(221684));
                // The transaction date is spliced in a second time for the trailing part of the
                // query, using the same format as the other dates.
                lcSelect = (lcSelect + (StringTable.Get(221751) + (tdTransactiondate.ToString(lcDateformat) + StringTable.Get(55081))));
                lcSelect = (lcSelect + StringTable.Get(221822));
                lcSelect = (lcSelect + StringTable.Get(221905));
                lcSelect = (lcSelect + StringTable.Get(221986));
                lcSelect = (lcSelect + StringTable.Get(222071));
                lcSelect = (lcSelect + StringTable.Get(60967));
                lcSelect = (lcSelect + StringTable.Get(222148));
                lcSelect = (lcSelect + StringTable.Get(222199));
                lcSelect = (lcSelect + StringTable.Get(61208));
                lcSelect = (lcSelect + StringTable.Get(61251));
                lcSelect = (lcSelect + StringTable.Get(61324));
                lcSelect = (lcSelect + StringTable.Get(61399));
                lcSelect = (lcSelect + StringTable.Get(61478));
                lcSelect = (lcSelect + StringTable.Get(61557));
                lcSelect = (lcSelect + StringTable.Get(61638));
                lcSelect = (lcSelect + StringTable.Get(222244));
                lcSelect = (lcSelect + StringTable.Get(222333));
                lcSelect = (lcSelect + StringTable.Get(61159));
                if ((tnBentopoolactualcr == 0)) {
                    lcSelect = (lcSelect + StringTable.Get(222378));
                }
                else {
                    lcSelect = (lcSelect + StringTable.Get(222441));
                }
                lcSelect = (lcSelect + StringTable.Get(177087));
                lcSelect = (lcSelect + StringTable.Get(222496));
                // The pool-period fragments are repeated here, with the start and end dates
                // inserted again, for the closing part of the query in each mode.
                if ((tnBentopoolactualcr == 0)) {
                    lcSelect = (lcSelect + StringTable.Get(154640));
                    lcSelect = (lcSelect + StringTable.Get(216019));
                    lcSelect = (lcSelect + StringTable.Get(216620));
                    lcSelect = (lcSelect + StringTable.Get(155352));
                    lcSelect = (lcSelect + StringTable.Get(210420));
                    lcSelect = (lcSelect + (StringTable.Get(216185) + (tdBentopooldate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + (StringTable.Get(216298) + (tdBentopoolenddate.ToString(lcDateformat) + StringTable.Get(87657))));
                    lcSelect = (lcSelect + StringTable.Get(216826));
                    lcSelect = (lcSelect + StringTable.Get(210886));
                    lcSelect = (lcSelect + StringTable.Get(216500));
                    lcSelect = (lcSelect + StringTable.Get(212494));
                    lcSelect = (lcSelect + StringTable.Get(222511));
                }
                else {
                    lcSelect = (lcSelect + StringTable.Get(217255));
                    lcSelect = (lcSelect + StringTable.Get(217310));
                    lcSelect = (lcSelect + StringTable.Get(217433));
                    lcSelect = (lcSelect + StringTable.Get(217575));
                    lcSelect = (lcSelect + StringTable.Get(217636));
                    lcSelect = (lcSelect + (StringTable.Get(217707) + (tdBentopooldate.ToString(lcDateformat) + StringTable.Get(55081))));
                    lcSelect = (lcSelect + (StringTable.Get(217843) + (tdBentopoolenddate.ToString(lcDateformat) + StringTable.Get(87657))));
                    lcSelect = (lcSelect + StringTable.Get(217979));
                    lcSelect = (lcSelect + StringTable.Get(218137));
                    lcSelect = (lcSelect + StringTable.Get(218214));
                    lcSelect = (lcSelect + StringTable.Get(218295));
                    lcSelect = (lcSelect + StringTable.Get(222552));
                }
                lcSelect = (lcSelect + StringTable.Get(56221));
                lcSelect = (lcSelect + StringTable.Get(61041));
                lcSelect = (lcSelect + StringTable.Get(62017));
                // The main query does not use loLdcommon.gcConn. It runs on a connection string
                // built from gcSqlsource, gcUserid and gcPassword placed between stored fragments,
                // so it does not depend on whether the shared connection is open.
                string lcConnection = (StringTable.Get(164516) + (loLdcommon.gcSqlsource + (StringTable.Get(164541) + (loLdcommon.gcUserid + (StringTable.Get(164560) + (loLdcommon.gcPassword + StringTable.Get(164581)))))));
                // The using block disposes the adapter once Fill returns or throws. Fill opens and
                // closes its own connection from the connection string.
                using (OracleDataAdapter loAdapter = new OracleDataAdapter(lcSelect, lcConnection)) {
                    loLdcommon.moDataadapter = loAdapter;
                    loLdcommon.moDataadapter.Fill(loTable);
                }
                // tblBentopool receives a copy, so the working tables can be disposed straight
                // after. Reassigning the field replaces any table left there by an earlier call.
                tblBentopool = loTable.Copy();
                loTable.Dispose();
                loTable = null;
                loTable1.Dispose();
                loTable1 = null;
                loFoExchange.Dispose();
                loFoExchange = null;
                lcSelect = null;
            }
            catch (System.Threading.ThreadAbortException excep) {
                // Both abort-type exceptions are logged with the method name, the stack trace and
                // the current gcErrormessage only. Unlike the general catch below, they do not
                // close the shared connection.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, excep.StackTrace, loLdcommon.gcErrormessage, "", "", "");
            }
            catch (System.Data.OperationAbortedException excep) {
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, excep.StackTrace, loLdcommon.gcErrormessage, "", "", "");
            }
            catch (System.Exception excep) {
                int lnLineNumber = 0;
                // A line number is read only when "ln" followed by three characters appears after
                // the start of the stack trace. It is then the number after the first "line".
                // Otherwise the reported number stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(excep.StackTrace, "(?:ln)(...)")) {
                    if ((System.Text.RegularExpressions.Regex.Match(excep.StackTrace, "(?:ln)(...)").Index > 0)) {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(excep.StackTrace, @"line (\d+)").Groups[1].Value, out lnLineNumber);
                    }
                }
                // The message takes the form "Error: " plus the exception text, a newline, the
                // method name, a space and the line number. For example, when no line number is
                // found it ends with "Bentopool 0".
                loLdcommon.gcErrormessage = ("Error: " 
                            + (excep.Message + (System.Environment.NewLine 
                            + ("" 
                            + (System.Reflection.MethodBase.GetCurrentMethod().Name + (" " + lnLineNumber.ToString()))))));
                // The query text built so far goes to the log with the firm number and user id. It
                // is empty if the failure came before the first query was assigned.
                loLdcommon.WriteToErrorLog("global.polreport lnBentopoolexception handling Bse crore with conversion", excep.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSelect);
                // After an error, the shared connection is closed if it is open. Callers that
                // reuse loLdcommon.gcConn must reopen it.
                if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                    loLdcommon.gcConn.Close();
                }
            }
        }
        
        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each single quote. For
        /// example, AB'C becomes AB''C. A null input is returned as null, so concatenating it
        /// leaves nothing between the quotes.
        /// </summary>
        private static string EscapeSqlValue(string tcValue) {
            if ((tcValue == null)) {
                return tcValue;
            }
            return tcValue.Replace("\'", "\'\'");
        }
    }
}
