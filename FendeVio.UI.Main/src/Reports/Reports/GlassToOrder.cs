/*
 * Lays out a printable Letter-size "Glass To Order" report whose rows come from the GetRows member
 * of GlassToOrderReportService. Rows are grouped by ProductId: each group header shows the glass
 * type and description, detail lines show size, location and areas, and the group footer sums
 * them. The report footer repeats the same sums over all rows. The report header shows job,
 * vendor, finish and contact fields. Area values are formatted with the en-US culture, so output
 * is the same whatever culture the machine uses.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;


namespace FendeVio.Reports.Reports
{
    /// <summary>
    /// Summary description for GlassToOrder.
    /// </summary>
    public class GlassToOrder : Telerik.Reporting.Report
    {

        /// <summary>
        /// InitializeComponent builds every section, binding and the data source, so the fields
        /// below stay null until it has run.
        /// </summary>
        public GlassToOrder()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.Reporting.Group group4 = new Telerik.Reporting.Group();
            Telerik.Reporting.Drawing.StyleRule styleRule3 = new Telerik.Reporting.Drawing.StyleRule();
            groupFooterSection = new Telerik.Reporting.GroupFooterSection();
            textBox41 = new Telerik.Reporting.TextBox();
            textBox43 = new Telerik.Reporting.TextBox();
            textBox7 = new Telerik.Reporting.TextBox();
            textBox25 = new Telerik.Reporting.TextBox();
            groupHeaderSection = new Telerik.Reporting.GroupHeaderSection();
            textBox2 = new Telerik.Reporting.TextBox();
            textBox19 = new Telerik.Reporting.TextBox();
            textBox3 = new Telerik.Reporting.TextBox();
            textBox9 = new Telerik.Reporting.TextBox();
            textBox10 = new Telerik.Reporting.TextBox();
            textBox11 = new Telerik.Reporting.TextBox();
            textBox39 = new Telerik.Reporting.TextBox();
            textBox40 = new Telerik.Reporting.TextBox();
            shape1 = new Telerik.Reporting.Shape();
            textBox4 = new Telerik.Reporting.TextBox();
            textBox5 = new Telerik.Reporting.TextBox();
            textBox15 = new Telerik.Reporting.TextBox();
            textBox17 = new Telerik.Reporting.TextBox();
            pageHeaderSection1 = new Telerik.Reporting.PageHeaderSection();
            textBox6 = new Telerik.Reporting.TextBox();
            detail = new Telerik.Reporting.DetailSection();
            textBox1 = new Telerik.Reporting.TextBox();
            textBox24 = new Telerik.Reporting.TextBox();
            textBox42 = new Telerik.Reporting.TextBox();
            textBox8 = new Telerik.Reporting.TextBox();
            textBox20 = new Telerik.Reporting.TextBox();
            textBox21 = new Telerik.Reporting.TextBox();
            textBox12 = new Telerik.Reporting.TextBox();
            textBox18 = new Telerik.Reporting.TextBox();
            pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            pageInfoTextBox = new Telerik.Reporting.TextBox();
            textBox13 = new Telerik.Reporting.TextBox();
            textBox47 = new Telerik.Reporting.TextBox();
            textBox45 = new Telerik.Reporting.TextBox();
            reportFooterSection1 = new Telerik.Reporting.ReportFooterSection();
            shape4 = new Telerik.Reporting.Shape();
            textBox14 = new Telerik.Reporting.TextBox();
            textBox16 = new Telerik.Reporting.TextBox();
            reportHeaderSection1 = new Telerik.Reporting.ReportHeaderSection();
            phoneDataTextBox = new Telerik.Reporting.TextBox();
            textBox49 = new Telerik.Reporting.TextBox();
            faxDataTextBox = new Telerik.Reporting.TextBox();
            faxCaptionTextBox = new Telerik.Reporting.TextBox();
            phoneCaptionTextBox = new Telerik.Reporting.TextBox();
            textBox50 = new Telerik.Reporting.TextBox();
            textBox51 = new Telerik.Reporting.TextBox();
            textBox52 = new Telerik.Reporting.TextBox();
            finishNameDataTextBox = new Telerik.Reporting.TextBox();
            finishNameCaptionTextBox = new Telerik.Reporting.TextBox();
            vendorNameDataTextBox = new Telerik.Reporting.TextBox();
            vendorNameCaptionTextBox = new Telerik.Reporting.TextBox();
            jobNameDataTextBox = new Telerik.Reporting.TextBox();
            jobNameCaptionTextBox = new Telerik.Reporting.TextBox();
            FinalGlassReportDataSource = new Telerik.Reporting.ObjectDataSource();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // groupFooterSection
            // 
            this.groupFooterSection.Height = Telerik.Reporting.Drawing.Unit.Inch(0.5);
            this.groupFooterSection.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox41,
            textBox43,
            textBox7,
            textBox25});
            this.groupFooterSection.Name = "groupFooterSection";
            // 
            // textBox41
            // 
            textBox41.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.3000000684596907), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox41.Name = "textBox41";
            textBox41.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.6160002230157331), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox41.Style.Font.Bold = false;
            textBox41.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox41.Value = "= Sum(Fields.Quantity)";
            // 
            // textBox43
            // 
            textBox43.Format = "{0:N2}";
            textBox43.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6.47), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox43.Name = "textBox43";
            textBox43.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.9939998533194598), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox43.Style.Font.Bold = false;
            textBox43.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox43.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', Sum(Fields.Area * Fields.Quantity))";
            // 
            // textBox7
            // 
            textBox7.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.595000114615758), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox7.Name = "textBox7";
            textBox7.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.0589998563130698), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox7.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox7.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', Sum(Fields.BlockArea * Fields.Quantity))";
            // 
            // textBox25
            // 
            textBox25.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.174), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox25.Name = "textBox25";
            textBox25.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.7659999374719038), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox25.Style.BorderStyle.Bottom = Telerik.Reporting.Drawing.BorderType.Solid;
            textBox25.Style.Font.Bold = true;
            textBox25.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox25.Value = "Sub Total";
            // 
            // groupHeaderSection
            // 
            this.groupHeaderSection.Height = Telerik.Reporting.Drawing.Unit.Inch(0.8000000715255737);
            this.groupHeaderSection.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox2,
            textBox19,
            textBox3,
            textBox9,
            textBox10,
            textBox11,
            textBox39,
            textBox40,
            shape1,
            textBox4,
            textBox5,
            textBox15,
            textBox17});
            this.groupHeaderSection.Name = "groupHeaderSection";
            // 
            // textBox2
            // 
            textBox2.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.087999963760376), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox2.Name = "textBox2";
            textBox2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89800000190734863), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox2.Style.Font.Bold = true;
            textBox2.Value = "Type:";
            // 
            // textBox19
            // 
            textBox19.Angle = 0D;
            textBox19.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.99800002574920654), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox19.Name = "textBox19";
            textBox19.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89299994707107544), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox19.Style.Font.Bold = false;
            textBox19.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox19.Value = "= Fields.GlassTypeId";
            // 
            // textBox3
            // 
            textBox3.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.174), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox3.Name = "textBox3";
            textBox3.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.74200022220611572), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox3.Style.BackgroundColor = Color.White;
            textBox3.Style.Font.Bold = true;
            textBox3.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox3.Value = "Quantity";
            // 
            // textBox9
            // 
            textBox9.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox9.Name = "textBox9";
            textBox9.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.99999994039535522), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox9.Style.BackgroundColor = Color.White;
            textBox9.Style.Font.Bold = true;
            textBox9.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox9.Value = "Width";
            // 
            // textBox10
            // 
            textBox10.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(2.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox10.Name = "textBox10";
            textBox10.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.99999994039535522), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox10.Style.BackgroundColor = Color.White;
            textBox10.Style.Font.Bold = true;
            textBox10.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox10.Value = "Height";
            // 
            // textBox11
            // 
            textBox11.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox11.Name = "textBox11";
            textBox11.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.90000009536743164), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox11.Style.BackgroundColor = Color.White;
            textBox11.Style.Font.Bold = true;
            textBox11.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox11.Value = "Block";
            // 
            // textBox39
            // 
            textBox39.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.6640000343322754), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox39.Name = "textBox39";
            textBox39.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.80000007152557373), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox39.Style.BackgroundColor = Color.White;
            textBox39.Style.Font.Bold = true;
            textBox39.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox39.Value = "Area Ea.";
            // 
            // textBox40
            // 
            textBox40.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6.4640002250671387), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox40.Name = "textBox40";
            textBox40.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.99999994039535522), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox40.Style.BackgroundColor = Color.White;
            textBox40.Style.Font.Bold = true;
            textBox40.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox40.Value = "Area Total";
            // 
            // shape1
            // 
            shape1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.17099999487400055), Telerik.Reporting.Drawing.Unit.Inch(0.70000004768371582));
            shape1.Name = "shape1";
            shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            shape1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.2929997444152832), Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612));
            // 
            // textBox4
            // 
            textBox4.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.087999963760376), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox4.Name = "textBox4";
            textBox4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.88599997758865356), Telerik.Reporting.Drawing.Unit.Inch(0.19999995827674866));
            textBox4.Style.Font.Bold = true;
            textBox4.Value = "Product:";
            // 
            // textBox5
            // 
            textBox5.Angle = 0D;
            textBox5.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.99500000476837158), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox5.Name = "textBox5";
            textBox5.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(5.13599967956543), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox5.Value = "= Fields.Description";
            // 
            // textBox15
            // 
            textBox15.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.6070003509521484), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox15.Name = "textBox15";
            textBox15.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.0470000505447388), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox15.Style.BackgroundColor = Color.White;
            textBox15.Style.Font.Bold = true;
            textBox15.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox15.Value = "Block Total";
            // 
            // textBox17
            // 
            textBox17.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.91599994897842407), Telerik.Reporting.Drawing.Unit.Inch(0.5));
            textBox17.Name = "textBox17";
            textBox17.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.79099994897842407), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox17.Style.BackgroundColor = Color.White;
            textBox17.Style.Font.Bold = true;
            textBox17.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox17.Value = "Location";
            // 
            // pageHeaderSection1
            // 
            this.pageHeaderSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.8000001311302185);
            this.pageHeaderSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox6});
            this.pageHeaderSection1.Name = "pageHeaderSection1";
            // 
            // textBox6
            // 
            textBox6.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.087999963760376), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox6.Name = "textBox6";
            textBox6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.8119997978210449), Telerik.Reporting.Drawing.Unit.Inch(0.80000001192092896));
            textBox6.Style.Font.Bold = true;
            textBox6.Style.Font.Name = "Calibri";
            textBox6.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(18D);
            textBox6.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            textBox6.Value = "Glass To Order";
            // 
            // detail
            // 
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(0.30000001192092896);
            this.detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox1,
            textBox24,
            textBox42,
            textBox8,
            textBox20,
            textBox21,
            textBox12,
            textBox18});
            this.detail.Name = "detail";
            // 
            // textBox1
            // 
            textBox1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.3000000170469606), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox1.Name = "textBox1";
            textBox1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.616000235080719), Telerik.Reporting.Drawing.Unit.Inch(0.20000000298023224));
            textBox1.Style.Font.Bold = false;
            textBox1.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox1.Value = "= Fields.Quantity";
            // 
            // textBox24
            // 
            textBox24.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox24.Name = "textBox24";
            textBox24.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.90000009536743164), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox24.Style.Font.Bold = false;
            textBox24.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox24.Value = "= Fields.BlockSize";
            // 
            // textBox42
            // 
            textBox42.Format = "{0:N2}";
            textBox42.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6.47), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox42.Name = "textBox42";
            textBox42.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.9939998533194598), Telerik.Reporting.Drawing.Unit.Inch(0.2000000248849383));
            textBox42.Style.Font.Bold = false;
            textBox42.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox42.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', (Fields.Quantity * Fields.Area))";
            // 
            // textBox8
            // 
            textBox8.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.6640000343322754), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox8.Name = "textBox8";
            textBox8.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.80000007152557373), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox8.Style.Font.Bold = false;
            textBox8.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox8.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', Fields.Area)";
            // 
            // textBox20
            // 
            textBox20.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox20.Name = "textBox20";
            textBox20.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.99999994039535522), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox20.Style.Font.Bold = false;
            textBox20.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox20.Value = "= Fields.Width";
            // 
            // textBox21
            // 
            textBox21.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(2.7070000171661377), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox21.Name = "textBox21";
            textBox21.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.99999994039535522), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox21.Style.Font.Bold = false;
            textBox21.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox21.Value = "= Fields.Height";
            // 
            // textBox12
            // 
            textBox12.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.6070003509521484), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox12.Name = "textBox12";
            textBox12.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.0470000505447388), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox12.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox12.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', (Fields.BlockArea * Fields.Quantity))";
            // 
            // textBox18
            // 
            textBox18.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.91599994897842407), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox18.Name = "textBox18";
            textBox18.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.79099994897842407), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox18.Style.Font.Bold = false;
            textBox18.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox18.Value = "= Fields.LocationCode";
            // 
            // pageFooterSection1
            // 
            this.pageFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.20000000298023224);
            this.pageFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            pageInfoTextBox,
            textBox13});
            this.pageFooterSection1.Name = "pageFooterSection1";
            // 
            // pageInfoTextBox
            // 
            pageInfoTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0), Telerik.Reporting.Drawing.Unit.Inch(0));
            pageInfoTextBox.Name = "pageInfoTextBox";
            pageInfoTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(8), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            pageInfoTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            pageInfoTextBox.StyleName = "PageInfo";
            pageInfoTextBox.Value = "=PageNumber";
            // 
            // textBox13
            // 
            textBox13.CanGrow = true;
            textBox13.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6.231999397277832), Telerik.Reporting.Drawing.Unit.Inch(0));
            textBox13.Name = "textBox13";
            textBox13.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7580000162124634), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox13.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox13.StyleName = "PageInfo";
            textBox13.Value = "= Now()";
            // 
            // textBox47
            // 
            textBox47.Format = "{0:N2}";
            textBox47.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.6070003509521484), Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618));
            textBox47.Name = "textBox47";
            textBox47.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.0470000505447388), Telerik.Reporting.Drawing.Unit.Inch(0.2000000062584877));
            textBox47.Style.Font.Bold = false;
            textBox47.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox47.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', Sum(Fields.BlockArea * Fields.Quantity))";
            // 
            // textBox45
            // 
            textBox45.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.3000000170469606), Telerik.Reporting.Drawing.Unit.Inch(0.3000000223517418));
            textBox45.Name = "textBox45";
            textBox45.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.616000235080719), Telerik.Reporting.Drawing.Unit.Inch(0.1999998539686203));
            textBox45.Style.Font.Bold = false;
            textBox45.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox45.Value = "= Sum(Fields.Quantity)";
            // 
            // reportFooterSection1
            // 
            this.reportFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.60000008344650269);
            this.reportFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            shape4,
            textBox47,
            textBox45,
            textBox14,
            textBox16});
            this.reportFooterSection1.Name = "reportFooterSection1";
            // 
            // shape4
            // 
            shape4.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.17399999499320984), Telerik.Reporting.Drawing.Unit.Inch(0));
            shape4.Name = "shape4";
            shape4.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            shape4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.2899999618530273), Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612));
            // 
            // textBox14
            // 
            textBox14.Format = "{0:N2}";
            textBox14.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6.47), Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618));
            textBox14.Name = "textBox14";
            textBox14.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.9939998388290405), Telerik.Reporting.Drawing.Unit.Inch(0.2000000062584877));
            textBox14.Style.Font.Bold = false;
            textBox14.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox14.Value = "= FormatWithCulture(\"en-US\", \'{0:N2} ft²\', Sum(Fields.Area * Fields.Quantity))";
            // 
            // textBox16
            // 
            textBox16.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.17399999499320984), Telerik.Reporting.Drawing.Unit.Inch(0.10000002384185791));
            textBox16.Name = "textBox16";
            textBox16.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.0899999141693115), Telerik.Reporting.Drawing.Unit.Inch(0.2000000062584877));
            textBox16.Style.BorderStyle.Bottom = Telerik.Reporting.Drawing.BorderType.Solid;
            textBox16.Style.Font.Bold = true;
            textBox16.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox16.Value = "Total";
            // 
            // reportHeaderSection1
            // 
            this.reportHeaderSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.8000001311302185);
            this.reportHeaderSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            jobNameCaptionTextBox,
            jobNameDataTextBox,
            vendorNameCaptionTextBox,
            vendorNameDataTextBox,
            finishNameCaptionTextBox,
            finishNameDataTextBox,
            textBox52,
            textBox51,
            textBox50,
            phoneCaptionTextBox,
            faxCaptionTextBox,
            faxDataTextBox,
            textBox49,
            phoneDataTextBox});
            this.reportHeaderSection1.Name = "reportHeaderSection1";
            // 
            // phoneDataTextBox
            // 
            phoneDataTextBox.CanGrow = true;
            phoneDataTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.647000312805176), Telerik.Reporting.Drawing.Unit.Inch(0));
            phoneDataTextBox.Name = "phoneDataTextBox";
            phoneDataTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.2000000476837158), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            phoneDataTextBox.Style.Font.Bold = false;
            phoneDataTextBox.Style.Font.Name = "Calibri";
            phoneDataTextBox.StyleName = "Data";
            phoneDataTextBox.Value = "= Fields.Phone";
            // 
            // textBox49
            // 
            textBox49.CanGrow = true;
            textBox49.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.7479996681213379), Telerik.Reporting.Drawing.Unit.Inch(0.59999990463256836));
            textBox49.Name = "textBox49";
            textBox49.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89800000190734863), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox49.Style.BackgroundColor = Color.White;
            textBox49.Style.Font.Bold = true;
            textBox49.Style.Font.Name = "Calibri";
            textBox49.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox49.StyleName = "Caption";
            textBox49.Value = "Estimator:";
            // 
            // faxDataTextBox
            // 
            faxDataTextBox.CanGrow = true;
            faxDataTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.647000312805176), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907104));
            faxDataTextBox.Name = "faxDataTextBox";
            faxDataTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.2000000476837158), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            faxDataTextBox.Style.Font.Bold = false;
            faxDataTextBox.Style.Font.Name = "Calibri";
            faxDataTextBox.StyleName = "Data";
            faxDataTextBox.Value = "= Fields.Email";
            // 
            // faxCaptionTextBox
            // 
            faxCaptionTextBox.CanGrow = true;
            faxCaptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.7479996681213379), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907104));
            faxCaptionTextBox.Name = "faxCaptionTextBox";
            faxCaptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89800000190734863), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            faxCaptionTextBox.Style.BackgroundColor = Color.White;
            faxCaptionTextBox.Style.Font.Bold = true;
            faxCaptionTextBox.Style.Font.Name = "Calibri";
            faxCaptionTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            faxCaptionTextBox.StyleName = "Caption";
            faxCaptionTextBox.Value = "Email:";
            // 
            // phoneCaptionTextBox
            // 
            phoneCaptionTextBox.CanGrow = true;
            phoneCaptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.7479996681213379), Telerik.Reporting.Drawing.Unit.Inch(0));
            phoneCaptionTextBox.Name = "phoneCaptionTextBox";
            phoneCaptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89800000190734863), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            phoneCaptionTextBox.Style.BackgroundColor = Color.White;
            phoneCaptionTextBox.Style.Font.Bold = true;
            phoneCaptionTextBox.Style.Font.Name = "Calibri";
            phoneCaptionTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            phoneCaptionTextBox.StyleName = "Caption";
            phoneCaptionTextBox.Value = "Phone:";
            // 
            // textBox50
            // 
            textBox50.CanGrow = true;
            textBox50.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.6490001678466797), Telerik.Reporting.Drawing.Unit.Inch(0.59999990463256836));
            textBox50.Name = "textBox50";
            textBox50.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.1979999542236328), Telerik.Reporting.Drawing.Unit.Inch(0.19999974966049192));
            textBox50.Style.Font.Bold = false;
            textBox50.Style.Font.Name = "Calibri";
            textBox50.StyleName = "Data";
            textBox50.Value = "= Fields.Estimator";
            // 
            // textBox51
            // 
            textBox51.CanGrow = true;
            textBox51.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5.647000312805176), Telerik.Reporting.Drawing.Unit.Inch(0.40000006556510925));
            textBox51.Name = "textBox51";
            textBox51.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.2000000476837158), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox51.Style.Font.Bold = false;
            textBox51.Style.Font.Name = "Calibri";
            textBox51.StyleName = "Data";
            textBox51.Value = "= Fields.Company";
            // 
            // textBox52
            // 
            textBox52.CanGrow = true;
            textBox52.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.7479996681213379), Telerik.Reporting.Drawing.Unit.Inch(0.40000006556510925));
            textBox52.Name = "textBox52";
            textBox52.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.89800000190734863), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            textBox52.Style.BackgroundColor = Color.White;
            textBox52.Style.Font.Bold = true;
            textBox52.Style.Font.Name = "Calibri";
            textBox52.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox52.StyleName = "Caption";
            textBox52.Value = "Company:";
            // 
            // finishNameDataTextBox
            // 
            finishNameDataTextBox.CanGrow = true;
            finishNameDataTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.097000002861023), Telerik.Reporting.Drawing.Unit.Inch(0.40629395842552185));
            finishNameDataTextBox.Name = "finishNameDataTextBox";
            finishNameDataTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.8350000381469727), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            finishNameDataTextBox.Style.Font.Bold = false;
            finishNameDataTextBox.Style.Font.Name = "Calibri";
            finishNameDataTextBox.StyleName = "Data";
            finishNameDataTextBox.Value = "= Fields.Finish";
            // 
            // finishNameCaptionTextBox
            // 
            finishNameCaptionTextBox.CanGrow = true;
            finishNameCaptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.15299999713897705), Telerik.Reporting.Drawing.Unit.Inch(0.40629395842552185));
            finishNameCaptionTextBox.Name = "finishNameCaptionTextBox";
            finishNameCaptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.94399988651275635), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            finishNameCaptionTextBox.Style.BackgroundColor = System.Drawing.Color.Empty;
            finishNameCaptionTextBox.Style.Font.Bold = true;
            finishNameCaptionTextBox.Style.Font.Name = "Calibri";
            finishNameCaptionTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            finishNameCaptionTextBox.StyleName = "Caption";
            finishNameCaptionTextBox.Value = "Finish:";
            // 
            // vendorNameDataTextBox
            // 
            vendorNameDataTextBox.CanGrow = true;
            vendorNameDataTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.097000002861023), Telerik.Reporting.Drawing.Unit.Inch(0.202));
            vendorNameDataTextBox.Name = "vendorNameDataTextBox";
            vendorNameDataTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.8350000381469727), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            vendorNameDataTextBox.Style.Font.Bold = false;
            vendorNameDataTextBox.Style.Font.Name = "Calibri";
            vendorNameDataTextBox.StyleName = "Data";
            vendorNameDataTextBox.Value = "= Fields.VendorName";
            // 
            // vendorNameCaptionTextBox
            // 
            vendorNameCaptionTextBox.CanGrow = true;
            vendorNameCaptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.15299999713897705), Telerik.Reporting.Drawing.Unit.Inch(0.202));
            vendorNameCaptionTextBox.Name = "vendorNameCaptionTextBox";
            vendorNameCaptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.94399988651275635), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            vendorNameCaptionTextBox.Style.BackgroundColor = System.Drawing.Color.Empty;
            vendorNameCaptionTextBox.Style.Font.Bold = true;
            vendorNameCaptionTextBox.Style.Font.Name = "Calibri";
            vendorNameCaptionTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            vendorNameCaptionTextBox.StyleName = "Caption";
            vendorNameCaptionTextBox.Value = "Vendor:";
            // 
            // jobNameDataTextBox
            // 
            jobNameDataTextBox.CanGrow = true;
            jobNameDataTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.097000002861023), Telerik.Reporting.Drawing.Unit.Inch(0));
            jobNameDataTextBox.Name = "jobNameDataTextBox";
            jobNameDataTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.8350000381469727), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            jobNameDataTextBox.Style.Font.Bold = false;
            jobNameDataTextBox.Style.Font.Name = "Calibri";
            jobNameDataTextBox.StyleName = "Data";
            jobNameDataTextBox.Value = "= Fields.JobName";
            // 
            // jobNameCaptionTextBox
            // 
            jobNameCaptionTextBox.CanGrow = true;
            jobNameCaptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.15299999713897705), Telerik.Reporting.Drawing.Unit.Inch(0));
            jobNameCaptionTextBox.Name = "jobNameCaptionTextBox";
            jobNameCaptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.94399988651275635), Telerik.Reporting.Drawing.Unit.Inch(0.19999998807907105));
            jobNameCaptionTextBox.Style.BackgroundColor = System.Drawing.Color.Empty;
            jobNameCaptionTextBox.Style.Font.Bold = true;
            jobNameCaptionTextBox.Style.Font.Name = "Calibri";
            jobNameCaptionTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            jobNameCaptionTextBox.StyleName = "Caption";
            jobNameCaptionTextBox.Value = "Job Name:";
            // 
            // FinalGlassReportDataSource
            // 
            this.FinalGlassReportDataSource.DataMember = "GetRows";
            this.FinalGlassReportDataSource.DataSource = typeof(FendeVio.Print.ReportServices.GlassToOrderReportService);
            this.FinalGlassReportDataSource.Name = "FinalGlassReportDataSource";
            // 
            // GlassToOrder
            // 
            this.DataSource = this.FinalGlassReportDataSource;
            group4.GroupFooter = this.groupFooterSection;
            group4.GroupHeader = this.groupHeaderSection;
            group4.Groupings.Add(new Telerik.Reporting.Grouping("=Fields.ProductId"));
            group4.Name = "group";
            this.Groups.AddRange(new Telerik.Reporting.Group[] {
            group4});
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.groupHeaderSection,
            this.groupFooterSection,
            this.pageHeaderSection1,
            this.detail,
            this.pageFooterSection1,
            this.reportFooterSection1,
            this.reportHeaderSection1});
            this.Name = "GlassToOrder";
            this.PageSettings.ContinuousPaper = false;
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins = new Telerik.Reporting.Drawing.MarginsU(Telerik.Reporting.Drawing.Unit.Inch(0.25), Telerik.Reporting.Drawing.Unit.Inch(0.25), Telerik.Reporting.Drawing.Unit.Inch(0.25), Telerik.Reporting.Drawing.Unit.Inch(0.25));
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.Letter;
            styleRule3.Selectors.AddRange(new Telerik.Reporting.Drawing.ISelector[] {
            new Telerik.Reporting.Drawing.TypeSelector(typeof(Telerik.Reporting.TextItemBase)),
            new Telerik.Reporting.Drawing.TypeSelector(typeof(Telerik.Reporting.HtmlTextBox))});
            styleRule3.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Point(2D);
            styleRule3.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Point(2D);
            this.StyleSheet.AddRange(new Telerik.Reporting.Drawing.StyleRule[] {
            styleRule3});
            this.Width = Telerik.Reporting.Drawing.Unit.Inch(8D);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }

        #endregion

        /// <summary>
        /// Each section and item is built and placed in InitializeComponent, and they render in
        /// this report's layout.
        /// </summary>
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox3;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox19;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox40;
        /// <summary>
        /// These two sections belong to the single group keyed on Fields.ProductId, so their Sum
        /// expressions cover only one product's rows. For example, rows with quantities 2 and 3 and
        /// Area 1.5 give a group area total of 2×1.5 + 3×1.5 = 7.50 ft².
        /// </summary>
        private Telerik.Reporting.GroupHeaderSection groupHeaderSection;
        private Telerik.Reporting.GroupFooterSection groupFooterSection;
        private Telerik.Reporting.TextBox textBox1;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox45;
        private Telerik.Reporting.ReportFooterSection reportFooterSection1;
        /// <summary>
        /// This is the report's DataSource; its GetRows member supplies every row the grouping and
        /// sums run over.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource FinalGlassReportDataSource;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.Shape shape4;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.ReportHeaderSection reportHeaderSection1;
        private Telerik.Reporting.TextBox pageInfoTextBox;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox18;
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
        /// <summary>
        /// This caption reads "Email:", and faxDataTextBox next to it binds Fields.Email.
        /// </summary>
        private Telerik.Reporting.TextBox faxCaptionTextBox;
        private Telerik.Reporting.TextBox faxDataTextBox;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox phoneDataTextBox;
    }
}
