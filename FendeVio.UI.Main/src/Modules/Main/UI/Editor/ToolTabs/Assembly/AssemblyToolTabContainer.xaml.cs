/*
 * Hosts the assembly tool tab as a plain WPF user control. Also declares two Prism pub/sub events
 * and their payloads: one carries a highlight on/off flag, the other carries selected elements
 * together with Eyeshot entities.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using Prism.Events;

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
        InitializeComponent();
    }

    #endregion
}

public class HighlightAssemblyElementsEvent : PubSubEvent<HighlightAssemblyEventArgs>
{
}

public class HighlightAssemblyEventArgs
{
    /// <summary>
    /// Defaults to true, so a payload created without setting this field asks for highlighting.
    /// </summary>
    public bool Highlight = true;
}

public class SelectedAssembliesEvent : PubSubEvent<SelectedAssembliesEventArgs>
{
}

public class SelectedAssembliesEventArgs
{
    public List<object> SelectedElements { get; set; }
    public IEnumerable<Entity> Entities { get; set; }
}
