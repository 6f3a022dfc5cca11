/*
 * Builds one large Oracle query from StringTable fragments and the caller's exchange codes, dates
 * and 0/1 flags, runs it, and stores the rows in tblDemvalue. Two small queries come first: one
 * reads the firm's Stop_Margin value, the other the firm's stock-margin rows, and from these it
 * derives values that choose the shape of the main query and feed an optional filter fragment.
 * tnMasterstockposition chooses between two query families, and the other flags each add or swap
 * fragments inside them. Outcome is reported through loLdcommon.gcErrormessage and the error log,
 * not through a return value or a thrown exception.
 */
namespace globalmarginreporting {
    using System;
    using BLL;
    using Microsoft.VisualBasic.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using System.Data;
    using System.Data.OleDb;
    using Oracle.ManagedDataAccess.Client;
    
    
    // Class globalmargin
    public partial class globalmargin : BllDisposable {
        
        /// <summary>
        /// Fills tblDemvalue with the result of a query assembled from the arguments. The int flags
        /// are compared to 0 or 1. A flag tested for 1 is off for any other value, and one tested
        /// for 0 is on for any other value, so 2 behaves like 1 in some places and like 0 in
        /// others. Each DateTime goes into the text as dd/MMM/yyyy, whose month abbreviation comes
        /// from the current culture. The first two queries use loLdcommon.gcConn. The final query
        /// builds its own connection from gcSqlsource, gcUserid and gcPassword.
        /// </summary>
        public void cusavalue(DateTime tdMarketdate, int tnDatasessionid, string tcNsefocode, string tcMcxcurcode, string tcNsecurcode, string tcBsefocode, DateTime tdIllstartdate, Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, int tnSettlement, string tcBackend, string tcOperation, int tnBenstocks, DateTime tdBentopooldate, DateTime tdBentopoolenddate, string tcMcxfocode, int tnEntireclients, string tcBsecurcode, string tcBsecomexchange, string tcNsecomexchange, string tcIcexexchangecode, string tcMcxcomexchange, string tcNmceexchange, string tcNcdexcomexchange, int tnBentopoolactualcr, int tnExcludeSebimtf, int tnPersonalpoastocks, DateTime tdMtmFinancedate, DateTime tdPoadate, int tnIgnorecusaaccount, int tnMasterstockposition, int tnLasPoastock, int tnIgnoreMarginbenefitflag) {
            // Declared outside the try so the general catch can write the query text built so far
            // into the error log. If a failure happens partway through building, the log shows the
            // partial query.
            string cSql;
            // Holds the same adapter object that is stored in loLdcommon.moDataadapter for the
            // final query, so the finally block can dispose it after Fill.
            OracleDataAdapter loDataadapter;
            // Only records a message. The method carries on, and gcErrormessage is later replaced
            // by the success text or by the message from the catch block.
            if ((loLdcommon.gcConn.State != ConnectionState.Open)) {
                loLdcommon.gcErrormessage = "database connection error";
            }
            // A 32-bit process on a 64-bit OS sets an error message and closes the shared
            // connection if it is open. There is no return here, so the query steps below still
            // run.
            if (((Environment.Is64BitOperatingSystem == true) 
                        && (Environment.Is64BitProcess == false))) {
                loLdcommon.gcErrormessage = "64Bit Process is required";
                if ((loLdcommon.gcConn.State == ConnectionState.Open)) {
                    loLdcommon.gcConn.Close();
                }
            }
            // Starts empty so that a failure before any query text is built logs an empty string
            // instead of an unassigned value.
            cSql = string.Empty;
            try  {
                DataTable loTable_;
                DataTable loTable1_;
                DataTable loTable2_;
                int lnNoofpoastockssgbonds;
                string lcPoastrings;
                int I;
                string lcNsegsecpoastocks;
                string lcExpFilterStop;
                bool lpFirstrow;
                int lnIndex;
                // loTable2_ receives the firm setting row, loTable_ the stock-margin rows, and
                // loTable1_ the final result that is copied into tblDemvalue.
                loTable_ = new DataTable();
                loTable1_ = new DataTable();
                loTable2_ = new DataTable();
                cSql = string.Empty;
                // The first query is filtered by firm. The firm number is appended directly into
                // the text and followed by a single quote, the same pattern used for every firm
                // filter below.
                cSql = StringTable.Get(30307);
                cSql = (cSql + StringTable.Get(30322));
                cSql = (cSql + StringTable.Get(30385));
                cSql = (cSql + StringTable.Get(30460));
                cSql = (cSql + (StringTable.Get(30549) + (loLdcommon.gcFirmnumber + "\'")));
                // Assigning a new adapter to loLdcommon.moDataadapter replaces the previous one
                // held there. Each Fill below uses whichever adapter was assigned just before it.
                loLdcommon.moDataadapter = new OracleDataAdapter(cSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable2_);
                // The setting comes from the first row only. With no rows, Rows[0] throws, and a
                // database null makes Convert.ToInt16 throw. Both cases end in the general catch
                // with no result table. A value of 0 and a nonzero value take different paths in
                // the loop below and in the main query.
                lnNoofpoastockssgbonds = Convert.ToInt16(loTable2_.Rows[0]["Stop_Margin"]);
                // When tnPersonalpoastocks is 1, the NSE F&O code takes priority and the NSE
                // currency code is used only if the F&O code is null or empty. If both are empty,
                // no extra condition is added and the second query returns rows for the whole
                // firm.
                lcPoastrings = string.Empty;
                if ((tnPersonalpoastocks == 1)) {
                    if ((string.IsNullOrEmpty(tcNsefocode) == false)) {
                        lcPoastrings = (lcPoastrings + (StringTable.Get(52231) 
                                        + (tcNsefocode + "\'")));
                    }
                    else {
                        if ((string.IsNullOrEmpty(tcNsecurcode) == false)) {
                            lcPoastrings = (lcPoastrings + (StringTable.Get(52231) 
                                            + (tcNsecurcode + "\'")));
                        }
                    }
                }
                cSql = string.Empty;
                // The second query lists the firm's stock-margin rows, optionally narrowed by
                // lcPoastrings. Its rows drive both the loop below and the filter built when
                // tnPersonalpoastocks is 1.
                cSql = StringTable.Get(52272);
                cSql = (cSql + StringTable.Get(52333));
                cSql = (cSql + StringTable.Get(52410));
                cSql = (cSql + StringTable.Get(52519));
                cSql = (cSql + (StringTable.Get(52566) + (loLdcommon.gcFirmnumber + "\'")));
                cSql = (cSql + lcPoastrings);
                loLdcommon.moDataadapter = new OracleDataAdapter(cSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable_);
                // Remains empty if no row meets the conditions below. An empty value is still
                // inserted later into the filter built when tnPersonalpoastocks is 1.
                lcNsegsecpoastocks = string.Empty;
                // Scans every row, and the setting read above decides which test applies. Each
                // continue skips the remaining tests for that row, so a row matching one type is
                // not checked against the others. A later match overwrites an earlier one, so the
                // last qualifying row wins.
                for (I = 0; (I <= (loTable_.Rows.Count - 1)); I++) {
                    if ((lnNoofpoastockssgbonds == 0)) {
                        // With the setting at 0, a row qualifies when Esp_Punishment_Flag is
                        // anything other than Y and the trimmed Stock_Margin is at most three
                        // characters. The check uses the trimmed text, but the untrimmed value is
                        // what gets stored.
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == "S")) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) != "Y")) {
                                if ((Convert.ToString(loTable_.Rows[I]["Stock_Margin"]).Trim().Length <= 3)) {
                                    string cNsepoastocks = loTable_.Rows[I]["Stock_Margin"].ToString();
                                    continue;
                                }
                            }
                        }
                        // Only rows with type G feed lcNsegsecpoastocks on this path. Example:
                        // rows G " AB " flag N, then G "WXYZ" flag N. The first trims to two
                        // characters and is stored as " AB " with its spaces. The second trims to
                        // four characters and does not qualify, so the result stays " AB ".
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == "G")) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) != "Y")) {
                                if ((Convert.ToString(loTable_.Rows[I]["Stock_Margin"]).Trim().Length <= 3)) {
                                    lcNsegsecpoastocks = loTable_.Rows[I]["Stock_Margin"].ToString();
                                    continue;
                                }
                            }
                        }
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == "D")) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) != "Y")) {
                                if ((Convert.ToString(loTable_.Rows[I]["Stock_Margin"]).Trim().Length <= 3)) {
                                    string cNsedebtpoastocks = loTable_.Rows[I]["Stock_Margin"].ToString();
                                }
                            }
                        }
                    }
                    else {
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == StringTable.Get(52672))) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) == "Y")) {
                                string cNseespstock = loTable_.Rows[I]["Stock_Margin"].ToString();
                                continue;
                            }
                        }
                        // Only the second StringTable type code writes lcNsegsecpoastocks on the
                        // nonzero path. As above, the last qualifying row's Stock_Margin is kept.
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == StringTable.Get(52677))) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) == "Y")) {
                                lcNsegsecpoastocks = loTable_.Rows[I]["Stock_Margin"].ToString();
                                continue;
                            }
                        }
                        if ((Convert.ToString(loTable_.Rows[I]["SG_StockBonds"]) == StringTable.Get(52682))) {
                            if ((Convert.ToString(loTable_.Rows[I]["Esp_Punishment_Flag"]) == "Y")) {
                                string cNseespstock = loTable_.Rows[I]["Stock_Margin"].ToString();
                            }
                        }
                    }
                }
                // Empty unless tnPersonalpoastocks is 1. Both SQL families insert this value only
                // under that same flag, so an empty value is never appended.
                lcExpFilterStop = string.Empty;
                if ((tnPersonalpoastocks == 1)) {
                    lcExpFilterStop = (lcExpFilterStop + StringTable.Get(29180));
                    // lpFirstrow picks a different joining fragment for the first row than for the
                    // rest. For rows A, B, C the text is the opening fragment, then the first-row
                    // fragment with A', then the joining fragment with B' and again with C', then
                    // the closing fragment.
                    lpFirstrow = true;
                    for (lnIndex = 0; (lnIndex <= (loTable_.Rows.Count - 1)); lnIndex++) {
                        if ((lpFirstrow == true)) {
                            lcExpFilterStop = (lcExpFilterStop + (StringTable.Get(52687) 
                                            + (Convert.ToString(loTable_.Rows[lnIndex]["Stock_Margin"]) + "\'")));
                            lpFirstrow = false;
                        }
                        else {
                            lcExpFilterStop = (lcExpFilterStop + (StringTable.Get(52724) 
                                            + (Convert.ToString(loTable_.Rows[lnIndex]["Stock_Margin"]) + "\'")));
                        }
                    }
                    lcExpFilterStop = (lcExpFilterStop + StringTable.Get(11189));
                }
                // Assigns lcExpFilterStop afresh from lcNsegsecpoastocks, tcNsecurcode and
                // tcNsefocode, with the same separator fragment between each value. A null code
                // joins as empty text because string concatenation treats null as empty.
                if ((tnPersonalpoastocks == 1)) {
                    lcExpFilterStop = (StringTable.Get(215773) 
                                + (lcNsegsecpoastocks + (StringTable.Get(215818) 
                                + (tcNsecurcode + (StringTable.Get(215818) 
                                + (tcNsefocode + StringTable.Get(46672)))))));
                }
                // A tnMasterstockposition of 0 selects the first query family. Any other value
                // selects the second, much longer family built in the else branch.
                cSql = string.Empty;
                if ((tnMasterstockposition == 0)) {
                    cSql = (cSql + StringTable.Get(135156));
                    cSql = (cSql + StringTable.Get(135201));
                    cSql = (cSql + StringTable.Get(135266));
                    cSql = (cSql + StringTable.Get(135367));
                    cSql = (cSql + (StringTable.Get(135428) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(135509));
                    // The settlement number is inserted as plain text between its two fragments.
                    cSql = (cSql + (StringTable.Get(135590) + (tnSettlement.ToString() + StringTable.Get(8191))));
                    // Twelve exchange codes are listed in a fixed order: NSE F&O, NSE currency,
                    // BSE currency, BSE F&O, MCX currency, MCX F&O, the commodity codes for MCX,
                    // NCDEX, ICEX, NSE and BSE, and NMCE. The first uses its own prefix and the
                    // last its own suffix. An empty or null code still adds an entry with empty
                    // text, so each position is always present.
                    cSql = (cSql + (StringTable.Get(135661) + (tcNsefocode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcNsecurcode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcBsecurcode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcBsefocode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcMcxcurcode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcMcxfocode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcMcxcomexchange + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcNcdexcomexchange + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcIcexexchangecode + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcNsecomexchange + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcBsecomexchange + StringTable.Get(46600))));
                    cSql = (cSql + (StringTable.Get(135740) + (tcNmceexchange + StringTable.Get(46672))));
                    cSql = (cSql + StringTable.Get(46679));
                    cSql = (cSql + StringTable.Get(135819));
                    cSql = (cSql + StringTable.Get(81206));
                    cSql = (cSql + (StringTable.Get(47270) + (loLdcommon.gcFirmnumber + "\'")));
                    // Transaction-date filters use dd/MMM/yyyy. The firm-and-date pair repeats in
                    // three sub-blocks here, each with its own fragments.
                    cSql = (cSql + (StringTable.Get(47941) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(46679));
                    cSql = (cSql + StringTable.Get(135953));
                    cSql = (cSql + StringTable.Get(136076));
                    cSql = (cSql + (StringTable.Get(136173) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(136262) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(46679));
                    cSql = (cSql + StringTable.Get(136367));
                    cSql = (cSql + StringTable.Get(136509));
                    cSql = (cSql + (StringTable.Get(136643) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(136750) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(71513));
                    cSql = (cSql + StringTable.Get(227395));
                    cSql = (cSql + StringTable.Get(227434));
                    cSql = (cSql + StringTable.Get(227604));
                    cSql = (cSql + (StringTable.Get(227659) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(227724));
                    cSql = (cSql + StringTable.Get(227797));
                    cSql = (cSql + StringTable.Get(227892));
                    cSql = (cSql + StringTable.Get(227969));
                    cSql = (cSql + StringTable.Get(215944));
                    cSql = (cSql + StringTable.Get(228070));
                    cSql = (cSql + StringTable.Get(228159));
                    cSql = (cSql + StringTable.Get(228244));
                    cSql = (cSql + StringTable.Get(228359));
                    cSql = (cSql + StringTable.Get(228470));
                    cSql = (cSql + StringTable.Get(228595));
                    cSql = (cSql + StringTable.Get(228714));
                    cSql = (cSql + StringTable.Get(228837));
                    cSql = (cSql + StringTable.Get(228962));
                    cSql = (cSql + StringTable.Get(229104));
                    cSql = (cSql + StringTable.Get(229207));
                    cSql = (cSql + StringTable.Get(57381));
                    cSql = (cSql + StringTable.Get(229302));
                    cSql = (cSql + StringTable.Get(229542));
                    cSql = (cSql + StringTable.Get(229888));
                    // The two fragments are added only when tnEntireclients is 0. Any other value
                    // leaves them out.
                    if ((tnEntireclients == 0)) {
                        cSql = (cSql + StringTable.Get(229925));
                        cSql = (cSql + StringTable.Get(229980));
                    }
                    cSql = (cSql + StringTable.Get(76923));
                    cSql = (cSql + StringTable.Get(230079));
                    cSql = (cSql + StringTable.Get(230174));
                    cSql = (cSql + StringTable.Get(230267));
                    cSql = (cSql + StringTable.Get(230316));
                    cSql = (cSql + StringTable.Get(230429));
                    cSql = (cSql + StringTable.Get(230532));
                    // Adds one fragment when tnBenstocks is exactly 1.
                    if ((tnBenstocks == 1)) {
                        cSql = (cSql + StringTable.Get(230627));
                    }
                    cSql = (cSql + StringTable.Get(230700));
                    cSql = (cSql + (StringTable.Get(230771) + (loLdcommon.gcFirmnumber + "\'")));
                    // tdIllstartdate is written with the same date format and closing fragment as
                    // the other date filters.
                    cSql = (cSql + (StringTable.Get(230864) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(230975));
                    cSql = (cSql + StringTable.Get(231094));
                    cSql = (cSql + StringTable.Get(231133));
                    cSql = (cSql + StringTable.Get(231234));
                    cSql = (cSql + StringTable.Get(231327));
                    cSql = (cSql + StringTable.Get(231396));
                    cSql = (cSql + StringTable.Get(231493));
                    cSql = (cSql + StringTable.Get(231544));
                    cSql = (cSql + StringTable.Get(231657));
                    // tdMarketdate appears once in this part of the first family, and
                    // tdTransactiondate follows after another firm filter.
                    cSql = (cSql + (StringTable.Get(231754) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(231847));
                    cSql = (cSql + StringTable.Get(231914));
                    cSql = (cSql + StringTable.Get(232019));
                    cSql = (cSql + (StringTable.Get(232130) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(232193));
                    cSql = (cSql + StringTable.Get(232276));
                    cSql = (cSql + (StringTable.Get(232355) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(232440));
                    cSql = (cSql + StringTable.Get(109685));
                    // The two optional fragments are appended here in the order ignore-CUSA and
                    // then exclude-SEBI-MTF. The nonzero-setting block below reverses that order.
                    if ((tnIgnorecusaaccount == 1)) {
                        cSql = (cSql + StringTable.Get(232515));
                    }
                    if ((tnExcludeSebimtf == 1)) {
                        cSql = (cSql + StringTable.Get(55954));
                    }
                    cSql = (cSql + StringTable.Get(60967));
                    cSql = (cSql + StringTable.Get(222148));
                    cSql = (cSql + StringTable.Get(222333));
                    cSql = (cSql + StringTable.Get(232584));
                    cSql = (cSql + StringTable.Get(222496));
                    cSql = (cSql + StringTable.Get(232653));
                    // A setting of 0 finishes with three short fragments. Any other value appends
                    // a second large block that repeats many earlier fragments and brings in
                    // tdMtmFinancedate.
                    if ((lnNoofpoastockssgbonds == 0)) {
                        cSql = (cSql + StringTable.Get(56221));
                        cSql = (cSql + StringTable.Get(232732));
                        cSql = (cSql + StringTable.Get(232801));
                    }
                    else {
                        cSql = (cSql + StringTable.Get(56115));
                        cSql = (cSql + StringTable.Get(227892));
                        cSql = (cSql + StringTable.Get(227969));
                        cSql = (cSql + StringTable.Get(215944));
                        cSql = (cSql + StringTable.Get(228070));
                        cSql = (cSql + StringTable.Get(228159));
                        cSql = (cSql + StringTable.Get(228244));
                        cSql = (cSql + StringTable.Get(228359));
                        cSql = (cSql + StringTable.Get(228470));
                        cSql = (cSql + StringTable.Get(228595));
                        cSql = (cSql + StringTable.Get(228714));
                        cSql = (cSql + StringTable.Get(228837));
                        cSql = (cSql + StringTable.Get(228962));
                        cSql = (cSql + StringTable.Get(229104));
                        cSql = (cSql + StringTable.Get(229207));
                        cSql = (cSql + StringTable.Get(57381));
                        // This block uses the same tnEntireclients and tnBenstocks rules as the
                        // first part, with some fragments swapped for different ones.
                        cSql = (cSql + StringTable.Get(232858));
                        cSql = (cSql + StringTable.Get(233034));
                        cSql = (cSql + StringTable.Get(233135));
                        cSql = (cSql + StringTable.Get(233317));
                        cSql = (cSql + StringTable.Get(233368));
                        if ((tnEntireclients == 0)) {
                            cSql = (cSql + StringTable.Get(229925));
                            cSql = (cSql + StringTable.Get(229980));
                        }
                        cSql = (cSql + StringTable.Get(76923));
                        cSql = (cSql + StringTable.Get(230079));
                        cSql = (cSql + StringTable.Get(230174));
                        cSql = (cSql + StringTable.Get(233391));
                        cSql = (cSql + StringTable.Get(230316));
                        cSql = (cSql + StringTable.Get(230429));
                        cSql = (cSql + StringTable.Get(230532));
                        if ((tnBenstocks == 1)) {
                            cSql = (cSql + StringTable.Get(230627));
                        }
                        cSql = (cSql + StringTable.Get(233466));
                        cSql = (cSql + (StringTable.Get(230771) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(230864) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(230975));
                        cSql = (cSql + StringTable.Get(233575));
                        cSql = (cSql + StringTable.Get(233630));
                        cSql = (cSql + StringTable.Get(233729));
                        cSql = (cSql + StringTable.Get(231327));
                        cSql = (cSql + StringTable.Get(233820));
                        cSql = (cSql + StringTable.Get(233915));
                        cSql = (cSql + StringTable.Get(233994));
                        cSql = (cSql + StringTable.Get(234105));
                        cSql = (cSql + (StringTable.Get(234200) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(234291));
                        cSql = (cSql + StringTable.Get(231914));
                        cSql = (cSql + StringTable.Get(232019));
                        cSql = (cSql + (StringTable.Get(234348) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(232193));
                        cSql = (cSql + StringTable.Get(232276));
                        // Two date filters follow each other here: tdTransactiondate with one
                        // fragment, then tdMtmFinancedate with the fragment the first part used
                        // for the transaction date.
                        cSql = (cSql + (StringTable.Get(234409) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + (StringTable.Get(232355) + (tdMtmFinancedate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(109685));
                        // In this block the SEBI-MTF exclusion comes before fragment 234492 and
                        // the ignore-CUSA fragment comes after it.
                        if ((tnExcludeSebimtf == 1)) {
                            cSql = (cSql + StringTable.Get(55954));
                        }
                        cSql = (cSql + StringTable.Get(234492));
                        if ((tnIgnorecusaaccount == 1)) {
                            cSql = (cSql + StringTable.Get(232515));
                        }
                        cSql = (cSql + StringTable.Get(60967));
                        cSql = (cSql + StringTable.Get(222148));
                        cSql = (cSql + StringTable.Get(222333));
                        cSql = (cSql + StringTable.Get(232584));
                        cSql = (cSql + StringTable.Get(222496));
                        cSql = (cSql + StringTable.Get(234555));
                        if ((lnNoofpoastockssgbonds == 0)) {
                            cSql = (cSql + StringTable.Get(56221));
                            cSql = (cSql + StringTable.Get(64382));
                            cSql = (cSql + StringTable.Get(64401));
                        }
                    }
                }
                else {
                    // The second family starts here. tnBentopoolactualcr chooses fragments at
                    // three points. A value of 0 takes the first fragment each time. A value of 1
                    // takes the alternates and adds the block below. Any other value, for example
                    // 2, takes the alternate fragments at both choice points but skips the added
                    // block.
                    cSql = (cSql + StringTable.Get(184658));
                    cSql = (cSql + StringTable.Get(184693));
                    cSql = (cSql + StringTable.Get(184792));
                    cSql = (cSql + StringTable.Get(184889));
                    if ((tnBentopoolactualcr == 0)) {
                        cSql = (cSql + StringTable.Get(185111));
                    }
                    else {
                        cSql = (cSql + StringTable.Get(185238));
                    }
                    cSql = (cSql + StringTable.Get(185357));
                    cSql = (cSql + StringTable.Get(185458));
                    cSql = (cSql + StringTable.Get(185600));
                    // The first of four identical exchange-code blocks in this family, each added
                    // only when tnEntireclients is 0. They use the same twelve codes in the same
                    // order as the first family, with different prefixes.
                    if ((tnEntireclients == 0)) {
                        cSql = (cSql + StringTable.Get(185645));
                        cSql = (cSql + StringTable.Get(159691));
                        cSql = (cSql + (StringTable.Get(159754) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(159827));
                        cSql = (cSql + (StringTable.Get(159900) + (tnSettlement.ToString() + StringTable.Get(8191))));
                        cSql = (cSql + (StringTable.Get(159963) + (tcNsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxfocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNcdexcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcIcexexchangecode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNmceexchange + StringTable.Get(46672))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(135819));
                        cSql = (cSql + StringTable.Get(81206));
                        cSql = (cSql + (StringTable.Get(47270) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(47941) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(136367));
                        cSql = (cSql + StringTable.Get(136509));
                        cSql = (cSql + (StringTable.Get(136643) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(136750) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(206903));
                        cSql = (cSql + StringTable.Get(185764));
                    }
                    if ((tnBentopoolactualcr == 0)) {
                        cSql = (cSql + StringTable.Get(234608));
                    }
                    else {
                        cSql = (cSql + StringTable.Get(234679));
                    }
                    cSql = (cSql + StringTable.Get(186021));
                    cSql = (cSql + StringTable.Get(186153));
                    // tdMarketdate filter. The block that follows is added only when
                    // tnBentopoolactualcr is exactly 1.
                    cSql = (cSql + (StringTable.Get(186268) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    if ((tnBentopoolactualcr == 1)) {
                        cSql = (cSql + StringTable.Get(186379));
                        cSql = (cSql + StringTable.Get(186488));
                        cSql = (cSql + StringTable.Get(186599));
                        cSql = (cSql + StringTable.Get(186698));
                        cSql = (cSql + StringTable.Get(186793));
                        cSql = (cSql + StringTable.Get(186888));
                        cSql = (cSql + StringTable.Get(186985));
                        cSql = (cSql + StringTable.Get(187090));
                        cSql = (cSql + StringTable.Get(187238));
                        cSql = (cSql + StringTable.Get(187337));
                        cSql = (cSql + StringTable.Get(187477));
                        cSql = (cSql + StringTable.Get(187667));
                        cSql = (cSql + StringTable.Get(187778));
                        cSql = (cSql + StringTable.Get(187926));
                        cSql = (cSql + StringTable.Get(188096));
                        cSql = (cSql + StringTable.Get(188304));
                        // Here the firm number and transaction date are closed by StringTable
                        // fragments instead of a bare quote, so they sit in a different syntactic
                        // position than the other firm and date filters.
                        cSql = (cSql + (StringTable.Get(188391) + (loLdcommon.gcFirmnumber + StringTable.Get(45845))));
                        cSql = (cSql + StringTable.Get(188474));
                        cSql = (cSql + StringTable.Get(188599));
                        cSql = (cSql + StringTable.Get(188729));
                        cSql = (cSql + StringTable.Get(188869));
                        cSql = (cSql + (StringTable.Get(188990) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(157421))));
                        cSql = (cSql + StringTable.Get(189097));
                        cSql = (cSql + StringTable.Get(189196));
                        cSql = (cSql + StringTable.Get(142804));
                        cSql = (cSql + StringTable.Get(189287));
                        cSql = (cSql + StringTable.Get(189368));
                        cSql = (cSql + StringTable.Get(189457));
                        cSql = (cSql + StringTable.Get(189534));
                        cSql = (cSql + StringTable.Get(189603));
                        cSql = (cSql + StringTable.Get(189670));
                        cSql = (cSql + StringTable.Get(189709));
                        cSql = (cSql + StringTable.Get(189899));
                        cSql = (cSql + StringTable.Get(189996));
                        cSql = (cSql + StringTable.Get(190085));
                        cSql = (cSql + StringTable.Get(190174));
                        cSql = (cSql + StringTable.Get(190277));
                    }
                    cSql = (cSql + StringTable.Get(190374));
                    cSql = (cSql + (StringTable.Get(190457) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(190560) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(190681));
                    cSql = (cSql + StringTable.Get(190782));
                    cSql = (cSql + StringTable.Get(207668));
                    cSql = (cSql + StringTable.Get(191078));
                    cSql = (cSql + StringTable.Get(191242));
                    cSql = (cSql + StringTable.Get(191416));
                    cSql = (cSql + StringTable.Get(191616));
                    cSql = (cSql + StringTable.Get(191687));
                    cSql = (cSql + StringTable.Get(191861));
                    cSql = (cSql + StringTable.Get(192017));
                    cSql = (cSql + StringTable.Get(192179));
                    cSql = (cSql + StringTable.Get(192371));
                    // tdTransactiondate and the firm number appear twice in this stretch with the
                    // same pair of fragments. The text between them differs slightly.
                    cSql = (cSql + (StringTable.Get(192498) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(192660) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(192877));
                    cSql = (cSql + StringTable.Get(193004));
                    cSql = (cSql + StringTable.Get(193127));
                    cSql = (cSql + StringTable.Get(193208));
                    cSql = (cSql + StringTable.Get(193348));
                    cSql = (cSql + StringTable.Get(193504));
                    cSql = (cSql + StringTable.Get(193666));
                    cSql = (cSql + StringTable.Get(193858));
                    cSql = (cSql + (StringTable.Get(194014) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(194174) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(194312));
                    cSql = (cSql + StringTable.Get(194484));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(194648));
                    cSql = (cSql + StringTable.Get(194755));
                    cSql = (cSql + StringTable.Get(194917));
                    cSql = (cSql + StringTable.Get(194994));
                    cSql = (cSql + StringTable.Get(195128));
                    cSql = (cSql + StringTable.Get(195292));
                    cSql = (cSql + StringTable.Get(195442));
                    cSql = (cSql + StringTable.Get(195584));
                    cSql = (cSql + StringTable.Get(195637));
                    cSql = (cSql + StringTable.Get(195750));
                    cSql = (cSql + StringTable.Get(195855));
                    cSql = (cSql + StringTable.Get(195906));
                    cSql = (cSql + StringTable.Get(196017));
                    cSql = (cSql + StringTable.Get(196120));
                    cSql = (cSql + StringTable.Get(196221));
                    cSql = (cSql + (StringTable.Get(196316) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(202682));
                    cSql = (cSql + StringTable.Get(208539));
                    cSql = (cSql + StringTable.Get(208656));
                    cSql = (cSql + (StringTable.Get(196651) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(196728));
                    cSql = (cSql + StringTable.Get(196819));
                    // tdBentopooldate and tdBentopoolenddate enter the text only here and at no
                    // other point.
                    cSql = (cSql + (StringTable.Get(196912) + (tdBentopooldate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(197007) + (tdBentopoolenddate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + StringTable.Get(197102));
                    // When tnPersonalpoastocks is 1, the filter from above is inserted after
                    // fragment 8191 with every occurrence of one fragment replaced by another.
                    // Replace returns a new string, so lcExpFilterStop itself is unchanged and the
                    // same replacement applies again at the second insertion point.
                    if ((tnPersonalpoastocks == 1)) {
                        cSql = (cSql + (StringTable.Get(8191) + lcExpFilterStop.Replace(StringTable.Get(197173), StringTable.Get(197204))));
                    }
                    cSql = (cSql + StringTable.Get(197233));
                    if ((tnExcludeSebimtf == 1)) {
                        cSql = (cSql + StringTable.Get(197302));
                    }
                    cSql = (cSql + StringTable.Get(149383));
                    cSql = (cSql + StringTable.Get(197393));
                    cSql = (cSql + StringTable.Get(197466));
                    cSql = (cSql + StringTable.Get(197535));
                    cSql = (cSql + StringTable.Get(197572));
                    cSql = (cSql + StringTable.Get(197665));
                    cSql = (cSql + StringTable.Get(197867));
                    cSql = (cSql + StringTable.Get(185111));
                    cSql = (cSql + StringTable.Get(198081));
                    cSql = (cSql + StringTable.Get(198319));
                    cSql = (cSql + StringTable.Get(198461));
                    // The second exchange-code block. It is identical to the first apart from its
                    // leading and trailing fragments.
                    if ((tnEntireclients == 0)) {
                        cSql = (cSql + StringTable.Get(198508));
                        cSql = (cSql + StringTable.Get(159691));
                        cSql = (cSql + (StringTable.Get(159754) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(159827));
                        cSql = (cSql + (StringTable.Get(159900) + (tnSettlement.ToString() + StringTable.Get(8191))));
                        cSql = (cSql + (StringTable.Get(159963) + (tcNsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxfocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNcdexcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcIcexexchangecode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNmceexchange + StringTable.Get(46672))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(135819));
                        cSql = (cSql + StringTable.Get(81206));
                        cSql = (cSql + (StringTable.Get(47270) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(47941) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(136367));
                        cSql = (cSql + StringTable.Get(136509));
                        cSql = (cSql + (StringTable.Get(136643) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(136750) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(160105));
                        cSql = (cSql + StringTable.Get(198625));
                    }
                    cSql = (cSql + StringTable.Get(198736));
                    cSql = (cSql + StringTable.Get(198801));
                    cSql = (cSql + (StringTable.Get(198935) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(199040));
                    // Adds a firm-filtered sub-block when tnLasPoastock is exactly 1. The same
                    // pattern repeats later with one different fragment.
                    if ((tnLasPoastock == 1)) {
                        cSql = (cSql + StringTable.Get(199157));
                        cSql = (cSql + (StringTable.Get(199212) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(199295));
                        cSql = (cSql + StringTable.Get(199410));
                    }
                    cSql = (cSql + StringTable.Get(145164));
                    cSql = (cSql + (StringTable.Get(145249) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(145354) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(145477));
                    cSql = (cSql + StringTable.Get(199505));
                    cSql = (cSql + StringTable.Get(199645));
                    cSql = (cSql + StringTable.Get(199815));
                    cSql = (cSql + StringTable.Get(199981));
                    cSql = (cSql + StringTable.Get(200157));
                    cSql = (cSql + StringTable.Get(200359));
                    cSql = (cSql + StringTable.Get(200432));
                    cSql = (cSql + StringTable.Get(200608));
                    cSql = (cSql + StringTable.Get(200778));
                    cSql = (cSql + StringTable.Get(200954));
                    cSql = (cSql + StringTable.Get(201160));
                    cSql = (cSql + (StringTable.Get(201302) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(201478) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(201630));
                    cSql = (cSql + StringTable.Get(201723));
                    cSql = (cSql + StringTable.Get(193004));
                    cSql = (cSql + StringTable.Get(193127));
                    cSql = (cSql + StringTable.Get(193208));
                    cSql = (cSql + StringTable.Get(193348));
                    cSql = (cSql + StringTable.Get(193504));
                    cSql = (cSql + StringTable.Get(193666));
                    cSql = (cSql + StringTable.Get(193858));
                    cSql = (cSql + (StringTable.Get(194014) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(194174) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(194312));
                    cSql = (cSql + StringTable.Get(194484));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(194648));
                    cSql = (cSql + StringTable.Get(194755));
                    cSql = (cSql + StringTable.Get(194917));
                    cSql = (cSql + StringTable.Get(194994));
                    cSql = (cSql + StringTable.Get(195128));
                    cSql = (cSql + StringTable.Get(201865));
                    cSql = (cSql + StringTable.Get(202017));
                    cSql = (cSql + StringTable.Get(234754));
                    cSql = (cSql + StringTable.Get(202218));
                    cSql = (cSql + StringTable.Get(202337));
                    cSql = (cSql + StringTable.Get(234819));
                    cSql = (cSql + StringTable.Get(202448));
                    cSql = (cSql + StringTable.Get(202569));
                    cSql = (cSql + StringTable.Get(208458));
                    cSql = (cSql + StringTable.Get(202741));
                    cSql = (cSql + StringTable.Get(202866));
                    cSql = (cSql + (StringTable.Get(202998) + (loLdcommon.gcFirmnumber + "\'")));
                    // tdPoadate filter. The following fragment depends on
                    // tnIgnoreMarginbenefitflag being 0, and that test appears only in this
                    // segment and not in the parallel segment built later.
                    cSql = (cSql + (StringTable.Get(203083) + (tdPoadate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    if ((tnIgnoreMarginbenefitflag == 0)) {
                        cSql = (cSql + StringTable.Get(234888));
                    }
                    // The SEBI-MTF exclusion fragment 203180 is used at three points in this
                    // family when tnExcludeSebimtf is 1, alongside the different fragment 197302
                    // used earlier.
                    if ((tnExcludeSebimtf == 1)) {
                        cSql = (cSql + StringTable.Get(203180));
                    }
                    cSql = (cSql + StringTable.Get(142804));
                    cSql = (cSql + StringTable.Get(203275));
                    cSql = (cSql + StringTable.Get(203352));
                    cSql = (cSql + StringTable.Get(203427));
                    cSql = (cSql + StringTable.Get(203450));
                    cSql = (cSql + StringTable.Get(203559));
                    cSql = (cSql + StringTable.Get(197867));
                    cSql = (cSql + StringTable.Get(185111));
                    cSql = (cSql + StringTable.Get(203791));
                    cSql = (cSql + StringTable.Get(198319));
                    cSql = (cSql + StringTable.Get(204056));
                    // The third exchange-code block. This segment mirrors the one started above
                    // but uses its own fragments for the positions that differ.
                    if ((tnEntireclients == 0)) {
                        cSql = (cSql + StringTable.Get(198508));
                        cSql = (cSql + StringTable.Get(159691));
                        cSql = (cSql + (StringTable.Get(159754) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(159827));
                        cSql = (cSql + (StringTable.Get(159900) + (tnSettlement.ToString() + StringTable.Get(8191))));
                        cSql = (cSql + (StringTable.Get(159963) + (tcNsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxfocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNcdexcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcIcexexchangecode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNmceexchange + StringTable.Get(46672))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(135819));
                        cSql = (cSql + StringTable.Get(81206));
                        cSql = (cSql + (StringTable.Get(47270) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(47941) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(136367));
                        cSql = (cSql + StringTable.Get(136509));
                        cSql = (cSql + (StringTable.Get(136643) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(136750) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(160105));
                        cSql = (cSql + StringTable.Get(204115));
                    }
                    cSql = (cSql + StringTable.Get(198736));
                    cSql = (cSql + StringTable.Get(204245));
                    cSql = (cSql + (StringTable.Get(198935) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(204393));
                    if ((tnLasPoastock == 1)) {
                        cSql = (cSql + StringTable.Get(199157));
                        cSql = (cSql + (StringTable.Get(199212) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(204527));
                        cSql = (cSql + StringTable.Get(199410));
                    }
                    cSql = (cSql + StringTable.Get(145164));
                    cSql = (cSql + (StringTable.Get(145249) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(145354) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(145477));
                    cSql = (cSql + StringTable.Get(204661));
                    cSql = (cSql + StringTable.Get(199645));
                    cSql = (cSql + StringTable.Get(199815));
                    cSql = (cSql + StringTable.Get(199981));
                    cSql = (cSql + StringTable.Get(200157));
                    cSql = (cSql + StringTable.Get(200359));
                    cSql = (cSql + StringTable.Get(200432));
                    cSql = (cSql + StringTable.Get(200608));
                    cSql = (cSql + StringTable.Get(200778));
                    cSql = (cSql + StringTable.Get(200954));
                    cSql = (cSql + StringTable.Get(201160));
                    cSql = (cSql + (StringTable.Get(201302) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(201478) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(201630));
                    cSql = (cSql + StringTable.Get(201723));
                    cSql = (cSql + StringTable.Get(193004));
                    cSql = (cSql + StringTable.Get(193127));
                    cSql = (cSql + StringTable.Get(193208));
                    cSql = (cSql + StringTable.Get(193348));
                    cSql = (cSql + StringTable.Get(193504));
                    cSql = (cSql + StringTable.Get(193666));
                    cSql = (cSql + StringTable.Get(193858));
                    cSql = (cSql + (StringTable.Get(194014) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(194174) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(194312));
                    cSql = (cSql + StringTable.Get(194484));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(194648));
                    cSql = (cSql + StringTable.Get(194755));
                    cSql = (cSql + StringTable.Get(194917));
                    cSql = (cSql + StringTable.Get(194994));
                    cSql = (cSql + StringTable.Get(195128));
                    cSql = (cSql + StringTable.Get(204817));
                    cSql = (cSql + StringTable.Get(204987));
                    cSql = (cSql + StringTable.Get(234754));
                    cSql = (cSql + StringTable.Get(205153));
                    cSql = (cSql + StringTable.Get(205287));
                    cSql = (cSql + StringTable.Get(234819));
                    cSql = (cSql + StringTable.Get(205417));
                    cSql = (cSql + StringTable.Get(205553));
                    cSql = (cSql + StringTable.Get(208458));
                    cSql = (cSql + StringTable.Get(205683));
                    cSql = (cSql + StringTable.Get(205823));
                    cSql = (cSql + (StringTable.Get(205967) + (loLdcommon.gcFirmnumber + "\'")));
                    // The second tdPoadate filter. This segment has no margin-benefit condition.
                    cSql = (cSql + (StringTable.Get(206066) + (tdPoadate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    if ((tnExcludeSebimtf == 1)) {
                        cSql = (cSql + StringTable.Get(203180));
                    }
                    cSql = (cSql + StringTable.Get(142804));
                    cSql = (cSql + StringTable.Get(206177));
                    cSql = (cSql + StringTable.Get(206272));
                    cSql = (cSql + StringTable.Get(206363));
                    cSql = (cSql + StringTable.Get(206372));
                    cSql = (cSql + StringTable.Get(184693));
                    cSql = (cSql + StringTable.Get(184792));
                    cSql = (cSql + StringTable.Get(184889));
                    cSql = (cSql + StringTable.Get(206405));
                    cSql = (cSql + StringTable.Get(206541));
                    cSql = (cSql + StringTable.Get(206668));
                    cSql = (cSql + StringTable.Get(206854));
                    // The fourth exchange-code block, with the same framing fragments as the first
                    // one in this family.
                    if ((tnEntireclients == 0)) {
                        cSql = (cSql + StringTable.Get(185645));
                        cSql = (cSql + StringTable.Get(159691));
                        cSql = (cSql + (StringTable.Get(159754) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + StringTable.Get(159827));
                        cSql = (cSql + (StringTable.Get(159900) + (tnSettlement.ToString() + StringTable.Get(8191))));
                        cSql = (cSql + (StringTable.Get(159963) + (tcNsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsefocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcurcode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxfocode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcMcxcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNcdexcomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcIcexexchangecode + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcBsecomexchange + StringTable.Get(46600))));
                        cSql = (cSql + (StringTable.Get(160034) + (tcNmceexchange + StringTable.Get(46672))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(135819));
                        cSql = (cSql + StringTable.Get(81206));
                        cSql = (cSql + (StringTable.Get(47270) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(47941) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(46679));
                        cSql = (cSql + StringTable.Get(136367));
                        cSql = (cSql + StringTable.Get(136509));
                        cSql = (cSql + (StringTable.Get(136643) + (loLdcommon.gcFirmnumber + "\'")));
                        cSql = (cSql + (StringTable.Get(136750) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                        cSql = (cSql + StringTable.Get(206903));
                        cSql = (cSql + StringTable.Get(185764));
                    }
                    cSql = (cSql + StringTable.Get(206936));
                    cSql = (cSql + StringTable.Get(206999));
                    cSql = (cSql + StringTable.Get(207124));
                    cSql = (cSql + StringTable.Get(207239));
                    // tnBenstocks adds a fragment in this family too, at a single point.
                    if ((tnBenstocks == 1)) {
                        cSql = (cSql + StringTable.Get(207346));
                    }
                    cSql = (cSql + StringTable.Get(145164));
                    cSql = (cSql + (StringTable.Get(207431) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + (StringTable.Get(145354) + (tdIllstartdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(145477));
                    cSql = (cSql + StringTable.Get(207536));
                    cSql = (cSql + StringTable.Get(207668));
                    cSql = (cSql + StringTable.Get(191078));
                    cSql = (cSql + StringTable.Get(191242));
                    cSql = (cSql + StringTable.Get(191416));
                    cSql = (cSql + StringTable.Get(191616));
                    cSql = (cSql + StringTable.Get(191687));
                    cSql = (cSql + StringTable.Get(191861));
                    cSql = (cSql + StringTable.Get(192017));
                    cSql = (cSql + StringTable.Get(192179));
                    cSql = (cSql + StringTable.Get(192371));
                    cSql = (cSql + (StringTable.Get(192498) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(192660) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(192877));
                    cSql = (cSql + StringTable.Get(193004));
                    cSql = (cSql + StringTable.Get(193127));
                    cSql = (cSql + StringTable.Get(193208));
                    cSql = (cSql + StringTable.Get(193348));
                    cSql = (cSql + StringTable.Get(193504));
                    cSql = (cSql + StringTable.Get(193666));
                    cSql = (cSql + StringTable.Get(193858));
                    cSql = (cSql + (StringTable.Get(194014) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(55081))));
                    cSql = (cSql + (StringTable.Get(194174) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(194312));
                    cSql = (cSql + StringTable.Get(194484));
                    cSql = (cSql + StringTable.Get(192798));
                    cSql = (cSql + StringTable.Get(194648));
                    cSql = (cSql + StringTable.Get(194755));
                    cSql = (cSql + StringTable.Get(194917));
                    cSql = (cSql + StringTable.Get(194994));
                    cSql = (cSql + StringTable.Get(195128));
                    cSql = (cSql + StringTable.Get(195292));
                    cSql = (cSql + StringTable.Get(195442));
                    cSql = (cSql + StringTable.Get(195584));
                    cSql = (cSql + StringTable.Get(207836));
                    cSql = (cSql + StringTable.Get(207949));
                    cSql = (cSql + StringTable.Get(208054));
                    cSql = (cSql + StringTable.Get(208119));
                    cSql = (cSql + StringTable.Get(208244));
                    // tdMarketdate and tdTransactiondate filters for the last segment, followed by
                    // optional fragments for ignore-CUSA, the personal POA filter and the SEBI-MTF
                    // exclusion, in that order.
                    cSql = (cSql + (StringTable.Get(208353) + (tdMarketdate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(208458));
                    cSql = (cSql + StringTable.Get(208539));
                    cSql = (cSql + StringTable.Get(208656));
                    cSql = (cSql + (StringTable.Get(196651) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(208779));
                    cSql = (cSql + StringTable.Get(208876));
                    cSql = (cSql + (StringTable.Get(208969) + (tdTransactiondate.ToString("dd/MMM/yyyy") + StringTable.Get(29640))));
                    cSql = (cSql + StringTable.Get(209068));
                    cSql = (cSql + StringTable.Get(209157));
                    if ((tnIgnorecusaaccount == 1)) {
                        cSql = (cSql + StringTable.Get(209202));
                    }
                    if ((tnPersonalpoastocks == 1)) {
                        cSql = (cSql + (StringTable.Get(8191) + lcExpFilterStop.Replace(StringTable.Get(197173), StringTable.Get(197204))));
                    }
                    if ((tnExcludeSebimtf == 1)) {
                        cSql = (cSql + StringTable.Get(203180));
                    }
                    cSql = (cSql + StringTable.Get(142804));
                    cSql = (cSql + StringTable.Get(209431));
                    cSql = (cSql + StringTable.Get(209506));
                    cSql = (cSql + StringTable.Get(209575));
                    cSql = (cSql + StringTable.Get(209733));
                    cSql = (cSql + StringTable.Get(234989));
                    cSql = (cSql + StringTable.Get(235064));
                    cSql = (cSql + StringTable.Get(235149));
                    cSql = (cSql + StringTable.Get(235234));
                    cSql = (cSql + StringTable.Get(235319));
                    cSql = (cSql + StringTable.Get(235402));
                    cSql = (cSql + StringTable.Get(235489));
                    cSql = (cSql + StringTable.Get(235572));
                    cSql = (cSql + StringTable.Get(235651));
                    cSql = (cSql + StringTable.Get(235760));
                    cSql = (cSql + StringTable.Get(235865));
                    cSql = (cSql + StringTable.Get(235984));
                    cSql = (cSql + StringTable.Get(236097));
                    cSql = (cSql + StringTable.Get(236214));
                    cSql = (cSql + StringTable.Get(236333));
                    // The run of fragments from 68824 through 237182 is appended twice in a row.
                    // Only the fragment after each run differs.
                    cSql = (cSql + StringTable.Get(68824));
                    cSql = (cSql + StringTable.Get(236469));
                    cSql = (cSql + StringTable.Get(236603));
                    cSql = (cSql + StringTable.Get(236656));
                    cSql = (cSql + StringTable.Get(236842));
                    cSql = (cSql + StringTable.Get(236949));
                    cSql = (cSql + StringTable.Get(237008));
                    cSql = (cSql + StringTable.Get(237131));
                    cSql = (cSql + StringTable.Get(69033));
                    cSql = (cSql + StringTable.Get(237182));
                    cSql = (cSql + StringTable.Get(237273));
                    cSql = (cSql + StringTable.Get(68824));
                    cSql = (cSql + StringTable.Get(236469));
                    cSql = (cSql + StringTable.Get(236603));
                    cSql = (cSql + StringTable.Get(236656));
                    cSql = (cSql + StringTable.Get(236842));
                    cSql = (cSql + StringTable.Get(236949));
                    cSql = (cSql + StringTable.Get(237008));
                    cSql = (cSql + StringTable.Get(237131));
                    cSql = (cSql + StringTable.Get(69033));
                    cSql = (cSql + StringTable.Get(237182));
                    cSql = (cSql + StringTable.Get(237338));
                    cSql = (cSql + StringTable.Get(237459));
                    cSql = (cSql + StringTable.Get(237498));
                    cSql = (cSql + StringTable.Get(237569));
                    cSql = (cSql + StringTable.Get(237682));
                    cSql = (cSql + StringTable.Get(237803));
                    cSql = (cSql + StringTable.Get(237868));
                    cSql = (cSql + StringTable.Get(238034));
                    cSql = (cSql + StringTable.Get(238212));
                    // Three firm filters close the family, each using its own prefix fragment.
                    cSql = (cSql + (StringTable.Get(238279) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(238354));
                    cSql = (cSql + StringTable.Get(238455));
                    cSql = (cSql + StringTable.Get(238498));
                    cSql = (cSql + StringTable.Get(238652));
                    cSql = (cSql + (StringTable.Get(238729) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(238816));
                    cSql = (cSql + StringTable.Get(238919));
                    cSql = (cSql + StringTable.Get(239055));
                    cSql = (cSql + StringTable.Get(239152));
                    cSql = (cSql + (StringTable.Get(239223) + (loLdcommon.gcFirmnumber + "\'")));
                    cSql = (cSql + StringTable.Get(239300));
                    cSql = (cSql + StringTable.Get(239423));
                    cSql = (cSql + StringTable.Get(239482));
                    cSql = (cSql + StringTable.Get(239545));
                    cSql = (cSql + StringTable.Get(239608));
                    cSql = (cSql + StringTable.Get(239545));
                    cSql = (cSql + StringTable.Get(239608));
                    cSql = (cSql + StringTable.Get(239671));
                    cSql = (cSql + StringTable.Get(239736));
                    cSql = (cSql + StringTable.Get(239799));
                    cSql = (cSql + StringTable.Get(239856));
                    cSql = (cSql + StringTable.Get(239943));
                    cSql = (cSql + StringTable.Get(240032));
                    cSql = (cSql + StringTable.Get(240125));
                    cSql = (cSql + StringTable.Get(240218));
                    cSql = (cSql + StringTable.Get(240313));
                    cSql = (cSql + StringTable.Get(240410));
                    cSql = (cSql + StringTable.Get(240513));
                    cSql = (cSql + StringTable.Get(240530));
                }
                // The final query does not use gcConn. It gets a connection string built from
                // StringTable pieces and gcSqlsource, gcUserid and gcPassword. The same adapter
                // object is stored in both loDataadapter and loLdcommon.moDataadapter.
                loDataadapter = loLdcommon.moDataadapter = new OracleDataAdapter(cSql, (StringTable.Get(164516) 
                                    + (loLdcommon.gcSqlsource + (StringTable.Get(164541) 
                                    + (loLdcommon.gcUserid 
                                    + (StringTable.Get(164560) + (loLdcommon.gcPassword + StringTable.Get(164581))))))));
                // The finally block disposes the adapter whether or not Fill succeeds. A failing
                // Fill still reaches the outer catch, where cSql holds the full query text.
                try  {
                    loLdcommon.moDataadapter.Fill(loTable1_);
                }
                finally {
                    loDataadapter.Dispose();
                }
                // Copy produces a separate table with the same structure and rows, so tblDemvalue
                // stays usable after loTable1_ is disposed on the next lines.
                tblDemvalue = loTable1_.Copy();
                loTable_.Dispose();
                loTable_ = null;
                loTable2_.Dispose();
                loTable2_ = null;
                loTable1_.Dispose();
                loTable1_ = null;
                cSql = null;
                // Replaces any message set earlier, including the connection and 64-bit messages,
                // so callers see this text whenever the query completes.
                loLdcommon.gcErrormessage = "Successfully Completed";
            }
            catch (System.Threading.ThreadAbortException ex) {
                // Logs the message as it stood when the abort happened, because this handler does
                // not update gcErrormessage. At the end of the catch block the runtime raises
                // ThreadAbortException again, so the abort continues after logging.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, string.Empty, StringTable.Get(8191), StringTable.Get(164682));
            }
            catch (System.Data.OperationAbortedException ex) {
                // Logs an aborted data operation in the same way as a thread abort, leaving
                // gcErrormessage unchanged.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, string.Empty, StringTable.Get(8191), StringTable.Get(164682));
            }
            catch (System.Exception ex) {
                // Gets a line number from the stack trace. It checks the trace against one pattern
                // and, if the match starts after position 0, parses the first run of digits found
                // six characters past a marker. If the marker is missing, IndexOf returns -1 and
                // parsing starts at index 5. If there is no match or no digits, lnLinenumber stays
                // 0.
                int lnLinenumber = 0;
                if ((Regex.IsMatch(ex.StackTrace, StringTable.Get(30175)) == true)) {
                    if ((Regex.Match(ex.StackTrace, StringTable.Get(30175)).Index > 0)) {
                        int.TryParse(Regex.Match(ex.StackTrace.Substring((ex.StackTrace.IndexOf(StringTable.Get(30186), 0) + 6)), @"\d+").Value, out lnLinenumber);
                    }
                }
                // The message holds the exception text, then Environment.NewLine and the method
                // name, then a literal \n and the line number, for example "Line Number:0" when no
                // number was found.
                loLdcommon.gcErrormessage = ("Unhandled Exception:" 
                            + (ex.Message + (Environment.NewLine + ("Error Method:" 
                                        + (MethodBase.GetCurrentMethod().Name + ("\nLine Number:" 
                                                    + lnLinenumber.ToString()))))));
                // Logs the stack trace and message together with the firm number, the user id and
                // the query text as far as it had been built.
                loLdcommon.WriteToErrorLog(StringTable.Get(240595), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, cSql);
                // Closes the shared connection after a failure so that it is not left open.
                if ((loLdcommon.gcConn.State == ConnectionState.Open)) {
                    loLdcommon.gcConn.Close();
                }
            }
        }
    }
}
