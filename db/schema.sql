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
