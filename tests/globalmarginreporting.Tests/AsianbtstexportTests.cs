/*
 * Runs Asianbtstexport against the test database for firm ASN01 in three cases: a successful
 * export, an input that lacks a column, and empty names. The checks cover the message, the
 * returned file list, the written file and the context afterwards. Each export goes to a new
 * random temporary folder.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace globalmarginreporting.Tests
{
    public class AsianbtstexportTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        private static string BtstFile()
        {
            // The stray spaces in "AS001 " and " ICICI" are there on purpose: the expected export
            // lines show both values trimmed.
            return TestDatabase.WriteXml(TestDatabase.Table("btst", new[] { "asian_id", "btst_date", "send_bank", "MEMBERBALANCE" },
                new object[] { "AS001 ", "11/12/2026", "HDFC", 1500.25m },
                new object[] { "AS002", "11/12/2026", " ICICI", -20m }));
        }

        [Fact]
        public void ExportsTheRowsAndListsTheImportFiles()
        {
            // The invariant culture fixes how the decimals print, for example 1500.25 and -20.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            TestDatabase.Execute("DELETE FROM Imp_master");
            // Rows are inserted as Importnum 2, 1 and then 3. The expected list still has
            // CLIENT.TXT (1) before MARGIN.XLS (2), and it leaves out HEADER.TXT, the only row
            // with File_header 1.
            TestDatabase.Execute("INSERT INTO Imp_master (Importnum, File_name, Is_excel, Padded_width, File_header) VALUES (:p0, :p1, :p2, :p3, :p4)", 2, "MARGIN.XLS", 1, 12, 0);
            TestDatabase.Execute("INSERT INTO Imp_master (Importnum, File_name, Is_excel, Padded_width, File_header) VALUES (:p0, :p1, :p2, :p3, :p4)", 1, "CLIENT.TXT", 0, 0, 0);
            TestDatabase.Execute("INSERT INTO Imp_master (Importnum, File_name, Is_excel, Padded_width, File_header) VALUES (:p0, :p1, :p2, :p3, :p4)", 3, "HEADER.TXT", 0, 0, 1);
            string lcFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("ASN01");

            new globalmargin().Asianbtstexport(lcFolder, out DataTable tblFilename, loLdcommon, BtstFile(), mdTransactiondate, "btstexport.txt");

            Assert.Equal("Successfully imported ", loLdcommon.gcErrormessage);
            // The expected path joins the folder and the name with a backslash on every platform.
            string lcExport = lcFolder + "\\btstexport.txt";
            Assert.Equal(new[] { "CLIENT.TXT", "MARGIN.XLS", lcExport }, tblFilename.Rows.Cast<DataRow>().Select(loRow => (string)loRow[0]));
            // The header line writes the day as dd/MMM/yyyy. Each record is tab-led, and the
            // trailer counts 2 records.
            Assert.Equal(new[] { "#EXPORT BTST [11/Dec/2026]", "\tAS001\t11/12/2026\tHDFC\t1500.25", "\tAS002\t11/12/2026\tICICI\t-20", "#EOF||Total No of records: 2" },
                File.ReadAllLines(lcExport));
            // The job clears the context's connection when it ends.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void AFailedExportEndsInItsErrorWithNoFileList()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // MEMBERBALANCE is missing here, so the job fails on that column and returns no file
            // list.
            string lcBtstfile = TestDatabase.WriteXml(TestDatabase.Table("btst", new[] { "asian_id", "btst_date", "send_bank" },
                new object[] { "AS001", "11/12/2026", "HDFC" }));
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("ASN01");

            new globalmargin().Asianbtstexport(lcFolder, out DataTable tblFilename, loLdcommon, lcBtstfile, mdTransactiondate, "btstexport.txt");

            Assert.StartsWith("Error   : Column 'MEMBERBALANCE'", loLdcommon.gcErrormessage);
            Assert.Null(tblFilename);
        }

        [Fact]
        public void AnEmptyExportNameWritesNothing()
        {
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("ASN01");
            // An earlier job has disposed the library's adapter.
            loLdcommon.moDataadapter = null;

            // With an empty folder and an empty export name, the job must stop at its own check
            // even though the adapter is null.
            new globalmargin().Asianbtstexport("", out DataTable tblFilename, loLdcommon, BtstFile(), mdTransactiondate, "");

            Assert.Equal("Required fields are empty", loLdcommon.gcErrormessage);
            Assert.Null(tblFilename);
        }
    }
}
