/*
 * Holds the code-behind for a label menu control, five Prism events that carry no payload and are
 * named for job and elevation actions, and a dropdown item that pairs a LabelField with its
 * display text. The dropdown item gets its text once, from a static switch passed to the base
 * constructor.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FendeVio.CommonModels;
using FendeVio.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Core.Infrastructure;
using FendeVio.Core;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

/// <summary>
/// Interaction logic for LabelMenu.xaml
/// </summary>
public partial class LabelMenu : UserControl
{
    public LabelMenu()
    {
        // Loads the XAML-defined layout, so it must run before any named element of the control is
        // used.
        InitializeComponent();

        // The navigation wires the LabelMenuViewModel (by name, through the container) once the view
        // is made, so DataContext is still null here.
        var viewModel = (LabelMenuViewModel)DataContext;
    }
}

/// <summary>
/// Carries no payload, so a subscriber learns only that the event was published; the four events
/// below work the same way.
/// </summary>
public class NewJobEvent : PubSubEvent
{
    
}

public class NewElevationEvent : PubSubEvent
{
    
}

public class CloseJobEvent : PubSubEvent
{
    
}

public class NextElevation : PubSubEvent
{
    
}


public class PrevElevation : PubSubEvent
{
    
}

/// <summary>
/// A dropdown item that includes a LabelField when selected.
/// </summary>
public class LabelFieldDropdownItem(LabelField field) : DropdownItem(GetDisplayName(field))
{
    /// <summary>
    /// Keeps the enum value so a selection handler can read the field directly instead of parsing
    /// the display text.
    /// </summary>
    public LabelField Field { get; } = field;

    /// <summary>
    /// Must be static because it runs in the base constructor call, before the instance exists; for
    /// example LabelField.PartNumber shows "Part #", and a value without a case shows its enum
    /// name.
    /// </summary>
    private static string GetDisplayName(LabelField field) => field switch
    {
        LabelField.None => "(None)",
        LabelField.Assembly => "Assembly",
        LabelField.PartNumber => "Part #",
        LabelField.Description => "Part Description",
        LabelField.StockNumber => "Stock Number",
        LabelField.Job => "Job Name",
        LabelField.CutLabel => "Cut Label",
        LabelField.ElevationMark => "Elevation Mark",
        LabelField.ElevationDescription => "Elevation Description (legacy)",
        LabelField.Finish => "Stock Finish Name",
        LabelField.AddedDrop => "Added Drop (if exists)",
        LabelField.MiterAngles => "Miter Angles (if exists)",
        LabelField.Length => "Cut Length",
        LabelField.JobElevationFull => "Job: Elev. Mark (Full)",
        LabelField.JobElevationShorthand => "Job: Elev. Mark (Short)",
        LabelField.AltPartNumber => "Alt Part # (w/Finish Code)",
        LabelField.DisplayPartNumber => "Part # (w/Dashes & Spaces)",
        _ => field.ToString()
    };
}
