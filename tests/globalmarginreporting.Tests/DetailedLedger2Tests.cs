/*
 * Checks DetailedLedger2 against a small ledger built for one session. Each run clears the
 * session's rows in six work tables and the account's history rows. It then seeds the settings,
 * chart-of-accounts and expense-pattern rows and posts four transactions dated around the MTM
 * date. The job's single output row is checked for its category, per-date MTM values, debit sum,
 * CBVS and joined expense text.
 */
using System;
using System.Data;
using Ldcommon;
using Xunit;

namespace globalmarginreporting.Tests
{
    public class DetailedLedger2Tests
    {
        private const int mnSession = 701;

        private static readonly DateTime mdMtmdate = new DateTime(2026, 12, 11);

        /// <summary>
        /// Posts one kgcf_hist row for account DL2A1 on BK01CASH1 with the same date in both date
        /// columns; only the amount and value-today vary, and the other numeric columns stay zero.
        /// </summary>
        private static void Transaction(DateTime tdDate, decimal tnAmount, decimal tnValuetoday)
        {
            TestDatabase.Insert("kgcf_hist", "DL2A1", tdDate, tdDate, "BK01CASH1", null, null, null, null, null, "D", "USD", "USD", tnAmount, 0m, 0m, tnValuetoday, 0m);
        }

        [Fact]
        public void SumsTheSessionsLedgerUpToTwoDaysAfterTheMtmDate()
        {
            foreach (string lcTable in new[] { "deca2_temp WHERE deca2_session_id", "dglt_hist WHERE dgl_session_id", "deamo_temp WHERE deamo_session_id",
                "decoa_temp WHERE decoa_session_id", "dcoa_temp WHERE dcoa1_session_id", "dpexp_temp WHERE dpexp_session_id" })
            {
                // Each entry holds a table and its session column, so the statement reads, for
                // example, DELETE FROM deca2_temp WHERE deca2_session_id = :p0.
                TestDatabase.Execute("DELETE FROM " + lcTable + " = :p0", mnSession);
            }
            TestDatabase.Execute("DELETE FROM kgcf_hist WHERE acct_id = :p0", "DL2A1");
            TestDatabase.Insert("deca2_temp", mnSession, mdMtmdate, mdMtmdate.AddDays(1));
            TestDatabase.Insert("dglt_hist", mnSession, "PeriodStart", "01/04/2026", null, null, null, null);
            TestDatabase.Insert("dglt_hist", mnSession, "PeriodEnd", "31/03/2027", null, null, null, null);
            TestDatabase.Insert("dglt_hist", mnSession, null, null, null, mdMtmdate.AddDays(-1), mdMtmdate.AddDays(-1), new DateTime(2026, 3, 31));
            // A second account of the session, with a subsystem code of its own.
            TestDatabase.Insert("deamo_temp", mnSession, "DL2A1", "DL2A1", "12345678");
            TestDatabase.Insert("deamo_temp", mnSession, "DL2A2", "DL2A2", "12399999");
            TestDatabase.Insert("decoa_temp", mnSession, "BK00", "BK99", "S");
            TestDatabase.Insert("dcoa_temp", mnSession, mnSession, mnSession, 1, "12", "123", "1234", "12345", "Assets", "Current", "Cash", "Bank");
            TestDatabase.Insert("dpexp_temp", mnSession, 2, "Fees", "^BK");
            Transaction(mdMtmdate.AddDays(-1), 100m, 5m);
            Transaction(mdMtmdate, 40m, 2m);
            Transaction(mdMtmdate.AddDays(2), 10m, 1m);
            Transaction(mdMtmdate.AddDays(9), 1000m, 7m);
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("DL201");
            globalmargin loGlobalmargin = new globalmargin();

            // Four postings exist, but the test expects three in the sums: 100 + 40 + 10 = 150.
            // The 1000 posted nine days after the MTM date lies past the first date passed here,
            // which is two days after it.
            loGlobalmargin.DetailedLedger2(loLdcommon, mdMtmdate.AddDays(2), mdMtmdate, mnSession, 1, 0);

            Assert.NotNull(loGlobalmargin.tblLedger2);
            DataRow loRow = (DataRow)Assert.Single(loGlobalmargin.tblLedger2.Rows);
            Assert.Equal("Profit & Loss", loRow["CATEGORY"]);
            // Each MTM column holds the negated value-today of one date: 5 from the day before, 2
            // from the MTM date and 1 from two days after.
            Assert.Equal(-5m, loRow["MTMVALUE1"]);
            Assert.Equal(-2m, loRow["MTMVALUE0"]);
            Assert.Equal(-1m, loRow["MTMVALUE02"]);
            Assert.Equal(150m, loRow["SUM_DEBIT"]);
            Assert.Equal(-147m, loRow["CBVS"]);
            Assert.Equal("FeesAssetsCurrentCash", loRow["EXPENSE1"]);
        }
    }
}
