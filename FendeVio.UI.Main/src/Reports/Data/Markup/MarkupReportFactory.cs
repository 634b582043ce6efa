/*
 * Builds two Telerik report definitions in code, a contractor markup summary and a customer quote,
 * that share one layout: a running header from page two on, a header table with the job, quote,
 * date line and two contact blocks, a detail table fed from each record's Rows, and a page-number
 * footer. Create wires one ObjectDataSource over FendeVioDataSource into both the report and its
 * header table, while the sheet table rebinds per record. Each row's Kind value picks its
 * conditional style and whether it prints as a money row or a full-width note row. Reports are
 * either packaged to .trdp files or rendered to PDF, freshly built or loaded back from a package.
 * Rendering first adds two boolean toggle parameters and passes them on to the data source.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using ReportProcessor = Telerik.Reporting.Processing.ReportProcessor;

namespace FendeVio.Reports.Data.Markup;

public static class MarkupReportFactory
{
    /// <summary>
    /// PackageTo writes the contractor report to this file name and the customer report to the next
    /// one, inside the directory it is given.
    /// </summary>
    public const string ContractorFileName = "ContractorMarkupReport.trdp";
    public const string CustomerFileName = "CustomerMarkupReport.trdp";
    /// <summary>
    /// Letter paper is 8.5 in wide, and the .55 in side margins set in Create take 1.1 in, leaving
    /// 7.4 in; every full-width element and every column set is sized to this.
    /// </summary>
    private const double PageWidth = 7.4;
    private static readonly System.Drawing.Color Accent = System.Drawing.Color.FromArgb(37, 160, 218);
    private static readonly System.Drawing.Color Ink = System.Drawing.Color.FromArgb(51, 51, 51);
    private static readonly System.Drawing.Color Muted = System.Drawing.Color.FromArgb(102, 102, 102);
    private static readonly System.Drawing.Color Line = System.Drawing.Color.FromArgb(211, 211, 211);
    private static readonly System.Drawing.Color LabelFill = System.Drawing.Color.FromArgb(247, 247, 247);
    private static readonly System.Drawing.Color TotalFill = System.Drawing.Color.FromArgb(220, 220, 220);
    /// <summary>
    /// Shared by every builder through Next and never reset, so element names keep rising across
    /// all reports built in the process.
    /// </summary>
    private static int _names;

    /// <summary>
    /// The contractor variant gets the four-column sheet at 9 pt, with Estimator and Contractor as
    /// the contact headings.
    /// </summary>
    public static Report CreateContractor() => Create(
        "ContractorMarkupReport", "GetContractorMarkupSheet", "Markup Summary", "Estimator", "Contractor",
        contractorColumns: true);

    /// <summary>
    /// The customer variant gets the three-column sheet at 11 pt, with From and Prepared for as the
    /// contact headings.
    /// </summary>
    public static Report CreateCustomer() => Create(
        "CustomerMarkupReport", "GetCustomerMarkupSheet", "Quote", "From", "Prepared for", contractorColumns: false);

    /// <summary>
    /// Directory.CreateDirectory succeeds when the folder already exists, and Package uses
    /// File.Create, so existing packages of the same names are overwritten.
    /// </summary>
    public static void PackageTo(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentException("A directory is required.", nameof(directory));
        Directory.CreateDirectory(directory);
        Package(CreateContractor(), Path.Combine(directory, ContractorFileName));
        Package(CreateCustomer(), Path.Combine(directory, CustomerFileName));
    }

    public static byte[] RenderContractorSamplePdf() => Render(CreateContractor());
    public static byte[] RenderCustomerSamplePdf() => Render(CreateCustomer());
    /// <summary>
    /// Loads the report from a .trdp file instead of building it, so rendering depends on the
    /// assembly reference set in ReportingConfiguration.
    /// </summary>
    public static byte[] RenderPackagedPdf(string path) => Render(Load(path));

    private static Report Create(
        string name, string dataMember, string runningTitle, string leftTitle, string rightTitle,
        bool contractorColumns)
    {
        // The same instance also feeds the header table, so the report and the header read the
        // same object returned by the named data member.
        var dataSource = new ObjectDataSource(typeof(FendeVioDataSource), dataMember) { Name = "markupSheet" };
        var report = new Report
        {
            Name = name,
            Width = Unit.Inch(PageWidth),
            DataSource = dataSource,
            PageSettings =
            {
                PaperKind = System.Drawing.Printing.PaperKind.Letter,
                Landscape = false,
                Margins = new MarginsU(Unit.Inch(.55), Unit.Inch(.55), Unit.Inch(.5), Unit.Inch(.5)),
            },
        };
        report.Items.Add(PageHeader(runningTitle));
        report.Items.Add(ReportHeader(dataSource, leftTitle, rightTitle));
        report.Items.Add(Detail(contractorColumns));
        report.Items.Add(PageFooter());
        return report;
    }

    private static PageHeaderSection PageHeader(string runningTitle)
    {
        // The report header already shows the job name on page one, so the running header is
        // suppressed there and starts on page two.
        var section = new PageHeaderSection
        {
            Name = Next("pageHeader"),
            Height = Unit.Inch(.32),
            PrintOnFirstPage = false,
        };
        section.Style.BorderStyle.Bottom = BorderType.Solid;
        section.Style.BorderColor.Bottom = Accent;
        section.Style.BorderWidth.Bottom = Unit.Point(1.5);
        var title = Text("= Fields.JobName", 0, 0, 5.2, .28);
        title.Style.Font.Bold = true;
        title.Style.Font.Size = Unit.Point(9);
        // The title (5.2 in) and this box (2.2 in) together fill the 7.4 in width.
        var markup = Text(runningTitle, 5.2, 0, 2.2, .28);
        markup.Style.TextAlign = HorizontalAlign.Right;
        markup.Style.Color = Accent;
        markup.Style.Font.Size = Unit.Point(9);
        section.Items.Add(title);
        section.Items.Add(markup);
        return section;
    }

    private static ReportHeaderSection ReportHeader(
        ObjectDataSource dataSource, string leftTitle, string rightTitle)
    {
        // CanShrink lets the section close up when the dates or contact rows are filtered out of
        // the header table.
        var section = new ReportHeaderSection
        {
            Name = Next("reportHeader"),
            Height = Unit.Inch(.9),
            CanShrink = true,
        };
        section.Items.Add(HeaderTable(dataSource, leftTitle, rightTitle));
        return section;
    }

    private static Table HeaderTable(ObjectDataSource dataSource, string leftTitle, string rightTitle)
    {
        // Half of PageWidth, so the two columns together span the page.
        const double HalfWidth = 3.7;
        var table = new Table
        {
            Name = Next("headerSheet"),
            DataSource = dataSource,
            Location = new PointU(Unit.Inch(0), Unit.Inch(0)),
            Size = new SizeU(Unit.Inch(PageWidth), Unit.Inch(.3)),
            KeepTogether = false,
        };
        // Two columns and four body rows: job and quote, the date line, the contact headings, and
        // the contact bodies.
        table.ColumnGroups.Add(new TableGroup());
        table.ColumnGroups.Add(new TableGroup());
        table.Body.Columns.Add(new TableBodyColumn(Unit.Inch(HalfWidth)));
        table.Body.Columns.Add(new TableBodyColumn(Unit.Inch(HalfWidth)));
        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.28)));
        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.16)));
        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.16)));
        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.16)));

        // Row groups are added in the same order as the body rows, and each group owns the row at
        // its position.
        table.RowGroups.Add(Once("headerTitle"));
        var dates = Once("headerDates");
        // The date row is dropped when DateLine is an empty string.
        dates.Filters.Add("= Fields.DateLine", FilterOperator.NotEqual, "");
        table.RowGroups.Add(dates);
        var titles = Once("headerContactTitles");
        // The row is filtered out when this sum converts to "0", i.e. both contacts are empty; the
        // contact titles and bodies print otherwise, and each box is also hidden by
        // its own Visible binding when its contact is empty.
        titles.Filters.Add("= Len(Fields.LeftContact) + Len(Fields.RightContact)", FilterOperator.NotLike, "0");
        table.RowGroups.Add(titles);
        var contacts = Once("headerContacts");
        // Same test as the heading row, so the contact bodies and their headings are kept or
        // dropped together.
        contacts.Filters.Add("= Len(Fields.LeftContact) + Len(Fields.RightContact)", FilterOperator.NotLike, "0");
        table.RowGroups.Add(contacts);

        var job = HeaderText("= Fields.JobName", HalfWidth, .28);
        job.CanGrow = true;
        job.TextWrap = true;
        job.Style.Font.Bold = true;
        job.Style.Font.Size = Unit.Point(16);
        job.Style.VerticalAlign = VerticalAlign.Middle;
        var quote = HeaderText("= Fields.Quote", HalfWidth, .28);
        quote.Style.TextAlign = HorizontalAlign.Right;
        quote.Style.VerticalAlign = VerticalAlign.Middle;
        quote.Style.Font.Size = Unit.Point(11);
        // The quote box is hidden, not removed, when Quote is empty, so the job name keeps its
        // half of the row.
        quote.Bindings.Add(new Binding("Visible", "= Fields.Quote <> \"\""));

        // Full page width because this box is placed across both columns.
        var date = HeaderText("= Fields.DateLine", PageWidth, .16);
        date.CanGrow = true;
        date.TextWrap = true;
        date.Style.Color = Muted;
        date.Style.Font.Size = Unit.Point(9);

        var leftHeading = HeaderText(leftTitle, HalfWidth, .16);
        var rightHeading = HeaderText(rightTitle, HalfWidth, .16);
        StyleContactTitle(leftHeading);
        StyleContactTitle(rightHeading);
        rightHeading.Style.TextAlign = HorizontalAlign.Left;
        leftHeading.Bindings.Add(new Binding("Visible", "= Fields.LeftContact <> \"\""));
        rightHeading.Bindings.Add(new Binding("Visible", "= Fields.RightContact <> \"\""));
        var left = HeaderText("= Fields.LeftContact", HalfWidth, .16);
        var right = HeaderText("= Fields.RightContact", HalfWidth, .16);
        StyleContactBody(left);
        StyleContactBody(right);
        left.Bindings.Add(new Binding("Visible", "= Fields.LeftContact <> \"\""));
        right.Bindings.Add(new Binding("Visible", "= Fields.RightContact <> \"\""));

        table.Body.SetCellContent(0, 0, job);
        table.Body.SetCellContent(0, 1, quote);
        // Row 1 spans one row and two columns, which is why the date box was sized to PageWidth.
        table.Body.SetCellContent(1, 0, date, 1, 2);
        table.Body.SetCellContent(2, 0, leftHeading);
        table.Body.SetCellContent(2, 1, rightHeading);
        table.Body.SetCellContent(3, 0, left);
        table.Body.SetCellContent(3, 1, right);
        return table;
    }

    /// <summary>
    /// The empty Grouping makes this a per-record group, so its row repeats for each record of the
    /// table's data and the filters callers attach drop it for records that fail them.
    /// </summary>
    private static TableGroup Once(string name)
    {
        var group = new TableGroup { Name = Next(name), GroupKeepTogether = false };
        group.Groupings.Add(new Grouping());
        return group;
    }

    /// <summary>
    /// Borders and padding are cleared so header text sits flush with the table edges instead of
    /// inset like the sheet cells.
    /// </summary>
    private static TextBox HeaderText(string value, double width, double height)
    {
        var box = Text(value, 0, 0, width, height);
        box.Style.BorderStyle.Default = BorderType.None;
        box.Style.Padding.Left = Unit.Point(0);
        box.Style.Padding.Right = Unit.Point(0);
        box.Style.Padding.Top = Unit.Point(0);
        box.Style.Padding.Bottom = Unit.Point(0);
        return box;
    }

    private static DetailSection Detail(bool contractorColumns)
    {
        var section = new DetailSection
        {
            Name = Next("detail"),
            Height = Unit.Inch(.5),
            KeepTogether = false,
        };
        var table = SheetTable(contractorColumns);
        section.Items.Add(table);
        return section;
    }

    private static PageFooterSection PageFooter()
    {
        var section = new PageFooterSection { Name = Next("pageFooter"), Height = Unit.Inch(.25) };
        // The box sits at .02 in and is .2 in tall, so it fits inside the .25 in footer.
        var footer = Text("= Format('Page {0} of {1}', PageNumber, PageCount)", 0, .02, PageWidth, .2);
        footer.Style.TextAlign = HorizontalAlign.Right;
        footer.Style.Color = Muted;
        footer.Style.Font.Size = Unit.Point(8);
        section.Items.Add(footer);
        return section;
    }

    private static Table SheetTable(bool contractorColumns)
    {
        var table = new Table
        {
            Name = Next("sheet"),
            Location = new PointU(Unit.Inch(0), Unit.Inch(0)),
            Size = new SizeU(Unit.Inch(PageWidth), Unit.Inch(.3)),
            KeepTogether = false,
        };
        // For each record of the report data, the table takes its rows from that record's Rows
        // collection.
        table.Bindings.Add(new Binding("DataSource", "= Fields.Rows"));
        // Both sets add up to PageWidth: 3.2 + 1.4 × 3 = 7.4 and 4.2 + 1.7 + 1.5 = 7.4.
        var widths = contractorColumns ? new[] { 3.2, 1.4, 1.4, 1.4 } : new[] { 4.2, 1.7, 1.5 };
        foreach (var width in widths)
        {
            table.ColumnGroups.Add(new TableGroup());
            table.Body.Columns.Add(new TableBodyColumn(Unit.Inch(width)));
        }

        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.24)));
        table.Body.Rows.Add(new TableBodyRow(Unit.Inch(.36)));
        // Each data row is tested by both groups: anything but Note prints body row 0 with its
        // columns, and Note prints body row 1.
        var detail = new TableGroup { Name = Next("moneyRows"), GroupKeepTogether = false };
        detail.Groupings.Add(new Grouping());
        detail.Filters.Add("= Fields.Kind", FilterOperator.NotEqual, "Note");
        var note = new TableGroup { Name = Next("noteRows"), GroupKeepTogether = false };
        note.Groupings.Add(new Grouping());
        note.Filters.Add("= Fields.Kind", FilterOperator.Equal, "Note");
        table.RowGroups.Add(detail);
        table.RowGroups.Add(note);

        // The font size is also the base for the Kind styles in PaintRow, so customer heading
        // sizes scale from 11 and contractor ones from 9.
        var font = contractorColumns ? 9 : 11;
        var label = Cell("= Fields.Label", widths[0], font, HorizontalAlign.Left);
        label.CanGrow = true;
        label.TextWrap = true;
        label.Multiline = true;
        label.Style.BackgroundColor = LabelFill;
        PaintRow(label, font);
        table.Body.SetCellContent(0, 0, label);

        for (var i = 1; i < widths.Length; i++)
        {
            var sheetHours = !contractorColumns && i == 1;
            // Contractor (four columns): i=1 gives Price, i=2 Rate, i=3 Amount. Customer (three
            // columns): i=1 is the muted 8 pt Rate column, and i=2, being last, gives Amount.
            var input = sheetHours ? "Rate" : i == widths.Length - 1 ? "Amount" : i == 1 ? "Price" : "Rate";
            var cell = Cell("= Fields." + input, widths[i], sheetHours ? 8 : font, HorizontalAlign.Right);
            cell.CanGrow = true;
            if (sheetHours) cell.Style.Color = Muted;
            // The Rate column's rules are built from 8 pt, so a Section row there uses 11 pt, not
            // the 14 pt of the other customer cells.
            PaintRow(cell, sheetHours ? 8 : font);
            table.Body.SetCellContent(0, i, cell);
        }

        // A note can outgrow the detail row, so it sits in its own
        // full-width row beneath the columns rather than inside one.
        var note_box = new HtmlTextBox
        {
            Name = Next("note"),
            Value = "= Fields.NoteHtml",
            CanGrow = true,
            KeepTogether = false,
            Size = new SizeU(Unit.Inch(PageWidth), Unit.Inch(.36)),
        };
        note_box.Style.Font.Name = "Segoe UI";
        note_box.Style.Font.Size = Unit.Point(9);
        note_box.Style.Color = Ink;
        // The note spans every column of the current set, three or four, so the HTML note can use
        // the full width.
        table.Body.SetCellContent(1, 0, note_box, 1, widths.Length);
        return table;
    }

    /// <summary>
    /// Adds one rule per Kind value to the box, each matching by equality on Fields.Kind. For the
    /// customer label at 11 pt, Grand rows draw at 13 pt and Section rows at 14 pt. A Kind matching
    /// none of these keeps the base cell style.
    /// </summary>
    private static void PaintRow(TextBox box, double font)
    {
        When(box, "Columns", rule =>
        {
            rule.Style.BackgroundColor = Accent;
            rule.Style.Color = System.Drawing.Color.White;
            rule.Style.Font.Bold = true;
            rule.Style.Font.Name = "Segoe UI";
            rule.Style.Font.Size = Unit.Point(font);
            rule.Style.BorderColor.Bottom = Accent;
        });
        When(box, "Grand", rule =>
        {
            rule.Style.BackgroundColor = Accent;
            rule.Style.Color = System.Drawing.Color.White;
            rule.Style.Font.Bold = true;
            rule.Style.Font.Name = "Segoe UI";
            rule.Style.Font.Size = Unit.Point(font + 2);
            rule.Style.BorderColor.Bottom = Accent;
        });
        When(box, "Section", rule =>
        {
            rule.Style.BackgroundColor = System.Drawing.Color.White;
            rule.Style.Color = Ink;
            rule.Style.Font.Bold = true;
            rule.Style.Font.Name = "Segoe UI";
            rule.Style.Font.Size = Unit.Point(font + 3);
            rule.Style.BorderStyle.Bottom = BorderType.None;
            rule.Style.BorderStyle.Top = BorderType.None;
        });
        // Total and Subtotal rows share the same grey fill and bold ink.
        When(box, "Total", rule => Fill(rule, TotalFill, true, font));
        When(box, "Subtotal", rule => Fill(rule, TotalFill, true, font));
        // Text in white on white at 4 pt with no vertical padding, so a Spacer row shows as a thin
        // blank gap.
        When(box, "Spacer", rule =>
        {
            rule.Style.BackgroundColor = System.Drawing.Color.White;
            rule.Style.Color = System.Drawing.Color.White;
            rule.Style.BorderStyle.Bottom = BorderType.None;
            rule.Style.BorderStyle.Top = BorderType.None;
            rule.Style.Font.Size = Unit.Point(4);
            rule.Style.Padding.Top = Unit.Point(0);
            rule.Style.Padding.Bottom = Unit.Point(0);
        });
    }

    /// <summary>
    /// Both shown callers pass true for bold and the TotalFill grey.
    /// </summary>
    private static void Fill(
        FormattingRule rule, System.Drawing.Color background, bool bold, double font)
    {
        rule.Style.BackgroundColor = background;
        rule.Style.Color = Ink;
        rule.Style.Font.Bold = bold;
        rule.Style.Font.Name = "Segoe UI";
        rule.Style.Font.Size = Unit.Point(font);
    }

    private static void When(TextBox box, string kind, Action<FormattingRule> paint)
    {
        // StopIfTrue ends rule checking at the first match, and the rules are checked in the order
        // When adds them.
        var rule = new FormattingRule { StopIfTrue = true };
        rule.Filters.Add("= Fields.Kind", FilterOperator.Equal, kind);
        paint(rule);
        box.ConditionalFormatting.Add(rule);
    }

    /// <summary>
    /// The .24 in height matches body row 0; the .6 pt bottom rule in the Line grey separates rows,
    /// and the Kind rules restyle it where they set border style or colour.
    /// </summary>
    private static TextBox Cell(
        string value, double width, double font, HorizontalAlign align)
    {
        var box = Text(value, 0, 0, width, .24);
        box.Style.Font.Size = Unit.Point(font);
        box.Style.TextAlign = align;
        box.Style.VerticalAlign = VerticalAlign.Middle;
        box.Style.BorderStyle.Bottom = BorderType.Solid;
        box.Style.BorderColor.Bottom = Line;
        box.Style.BorderWidth.Bottom = Unit.Point(.6);
        box.Style.Padding.Left = Unit.Point(4);
        box.Style.Padding.Right = Unit.Point(4);
        box.Style.Padding.Top = Unit.Point(2);
        box.Style.Padding.Bottom = Unit.Point(2);
        return box;
    }

    private static void StyleContactTitle(TextBox box)
    {
        box.Style.Font.Bold = true;
        box.Style.Font.Size = Unit.Point(9);
        box.Style.Color = Accent;
    }

    private static void StyleContactBody(TextBox box)
    {
        box.CanGrow = true;
        box.CanShrink = true;
        box.Multiline = true;
        box.TextWrap = true;
        box.Style.Font.Size = Unit.Point(9);
        box.Style.Color = Ink;
    }

    /// <summary>
    /// Base box for every text element: Segoe UI 9 pt in Ink, positioned in inches, with a unique
    /// name from Next.
    /// </summary>
    private static TextBox Text(string value, double x, double y, double width, double height) => new()
    {
        Name = Next("text"),
        Value = value,
        Location = new PointU(Unit.Inch(x), Unit.Inch(y)),
        Size = new SizeU(Unit.Inch(width), Unit.Inch(height)),
        Style = { Font = { Name = "Segoe UI", Size = Unit.Point(9) }, Color = Ink },
    };

    /// <summary>
    /// Pre-increment with one counter for all prefixes: if this is the first build in the process,
    /// the page header becomes "pageHeader1" and its two text boxes "text2" and "text3".
    /// </summary>
    private static string Next(string prefix) => prefix + ++_names;

    private static void Package(Report report, string path)
    {
        // The stream is disposed when the method returns, after the packager has written the whole
        // document.
        using var stream = File.Create(path);
        new ReportPackager().Package(report, stream);
    }

    private static Report Load(string path)
    {
        using var stream = File.OpenRead(path);
        // The cast throws if the package holds a document that is not a Report.
        return (Report)new ReportPackager().UnpackageDocument(stream);
    }

    private static IConfiguration ReportingConfiguration() => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["telerikReporting:assemblyReferences:0:name"] = typeof(FendeVioDataSource).Assembly.GetName().Name,
        })
        .Build();

    /// <summary>
    /// Mutates the report passed in by adding parameters, then renders it to PDF with an empty
    /// parameter table, so both toggles take their default of False. All processing errors are
    /// joined into one exception message, and a null byte result becomes an empty array.
    /// </summary>
    private static byte[] Render(Report report)
    {
        EnsureSampleMarkupParameters(report);
        var source = new InstanceReportSource { ReportDocument = report };
        // The assembly reference lets the processor resolve FendeVioDataSource by type name when
        // the report is unpackaged from a file.
        var result = new ReportProcessor(ReportingConfiguration()).RenderReport("PDF", source, new Hashtable());
        if (result.HasErrors) throw new InvalidOperationException(
            string.Join("; ", result.Errors.Select(error => error?.ToString())));
        return result.DocumentBytes ?? [];
    }

    /// <summary>Adds the markup toggle parameters to a report that lacks them before it is rendered.</summary>
    private static void EnsureSampleMarkupParameters(Report report)
    {
        // Reports whose data source is not an ObjectDataSource are rendered without the toggles.
        if (report.DataSource is not ObjectDataSource dataSource) return;
        AddToggle(report, "DoNotTaxMarkupAmount", "Do Not Tax Markup Amount");
        AddToggle(report, "DoNotMarkupSurchargeAmount", "Do Not Markup Surcharge Amount");
        // The lower-camel names are passed to the data member as its parameters, and each value is
        // taken from the matching report parameter added above.
        AddDataParameter(dataSource, "doNotTaxMarkupAmount", "= Parameters.DoNotTaxMarkupAmount.Value");
        AddDataParameter(dataSource, "doNotMarkupSurchargeAmount", "= Parameters.DoNotMarkupSurchargeAmount.Value");
    }

    private static void AddToggle(Report report, string name, string text)
    {
        // Skips names already present, so a package that declares the toggle or a second render of
        // the same report does not add it twice.
        if (report.ReportParameters.Contains(name)) return;
        report.ReportParameters.Add(new ReportParameter
        {
            Name = name,
            Text = text,
            Type = ReportParameterType.Boolean,
            Visible = true,
            AllowNull = false,
            AutoRefresh = true,
            Value = "=False",
        });
    }

    private static void AddDataParameter(ObjectDataSource dataSource, string name, string expression)
    {
        // Same duplicate guard as AddToggle, matched by parameter name, with the value typed as
        // nullable bool.
        if (dataSource.Parameters.Any(parameter => parameter.Name == name)) return;
        dataSource.Parameters.Add(new ObjectDataSourceParameter(name, typeof(bool?), expression));
    }
}
