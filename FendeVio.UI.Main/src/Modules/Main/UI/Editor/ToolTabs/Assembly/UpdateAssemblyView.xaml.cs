/*
 * Wraps an UpdateAssemblyCommand for editing. It exposes the assembly choice, the list of
 * assemblies that can be picked, and read-only display text built from the command's type.
 * AssemblyId writes straight through to the wrapped Model, then raises change notification and
 * validation. Type and SelectionText are computed on each read from Model.Type. SelectionText uses
 * ElevationMetadata only for extension members.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Prism.Mvvm;
using FendeVio.Core.Metadata;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

public partial class UpdateAssemblyWrapper : ValidatableBindableBase, IDataErrorInfo
{
    /// <summary>
    /// Backing field, written only through the SelectableAssemblies setter.
    /// </summary>
    ObservableCollection<AssemblyBase> _selectableAssemblies;

    /// <summary>
    /// Model is assigned first because every computed property reads it.
    /// </summary>
    public UpdateAssemblyWrapper(UpdateAssemblyCommand command, List<ElevationCommand> elevationCommands, ElevationMetadata elevationMetadata, List<AssemblyBase> selectableAssemblies)
    {
        Model = command;
        ElevationCommands = elevationCommands;
        ElevationMetadata = elevationMetadata;

        // Copies the caller's list into a new collection, so later changes to the passed List are
        // not seen here.
        SelectableAssemblies = new ObservableCollection<AssemblyBase>(selectableAssemblies);
    }


    #region Assembly Properties

    public string AssemblyId
    {
        get => Model.AssemblyId;
        set
        {
            // Stored on the command itself; the wrapper keeps no separate copy.
            Model.AssemblyId = value;
            RaisePropertyChanged();
            // Runs after notification, using the value just written.
            ValidateProperty(nameof(AssemblyId), value);
        }
    }

    public ObservableCollection<AssemblyBase> SelectableAssemblies
    {
        get => _selectableAssemblies;
        set
        {
            SetProperty(ref _selectableAssemblies, value);
            // Raises the notification a second time, even when SetProperty found the value
            // unchanged.
            RaisePropertyChanged();
        }
    }

    #endregion


    #region Global Properties

    public ElevationMetadata? ElevationMetadata { get; set; }
    public List<ElevationCommand>? ElevationCommands { get; set; }
    public UpdateAssemblyCommand Model { get; set; }
    /// <summary>
    /// Read-only, taken from the wrapped command.
    /// </summary>
    public string Id => Model.Id;

    public string Type
    {
        get
        {
            switch (Model.Type)
            {
                // Any type without a case below, including one added later, is shown as "Error".
                default:
                    return "Error";
                case AssemblyType.LeftJamb:
                    return "Left Jamb";
                case AssemblyType.RightJamb:
                    return "Right Jamb";
                case AssemblyType.LeftDoorJamb:
                    return "Left Door Jamb";
                case AssemblyType.RightDoorJamb:
                    return "Right Door Jamb";
                // ExtentionMember is labelled "Horizontal", matching the wording in SelectionText.
                case AssemblyType.ExtentionMember:
                    return "Horizontal";
                case AssemblyType.Vertical:
                    return "Vertical";
                case AssemblyType.Head:
                    return "Head";
                case AssemblyType.Sill:
                    return "Sill";
                case AssemblyType.DoorHeader:
                    return "Door Header";
                case AssemblyType.TransomHeader:
                    return "Transom Header";
                case AssemblyType.DoorJambFillerLeft:
                    return "Left Door Jamb Filler";
                case AssemblyType.DoorJambFillerRight:
                    return "Right Door Jamb Filler";
                case AssemblyType.DoorJambFillerFlat:
                    return "Flat Door Jamb Filler";
            }
        }
    }

    public bool IsNotInDrawing => Model.IsNotInDrawing;

    /// <summary>
    /// All door-related types share the "Door at" form. Jambs and verticals share the "Vertical"
    /// form. Unlisted types give an empty string.
    /// </summary>
    public string SelectionText
    {
        get
        {
            switch (Model.Type)
            {
                default:
                    return string.Empty;

                case AssemblyType.LeftDoorJamb:
                case AssemblyType.RightDoorJamb:
                case AssemblyType.DoorHeader:
                case AssemblyType.TransomHeader:
                case AssemblyType.DoorJambFillerLeft:
                case AssemblyType.DoorJambFillerRight:
                case AssemblyType.DoorJambFillerFlat:
                    return $"Door at {Model.MetaColumnNumber}";

                case AssemblyType.LeftJamb:
                case AssemblyType.RightJamb:
                    return $"Vertical {Model.MetaColumnNumber}";

                case AssemblyType.ExtentionMember:
                    // Without metadata there is no height to show, so nothing is shown.
                    if (ElevationMetadata == null)
                        return string.Empty;

                    // Takes the first horizontal, across all panels, whose ParentCommandId matches
                    // the command's. For example, MetaColumnNumber 2 with a matching horizontal at
                    // Y 48 gives "Horizontal 2 at 48"".
                    var horizontal = ElevationMetadata.Panels
                        .SelectMany(x => x.Horizontals)
                        .ToList()
                        .FirstOrDefault(x => x.ParentCommandId == Model.ParentCommandId);

                    // If no horizontal matches, the result is empty rather than a partial label.
                    if (horizontal == null)
                        return string.Empty;

                    return $"Horizontal {Model.MetaColumnNumber} at {horizontal.Y}\"";

                case AssemblyType.Vertical:
                    return $"Vertical {Model.MetaColumnNumber}";

                case AssemblyType.Head:
                    return $"Head {Model.MetaColumnNumber}";

                case AssemblyType.Sill:
                    return $"Sill {Model.MetaColumnNumber}";
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Returns null for every column, so bindings see no per-column error through this indexer.
    /// </summary>
    public string this[string columnName] => null;     // Required by the IDataErrorInfo interface
    /// <summary>
    /// Only the getter and setter are defined here; nothing shown in this class assigns it.
    /// </summary>
    public string Error { get; set; }                  // Required by the IDataErrorInfo interface

    #endregion
}
