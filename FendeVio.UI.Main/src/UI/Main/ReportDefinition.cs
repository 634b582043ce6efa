/*
 * Holds the settings a report run uses and describes the reports and their options. ReportOptions
 * carries an elevation filter, custom Telerik parameters copied into a new collection when handed
 * on, and optional hooks for sorting and filtering parts, cut and label items. ReportDefinition is
 * an immutable record describing one report. SupportedReportOption turns a Telerik report
 * parameter into an option the UI can show: name, label, type, default, whether it allows null or
 * blank, and dropdown choices read from an inline JSON data source.
 */
using Telerik.Reporting;
using FendeVio.Reports.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using FendeVio.CommonModels;

namespace FendeVio.UI.Main
{
    namespace Reports
    {
        public class ReportOptions
        {
            public System.Collections.Generic.HashSet<string> ElevationFilter { get; set; }

            public Telerik.Reporting.ParameterCollection CustomParameters { get; init; } = new Telerik.Reporting.ParameterCollection();

            /// <summary>
            /// How the glass reports write a lite's location: the "GlassLocationFormat" option, by name or
            /// number; the mark-and-location form when the option is not set.
            /// </summary>
            public FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat GetGlassLocationFormat()
            {
                // A null parameter or null value matches no typed arm and falls to the default.
                // Enum values pass through, defined ints are cast, and names parse
                // case-insensitively, so "elevationmarkandlocation" matches
                // ElevationMarkAndLocation; an int outside the enum also gets the default.
                var value = CustomParameters["GlassLocationFormat"]?.Value;
                return value switch
                {
                    FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat format => format,
                    int number when Enum.IsDefined(typeof(FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat), number)
                        => (FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat)number,
                    string name when Enum.TryParse<FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat>(name, true, out var parsed) => parsed,
                    _ => FendeVio.Modules.Reports.Data.FinalGlass.GlassLocationFormat.ElevationMarkAndLocation,
                };
            }

            /// <summary>
            /// Optional hook that takes a sequence of final parts items and returns the sequence to
            /// use; null when not set, like the two hooks below.
            /// </summary>
            public Func<IEnumerable<FinalPartsReportDataItem>, IEnumerable<FinalPartsReportDataItem>> FinalPartsSortAndFilterOverride { get; set; }

            public Func<IEnumerable<OptimizedCutReportListItem>, IEnumerable<OptimizedCutReportListItem>> OptimizedCutSortAndFilterOverride { get; set; }

            public Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>> LabelSortAndFilterOverride { get; set; }

            /// <summary>
            /// Get the set of report parameters, made up of the custom parameters specified in <see cref="CustomParameters" />
            /// </summary>
            public ParameterCollection ToParameters()
            {
                // A fresh collection, so adding to the result does not change CustomParameters.
                var parameters = new ParameterCollection();

                foreach (var parameter in CustomParameters)
                    parameters.Add(parameter);

                return parameters;
            }

        }

        /// <summary>
        /// Positional record with value equality; the file paths default to null and the report
        /// shows in the batch reports view unless told otherwise.
        /// </summary>
        public record ReportDefinition(
            CalvobexReport ReportId,
            string Name,
            bool IsElevationReport,
            bool CanExport,
            bool CanPrint,
            string PortraitFilePath = null,
            string LandscapeFilePath = null,
            bool IsVisibleInBatchReportsView = true);

        public record SupportedReportOption
        {
            /// <summary>
            /// Strips "=fields." or "= fields." in any case from a Telerik member expression, so "=
            /// Fields.Label" becomes the JSON property name "Label".
            /// </summary>
            private static Regex sm_regexExtractFieldNameFromAvailableValuesExpr = new Regex(@"= ?fields\.", RegexOptions.IgnoreCase);

