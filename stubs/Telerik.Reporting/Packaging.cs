// Stand-in for Telerik Reporting (ReportPackager, Processing): only the members this tree calls.
// A package here is a plain XML document (not Telerik's format): the report's name, parameters,
// data sources and the items that name a data source or a sub-report.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Telerik.Reporting
{
    public class ReportPackager
    {
        /// <summary>
        /// Only what is written here survives a round trip: item styles, sizes and locations,
        /// bindings, groups, filters, sortings, page settings and a JSON source's Source are all
        /// dropped, while Telerik's packager keeps the whole report definition.
        /// </summary>
        public void Package(IReportDocument document, Stream stream)
        {
            var report = (Report)document;
            var sources = report.GetDataSources().ToList();
            var root = new XElement("Report", new XAttribute("Name", report.Name ?? ""));
            root.Add(new XElement("ReportParameters", report.ReportParameters.Select(p =>
                new XElement("ReportParameter",
                    new XAttribute("Name", p.Name), new XAttribute("Type", p.Type),
                    new XAttribute("Visible", p.Visible), new XAttribute("Text", p.Text ?? ""),
                    new XAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? "")))));
            root.Add(new XElement("DataSources", sources.Select(d => WriteDataSource(d))));
            if (report.DataSource is DataSource own) root.Add(new XAttribute("DataSource", own.Name));
            root.Add(new XElement("Items", report.Items.Select(WriteItem)));
            new XDocument(root).Save(stream);
        }

        private static XElement WriteDataSource(DataSource d)
        {
            var e = new XElement(d.GetType().Name, new XAttribute("Name", d.Name));
            if (d is ObjectDataSource o)
            {
                var type = o.DataSource as Type ?? o.DataSource?.GetType();
                e.Add(new XAttribute("DataSource", o.DataSource as string ?? type?.AssemblyQualifiedName ?? ""));
                e.Add(new XAttribute("DataMember", o.DataMember ?? ""));
                e.Add(o.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name),
                    new XAttribute("Type", p.Type?.AssemblyQualifiedName ?? ""),
                    new XAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? ""))));
            }
            return e;
        }

        private static XElement WriteItem(ReportItemBase item)
        {
            var e = new XElement(item.GetType().Name, new XAttribute("Name", item.Name ?? ""));
            if (item is TextItemBase t && t.Value != null) e.Add(new XAttribute("Value", t.Value));
            if (item is DataItem { DataSource: DataSource ds }) e.Add(new XAttribute("DataSource", ds.Name));
            if (item is SubReport { ReportSource: UriReportSource uri }) e.Add(new XAttribute("Uri", uri.Uri));
            if (item is ReportSectionBase s) e.Add(new XAttribute("Height", s.Height.ChangeType(Drawing.UnitType.Inch).Value));
            e.Add(item.Items.Select(WriteItem));
            return e;
        }

        public IReportDocument UnpackageDocument(Stream stream)
        {
            var root = XDocument.Load(stream).Root ?? throw new InvalidDataException("Empty report package.");
            var report = new Report { Name = (string?)root.Attribute("Name") ?? "" };
            foreach (var p in root.Element("ReportParameters")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                report.ReportParameters.Add(new ReportParameter
                {
                    Name = (string)p.Attribute("Name")!,
                    Type = Enum.Parse<ReportParameterType>((string?)p.Attribute("Type") ?? "String"),
                    Visible = (bool?)p.Attribute("Visible") ?? false,
                    Text = (string?)p.Attribute("Text"),
                    Value = ParseValue((string?)p.Attribute("Value"), (string?)p.Attribute("Type")),
                });
            }
            var sources = new Dictionary<string, DataSource>();
            foreach (var d in root.Element("DataSources")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                DataSource ds = d.Name.LocalName switch
                {
                    nameof(JsonDataSource) => new JsonDataSource(),
                    _ => new ObjectDataSource
                    {
                        DataSource = (string?)d.Attribute("DataSource"),
                        DataMember = (string?)d.Attribute("DataMember"),
                    },
                };
                ds.Name = (string?)d.Attribute("Name") ?? "";
                if (ds is ObjectDataSource ods)
                {
                    foreach (var p in d.Elements("Parameter"))
                    {
                        var typeName = (string?)p.Attribute("Type");
                        ods.Parameters.Add(new ObjectDataSourceParameter((string)p.Attribute("Name")!,
                            string.IsNullOrEmpty(typeName) ? typeof(object) : Type.GetType(typeName) ?? typeof(object),
                            (string?)p.Attribute("Value")));
                    }
                }
                sources[ds.Name] = ds;
            }
            var own = (string?)root.Attribute("DataSource");
            if (own != null && sources.TryGetValue(own, out var ownSource)) report.DataSource = ownSource;
            foreach (var e in root.Element("Items")?.Elements() ?? Enumerable.Empty<XElement>())
                report.Items.Add(ReadItem(e, sources));
            return report;
        }

        /// <summary>
        /// A DateTime value comes back as the invariant-culture string it was saved as, and a
        /// Boolean, Integer or Float that fails to parse comes back as null, so values do not
        /// always keep their type as they would in a Telerik package.
        /// </summary>
        private static object? ParseValue(string? value, string? type) => type switch
        {
            "Boolean" => bool.TryParse(value, out var b) ? b : null,
            "Integer" => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null,
            "Float" => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : null,
            _ => value,
        };

        private static ReportItemBase ReadItem(XElement e, Dictionary<string, DataSource> sources)
        {
            ReportItemBase item = e.Name.LocalName switch
            {
                nameof(PageHeaderSection) => new PageHeaderSection(),
                nameof(PageFooterSection) => new PageFooterSection(),
                nameof(ReportHeaderSection) => new ReportHeaderSection(),
                nameof(ReportFooterSection) => new ReportFooterSection(),
                nameof(GroupHeaderSection) => new GroupHeaderSection(),
                nameof(GroupFooterSection) => new GroupFooterSection(),
                nameof(DetailSection) => new DetailSection(),
                nameof(Table) => new Table(),
                nameof(List) => new List(),
                nameof(Crosstab) => new Crosstab(),
                nameof(Graph) => new Graph(),
                nameof(SubReport) => new SubReport(),
                nameof(TextBox) => new TextBox(),
                nameof(HtmlTextBox) => new HtmlTextBox(),
                nameof(PictureBox) => new PictureBox(),
                nameof(Shape) => new Shape(),
                nameof(Panel) => new Panel(),
                _ => throw new InvalidDataException("Unknown report item " + e.Name.LocalName),
            };
            item.Name = (string?)e.Attribute("Name") ?? "";
            if (item is TextItemBase t) t.Value = (string?)e.Attribute("Value");
            if (item is DataItem di && (string?)e.Attribute("DataSource") is { } dsName && sources.TryGetValue(dsName, out var ds))
                di.DataSource = ds;
            if (item is SubReport sr && (string?)e.Attribute("Uri") is { } uri) sr.ReportSource = new UriReportSource { Uri = uri };
            if (item is ReportSectionBase s && (double?)e.Attribute("Height") is { } h) s.Height = Drawing.Unit.Inch(h);
            foreach (var child in e.Elements()) item.Items.Add(ReadItem(child, sources));
            return item;
        }
    }
}

