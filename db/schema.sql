-- The tables and procedures that the working jobs use, in their plainest form, for the
-- PostgreSQL database that stands in for Oracle. db/start.sh loads it; it is safe to load again.

-- Asianbtstexport lists the import files whose File_header is 0, in Importnum order.
CREATE TABLE IF NOT EXISTS imp_master (
    importnum integer PRIMARY KEY,
    file_name varchar(100) NOT NULL,
    is_excel integer NOT NULL DEFAULT 0,
    padded_width integer NOT NULL DEFAULT 0,
    file_header integer NOT NULL DEFAULT 0
);

-- The firm's settings; globalmarginsave reads col1 of FUNC9270 to pick its line layout.
CREATE TABLE IF NOT EXISTS cld_env (
    pk_no integer PRIMARY KEY,
    firmnumber varchar(10) NOT NULL,
    colname varchar(30) NOT NULL,
    col1 numeric
);

-- The lines of the global margin file last loaded for a firm and financial year, each as its
-- caret-separated fields.
CREATE TABLE IF NOT EXISTS xmlbasedgmr (
    firmnumber varchar(10) NOT NULL,
    financialyear varchar(9) NOT NULL,
    lineno integer NOT NULL,
    fields text[] NOT NULL,
    PRIMARY KEY (firmnumber, financialyear, lineno)
);

-- Loads the uploaded file pcfilename from the server's directory pcdirectory in place of the
-- firm's rows for the financial year.
CREATE OR REPLACE PROCEDURE pro_xmlbasedgmr(pcfirmnumber text, pcfinancialyear text, pcfilename text, pcdirectory text)
LANGUAGE sql AS $$
    DELETE FROM xmlbasedgmr WHERE firmnumber = trim(pcfirmnumber) AND financialyear = trim(pcfinancialyear);
    INSERT INTO xmlbasedgmr (firmnumber, financialyear, lineno, fields)
    SELECT trim(pcfirmnumber), trim(pcfinancialyear), lnlineno, string_to_array(lcline, '^')
    FROM regexp_split_to_table(pg_read_file(rtrim(pcdirectory, ' /') || '/' || trim(pcfilename)), E'\r?\n') WITH ORDINALITY AS loline(lcline, lnlineno)
    WHERE lcline <> '';
$$;

CREATE SCHEMA IF NOT EXISTS contractsettlement;

-- Each member's opening balances for a firm and date.
CREATE TABLE IF NOT EXISTS contractsettlement.opening_ledger (
    firmnumber varchar(10) NOT NULL,
    memberaccno varchar(20) NOT NULL,
    transactiondate date NOT NULL,
    memberbalance double precision NOT NULL,
    poabalance double precision NOT NULL,
    brokerbalance double precision NOT NULL,
    effbalance double precision NOT NULL,
    creditlimit double precision NOT NULL,
    PRIMARY KEY (firmnumber, memberaccno, transactiondate)
);

-- Clears the firm's opening balances for the date before the day's rows are loaded.
CREATE OR REPLACE PROCEDURE contractsettlement.btstclosingbalance(pnfirmnumber text, pdtransactiondate timestamp)
LANGUAGE sql AS $$
    DELETE FROM contractsettlement.opening_ledger
    WHERE firmnumber = trim(pnfirmnumber) AND transactiondate = pdtransactiondate::date;
$$;

-- Records one member's opening balances for the firm and date, replacing any row already there.
CREATE OR REPLACE PROCEDURE contractsettlement.update_opening_ledger(pnfirmnumber text, pcmemberaccno text, pdtransactiondate timestamp,
    pnmemberbalance double precision, pnpoabalance double precision, pnbrokerbalance double precision, pneffbal double precision, pncreditlimit double precision)
