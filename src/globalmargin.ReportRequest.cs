/*
 * Gathers the arguments for several globalmargin report methods in one object and forwards them
 * through a Run method to the matching method on Reporter. A caller sets the fields a report
 * needs, then calls one Run method, which reads only its own subset of fields. Unset fields are
 * passed as zero, null or DateTime.MinValue. Reporter must be assigned first, or every Run throws
 * NullReferenceException.
 */
using System;

namespace globalmarginreporting
{
    public partial class globalmargin : BLL.BllDisposable
    {
        private sealed partial class ReportRequest
        {
            // Each field has the type of the parameter it is passed to.
            internal globalmargin Reporter;
            internal Ldcommon.ldclasslibrary Library;
            internal DateTime Date;
            internal int Mode;
            internal string Market;
            internal string Currency;
            internal string Segment;
            internal string Scope;
            internal DateTime Period;
            internal DateTime StartDate;
            internal int Level;
            internal string Remark;
            internal string Note;
            internal int Sequence;
            internal DateTime ValueDate;
            internal DateTime DueDate;
            internal string Code;
            internal int Year;
            internal string Label;
            internal string ReportName;
            internal string Unit;
            internal string Title;
            internal string Company;
            internal string Description;
            internal string Account;
            internal int Rows;
            internal int PageSize;
            internal int Page;
            internal int Depth;
            internal DateTime EndDate;
            internal DateTime CreatedAt;
            internal int Flags;
            internal int Version;
            internal int Limit;
            internal int Offset;
            internal DateTime FromDate;
            internal DateTime LedgerStart;
            internal int Cutoff;

            /// <summary>
            /// Passes 28 values in the callee's parameter order, with Library eighth, after Period;
            /// reordering here would swap same-typed arguments such as the strings.
            /// </summary>
            internal void RunBentopool()
            {
                Reporter.Bentopool(Date, Mode, Market, Currency, Segment, Scope, Period, Library, StartDate, Level, Remark, Note, Sequence, ValueDate, DueDate, Code, Year, Label, ReportName, Unit, Title, Company, Description, Account, Rows, PageSize, Page, Depth);
            }

            internal void RunCuspapledge()
            {
                Reporter.Cuspapledge(Date, Period, Library, StartDate, Flags);
            }

            /// <summary>
            /// Shares Bentopool's first 27 arguments but replaces Depth with EndDate, CreatedAt,
            /// Flags, Version, Limit and Offset.
            /// </summary>
            internal void RunCusavalue()
            {
                Reporter.cusavalue(Date, Mode, Market, Currency, Segment, Scope, Period, Library, StartDate, Level, Remark, Note, Sequence, ValueDate, DueDate, Code, Year, Label, ReportName, Unit, Title, Company, Description, Account, Rows, PageSize, Page, EndDate, CreatedAt, Flags, Version, Limit, Offset);
            }

            /// <summary>
            /// Starts from FromDate, while RunDetailedLedger2 starts from LedgerStart; both share
            /// EndDate, Mode, PageSize and Cutoff.
            /// </summary>
            internal void RunDetailedLedger()
            {
                Reporter.DetailedLedger(Library, FromDate, EndDate, Mode, PageSize, Cutoff);
            }

            internal void RunDetailedLedger2()
            {
                Reporter.DetailedLedger2(Library, LedgerStart, EndDate, Mode, PageSize, Cutoff);
            }

            /// <summary>
            /// StartDate is also read by RunBentopool, RunCuspapledge and RunCusavalue, so one
            /// value serves all four on a shared request.
            /// </summary>
            internal void RunPeakLedger()
            {
                Reporter.PeakLedger(Library, StartDate, Mode, PageSize);
            }
        }
    }
}