namespace Telerik.Reporting.Processing
{
    public class RenderingResult
    {
        public byte[]? DocumentBytes { get; init; }
        public string? DocumentName { get; init; }
        public string? Extension { get; init; }
        public string? MimeType { get; init; }
        public Exception[] Errors { get; init; } = Array.Empty<Exception>();
        public bool HasErrors => Errors.Length > 0;
    }

    /// <summary>The processing of a report: only the data is read; the page holds no drawing.</summary>
    public class Report
    {
        public Report(Telerik.Reporting.Report definition) { Definition = definition; }
        public Telerik.Reporting.Report Definition { get; }
        public IDictionary<string, object?> Parameters { get; } = new Dictionary<string, object?>();
        /// <summary>The data a NeedDataSource handler gives the processed report.</summary>
        public object? DataSource { get; set; }
    }

    public class ReportProcessor
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration? _configuration;

        public ReportProcessor() { }
        public ReportProcessor(Microsoft.Extensions.Configuration.IConfiguration configuration) { _configuration = configuration; }

        /// <summary>
        /// Reads every data source of the report (calling the data member the definition names, with
        /// its parameters) and returns a one-page document. No layout or drawing engine stands behind it.
        /// </summary>
        public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable? deviceInfo)
        {
            var report = Resolve(reportSource);
            var errors = new List<Exception>();
            int rows = 0;
            try
            {
                // NeedDataSource is raised on every render, even when the report already has a
                // data source, and whatever the handler puts in the processing report's DataSource
                // is never read, while Telerik raises it only for a report without a data source
                // and then uses that data.
                report.OnNeedDataSourceInternal(new Report(report));
                // Only ObjectDataSource items are called, and only their row count is kept; JSON
                // sources are never read.
                foreach (var ds in report.GetDataSources().OfType<ObjectDataSource>())
                    rows += DataSourceReader.Read(ds, reportSource.Parameters).Count;
            }
            catch (Exception ex)
            {
                errors.Add(ex is TargetInvocationException { InnerException: { } inner } ? inner : ex);
            }
            // The format argument and every deviceInfo key except Title are ignored, and the
            // result is always the blank PDF, while Telerik renders the report in the requested
            // format.
            var title = deviceInfo?["Title"] as string ?? report.Name;
            return new RenderingResult
            {
                DocumentBytes = errors.Count == 0 ? EmptyPdf.Create(title) : null,
                DocumentName = report.Name,
                Extension = "pdf",
                MimeType = "application/pdf",
                Errors = errors.ToArray(),
            };
        }

        /// <summary>
        /// The printer settings are ignored and nothing is printed: the report is only processed,
        /// and its first error is rethrown.
        /// </summary>
        public void PrintReport(ReportSource reportSource, System.Drawing.Printing.PrinterSettings printerSettings)
        {
            var result = RenderReport("PDF", reportSource, null);
            if (result.HasErrors) throw result.Errors[0];
        }

        internal static Telerik.Reporting.Report Resolve(ReportSource reportSource) => reportSource switch
        {
            InstanceReportSource { ReportDocument: Telerik.Reporting.Report r } => r,
            TypeReportSource { TypeName: { } name } => (Telerik.Reporting.Report)Activator.CreateInstance(
                Type.GetType(name, throwOnError: true)!)!,
            UriReportSource uri => (Telerik.Reporting.Report)new ReportPackager().UnpackageDocument(File.OpenRead(uri.Uri)),
            _ => throw new NotSupportedException("Unsupported report source."),
        };
    }

    internal static class DataSourceReader
    {
        /// <summary>Calls the data member on the data source (an object, a Type or a type name) and lists its rows.</summary>
        public static IList Read(ObjectDataSource ds, ParameterCollection reportParameters)
        {
            object? target = ds.DataSource;
            Type type;
            if (target is string name) { type = Type.GetType(name, throwOnError: true)!; target = null; }
            else if (target is Type t) { type = t; target = null; }
            else if (target != null) type = target.GetType();
            else return Array.Empty<object>();

            if (string.IsNullOrEmpty(ds.DataMember))
                return target is IEnumerable e0 ? e0.Cast<object>().ToList() : new List<object?> { target };

            var method = type.GetMethods().FirstOrDefault(m => m.Name == ds.DataMember)
                ?? type.GetInterfaces().SelectMany(i => i.GetMethods()).FirstOrDefault(m => m.Name == ds.DataMember)
                ?? throw new MissingMethodException(type.FullName, ds.DataMember);
            if (target == null && !method.IsStatic) target = Activator.CreateInstance(type);
            var args = method.GetParameters().Select(p =>
            {
                var given = ds.Parameters.FirstOrDefault(x => x.Name == p.Name)?.Value
                            ?? reportParameters.FirstOrDefault(x => x.Name == p.Name)?.Value;
                // An expression value starting with "=" is not evaluated as Telerik would evaluate
                // it; the argument falls back to the default or null instead. For a method
                // parameter named year, a data source parameter "=Parameters.Year.Value" hides a
                // report source parameter year of 2020, so the default is passed.
                if (given is string s && s.StartsWith("=")) given = null;
                if (given == null) return p.HasDefaultValue ? p.DefaultValue : null;
                var to = Nullable.GetUnderlyingType(p.ParameterType) ?? p.ParameterType;
                return to.IsInstanceOfType(given) ? given : Convert.ChangeType(given, to, CultureInfo.InvariantCulture);
            }).ToArray();
            var result = method.Invoke(target, args);
            return result is IEnumerable e && result is not string ? e.Cast<object>().ToList() : new List<object?> { result };
        }
    }

    internal static class EmptyPdf
    {
        public static byte[] Create(string? title)
        {
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] >>",
            };
            var sb = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(sb.Length);
                sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = sb.Length;
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(sb.ToString());
        }
    }
}