LANGUAGE sql AS $$
    INSERT INTO contractsettlement.opening_ledger
        (firmnumber, memberaccno, transactiondate, memberbalance, poabalance, brokerbalance, effbalance, creditlimit)
    VALUES (trim(pnfirmnumber), trim(pcmemberaccno), pdtransactiondate::date, pnmemberbalance, pnpoabalance, pnbrokerbalance, pneffbal, pncreditlimit)
    ON CONFLICT (firmnumber, memberaccno, transactiondate) DO UPDATE SET
        memberbalance = EXCLUDED.memberbalance,
        poabalance = EXCLUDED.poabalance,
        brokerbalance = EXCLUDED.brokerbalance,
        effbalance = EXCLUDED.effbalance,
        creditlimit = EXCLUDED.creditlimit;
$$;

-- The contape rows that Ledgerbalance counts and reads for a firm, with the columns it reads
-- before its report query.
CREATE TABLE IF NOT EXISTS gtmp_fineqcontape (
    firmno varchar(10),
    commoncurcode varchar(20),
    commoncurtype varchar(10),
    commonexch varchar(10),
    clientcode varchar(20),
    acid varchar(20),
    custcategory varchar(20),
    clientlp varchar(20)
);

CREATE TABLE IF NOT EXISTS gtmp_fin_deri_contape (LIKE gtmp_fineqcontape);

-- A data session's ledger tables that DetailedLedger2 reads: the session date, the period and
-- the history dates, the accounts with their subsystem codes, the book ranges, the account
-- headings and the expense books, and the transactions of the history and the customers.
CREATE TABLE IF NOT EXISTS deca2_temp (deca2_session_id integer, deca2_date date, deca2_next_bgn date);

CREATE TABLE IF NOT EXISTS dglt_hist (
    dgl_session_id integer,
    dgl_fld varchar(30),
    dgl_fld4 varchar(20),
    dgl_fld6 date,
    dgl_dates date,
    dgl_dates2 date,
    dgl_close_date date
);

CREATE TABLE IF NOT EXISTS deamo_temp (deamo_session_id integer, deamo_acct_id varchar(20), deamh_acct_id varchar(20), deamo_sbsyscode varchar(20));

CREATE TABLE IF NOT EXISTS decoa_temp (decoa_session_id integer, decoa_acct_from varchar(20), decoa_acct_to varchar(20), amdos_type varchar(1));

CREATE TABLE IF NOT EXISTS dcoa_temp (
    dcoa1_session_id integer,
    dcoa2_session_id integer,
    dcoa3_session_id integer,
    dcoa_typ integer,
    dcoa1_code varchar(20),
    dcoa2_code varchar(20),
    dcoa3_code varchar(20),
    dcoa4_code varchar(20),
    dcoa1_desc varchar(60),
    dcoa2_desc varchar(60),
    dcoa3_desc varchar(60),
    dcoa4_desc varchar(60)
);

CREATE TABLE IF NOT EXISTS dpexp_temp (dpexp_session_id integer, dpexp_expnseid integer, dpexp_desc varchar(60), dpexp_book varchar(40));

CREATE TABLE IF NOT EXISTS kgcf_hist (
    acct_id varchar(20),
    trx_date date,
    settlement_date date,
    book varchar(40),
    tender varchar(20),
    market_id varchar(20),
    source varchar(20),
    sta_doc_no varchar(20),
    sebi_mifid_ii varchar(20),
    deron_lndbrw varchar(1),
    stacurr varchar(3),
    underlyingassetcurrency varchar(3),
    tot_amt numeric,
    accruedinterest numeric,
    netmtmcredit numeric,
    value_today numeric,
    value_today_usdcnv numeric
);

CREATE TABLE IF NOT EXISTS kgcf_cust_ul (LIKE kgcf_hist);

-- The descriptions of the local account and expense codes stand for a heading that has none;
-- the back office's own lists of them are not here, so there is none to give.
CREATE OR REPLACE FUNCTION fxn_cstm_lucl_acct_desc(pncode integer) RETURNS text LANGUAGE sql AS $$ SELECT NULL::text $$;

CREATE OR REPLACE FUNCTION fxn_cstm_luex_acct_desc(pncode integer) RETURNS text LANGUAGE sql AS $$ SELECT NULL::text $$;
