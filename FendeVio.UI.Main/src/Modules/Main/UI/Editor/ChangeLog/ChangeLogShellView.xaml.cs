using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

/// <summary>
/// Pure change-log shell that hosts an audit activity view.
/// </summary>
public partial class ChangeLogShellView : UserControl
{
    /// <summary>
    /// Hosts one audit activity view in ActivityHost; attaching another replaces it.
    /// </summary>
    public ChangeLogShellView()
    {
        InitializeComponent();
    }

    public void AttachActivity(AuditActivityView view)
    {
        ActivityHost.Content = view;
    }
}
