// Stand-in for Telerik Reporting: only the members this tree calls. A report is a tree of sections
// and items bound to data sources; nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting
{
    public class Parameter
    {
        public Parameter() { }
        public Parameter(string name, object? value) { Name = name; Value = value; }
        public string Name { get; set; } = "";
        public object? Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public Parameter? this[string name] => this.FirstOrDefault(p => p.Name == name);
        public bool Contains(string name) => this.Any(p => p.Name == name);
        public void Add(string name, object? value) => Add(new Parameter(name, value));
    }

    public enum ReportParameterType { String, Integer, Float, Boolean, DateTime }

    public class ReportParameter
    {
        public ReportParameter() { }
        public ReportParameter(string name, ReportParameterType type, object? value) { Name = name; Type = type; Value = value; }
        public string Name { get; set; } = "";
        public string? Text { get; set; }
        public ReportParameterType Type { get; set; }
        public object? Value { get; set; }
        public bool Visible { get; set; }
        public bool AllowNull { get; set; }
        public bool AllowBlank { get; set; } = true;
        public bool AutoRefresh { get; set; }
        public AvailableValues AvailableValues { get; set; } = new();
    }

    /// <summary>The values a parameter offers: a data source and the members that give value and text.</summary>
    public class AvailableValues
    {
        public object? DataSource { get; set; }
        public string? DisplayMember { get; set; }
        public string? ValueMember { get; set; }
    }

    public class ReportParameterCollection : List<ReportParameter>
    {
        public ReportParameter this[string name] => this.First(p => p.Name == name);
        public bool Contains(string name) => this.Any(p => p.Name == name);
    }

    public abstract class ReportSource
    {
        public ParameterCollection Parameters { get; } = new();
    }

    public class InstanceReportSource : ReportSource
    {
        public IReportDocument? ReportDocument { get; set; }
    }

    public class TypeReportSource : ReportSource
    {
        public string? TypeName { get; set; }
    }

    public class UriReportSource : ReportSource
    {
        public string Uri { get; set; } = "";
    }

    public interface IReportDocument
    {
        string Name { get; set; }
        /// <summary>The reports of the document: a report is its own only one.</summary>
        IEnumerable<Report> Reports { get; }
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string propertyPath, string expression) { PropertyPath = propertyPath; Expression = expression; }
        public string? PropertyPath { get; set; }
        public string? Expression { get; set; }
    }

    public class Action { }

    /// <summary>An item an interactive action (sorting, toggling) works on.</summary>
    public interface IActionTarget { }

    /// <summary>Sorts its targets by an expression when the item it is attached to is clicked.</summary>
    public class SortingAction : Action
    {
        public string? SortingExpression { get; set; }
        public List<IActionTarget> Targets { get; } = new();
    }

    public class NavigateToUrlAction : Action
    {
        public string? Url { get; set; }
    }

    public class ToolTip
    {
        public string? Text { get; set; }
        public string? Title { get; set; }
    }

    public class FormattingRule
    {
        public Style Style { get; } = new();
        public FilterCollection Filters { get; } = new();
        public bool StopIfTrue { get; set; }
    }

    public class ReportItemCollection : List<ReportItemBase>
    {
        public ReportItemCollection() { }
        public ReportItemCollection(ReportItemBase owner) { Owner = owner; }
        private ReportItemBase? Owner { get; }

        /// <summary>
        /// Parent is set only when Add or AddRange is called on this type; Insert, the indexer, or
        /// calls through a List&lt;ReportItemBase&gt; reference leave Parent unset, while Telerik's
        /// collection sets it on every insertion.
        /// </summary>
        public new void Add(ReportItemBase item)
        {
            item.Parent = Owner;
            base.Add(item);
        }

        public new void AddRange(IEnumerable<ReportItemBase> items)
        {
            foreach (var item in items) Add(item);
        }

        public ReportItemBase[] Find(string name, bool recursive)
        {
            var found = new List<ReportItemBase>();
            foreach (var item in this)
            {
                if (item.Name == name) found.Add(item);
                if (recursive) found.AddRange(item.Items.Find(name, true));
            }
            return found.ToArray();
        }
    }

    public class ReportItemBase
    {
        public ReportItemBase() { Items = new ReportItemCollection(this); }
        public string Name { get; set; } = "";
        public Style Style { get; set; } = new();
        public string? StyleName { get; set; }
        public ReportItemCollection Items { get; }
        public ReportItemBase? Parent { get; internal set; }
        /// <summary>
        /// Bindings, conditional formatting, actions and tooltips are only stored; nothing here
        /// evaluates or applies them, while Telerik applies them during processing.
        /// </summary>
        public List<Binding> Bindings { get; } = new();
        public List<FormattingRule> ConditionalFormatting { get; } = new();
        public Action? Action { get; set; }
        public ToolTip ToolTip { get; set; } = new();
        public bool Visible { get; set; } = true;
        public bool? KeepTogether { get; set; }
    }

    public class ReportItem : ReportItemBase
    {
        public PointU Location { get; set; }
        public SizeU Size { get; set; }
        public Unit Width { get => Size.Width; set => Size = new SizeU(value, Size.Height); }
        public Unit Height { get => Size.Height; set => Size = new SizeU(Size.Width, value); }
        public Unit Left { get => Location.X; set => Location = new PointU(value, Location.Y); }
        public Unit Top { get => Location.Y; set => Location = new PointU(Location.X, value); }
        public Unit Bottom => Location.Y + Size.Height;
        public Unit Right => Location.X + Size.Width;
    }

    public class TextItemBase : ReportItem
    {
        public string? Value { get; set; }
        public bool CanGrow { get; set; }
        public bool CanShrink { get; set; }
        public bool TextWrap { get; set; } = true;
        public bool Multiline { get; set; }
        public double Angle { get; set; }
    }

    public class TextBox : TextItemBase
    {
        public string? Format { get; set; }
    }

    public class HtmlTextBox : TextItemBase { }

    public class PictureBox : ReportItem
    {
        public object? Value { get; set; }
    }

    public class Shape : ReportItem
    {
        public object? ShapeType { get; set; }
        public double Angle { get; set; }
    }

    public class Panel : ReportItem { }

    public class DataItem : ReportItem, IActionTarget
    {
        public object? DataSource { get; set; }
        /// <summary>
        /// Filters and sortings, here and on tables, groups and reports, are never applied to the
        /// data; rendering reads every row the data member returns.
        /// </summary>
        public FilterCollection Filters { get; } = new();
        public List<Sorting> Sortings { get; } = new();
    }

    public class SubReport : ReportItem
    {
        public ReportSource? ReportSource { get; set; }
    }

    public class Grouping
    {
        public Grouping() { }
        public Grouping(string? expression) { Expression = expression; }
        public string? Expression { get; set; }
    }

    public class TableGroup
    {
        public string Name { get; set; } = "";
        public List<Grouping> Groupings { get; } = new();
        public FilterCollection Filters { get; } = new();
        public List<Sorting> Sortings { get; } = new();
        public List<TableGroup> ChildGroups { get; } = new();
        public ReportItemBase? ReportItem { get; set; }
        public bool GroupKeepTogether { get; set; }
    }

    public class TableBodyColumn
    {
        public TableBodyColumn(Unit width) { Width = width; }
        public Unit Width { get; set; }
    }

    public class TableBodyRow
    {
        public TableBodyRow(Unit height) { Height = height; }
        public Unit Height { get; set; }
    }

    public class TableBody
    {
        public List<TableBodyColumn> Columns { get; } = new();
        public List<TableBodyRow> Rows { get; } = new();
        public Dictionary<(int Row, int Column), ReportItemBase> Cells { get; } = new();
        public void SetCellContent(int row, int column, ReportItemBase item) => Cells[(row, column)] = item;
        /// <summary>
        /// The row and column spans are ignored, so the item fills only the one cell, while Telerik
        /// spans it across the given rows and columns.
        /// </summary>
        public void SetCellContent(int row, int column, ReportItemBase item, int rowSpan, int columnSpan) => Cells[(row, column)] = item;
    }

    public class Table : DataItem
    {
        public TableBody Body { get; } = new();
        public List<TableGroup> ColumnGroups { get; } = new();
        public List<TableGroup> RowGroups { get; } = new();
    }

    public class Crosstab : Table { }

    public class List : Table { }

    public class Graph : DataItem { }

    public class ReportSectionBase : ReportItemBase
    {
        public Unit Height { get; set; }
        public bool PrintOnFirstPage { get; set; } = true;
        public bool CanShrink { get; set; }
    }

    public class PageHeaderSection : ReportSectionBase { }
    public class PageFooterSection : ReportSectionBase { }
    public class ReportHeaderSection : ReportSectionBase { }
    public class ReportFooterSection : ReportSectionBase { }
    public class GroupHeaderSection : ReportSectionBase { }
    public class GroupFooterSection : ReportSectionBase { }
    public class DetailSection : ReportSectionBase { }

    public class Group
    {
        public string Name { get; set; } = "";
        public List<Grouping> Groupings { get; } = new();
        public List<Sorting> Sortings { get; } = new();
        public GroupHeaderSection? GroupHeader { get; set; }
        public GroupFooterSection? GroupFooter { get; set; }
    }

    public class PageSettings
    {
        public bool Landscape { get; set; }
        public bool ContinuousPaper { get; set; }
        public System.Drawing.Printing.PaperKind PaperKind { get; set; } = System.Drawing.Printing.PaperKind.Letter;
        public MarginsU Margins { get; set; } = new();
        public SizeU PaperSize { get; set; }
    }

    /// <summary>A report: sections, parameters, one data source and the data sources its items name.</summary>
    public class Report : ReportItemBase, IReportDocument
    {
        public object? DataSource { get; set; }
        public ReportParameterCollection ReportParameters { get; } = new();
        public List<Group> Groups { get; } = new();
        public List<StyleRule> StyleSheet { get; } = new();
        public PageSettings PageSettings { get; set; } = new();
        public Unit Width { get; set; }
        public FilterCollection Filters { get; } = new();
        public List<Sorting> Sortings { get; } = new();
        public string? DocumentName { get; set; }
        public IEnumerable<Report> Reports => new[] { this };
        public event EventHandler? NeedDataSource;

        /// <summary>The data sources of the report and of every data item in it.</summary>
        public IEnumerable<DataSource> GetDataSources()
        {
            var found = new List<DataSource>();
            if (DataSource is DataSource own) found.Add(own);
            void Walk(ReportItemCollection items)
            {
                foreach (var item in items)
                {
                    if (item is DataItem { DataSource: DataSource ds } && !found.Contains(ds)) found.Add(ds);
                    Walk(item.Items);
                }
            }
            Walk(Items);
            return found;
        }

        /// <summary>Raises NeedDataSource, as the processor does before it reads the data.</summary>
        internal void OnNeedDataSourceInternal(object processingReport) => NeedDataSource?.Invoke(processingReport, EventArgs.Empty);
    }

    public abstract class DataSource
    {
        public string Name { get; set; } = "";
    }

    public class ObjectDataSourceParameter
    {
        public ObjectDataSourceParameter() { }
        public ObjectDataSourceParameter(string name, Type type, object? value) { Name = name; Type = type; Value = value; }
        public string Name { get; set; } = "";
        public Type? Type { get; set; }
        public object? Value { get; set; }
    }

    public class ObjectDataSource : DataSource
    {
        public ObjectDataSource() { }
        public ObjectDataSource(object dataSource, string dataMember) { DataSource = dataSource; DataMember = dataMember; }
        /// <summary>A Type, an assembly-qualified type name, or an object whose DataMember method gives the data.</summary>
        public object? DataSource { get; set; }
        public string? DataMember { get; set; }
        public List<ObjectDataSourceParameter> Parameters { get; } = new();
    }

    public class JsonDataSource : DataSource
    {
        public string? Source { get; set; }
    }
}

namespace Telerik.Reporting.Expressions
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class FunctionAttribute : Attribute
    {
        public string? Category { get; set; }
        public string? Description { get; set; }
        public string? Namespace { get; set; }
        public string? Name { get; set; }
        public bool IsVisible { get; set; } = true;
    }
}