            /// <summary>
            /// Throws ArgumentOutOfRangeException for any parameter type other than Boolean,
            /// Integer or String.
            /// </summary>
            public SupportedReportOption(ReportParameter parameter, string Description = null)
            {
                Name = parameter.Name;
                DisplayName = string.IsNullOrWhiteSpace(parameter.Text) ? parameter.Name : parameter.Text;
                this.Description = Description;
                Type = parameter.Type switch
                {
                    ReportParameterType.Boolean => ReportOptionType.Boolean,
                    ReportParameterType.Integer => ReportOptionType.Integer,
                    ReportParameterType.String => ReportOptionType.String,
                    _ => throw new ArgumentOutOfRangeException("Type"),
                };
                // UnitFormat never gets a default; its dropdown instead starts with a null-valued
                // "(From user preferences)" entry.
                if (parameter.Name == "UnitFormat")
                    DefaultValueExpression = null;
                else
                {
                    // Only string values are kept as defaults. For non-Boolean options a value
                    // starting with "=" is an expression rather than a literal, so it is dropped;
                    // Boolean options keep it.
                    DefaultValueExpression = (parameter.Value as string);
                    if (Type != ReportOptionType.Boolean &&
                        DefaultValueExpression?.StartsWith("=") == true)
                        DefaultValueExpression = null;
                }

                AllowNull = parameter.AllowNull;
                AllowEmpty = parameter.AllowBlank;
                if (Type == ReportOptionType.String ||
                    Type == ReportOptionType.Integer)
                {
                    // Choices are read only when the data source is JSON given inline as a string;
                    // otherwise AvailableValues stays null.
                    if (parameter.AvailableValues.DataSource is JsonDataSource jsonDataSource &&
                        jsonDataSource.Source is string dataSourceJson)
                    {
                        // Throws if the JSON is not an array.
                        var jArr = JArray.Parse(dataSourceJson);

                        var displayMemberFieldName = sm_regexExtractFieldNameFromAvailableValuesExpr.Replace(parameter.AvailableValues.DisplayMember, string.Empty);
                        var valueMemberFieldName = sm_regexExtractFieldNameFromAvailableValuesExpr.Replace(parameter.AvailableValues.ValueMember, string.Empty);
                        if (Type == ReportOptionType.String)
                        {
                            var availableValues = new List<DropdownItem>();

                            if (parameter.Name == "UnitFormat")
                            {
                                availableValues.Add(new DropdownItem(null, "(From user preferences)"));
                            }

                            foreach (var t in jArr)
                            {
                                // A row missing either field is skipped. With DisplayMember
                                // "=Fields.Name" and ValueMember "=Fields.Value", the row
                                // {"Name":"Inches","Value":"in"} becomes DropdownItem("in",
                                // "Inches").
                                var displayMemberValue = t[displayMemberFieldName]?.Value<string>();
                                var valueMemberValue = t[valueMemberFieldName]?.Value<string>();

                                if (displayMemberValue != null && valueMemberValue != null)
                                    availableValues.Add(new DropdownItem(valueMemberValue, displayMemberValue));
                            }

                            AvailableValues = availableValues;
                        }
                        else
                        {
                            var availableValues = new List<DropdownItem>();

                            foreach (var t in jArr)
                            {
                                var displayMemberValue = t[displayMemberFieldName]?.Value<string>();
                                int? valueMemberValue = t[valueMemberFieldName]?.Value<int>();

                                if (displayMemberValue != null && valueMemberValue != null)
                                    availableValues.Add(new DropdownItem(valueMemberValue.Value, displayMemberValue));
                            }
                            AvailableValues = availableValues;
                        }
                    }
                }
            }
            /// <summary>
            /// Options built this way have no default, no available values, and AllowNull and
            /// AllowEmpty false.
            /// </summary>
            public SupportedReportOption(string Name, string DisplayName, ReportOptionType Type, string Description = null)
            {
                this.Name = Name;
                this.DisplayName = DisplayName;
                this.Type = Type;
                this.Description = Description;
            }
            public string Name { get; }
            public string DisplayName { get; }
            public string Description { get; }
            public ReportOptionType Type { get; }
            public string DefaultValueExpression { get; }
            public bool AllowNull { get; }
            public bool AllowEmpty { get; }
            /// <summary>
            /// Holds DropdownItem objects, with string or int values matching Type.
            /// </summary>
            public IEnumerable<object> AvailableValues { get; }
        }
    }
}
