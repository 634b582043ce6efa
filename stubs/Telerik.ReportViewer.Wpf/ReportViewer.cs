// Stand-in for Telerik's WPF report viewer: only the members this tree calls. It shows nothing.
using System.Windows.Controls;
using Telerik.Reporting;

namespace Telerik.ReportViewer.Wpf
{
    public enum ViewMode { Interactive, PrintPreview }

    public class ReportViewer : Control
    {
        public ReportSource? ReportSource { get; set; }
        public ViewMode ViewMode { get; set; }
        public bool ParametersAreaVisible { get; set; }
        public void RefreshReport() { }
    }
}
