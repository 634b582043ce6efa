/*
 * Code-behind for the report options view; it only loads its markup.
 */
#nullable enable
using System.Windows.Controls;


namespace FendeVio.Modules.Main.UI.Reporting;

public partial class ReportOptionsView : UserControl
{
    public ReportOptionsView()
    {
        InitializeComponent();
    }
}
