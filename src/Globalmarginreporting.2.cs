using System;

namespace globalmarginreporting
{
    public partial class globalmargin : BLL.BllDisposable
    {
        private sealed partial class ReportRequest
        {
            internal void RunBentopool()
            {
                // Arguments are positional, so they must stay in the order Reporter.Bentopool
                // declares.
                Reporter.Bentopool(Date, Mode, Market, Currency, Segment, Scope, Period, Library, StartDate, Level, Remark, Note, Sequence, ValueDate, DueDate, Code, Year, Label, ReportName, Unit, Title, Company, Description, Account, Rows, PageSize, Page, Depth);
            }

            internal void RunCuspapledge()
            {
                Reporter.Cuspapledge(Date, Period, Library, StartDate, Flags);
            }

            internal void RunCusavalue()
            {
                // Shares Bentopool's argument list up to Page, then passes EndDate through Offset
                // where Bentopool takes Depth.
                Reporter.cusavalue(Date, Mode, Market, Currency, Segment, Scope, Period, Library, StartDate, Level, Remark, Note, Sequence, ValueDate, DueDate, Code, Year, Label, ReportName, Unit, Title, Company, Description, Account, Rows, PageSize, Page, EndDate, CreatedAt, Flags, Version, Limit, Offset);
            }

            internal void RunDetailedLedger()
            {
                Reporter.DetailedLedger(Library, FromDate, EndDate, Mode, PageSize, Cutoff);
            }

            internal void RunDetailedLedger2()
            {
                // Same arguments as RunDetailedLedger, except the start date comes from
                // LedgerStart instead of FromDate.
                Reporter.DetailedLedger2(Library, LedgerStart, EndDate, Mode, PageSize, Cutoff);
            }

            internal void RunPeakLedger()
            {
                Reporter.PeakLedger(Library, StartDate, Mode, PageSize);
            }
        }
    }
}
