/*
 * WPF user control whose constructor only loads its XAML-defined layout via InitializeComponent.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public partial class FramePropertiesPanel : UserControl
{
    public FramePropertiesPanel()
    {
        InitializeComponent();
    }
}
