/*
 * Runs globalmarginsave on a margin XML file and a breakup XML file, then reads back the lines it
 * loads into xmlbasedgmr for the firm and financial year. Each test first sets the firm's FUNC9270
 * layout in cld_env, which picks the short line or the long one for each breakup row. The other
 * tests check the result and message when the database insert fails and when the margin file does
 * not exist.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Ldcommon;
using Xunit;

namespace globalmarginreporting.Tests
{
    public class GlobalmarginsaveTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        private static void SetLayout(string tcFirmnumber, decimal tnLayout)
        {
            TestDatabase.Execute("DELETE FROM cld_env WHERE firmnumber = :p0", tcFirmnumber);
            // The new key is one past the largest in the table, so COALESCE makes it 1 on an empty
            // table.
            TestDatabase.Execute("INSERT INTO cld_env (pk_no, firmnumber, colname, col1) SELECT COALESCE(MAX(pk_no), 0) + 1, :p0, 'FUNC9270', :p1 FROM cld_env", tcFirmnumber, tnLayout);
        }

        private static string BreakupFile(params object[][] taRows)
        {
            return TestDatabase.WriteXml(TestDatabase.Table("breakup", new[] { "glsegid", "qnos" }, taRows));
        }

        /// <summary>
        /// Runs the job as the back-office program does and returns its result.
        /// </summary>
        private static bool Save(ldclasslibrary loLdcommon, string tcMarginfile, string tcBreakupfile)
        {
            // Sets the invariant culture so that decimals written into the loaded lines use a dot,
            // as in 5.5 below.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            return new globalmargin().globalmarginsave(loLdcommon, mdTransactiondate, tcMarginfile, tcBreakupfile, "", loLdcommon);
        }

        private static string[] LoadedLines(string tcFirmnumber)
        {
            // Each row's fields column comes back as a string array and is joined with ^, so a
            // trailing ^ in an expected line is an empty last element.
            return TestDatabase.Query("SELECT fields FROM xmlbasedgmr WHERE firmnumber = :p0 AND financialyear = :p1 ORDER BY lineno", tcFirmnumber, "2026-2027")
                .Rows.Cast<DataRow>().Select(loRow => string.Join("^", (string[])loRow[0])).ToArray();
        }

        [Fact]
        public void TheShortLayoutLoadsOneLinePerBreakupRow()
        {
            SetLayout("GMS01", 1);
            string lcMarginfile = TestDatabase.WriteXml(TestDatabase.Table("margin",
                new[] { "glsegid", "prqn1st", "qn1st", "prqn2nd", "qn2nd", "prqn3rd", "qn3rd", "prqn4th", "qn4th", "prsnos1st", "sn1st", "prsnos2nd", "sn2nd" },
                new object[] { "SEG1", 1m, 2m, 3m, 4m, 5m, 6m, 7m, 8m, 9m, 10m, 11m, 12m },
                new object[] { "SEG2", 21m, 22m, 23m, 24m, 25m, 26m, 27m, 28m, 29m, 30m, 31m, 32m }));
            // The rows are given as SEG2, SEG9 and SEG1, and the expected lines keep that order.
            // SEG9 has no margin row, so its line holds only the date, segment and quantity.
            string lcBreakupfile = BreakupFile(new object[] { "SEG2", 5.5m }, new object[] { "SEG9", 7m }, new object[] { "SEG1", 3m });
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("GMS01");

            Assert.True(Save(loLdcommon, lcMarginfile, lcBreakupfile));

            Assert.Equal("Successfully Saved", loLdcommon.gcErrormessage);
            Assert.Equal(new[]
            {
                "11/12/2026^SEG2^5.5^^21^22^23^24^25^26^27^28^29^30^31^32^",
                "11/12/2026^SEG9^7^",
                "11/12/2026^SEG1^3^^1^2^3^4^5^6^7^8^9^10^11^12^"
            }, LoadedLines("GMS01"));
        }

        [Fact]
        public void AnyOtherLayoutLoadsTheLongLine()
        {
            SetLayout("GMS02", 2);
            string lcMarginfile = TestDatabase.WriteXml(TestDatabase.Table("margin",
                new[] { "glsegid", "prqns", "qn1", "qn2", "qn3", "qn4", "qn5", "qn6", "prqn1st", "qn1st", "prqn2nd", "qn2nd", "prqn3rd", "qn3rd", "prqn4th", "qn4th",
                    "prsnos1st", "sn1st", "prsnos2nd", "sn2nd", "hh", "mm", "ss", "prhhs", "prhh", "prmm", "prss", "hhs" },
                new object[] { "SEG1", 9m, 1m, 2m, 3m, 4m, 5m, 6m, 11m, 12m, 13m, 14m, 15m, 16m, 17m, 18m, 19m, 20m, 21m, 22m, 1m, 30m, 0m, 40m, 2m, 15m, 5m, 50m }));
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("GMS02");

            Assert.True(Save(loLdcommon, lcMarginfile, BreakupFile(new object[] { "SEG1", 4m })));

            // The long line interleaves prqns with qn1 to qn6 and turns each hours, minutes and
            // seconds triple into seconds. 1:30:00 gives 5400, followed by prhhs 40, and 2:15:05
            // gives 8105, followed by hhs 50.
            Assert.Equal(new[] { "11/12/2026^SEG1^4^^9^1^9^2^9^3^9^4^9^5^9^6^11^12^13^14^15^16^17^18^19^20^21^22^5400^40^8105^50^" }, LoadedLines("GMS02"));
        }

        [Fact]
        public void AFailedLoadEndsInTheOracleError()
        {
            SetLayout("GMS03", 1);
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("GMS03");
            // Longer than the table's financial year column.
            loLdcommon.gcFinancialyear = "2026-20270";

            // The job returns false, and per the assertions it puts the database's own message
            // after an Oracle Error: prefix.
            Assert.False(Save(loLdcommon, TestDatabase.WriteXml(TestDatabase.Table("margin", new[] { "glsegid" }, new object[] { "SEG1" })), BreakupFile(new object[] { "SEG9", 4m })));

            Assert.StartsWith("Oracle Error: ", loLdcommon.gcErrormessage);
            Assert.Contains("value too long", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void AMissingXmlFileIsReported()
        {
            ldclasslibrary loLdcommon = TestDatabase.NewLibrary("GMS01");
            // An earlier job has disposed the library's adapter.
            loLdcommon.moDataadapter = null;

            // The path does not exist, so the test expects false and a message naming the path,
            // with no failure from the null adapter.
            Assert.False(Save(loLdcommon, "/nonexistent/margin.xml", BreakupFile(new object[] { "SEG1", 4m })));

            Assert.Equal("XML File-'/nonexistent/margin.xml' does not exist", loLdcommon.gcErrormessage);
        }
    }
}
