// Runs Asianbtstexport, globalmarginsave and Btstcalccloseout as the back-office program does:
// it writes their XML inputs, hands each job a context with an open connection, and prints what
// the job reports and produced.
// Usage: dotnet run -- <host:port/database> <work folder>
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using globalmarginreporting;

// The first argument is the database as host:port/database and the second is the work folder. Both
// are required, and a missing one stops the program with IndexOutOfRangeException. The folder is
// made absolute so that the paths handed to the jobs and printed below do not depend on the
// current directory.
string lcSqlsource = args[0];
string lcFolder = Path.GetFullPath(args[1]);
// Environment variables override each credential and the server's upload directory. When a
// variable is unset, the fixed default after ?? is used.
string lcUserid = Environment.GetEnvironmentVariable("GMR_DBUSER") ?? "contractmgnt";
string lcPassword = Environment.GetEnvironmentVariable("GMR_DBPASSWORD") ?? "contractmgnt";
string lcDmpdir = Environment.GetEnvironmentVariable("GMR_DMPDIR") ?? "/var/tmp/contractmgnt_dmp";
// The same day is used for every job and for the btst_date and ACCOUNTDATE values in the inputs.
// The inputs write it as dd/MM/yyyy, for example 11/12/2026.
DateTime ldTransactiondate = DateTime.Today;
Directory.CreateDirectory(lcFolder);

// Each call opens a new connection. The caller owns it and must dispose it.
OracleConnection Connect()
{
    OracleConnection loConnection = new OracleConnection("Data Source=" + lcSqlsource + ";User Id=" + lcUserid + ";Password=" + lcPassword + ";");
    loConnection.Open();
    return loConnection;
}

// A new context is built for every job, because a job leaves gcConn unusable when it ends. The
// firm number EX001 set here is the same one that PrintRows and the cld_env statements filter on.
ldclasslibrary Library()
{
    return new ldclasslibrary { gcConn = Connect(), gcFirmnumber = "EX001", gcUserid = lcUserid, gcPassword = lcPassword, gcSqlsource = lcSqlsource, gcFinancialyear = "2026-2027", gcOracledmpdir = lcDmpdir };
}

string WriteXml(string tcName, string tcColumns, params object[][] taRows)
{
    DataTable loTable = new DataTable(tcName);
    foreach (string lcColumn in tcColumns.Split(','))
    {
        loTable.Columns.Add(lcColumn, taRows[0][loTable.Columns.Count].GetType());
    }
    foreach (object[] laRow in taRows)
    {
        loTable.Rows.Add(laRow);
    }
    string lcFile = Path.Combine(lcFolder, tcName + ".xml");
    loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
    return lcFile;
}

// The SQL must contain the :firmnumber placeholder. It runs on its own connection, and each row
// prints as its values joined by " | ".
void PrintRows(string tcSql)
{
    using (OracleConnection loConnection = Connect())
    using (OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, loConnection))
    {
        loAdapter.SelectCommand.Parameters.Add("firmnumber", "EX001");
        DataTable loRows = new DataTable();
        loAdapter.Fill(loRows);
        foreach (DataRow loRow in loRows.Rows)
        {
            Console.WriteLine("  " + string.Join(" | ", loRow.ItemArray));
        }
    }
}

globalmargin loGlobalmargin = new globalmargin();

ldclasslibrary loLdcommon = Library();
// The btst input holds two rows, the second with a negative balance. The export is written as
// btstexport.txt in the work folder.
loGlobalmargin.Asianbtstexport(lcFolder, out DataTable tblFilename, loLdcommon,
    WriteXml("btst", "asian_id,btst_date,send_bank,MEMBERBALANCE", new object[] { "AS001", ldTransactiondate.ToString("dd/MM/yyyy"), "HDFC", 1500.25m }, new object[] { "AS002", ldTransactiondate.ToString("dd/MM/yyyy"), "ICICI", -20m }),
    ldTransactiondate, "btstexport.txt");
Console.WriteLine("Asianbtstexport: " + loLdcommon.gcErrormessage);
// tblFilename stays null when the export fails, and then only the message is printed.
if (tblFilename != null)
{
    // The last row of the file list holds the path of the export that was written. The rows before
    // it name import files.
    string lcExport = Convert.ToString(tblFilename.Rows[tblFilename.Rows.Count - 1][0]);
    Console.WriteLine("  " + lcExport + ":");
    foreach (string lcLine in File.ReadAllLines(lcExport))
    {
        Console.WriteLine("  " + lcLine);
    }
}

// The firm's setting FUNC9270 picks the short line layout.
using (OracleConnection loConnection = Connect())
using (OracleCommand loCommand = new OracleCommand("DELETE FROM cld_env WHERE firmnumber = :firmnumber", loConnection))
{
    loCommand.Parameters.Add("firmnumber", "EX001");
    loCommand.ExecuteNonQuery();
    // The new key is one more than the largest pk_no in the whole table, counted after the delete.
    // For example, 41 gives 42, and an empty table gives 1.
    loCommand.CommandText = "INSERT INTO cld_env (pk_no, firmnumber, colname, col1) SELECT COALESCE(MAX(pk_no), 0) + 1, :firmnumber, 'FUNC9270', 1 FROM cld_env";
    loCommand.ExecuteNonQuery();
}
loLdcommon = Library();
// The margin input is one segment with twelve figures. The breakup input gives quantities for two
// segments.
bool llSaved = loGlobalmargin.globalmarginsave(loLdcommon, ldTransactiondate,
    WriteXml("margin", "glsegid,prqn1st,qn1st,prqn2nd,qn2nd,prqn3rd,qn3rd,prqn4th,qn4th,prsnos1st,sn1st,prsnos2nd,sn2nd", new object[] { "SEG1", 1m, 2m, 3m, 4m, 5m, 6m, 7m, 8m, 9m, 10m, 11m, 12m }),
    WriteXml("breakup", "glsegid,qnos", new object[] { "SEG1", 3m }, new object[] { "SEG2", 7m }), lcFolder, loLdcommon);
Console.WriteLine("globalmarginsave: " + llSaved + ", " + loLdcommon.gcErrormessage);
// The saved lines are read back with each line's fields joined by '^'.
PrintRows("SELECT lineno, array_to_string(fields, '^') FROM xmlbasedgmr WHERE firmnumber = :firmnumber ORDER BY financialyear, lineno");

loLdcommon = Library();
// The closing balances are doubles, and the second member's balances are negative.
bool llImported = loGlobalmargin.Btstcalccloseout(
    WriteXml("closing", "ACCOUNTDATE,member_acc_no,MEMBERBALANCE,POABALANCE,GLOBALMARGINBALANCE,EFFECTIVEBALANCE,asiancl",
        new object[] { ldTransactiondate.ToString("dd/MM/yyyy"), "M0001", 1000.5, 200.0, 300.0, 1500.5, 50.0 },
        new object[] { ldTransactiondate.ToString("dd/MM/yyyy"), "M0002", -75.0, 0.0, 10.0, -65.0, 0.0 }),
    loLdcommon, ldTransactiondate);
Console.WriteLine("Btstcalccloseout: " + llImported + ", " + loLdcommon.gcErrormessage);
// Shows the balances that the import wrote for the firm.
PrintRows("SELECT memberaccno, transactiondate, memberbalance, poabalance, brokerbalance, effbalance, creditlimit FROM contractsettlement.opening_ledger WHERE firmnumber = :firmnumber ORDER BY transactiondate, memberaccno");
