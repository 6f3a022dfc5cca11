/*
 * Runs Btstcalccloseout for the firms BTC01 to BTC03 and checks the returned flag, the message and
 * the opening_ledger rows. The checks cover a fresh import, a repeated import, a missing file and
 * two bad inputs that must leave the ledger unchanged. Ledger reads each row back as one
 * space-separated string, ordered by member account.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Ldcommon;
using Xunit;

namespace globalmarginreporting.Tests
{
    public class BtstcalccloseoutTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        private static readonly string[] maColumns = { "ACCOUNTDATE", "member_acc_no", "MEMBERBALANCE", "POABALANCE", "GLOBALMARGINBALANCE", "EFFECTIVEBALANCE", "asiancl" };

        private static string ClosingFile()
        {
            // The balances are doubles, and the second member has a negative balance.
            return TestDatabase.WriteXml(TestDatabase.Table("closing", maColumns,
                new object[] { "11/12/2026", "M0001", 1000.5, 200.0, 300.0, 1500.5, 50.0 },
                new object[] { "11/12/2026", "M0002", -75.0, 0.0, 10.0, -65.0, 0.0 }));
        }

        private static bool Import(ldclasslibrary loLdcommon, string tcXmlfile)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            return new globalmargin().Btstcalccloseout(tcXmlfile, loLdcommon, mdTransactiondate);
        }

        private static string[] Ledger(string tcFirmnumber)
        {
            // concat_ws joins the columns with spaces. The database prints 200.0 as 200 and the
            // date as 2026-12-11.
            return TestDatabase.Query("SELECT concat_ws(' ', memberaccno, transactiondate, memberbalance, poabalance, brokerbalance, effbalance, creditlimit) " +
                "FROM contractsettlement.opening_ledger WHERE firmnumber = :p0 ORDER BY memberaccno", tcFirmnumber)
                .Rows.Cast<DataRow>().Select(loRow => (string)loRow[0]).ToArray();
        }

        /// <summary>
        /// The values follow the input's order: MEMBERBALANCE, POABALANCE, GLOBALMARGINBALANCE,
        /// EFFECTIVEBALANCE, then asiancl into creditlimit. For example, M0001 gives 1000.5 200 300
        /// 1500.5 50.
        /// </summary>
        private static readonly string[] maImported = { "M0001 2026-12-11 1000.5 200 300 1500.5 50", "M0002 2026-12-11 -75 0 10 -65 0" };

        [Fact]
        public void ImportsEachMembersOpeningBalances()
        {
            // BTC01's old rows are cleared so that only this import's rows are compared.
            TestDatabase.Execute("DELETE FROM contractsettlement.opening_ledger WHERE firmnumber = :p0", "BTC01");
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("BTC01");

            Assert.True(Import(loLdcommon, ClosingFile()));

            // The message ends with the number of rows imported, here 2.
            Assert.Equal("Successfully imported 2", loLdcommon.gcErrormessage);
            Assert.Equal(maImported, Ledger("BTC01"));
        }

        [Fact]
        public void ImportingAgainReplacesTheDaysRows()
        {
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("BTC02");
            Assert.True(Import(loLdcommon, ClosingFile()));
            // The program hands the same library on with a new connection.
            loLdcommon.gcConn = TestDatabase.Connect();
            Assert.True(Import(loLdcommon, ClosingFile()));

            // Two imports of the same day still leave two rows, not four.
            Assert.Equal(maImported, Ledger("BTC02"));
        }

        [Fact]
        public void AMissingFileIsReported()
        {
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("BTC01");

            Assert.False(Import(loLdcommon, " /nonexistent/closing.xml "));

            // The reported path is the argument trimmed of its surrounding spaces.
            Assert.Equal("File not found: '/nonexistent/closing.xml'. Check the import file and try again", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void ABadBalanceRollsBackTheWholeImport()
        {
            // A good import is done first, so that the ledger can be checked after the failed
            // ones.
            Assert.True(Import(TestDatabase.NewLibrary("BTC03"), ClosingFile()));
            string lcBadfile = TestDatabase.WriteXml(TestDatabase.Table("closing", maColumns,
                new object[] { "11/12/2026", "M0003", "12.5", "0", "0", "0", "0" },
                new object[] { "11/12/2026", "M0004", "n/a", "0", "0", "0", "0" }));
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("BTC03");

            Assert.False(Import(loLdcommon, lcBadfile));

            Assert.StartsWith("Error   : ", loLdcommon.gcErrormessage);
            // The day's rows cleared at the start of the import are back.
            Assert.Equal(maImported, Ledger("BTC03"));

            // A member account longer than the ledger's column is refused by the database.
            lcBadfile = TestDatabase.WriteXml(TestDatabase.Table("closing", maColumns,
                new object[] { "11/12/2026", "M0003", "12.5", "0", "0", "0", "0" },
                new object[] { "11/12/2026", "M0004-OF-A-LONG-SUB-ACCOUNT", "1", "0", "0", "0", "0" }));
            // A new context with an open connection is used for the second failing import.
            loLdcommon = TestDatabase.NewLibrary("BTC03");

            Assert.False(Import(loLdcommon, lcBadfile));

            // The database's own message is passed through in gcErrormessage.
            Assert.Contains("value too long", loLdcommon.gcErrormessage);
            Assert.Equal(maImported, Ledger("BTC03"));
        }
    }
}
