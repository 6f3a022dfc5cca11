/*
 * Fills the contape work table with many rows for one firm, then runs Ledgerbalance to check which
 * error message it leaves on the library.
 */
using System;
using Ldcommon;
using Xunit;

namespace globalmarginreporting.Tests
{
    public class LedgerbalanceTests
    {
        [Fact]
        public void AFirmWithManyContapeRowsEndsInTheReportQuerysError()
        {
            TestDatabase.Execute("DELETE FROM gtmp_fineqcontape WHERE firmno = :p0", "LGB01");
            // generate_series gives 32768 rows, one more than Int16.MaxValue, so a 16-bit count of
            // them would overflow. The last assertion checks that the message does not name Int16.
            TestDatabase.Execute("INSERT INTO gtmp_fineqcontape (firmno, commoncurcode, commoncurtype, commonexch, acid) " +
                "SELECT :p0, 'NF', 'FUT', 'NSE', 'A' || lnRow FROM generate_series(1, 32768) AS lnRow", "LGB01");
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("LGB01");
            DateTime ldDate = new DateTime(2026, 12, 11);

            new globalmargin().Ledgerbalance("NF", "MC", "NC", "BF", loLdcommon, ldDate, ldDate, 1, "MF", 1, "BC", 0, 0, "MX", "NX", "NM",
                0, ldDate, 0, 0, 0, 0, "IC", "BX", "NSX", "BCX", "NCX", 0, ldDate, 0);

            // The report query names tables that the database does not hold.
            Assert.StartsWith("Error Message :-", loLdcommon.gcErrormessage);
            Assert.DoesNotContain("Int16", loLdcommon.gcErrormessage);
        }
    }
}
