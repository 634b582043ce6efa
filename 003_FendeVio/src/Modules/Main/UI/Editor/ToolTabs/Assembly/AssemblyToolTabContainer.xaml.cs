using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

/// <summary>
/// Interaction logic for AssemblyToolTabContainer.xaml
/// </summary>
public partial class AssemblyToolTabContainer : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyToolTabContainer"/> class.
    /// </summary>
    public AssemblyToolTabContainer()
    {
        // Loads the XAML that declares the "AssemblyToolTabRegion" content control which the
        // container view model navigates into.
        InitializeComponent();
    }

    #endregion
}
