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
