using System.Collections.Generic;

namespace FendeVio.Reports.Data.Markup
{
    // One printable markup sheet, neutral of any rendering engine.
    //
    // The builder produces the rows in print order: section totals, the markup and tax
    // adjustments beneath them, group subtotals, and the job grand total. A renderer walks Rows
    // in order and prints Kind/Label/Price/Rate/Amount.
    public sealed class MarkupSheetDocument
    {
        /// <summary>
        /// Every string defaults to empty rather than null, so a renderer can print the fields
        /// without null checks.
        /// </summary>
        public string JobName { get; init; } = "";

        public string Quote { get; init; } = "";

        public string DateLine { get; init; } = "";

        public string LeftContact { get; init; } = "";

        public string RightContact { get; init; } = "";

        public List<MarkupSheetRow> Rows { get; init; } = new List<MarkupSheetRow>();
    }

    // A single printed line.
    //
    // Kind is one of: Section, Columns, Line, Adjustment, Subtotal, Total, Grand, Metric, Note, Spacer.
    public sealed class MarkupSheetRow
    {
        /// <summary>
        /// Rows with the Kind "Spacer" carry a single space as their label, which keeps the line
        /// from collapsing when printed.
        /// </summary>
        public string Kind { get; init; } = "";

        public string Label { get; init; } = "";

        // Formatted money or percent text; empty when that column does not apply.
        public string Price { get; init; } = "";

        public string Rate { get; init; } = "";

        public string Amount { get; init; } = "";

        // Trimmed note body, keeping the line breaks of the saved note.
        public string Body { get; init; } = "";

        // The note as ready-built HTML: encoded label and body, line breaks converted to "<br/>",
        // wrapped in a styled span.
        public string NoteHtml { get; init; } = "";
    }
}
