/*
 * Lays out a one-page-wide Telerik job summary in code and fills it from JSON when the report is
 * rendered. The report header shows job, vendor, finish and contact fields. The detail section
 * shows size counts, cost totals, job notes and a list that repeats a panel with Description and
 * Notes for each element of FramingSystems. The page footer shows the page number and the current
 * time. Set JsonString before rendering, because the data source is built from it only in the
 * NeedDataSource handler.
 */
using System;
using System.Drawing;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace FendeVio.Reports.Reports
{
    /// <summary>
    /// Final summary of a job, filled from a JSON data source.
    /// </summary>
    public class FinalSummaryReport : Report
    {
        /// <summary>
        /// These sections and items are created, placed and bound only in InitializeComponent,
        /// where each numbered text box's Value shows what it prints.
        /// </summary>
        private PageHeaderSection pageHeaderSection1;
        private DetailSection detail;
        private PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox pageInfoTextBox;
        private Telerik.Reporting.TextBox textBox1;
        private ReportHeaderSection reportHeaderSection1;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox19;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox textBox30;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.TextBox textBox32;
        private Telerik.Reporting.TextBox textBox33;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.TextBox textBox35;
        private Telerik.Reporting.TextBox textBox36;
        private Telerik.Reporting.TextBox textBox37;
        private Telerik.Reporting.TextBox textBox38;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.TextBox textBox44;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.Panel panel1;
        private Telerik.Reporting.TextBox titleTextBox;
        private Telerik.Reporting.TextBox jobNameCaptionTextBox;
        private Telerik.Reporting.TextBox jobNameDataTextBox;
        private Telerik.Reporting.TextBox vendorNameCaptionTextBox;
        private Telerik.Reporting.TextBox vendorNameDataTextBox;
        private Telerik.Reporting.TextBox finishNameCaptionTextBox;
        private Telerik.Reporting.TextBox finishNameDataTextBox;
        private Telerik.Reporting.TextBox textBox52;
        private Telerik.Reporting.TextBox textBox51;
        private Telerik.Reporting.TextBox textBox50;
        private Telerik.Reporting.TextBox phoneCaptionTextBox;
        private Telerik.Reporting.TextBox faxCaptionTextBox;
        private Telerik.Reporting.TextBox faxDataTextBox;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox phoneDataTextBox;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox3;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox45;

        /// <summary>
        /// Gets or sets the JSON the report data is read from.
        /// </summary>
        public string JsonString { get; set; } = "{}";

        #region Constructors

        public FinalSummaryReport()
        {
            // Items must exist before anything touches them, so layout is built first and the data
            // hookup comes after.
            InitializeComponent();
            // NeedDataSource is raised while the report is processed, so the JSON is read at
            // render time and any change to JsonString made before then is used.
            NeedDataSource += FinalSummaryReport_NeedDataSource;
        }

        #endregion Constructors

        /// <summary>
        /// Sets the report data source from the JSON string.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private void FinalSummaryReport_NeedDataSource(object sender, EventArgs e)
        {
            // A fresh JsonDataSource is made on each processing run and set on the sender, which
            // is the processing report instance and not this definition.
            var jsonSource = new JsonDataSource();
            jsonSource.Source = JsonString;
            (sender as Telerik.Reporting.Processing.Report).DataSource = jsonSource;
        }

        /// <summary>
        /// Builds every item between BeginInit and EndInit, with sizes in inches. On a Letter page
        /// the 8-inch width equals 8.5 less the two 0.25-inch margins. The Caption, Data and
        /// PageInfo style rules reach items through StyleName, and explicit Style values on an item
        /// take precedence. Two conditional rules hide captions: Job Notes when JobNotes is null,
        /// and Framing Systems when DisplayFramingSystemHeaderInTelerikReport is false. The Grand
        /// Total sums the five cost fields.
        /// </summary>
        private void InitializeComponent()
        {
            var formattingRule1 = new FormattingRule();
            var formattingRule2 = new FormattingRule();
            var tableGroup1 = new TableGroup();
            var tableGroup2 = new TableGroup();
            var styleRule1 = new StyleRule();
            var styleRule2 = new StyleRule();
            var styleRule3 = new StyleRule();
            pageHeaderSection1 = new PageHeaderSection();
            titleTextBox = new Telerik.Reporting.TextBox();
            detail = new DetailSection();
            textBox9 = new Telerik.Reporting.TextBox();
            textBox49 = new Telerik.Reporting.TextBox();
            textBox10 = new Telerik.Reporting.TextBox();
            textBox11 = new Telerik.Reporting.TextBox();
            textBox12 = new Telerik.Reporting.TextBox();
            textBox14 = new Telerik.Reporting.TextBox();
            textBox15 = new Telerik.Reporting.TextBox();
            textBox16 = new Telerik.Reporting.TextBox();
            textBox17 = new Telerik.Reporting.TextBox();
            textBox18 = new Telerik.Reporting.TextBox();
            textBox19 = new Telerik.Reporting.TextBox();
            textBox20 = new Telerik.Reporting.TextBox();
            textBox21 = new Telerik.Reporting.TextBox();
            textBox22 = new Telerik.Reporting.TextBox();
            textBox23 = new Telerik.Reporting.TextBox();
            textBox24 = new Telerik.Reporting.TextBox();
            textBox1 = new Telerik.Reporting.TextBox();
            textBox7 = new Telerik.Reporting.TextBox();
            textBox26 = new Telerik.Reporting.TextBox();
            textBox28 = new Telerik.Reporting.TextBox();
            textBox29 = new Telerik.Reporting.TextBox();
            textBox30 = new Telerik.Reporting.TextBox();
            textBox31 = new Telerik.Reporting.TextBox();
            textBox32 = new Telerik.Reporting.TextBox();
            textBox33 = new Telerik.Reporting.TextBox();
            textBox34 = new Telerik.Reporting.TextBox();
            textBox35 = new Telerik.Reporting.TextBox();
            textBox36 = new Telerik.Reporting.TextBox();
            textBox37 = new Telerik.Reporting.TextBox();
            textBox38 = new Telerik.Reporting.TextBox();
            textBox6 = new Telerik.Reporting.TextBox();
            textBox8 = new Telerik.Reporting.TextBox();
            textBox39 = new Telerik.Reporting.TextBox();
            textBox40 = new Telerik.Reporting.TextBox();
            textBox25 = new Telerik.Reporting.TextBox();
            textBox27 = new Telerik.Reporting.TextBox();
            textBox41 = new Telerik.Reporting.TextBox();
            textBox42 = new Telerik.Reporting.TextBox();
            list1 = new Telerik.Reporting.List();
            panel2 = new Telerik.Reporting.Panel();
            textBox44 = new Telerik.Reporting.TextBox();
            textBox43 = new Telerik.Reporting.TextBox();
            pageFooterSection1 = new PageFooterSection();
            pageInfoTextBox = new Telerik.Reporting.TextBox();
            textBox13 = new Telerik.Reporting.TextBox();
            reportHeaderSection1 = new ReportHeaderSection();
            jobNameCaptionTextBox = new Telerik.Reporting.TextBox();
            jobNameDataTextBox = new Telerik.Reporting.TextBox();
            vendorNameCaptionTextBox = new Telerik.Reporting.TextBox();
            vendorNameDataTextBox = new Telerik.Reporting.TextBox();
            finishNameCaptionTextBox = new Telerik.Reporting.TextBox();
            finishNameDataTextBox = new Telerik.Reporting.TextBox();
            textBox52 = new Telerik.Reporting.TextBox();
            textBox51 = new Telerik.Reporting.TextBox();
            textBox50 = new Telerik.Reporting.TextBox();
            phoneCaptionTextBox = new Telerik.Reporting.TextBox();
            faxCaptionTextBox = new Telerik.Reporting.TextBox();
            faxDataTextBox = new Telerik.Reporting.TextBox();
            textBox2 = new Telerik.Reporting.TextBox();
            phoneDataTextBox = new Telerik.Reporting.TextBox();
            panel1 = new Telerik.Reporting.Panel();
            textBox3 = new Telerik.Reporting.TextBox();
            textBox4 = new Telerik.Reporting.TextBox();
            textBox5 = new Telerik.Reporting.TextBox();
            textBox45 = new Telerik.Reporting.TextBox();
            textBox46 = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();

            // pageHeaderSection1
            pageHeaderSection1.Height = Unit.Inch(0.2D);
            pageHeaderSection1.Name = "pageHeaderSection1";

            // titleTextBox
            titleTextBox.Location = new PointU(Unit.Inch(2.87D), Unit.Inch(0D));
            titleTextBox.Name = "titleTextBox";
            titleTextBox.Size = new SizeU(Unit.Inch(2.265D), Unit.Inch(0.3D));
            titleTextBox.Style.Color = Color.Black;
            titleTextBox.Style.Font.Bold = true;
            titleTextBox.Style.Font.Name = "Calibri";
            titleTextBox.Style.Font.Size = Unit.Point(16D);
            titleTextBox.Style.TextAlign = HorizontalAlign.Center;
            titleTextBox.StyleName = "Title";
            titleTextBox.Value = "Final Summary";

            // detail
            detail.Height = Unit.Inch(4.6D);
            detail.Items.AddRange(new ReportItemBase[]
            {
                textBox9, textBox49, textBox10, textBox11, textBox12, textBox14, textBox15, textBox16,
                textBox17, textBox18, textBox19, textBox20, textBox21, textBox22, textBox23, textBox24,
                textBox1, textBox7, textBox26, textBox28, textBox29, textBox30, textBox31, textBox32,
                textBox33, textBox34, textBox35, textBox36, textBox37, textBox38, textBox6, textBox8,
                textBox39, textBox40, textBox25, textBox27, textBox41, textBox42, list1, textBox5,
                textBox4, textBox3, textBox46, textBox45
            });
            detail.Name = "detail";

            // textBox9
            textBox9.CanGrow = true;
            textBox9.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(2D));
            textBox9.Name = "textBox9";
            textBox9.Size = new SizeU(Unit.Inch(1.3D), Unit.Inch(0.2D));
            textBox9.Style.BackgroundColor = Color.White;
            textBox9.Style.Color = Color.Black;
            textBox9.Style.Font.Bold = true;
            textBox9.StyleName = "Caption";
            textBox9.Value = "Grand Total:";

            // textBox49
            textBox49.CanGrow = true;
            textBox49.Location = new PointU(Unit.Inch(0.1D), Unit.Inch(0.2D));
            textBox49.Name = "textBox49";
            textBox49.Size = new SizeU(Unit.Inch(1.6D), Unit.Inch(0.24D));
            textBox49.Style.BackgroundColor = Color.White;
            textBox49.Style.Color = Color.Black;
            textBox49.Style.Font.Bold = true;
            textBox49.Style.Font.Underline = true;
            textBox49.StyleName = "Caption";
            textBox49.Value = "Approximate Job Size";

            // textBox10
            textBox10.Format = "{0:C2}";
            textBox10.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(0.5D));
            textBox10.Name = "textBox10";
            textBox10.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox10.Style.TextAlign = HorizontalAlign.Left;
            textBox10.Value = "Elevation Count:";

            // textBox11
            textBox11.Format = "{0:C2}";
            textBox11.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(0.7D));
            textBox11.Name = "textBox11";
            textBox11.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox11.Style.TextAlign = HorizontalAlign.Left;
            textBox11.Value = "Frame Panels:";

            // textBox12
            textBox12.Format = "{0:C2}";
            textBox12.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(0.9D));
            textBox12.Name = "textBox12";
            textBox12.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox12.Style.TextAlign = HorizontalAlign.Left;
            textBox12.Value = "Entrance Count:";

            // textBox14
            textBox14.Format = "{0:C2}";
            textBox14.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(1.3D));
            textBox14.Name = "textBox14";
            textBox14.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox14.Style.TextAlign = HorizontalAlign.Left;
            textBox14.Value = "Job Area:";

            // textBox15
            textBox15.Format = "{0:C2}";
            textBox15.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(1.7D));
            textBox15.Name = "textBox15";
            textBox15.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox15.Style.TextAlign = HorizontalAlign.Left;
            textBox15.Value = "Glass Area:";

            // textBox16
            textBox16.Format = "{0:C2}";
            textBox16.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(1.5D));
            textBox16.Name = "textBox16";
            textBox16.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox16.Style.TextAlign = HorizontalAlign.Left;
            textBox16.Value = "Job Perimeter:";

            // textBox17
            textBox17.Format = "{0:C2}";
            textBox17.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(2.1D));
            textBox17.Name = "textBox17";
            textBox17.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox17.Style.TextAlign = HorizontalAlign.Left;
            textBox17.Value = "Glass Lite Count:";

            // textBox18
            textBox18.Format = "{0:C2}";
            textBox18.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(2.301D));
            textBox18.Name = "textBox18";
            textBox18.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox18.Style.TextAlign = HorizontalAlign.Left;
            textBox18.Value = "Joint Count:";

            // textBox19
            textBox19.Format = "{0:C2}";
            textBox19.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(2.501D));
            textBox19.Name = "textBox19";
            textBox19.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox19.Style.TextAlign = HorizontalAlign.Left;
            textBox19.Value = "Cut Count:";

            // textBox20
            textBox20.CanGrow = true;
            formattingRule1.Filters.Add(new Filter("Fields.JobNotes is null", FilterOperator.Equal, "true"));
            formattingRule1.Style.Visible = false;
            textBox20.ConditionalFormatting.AddRange(new FormattingRule[] { formattingRule1 });
            textBox20.Location = new PointU(Unit.Inch(0.1D), Unit.Inch(2.86D));
            textBox20.Name = "textBox20";
            textBox20.Size = new SizeU(Unit.Inch(1.6D), Unit.Inch(0.24D));
            textBox20.Style.BackgroundColor = Color.White;
            textBox20.Style.Font.Bold = true;
            textBox20.Style.Font.Underline = true;
            textBox20.StyleName = "Caption";
            textBox20.ToolTip.Text = "Job notes can be added under Job ? Edit Job Details...";
            textBox20.Value = "Job Notes";

            // textBox21
            textBox21.CanGrow = true;
            textBox21.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(0.2D));
            textBox21.Name = "textBox21";
            textBox21.Size = new SizeU(Unit.Inch(1.6D), Unit.Inch(0.24D));
            textBox21.Style.BackgroundColor = Color.White;
            textBox21.Style.Color = Color.Black;
            textBox21.Style.Font.Bold = true;
            textBox21.Style.Font.Underline = true;
            textBox21.StyleName = "Caption";
            textBox21.Value = "Totals are at Cost";

            // textBox22
            textBox22.Format = "{0:C2}";
            textBox22.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(0.5D));
            textBox22.Name = "textBox22";
            textBox22.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox22.Style.TextAlign = HorizontalAlign.Left;
            textBox22.Value = "Stock Total:";

            // textBox23
            textBox23.Format = "{0:C2}";
            textBox23.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(1.1D));
            textBox23.Name = "textBox23";
            textBox23.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox23.Style.TextAlign = HorizontalAlign.Left;
            textBox23.Value = "Glass Total:";

            // textBox24
            textBox24.Format = "{0:C2}";
            textBox24.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(1.3D));
            textBox24.Name = "textBox24";
            textBox24.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox24.Style.TextAlign = HorizontalAlign.Left;
            textBox24.Value = "Labor Total:";

            // textBox1
            textBox1.Format = "{0:C2}";
            textBox1.Location = new PointU(Unit.Inch(6.2D), Unit.Inch(0.5D));
            textBox1.Name = "textBox1";
            textBox1.Size = new SizeU(Unit.Inch(1.7D), Unit.Inch(0.2D));
            textBox1.Style.TextAlign = HorizontalAlign.Right;
            textBox1.Value = "= Fields.StockMaterialCost";

            // textBox7
            textBox7.Format = "{0:C2}";
            textBox7.Location = new PointU(Unit.Inch(6.2D), Unit.Inch(1.1D));
            textBox7.Name = "textBox7";
            textBox7.Size = new SizeU(Unit.Inch(1.7D), Unit.Inch(0.2D));
            textBox7.Style.TextAlign = HorizontalAlign.Right;
            textBox7.Value = "= Fields.GlassCost";

            // textBox26
            textBox26.Format = "{0:C2}";
            textBox26.Location = new PointU(Unit.Inch(6.2D), Unit.Inch(1.3D));
            textBox26.Name = "textBox26";
            textBox26.Size = new SizeU(Unit.Inch(1.7D), Unit.Inch(0.2D));
            textBox26.Style.TextAlign = HorizontalAlign.Right;
            textBox26.Value = "= Fields.LaborCost";

            // textBox28
            textBox28.Format = "{0:C2}";
            textBox28.Location = new PointU(Unit.Inch(6.037D), Unit.Inch(2D));
            textBox28.Name = "textBox28";
            textBox28.Size = new SizeU(Unit.Inch(1.863D), Unit.Inch(0.2D));
            textBox28.Style.TextAlign = HorizontalAlign.Right;
            textBox28.Value = "= Sum(Fields.StockMaterialCost + Fields.GlassCost + Fields.EntranceMaterialCost + Fields.MiscMaterialCost + Fields.LaborCost)";

            // textBox29
            textBox29.Format = "{0}";
            textBox29.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(0.5D));
            textBox29.Name = "textBox29";
            textBox29.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox29.Style.TextAlign = HorizontalAlign.Right;
            textBox29.Value = "= Fields.ElevationCount";

            // textBox30
            textBox30.Format = "{0}";
            textBox30.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(0.7D));
            textBox30.Name = "textBox30";
            textBox30.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox30.Style.TextAlign = HorizontalAlign.Right;
            textBox30.Value = "= Fields.FramePanels";

            // textBox31
            textBox31.Format = "{0}";
            textBox31.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(0.9D));
            textBox31.Name = "textBox31";
            textBox31.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox31.Style.TextAlign = HorizontalAlign.Right;
            textBox31.Value = "= Fields.EntranceCount";

            // textBox32
            textBox32.Format = "{0}";
            textBox32.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(1.3D));
            textBox32.Name = "textBox32";
            textBox32.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox32.Style.TextAlign = HorizontalAlign.Right;
            textBox32.Value = "= Fields.JobArea";

            // textBox33
            textBox33.Format = "{0}";
            textBox33.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(1.7D));
            textBox33.Name = "textBox33";
            textBox33.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox33.Style.TextAlign = HorizontalAlign.Right;
            textBox33.Value = "= Fields.GlassArea";

            // textBox34
            textBox34.Format = "{0}";
            textBox34.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(1.5D));
            textBox34.Name = "textBox34";
            textBox34.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox34.Style.TextAlign = HorizontalAlign.Right;
            textBox34.Value = "= Fields.JobPerimeter\t";

            // textBox35
            textBox35.Format = "{0}";
            textBox35.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(2.1D));
            textBox35.Name = "textBox35";
            textBox35.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox35.Style.TextAlign = HorizontalAlign.Right;
            textBox35.Value = "= Fields.LiteCount";

            // textBox36
            textBox36.Format = "{0}";
            textBox36.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(2.301D));
            textBox36.Name = "textBox36";
            textBox36.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox36.Style.TextAlign = HorizontalAlign.Right;
            textBox36.Value = "= Fields.JointCount";

            // textBox37
            textBox37.Format = "{0}";
            textBox37.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(2.501D));
            textBox37.Name = "textBox37";
            textBox37.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox37.Style.TextAlign = HorizontalAlign.Right;
            textBox37.Value = "= Fields.CutCount";

            // textBox38
            textBox38.Format = "{0:C2}";
            textBox38.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(3.1D));
            textBox38.Name = "textBox38";
            textBox38.Size = new SizeU(Unit.Inch(7.6D), Unit.Inch(0.359D));
            textBox38.Style.TextAlign = HorizontalAlign.Left;
            textBox38.Value = "= Fields.JobNotes";

            // textBox6
            textBox6.Format = "{0:C2}";
            textBox6.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(0.7D));
            textBox6.Name = "textBox6";
            textBox6.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox6.Style.TextAlign = HorizontalAlign.Left;
            textBox6.Value = "Entrance Total:";

            // textBox8
            textBox8.Format = "{0:C2}";
            textBox8.Location = new PointU(Unit.Inch(4.737D), Unit.Inch(0.9D));
            textBox8.Name = "textBox8";
            textBox8.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox8.Style.TextAlign = HorizontalAlign.Left;
            textBox8.Value = "Misc Total:";

            // textBox39
            textBox39.Format = "{0:C2}";
            textBox39.Location = new PointU(Unit.Inch(6.2D), Unit.Inch(0.7D));
            textBox39.Name = "textBox39";
            textBox39.Size = new SizeU(Unit.Inch(1.7D), Unit.Inch(0.2D));
            textBox39.Style.TextAlign = HorizontalAlign.Right;
            textBox39.Value = "= Fields.EntranceMaterialCost";

            // textBox40
            textBox40.Format = "{0:C2}";
            textBox40.Location = new PointU(Unit.Inch(6.2D), Unit.Inch(0.9D));
            textBox40.Name = "textBox40";
            textBox40.Size = new SizeU(Unit.Inch(1.7D), Unit.Inch(0.2D));
            textBox40.Style.TextAlign = HorizontalAlign.Right;
            textBox40.Value = "= Fields.MiscMaterialCost";

            // textBox25
            textBox25.Format = "{0:C2}";
            textBox25.Location = new PointU(Unit.Inch(3.2D), Unit.Inch(1.3D));
            textBox25.Name = "textBox25";
            textBox25.Size = new SizeU(Unit.Inch(0.591D), Unit.Inch(0.2D));
            textBox25.Style.Font.Size = Unit.Point(8D);
            textBox25.Style.TextAlign = HorizontalAlign.Left;
            textBox25.Value = "sqft.";

            // textBox27
            textBox27.Format = "{0:C2}";
            textBox27.Location = new PointU(Unit.Inch(3.2D), Unit.Inch(1.7D));
            textBox27.Name = "textBox27";
            textBox27.Size = new SizeU(Unit.Inch(0.591D), Unit.Inch(0.2D));
            textBox27.Style.Font.Size = Unit.Point(8D);
            textBox27.Style.TextAlign = HorizontalAlign.Left;
            textBox27.Value = "sqft.";

            // textBox41
            textBox41.Format = "{0:C2}";
            textBox41.Location = new PointU(Unit.Inch(3.2D), Unit.Inch(1.5D));
            textBox41.Name = "textBox41";
            textBox41.Size = new SizeU(Unit.Inch(0.591D), Unit.Inch(0.2D));
            textBox41.Style.Font.Size = Unit.Point(8D);
            textBox41.Style.TextAlign = HorizontalAlign.Left;
            textBox41.Value = "ft.";

            // textBox42
            textBox42.CanGrow = true;
            formattingRule2.Filters.Add(new Filter("=Fields.DisplayFramingSystemHeaderInTelerikReport", FilterOperator.Equal, "false"));
            formattingRule2.Style.Visible = false;
            textBox42.ConditionalFormatting.AddRange(new FormattingRule[] { formattingRule2 });
            textBox42.Location = new PointU(Unit.Inch(0.1D), Unit.Inch(3.559D));
            textBox42.Name = "textBox42";
            textBox42.Size = new SizeU(Unit.Inch(1.6D), Unit.Inch(0.24D));
            textBox42.Style.BackgroundColor = Color.White;
            textBox42.Style.Font.Bold = true;
            textBox42.Style.Font.Underline = true;
            textBox42.StyleName = "Caption";
            textBox42.Value = "Framing Systems";

            // list1
            list1.Bindings.Add(new Telerik.Reporting.Binding("DataSource", "=Fields.FramingSystems"));
            list1.Body.Columns.Add(new TableBodyColumn(Unit.Pixel(768D)));
            list1.Body.Rows.Add(new TableBodyRow(Unit.Inch(0.76D)));
            list1.Body.SetCellContent(0, 0, panel2);
            tableGroup1.Name = "ColumnGroup";
            list1.ColumnGroups.Add(tableGroup1);
            list1.Items.AddRange(new ReportItemBase[] { panel2 });
            list1.Location = new PointU(Unit.Inch(0D), Unit.Inch(3.799D));
            list1.Name = "list1";
            tableGroup2.Groupings.Add(new Grouping(null));
            tableGroup2.Name = "DetailGroup";
            list1.RowGroups.Add(tableGroup2);
            list1.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.76D));

            // panel2
            panel2.Items.AddRange(new ReportItemBase[] { textBox44, textBox43 });
            panel2.Name = "panel2";
            panel2.Size = new SizeU(Unit.Pixel(768D), Unit.Inch(0.76D));

            // textBox44
            textBox44.Format = "{0:C2}";
            textBox44.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(0.41D));
            textBox44.Name = "textBox44";
            textBox44.Size = new SizeU(Unit.Inch(7.6D), Unit.Inch(0.15D));
            textBox44.Style.TextAlign = HorizontalAlign.Left;
            textBox44.Value = "= Fields.Notes";

            // textBox43
            textBox43.Format = "{0:C2}";
            textBox43.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(0.15D));
            textBox43.Name = "textBox43";
            textBox43.Size = new SizeU(Unit.Inch(7.6D), Unit.Inch(0.26D));
            textBox43.Style.Font.Bold = true;
            textBox43.Style.TextAlign = HorizontalAlign.Left;
            textBox43.Value = "= Fields.Description";

            // pageFooterSection1
            pageFooterSection1.Height = Unit.Inch(0.2D);
            pageFooterSection1.Items.AddRange(new ReportItemBase[] { pageInfoTextBox, textBox13 });
            pageFooterSection1.Name = "pageFooterSection1";

            // pageInfoTextBox
            pageInfoTextBox.Location = new PointU(Unit.Inch(0D), Unit.Inch(0D));
            pageInfoTextBox.Name = "pageInfoTextBox";
            pageInfoTextBox.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.2D));
            pageInfoTextBox.Style.TextAlign = HorizontalAlign.Center;
            pageInfoTextBox.StyleName = "PageInfo";
            pageInfoTextBox.Value = "=PageNumber";

            // textBox13
            textBox13.CanGrow = true;
            textBox13.Location = new PointU(Unit.Inch(5.9D), Unit.Inch(0D));
            textBox13.Name = "textBox13";
            textBox13.Size = new SizeU(Unit.Inch(2.1D), Unit.Inch(0.2D));
            textBox13.Style.TextAlign = HorizontalAlign.Right;
            textBox13.StyleName = "PageInfo";
            textBox13.Value = "= Now()";

            // reportHeaderSection1
            reportHeaderSection1.Height = Unit.Inch(1.3D);
            reportHeaderSection1.Items.AddRange(new ReportItemBase[]
            {
                jobNameCaptionTextBox, jobNameDataTextBox, vendorNameCaptionTextBox, vendorNameDataTextBox,
                finishNameCaptionTextBox, finishNameDataTextBox, textBox52, textBox51, textBox50,
                phoneCaptionTextBox, faxCaptionTextBox, faxDataTextBox, textBox2, phoneDataTextBox, titleTextBox
            });
            reportHeaderSection1.Name = "reportHeaderSection1";

            // jobNameCaptionTextBox
            jobNameCaptionTextBox.CanGrow = true;
            jobNameCaptionTextBox.Location = new PointU(Unit.Inch(0.25D), Unit.Inch(0.4D));
            jobNameCaptionTextBox.Name = "jobNameCaptionTextBox";
            jobNameCaptionTextBox.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            jobNameCaptionTextBox.Style.BackgroundColor = Color.Empty;
            jobNameCaptionTextBox.Style.Color = Color.Black;
            jobNameCaptionTextBox.Style.Font.Name = "Calibri";
            jobNameCaptionTextBox.Style.Font.Size = Unit.Point(10D);
            jobNameCaptionTextBox.Style.TextAlign = HorizontalAlign.Left;
            jobNameCaptionTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            jobNameCaptionTextBox.StyleName = "Caption";
            jobNameCaptionTextBox.Value = "Job Name:";

            // jobNameDataTextBox
            jobNameDataTextBox.CanGrow = true;
            jobNameDataTextBox.Location = new PointU(Unit.Inch(1D), Unit.Inch(0.4D));
            jobNameDataTextBox.Name = "jobNameDataTextBox";
            jobNameDataTextBox.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            jobNameDataTextBox.Style.Font.Bold = false;
            jobNameDataTextBox.Style.Font.Name = "Calibri";
            jobNameDataTextBox.Style.Font.Size = Unit.Point(10D);
            jobNameDataTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            jobNameDataTextBox.StyleName = "Data";
            jobNameDataTextBox.Value = "= Fields.JobName";

            // vendorNameCaptionTextBox
            vendorNameCaptionTextBox.CanGrow = true;
            vendorNameCaptionTextBox.Location = new PointU(Unit.Inch(0.25D), Unit.Inch(0.6D));
            vendorNameCaptionTextBox.Name = "vendorNameCaptionTextBox";
            vendorNameCaptionTextBox.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            vendorNameCaptionTextBox.Style.BackgroundColor = Color.Empty;
            vendorNameCaptionTextBox.Style.Color = Color.Black;
            vendorNameCaptionTextBox.Style.Font.Name = "Calibri";
            vendorNameCaptionTextBox.Style.Font.Size = Unit.Point(10D);
            vendorNameCaptionTextBox.Style.TextAlign = HorizontalAlign.Left;
            vendorNameCaptionTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            vendorNameCaptionTextBox.StyleName = "Caption";
            vendorNameCaptionTextBox.Value = "Vendor:";

            // vendorNameDataTextBox
            vendorNameDataTextBox.CanGrow = true;
            vendorNameDataTextBox.Location = new PointU(Unit.Inch(1D), Unit.Inch(0.6D));
            vendorNameDataTextBox.Name = "vendorNameDataTextBox";
            vendorNameDataTextBox.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            vendorNameDataTextBox.Style.Font.Bold = false;
            vendorNameDataTextBox.Style.Font.Name = "Calibri";
            vendorNameDataTextBox.Style.Font.Size = Unit.Point(10D);
            vendorNameDataTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            vendorNameDataTextBox.StyleName = "Data";
            vendorNameDataTextBox.Value = "= Fields.VendorName";

            // finishNameCaptionTextBox
            finishNameCaptionTextBox.CanGrow = true;
            finishNameCaptionTextBox.Location = new PointU(Unit.Inch(0.25D), Unit.Inch(0.814D));
            finishNameCaptionTextBox.Name = "finishNameCaptionTextBox";
            finishNameCaptionTextBox.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            finishNameCaptionTextBox.Style.BackgroundColor = Color.Empty;
            finishNameCaptionTextBox.Style.Color = Color.Black;
            finishNameCaptionTextBox.Style.Font.Name = "Calibri";
            finishNameCaptionTextBox.Style.Font.Size = Unit.Point(10D);
            finishNameCaptionTextBox.Style.TextAlign = HorizontalAlign.Left;
            finishNameCaptionTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            finishNameCaptionTextBox.StyleName = "Caption";
            finishNameCaptionTextBox.Value = "Finish:";

            // finishNameDataTextBox
            finishNameDataTextBox.CanGrow = true;
            finishNameDataTextBox.Location = new PointU(Unit.Inch(1D), Unit.Inch(0.804D));
            finishNameDataTextBox.Name = "finishNameDataTextBox";
            finishNameDataTextBox.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            finishNameDataTextBox.Style.Font.Bold = false;
            finishNameDataTextBox.Style.Font.Name = "Calibri";
            finishNameDataTextBox.Style.Font.Size = Unit.Point(10D);
            finishNameDataTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            finishNameDataTextBox.StyleName = "Data";
            finishNameDataTextBox.Value = "= Fields.Finish";

            // textBox52
            textBox52.CanGrow = true;
            textBox52.Location = new PointU(Unit.Inch(4.8D), Unit.Inch(0.808D));
            textBox52.Name = "textBox52";
            textBox52.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            textBox52.Style.BackgroundColor = Color.White;
            textBox52.Style.Color = Color.Black;
            textBox52.Style.Font.Bold = true;
            textBox52.Style.Font.Name = "Calibri";
            textBox52.Style.Font.Size = Unit.Point(10D);
            textBox52.Style.TextAlign = HorizontalAlign.Left;
            textBox52.Style.VerticalAlign = VerticalAlign.Bottom;
            textBox52.StyleName = "Caption";
            textBox52.Value = "Company:";

            // textBox51
            textBox51.CanGrow = true;
            textBox51.Location = new PointU(Unit.Inch(5.55D), Unit.Inch(0.807D));
            textBox51.Name = "textBox51";
            textBox51.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            textBox51.Style.Font.Bold = false;
            textBox51.Style.Font.Name = "Calibri";
            textBox51.Style.Font.Size = Unit.Point(10D);
            textBox51.Style.VerticalAlign = VerticalAlign.Bottom;
            textBox51.StyleName = "Data";
            textBox51.Value = "= Fields.Company";

            // textBox50
            textBox50.CanGrow = true;
            textBox50.Location = new PointU(Unit.Inch(5.552D), Unit.Inch(1.007D));
            textBox50.Name = "textBox50";
            textBox50.Size = new SizeU(Unit.Inch(2.198D), Unit.Inch(0.2D));
            textBox50.Style.Font.Bold = false;
            textBox50.Style.Font.Name = "Calibri";
            textBox50.Style.Font.Size = Unit.Point(10D);
            textBox50.Style.VerticalAlign = VerticalAlign.Bottom;
            textBox50.StyleName = "Data";
            textBox50.Value = "= Fields.Estimator";

            // phoneCaptionTextBox
            phoneCaptionTextBox.CanGrow = true;
            phoneCaptionTextBox.Location = new PointU(Unit.Inch(4.8D), Unit.Inch(0.4D));
            phoneCaptionTextBox.Name = "phoneCaptionTextBox";
            phoneCaptionTextBox.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            phoneCaptionTextBox.Style.BackgroundColor = Color.White;
            phoneCaptionTextBox.Style.Color = Color.Black;
            phoneCaptionTextBox.Style.Font.Bold = true;
            phoneCaptionTextBox.Style.Font.Name = "Calibri";
            phoneCaptionTextBox.Style.Font.Size = Unit.Point(10D);
            phoneCaptionTextBox.Style.TextAlign = HorizontalAlign.Left;
            phoneCaptionTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            phoneCaptionTextBox.StyleName = "Caption";
            phoneCaptionTextBox.Value = "Phone:";

            // faxCaptionTextBox
            faxCaptionTextBox.CanGrow = true;
            faxCaptionTextBox.Location = new PointU(Unit.Inch(4.8D), Unit.Inch(0.608D));
            faxCaptionTextBox.Name = "faxCaptionTextBox";
            faxCaptionTextBox.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            faxCaptionTextBox.Style.BackgroundColor = Color.White;
            faxCaptionTextBox.Style.Color = Color.Black;
            faxCaptionTextBox.Style.Font.Bold = true;
            faxCaptionTextBox.Style.Font.Name = "Calibri";
            faxCaptionTextBox.Style.Font.Size = Unit.Point(10D);
            faxCaptionTextBox.Style.TextAlign = HorizontalAlign.Left;
            faxCaptionTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            faxCaptionTextBox.StyleName = "Caption";
            faxCaptionTextBox.Value = "Email:";

            // faxDataTextBox
            faxDataTextBox.CanGrow = true;
            faxDataTextBox.Location = new PointU(Unit.Inch(5.55D), Unit.Inch(0.607D));
            faxDataTextBox.Name = "faxDataTextBox";
            faxDataTextBox.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            faxDataTextBox.Style.Font.Bold = false;
            faxDataTextBox.Style.Font.Name = "Calibri";
            faxDataTextBox.Style.Font.Size = Unit.Point(10D);
            faxDataTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            faxDataTextBox.StyleName = "Data";
            faxDataTextBox.Value = "= Fields.Email";

            // textBox2
            textBox2.CanGrow = true;
            textBox2.Location = new PointU(Unit.Inch(4.8D), Unit.Inch(1.008D));
            textBox2.Name = "textBox2";
            textBox2.Size = new SizeU(Unit.Inch(0.75D), Unit.Inch(0.2D));
            textBox2.Style.BackgroundColor = Color.White;
            textBox2.Style.Color = Color.Black;
            textBox2.Style.Font.Bold = true;
            textBox2.Style.Font.Name = "Calibri";
            textBox2.Style.Font.Size = Unit.Point(10D);
            textBox2.Style.TextAlign = HorizontalAlign.Left;
            textBox2.Style.VerticalAlign = VerticalAlign.Bottom;
            textBox2.StyleName = "Caption";
            textBox2.Value = "Estimator:";

            // phoneDataTextBox
            phoneDataTextBox.CanGrow = true;
            phoneDataTextBox.Location = new PointU(Unit.Inch(5.55D), Unit.Inch(0.407D));
            phoneDataTextBox.Name = "phoneDataTextBox";
            phoneDataTextBox.Size = new SizeU(Unit.Inch(2.2D), Unit.Inch(0.2D));
            phoneDataTextBox.Style.Font.Bold = false;
            phoneDataTextBox.Style.Font.Name = "Calibri";
            phoneDataTextBox.Style.Font.Size = Unit.Point(10D);
            phoneDataTextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            phoneDataTextBox.StyleName = "Data";
            phoneDataTextBox.Value = "= Fields.Phone";

            // panel1
            panel1.Name = "panel1";

            // textBox3
            textBox3.Format = "{0:C2}";
            textBox3.Location = new PointU(Unit.Inch(3.2D), Unit.Inch(1.9D));
            textBox3.Name = "textBox3";
            textBox3.Size = new SizeU(Unit.Inch(0.591D), Unit.Inch(0.2D));
            textBox3.Style.Font.Size = Unit.Point(8D);
            textBox3.Style.TextAlign = HorizontalAlign.Left;
            textBox3.Value = "ft.";

            // textBox4
            textBox4.Format = "{0}";
            textBox4.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(1.9D));
            textBox4.Name = "textBox4";
            textBox4.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox4.Style.TextAlign = HorizontalAlign.Right;
            textBox4.Value = "= Fields.GlassPerimeter";

            // textBox5
            textBox5.Format = "{0:C2}";
            textBox5.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(1.9D));
            textBox5.Name = "textBox5";
            textBox5.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox5.Style.TextAlign = HorizontalAlign.Left;
            textBox5.Value = "Glass Perimeter";

            // textBox45
            textBox45.Format = "{0}";
            textBox45.Location = new PointU(Unit.Inch(1.663D), Unit.Inch(1.1D));
            textBox45.Name = "textBox45";
            textBox45.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox45.Style.TextAlign = HorizontalAlign.Right;
            textBox45.Value = "= Fields.DoorLeafCount";

            // textBox46
            textBox46.Format = "{0:C2}";
            textBox46.Location = new PointU(Unit.Inch(0.2D), Unit.Inch(1.1D));
            textBox46.Name = "textBox46";
            textBox46.Size = new SizeU(Unit.Inch(1.463D), Unit.Inch(0.2D));
            textBox46.Style.TextAlign = HorizontalAlign.Left;
            textBox46.Value = "Door Leaf Count:";

            // FinalSummaryReport
            Items.AddRange(new ReportItemBase[] { pageHeaderSection1, detail, pageFooterSection1, reportHeaderSection1 });
            Name = "FinalSummaryReport";
            PageSettings.Margins = new MarginsU(Unit.Inch(0.25D), Unit.Inch(0.25D), Unit.Inch(0.25D), Unit.Inch(0.25D));
            PageSettings.PaperKind = System.Drawing.Printing.PaperKind.Letter;
            styleRule1.Selectors.AddRange(new ISelector[] { new StyleSelector("Caption") });
            styleRule1.Style.Color = Color.FromArgb(20, 34, 77);
            styleRule1.Style.Font.Bold = true;
            styleRule1.Style.Font.Name = "Calibri";
            styleRule1.Style.Font.Size = Unit.Point(12D);
            styleRule2.Selectors.AddRange(new ISelector[] { new StyleSelector("Data") });
            styleRule2.Style.Font.Name = "Calibri";
            styleRule2.Style.Font.Size = Unit.Point(9D);
            styleRule3.Selectors.AddRange(new ISelector[] { new StyleSelector("PageInfo") });
            styleRule3.Style.Color = Color.FromArgb(20, 34, 77);
            styleRule3.Style.Font.Name = "Calibri";
            styleRule3.Style.Font.Size = Unit.Point(8D);
            StyleSheet.AddRange(new StyleRule[] { styleRule1, styleRule2, styleRule3 });
            Width = Unit.Inch(8D);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}
