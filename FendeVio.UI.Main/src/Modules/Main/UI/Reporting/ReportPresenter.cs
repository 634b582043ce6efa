/*
 * Holds the small binding types for report output and header setup. ReportOutputOption values come
 * only from its factories and describe PDF or printer output. BatchReportItemViewModel pairs a
 * report definition with its options and print/export check boxes. ReportHeaderFieldItem.BuildAll
 * produces the ordered list of header fields with display text, which a ReportHeaderSlotViewModel
 * takes as its choices, starting on the None entry and flagging when static text is chosen.
 */
using Prism.Mvvm;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using FendeVio.UI.Main.Reports;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Reporting
{
    public class ReportOutputOption
    {
        public ReportOutputKind Kind { get; }
        public string DisplayName { get; }
        public string PrinterName { get; }

        /// <summary>
        /// Private, so instances come only from the three factories below.
        /// </summary>
        private ReportOutputOption(ReportOutputKind kind, string displayName, string printerName)
        {
            Kind = kind;
            DisplayName = displayName;
            PrinterName = printerName;
        }

        public static ReportOutputOption PdfIndividual() =>
            new ReportOutputOption(ReportOutputKind.PdfIndividual, "PDF — Individual Files", null);

        public static ReportOutputOption PdfOne() =>
            new ReportOutputOption(ReportOutputKind.PdfOne, "PDF — Single Combined File", null);

        /// <summary>
        /// A printer option shows the printer's own name and is the only kind carrying a
        /// PrinterName; PDF options keep it null.
        /// </summary>
        public static ReportOutputOption Printer(string printerName) =>
            new ReportOutputOption(ReportOutputKind.Printer, printerName, printerName);
    }

    public class BatchReportItemViewModel : BindableBase
    {
        private bool _isPrintChecked;
        private bool _isExportChecked;
        /// <summary>
        /// HasOptions starts true and raises change notifications; ShowOptionsButton and Options
        /// are plain properties that raise none.
        /// </summary>
        private bool _hasOptions = true;

        public bool ShowOptionsButton { get; set; } = true;

        public BatchReportItemViewModel(ReportDefinition reportDefinition, ReportOptions options)
        {
            ReportDefinition = reportDefinition;
            Options = options;
        }

        public ReportDefinition ReportDefinition { get; }
        public ReportOptions Options { get; set; }

        public bool HasOptions
        {
            get => _hasOptions;
            set => SetProperty(ref _hasOptions, value);
        }

        public bool IsPrintChecked
        {
            get => _isPrintChecked;
            set => SetProperty(ref _isPrintChecked, value);
        }

        public bool IsExportChecked
        {
            get => _isExportChecked;
            set => SetProperty(ref _isExportChecked, value);
        }
    }

    public class ReportHeaderSlotViewModel : BindableBase
    {
        private ReportHeaderFieldItem _selectedField;
        private string _staticTextValue;
        /// <summary>
        /// CustomLabel starts as an empty string while StaticTextValue starts null.
        /// </summary>
        private string _customLabel = "";

        public ReportHeaderSlotViewModel(System.Collections.Generic.List<ReportHeaderFieldItem> availableFields)
        {
            AvailableFields = availableFields;
            // Starts on the None entry; if the list lacks one, the selection is null and
            // IsStaticText is false.
            SelectedField = availableFields.FirstOrDefault(f => f.Field == ReportHeaderField.None);
        }

        public System.Collections.Generic.List<ReportHeaderFieldItem> AvailableFields { get; }

        public string CustomLabel
        {
            get => _customLabel;
            set => SetProperty(ref _customLabel, value);
        }

        public ReportHeaderFieldItem SelectedField
        {
            get => _selectedField;
            set
            {
                // IsStaticText is derived from the selection, so its change is raised only when
                // the selection really changes.
                if (SetProperty(ref _selectedField, value))
                    RaisePropertyChanged(nameof(IsStaticText));
            }
        }

        public string StaticTextValue
        {
            get => _staticTextValue;
            set => SetProperty(ref _staticTextValue, value);
        }

        public bool IsStaticText => SelectedField?.Field == ReportHeaderField.StaticText;
    }

    public class ReportHeaderFieldItem
    {
        public ReportHeaderFieldItem(ReportHeaderField field, string displayText)
        {
            Field = field;
            DisplayText = displayText;
        }

        public ReportHeaderField Field { get; }
        public string DisplayText { get; }

        /// <summary>
        /// Sets both which fields the header choices offer and their order; BuildAll emits all 34
        /// in this sequence, with None first.
        /// </summary>
        private static readonly ReportHeaderField[] DisplayOrder =
        {
            ReportHeaderField.None,
            ReportHeaderField.StaticText,
            ReportHeaderField.JobName,
            ReportHeaderField.JobEstimator,
            ReportHeaderField.JobBidDate,
            ReportHeaderField.JobStatus,
            ReportHeaderField.JobFinish,
            ReportHeaderField.JobVendorName,
            ReportHeaderField.JobCompany,
            ReportHeaderField.JobPhone,
            ReportHeaderField.JobEmail,
            ReportHeaderField.MyPersonalName,
            ReportHeaderField.MyPersonalPhone,
            ReportHeaderField.MyPersonalEmail,
            ReportHeaderField.MyCompany,
            ReportHeaderField.MyName,
            ReportHeaderField.MyPhone,
            ReportHeaderField.MyEmail,
            ReportHeaderField.MyAddress,
            ReportHeaderField.ArchitectCompany,
            ReportHeaderField.ArchitectName,
            ReportHeaderField.ArchitectPhone,
            ReportHeaderField.ArchitectEmail,
            ReportHeaderField.ArchitectAddress,
            ReportHeaderField.DeveloperCompany,
            ReportHeaderField.DeveloperName,
            ReportHeaderField.DeveloperPhone,
            ReportHeaderField.DeveloperEmail,
            ReportHeaderField.DeveloperAddress,
            ReportHeaderField.ContractorCompany,
            ReportHeaderField.ContractorName,
            ReportHeaderField.ContractorPhone,
            ReportHeaderField.ContractorEmail,
            ReportHeaderField.ContractorAddress,
        };

        /// <summary>
        /// Builds a new list of new items on each call, so slots given lists from separate calls
        /// share no items.
        /// </summary>
        public static System.Collections.Generic.List<ReportHeaderFieldItem> BuildAll() =>
            DisplayOrder.Select(f => new ReportHeaderFieldItem(f, GetDisplayText(f))).ToList();

        /// <summary>
        /// Looks up the enum member by name and uses its Description attribute; e.g. a member
        /// marked [Description("Bid Date")] shows "Bid Date", while an unmarked one falls back to
        /// its identifier.
        /// </summary>
        private static string GetDisplayText(ReportHeaderField field)
        {
            return typeof(ReportHeaderField)
                       .GetMember(field.ToString())
                       .FirstOrDefault()?
                       .GetCustomAttribute<DescriptionAttribute>()?
                       .Description
                   ?? field.ToString();
        }
    }
}
