/*
 * Presents an Elevation for data binding and validation. Most properties read and write the
 * wrapped model directly, then raise a change notification and pass the value to ValidateProperty;
 * the punch dimensions and the framing system live only in the wrapper. Commands are edited in an
 * observable copy of the model's list and written back by UpdateModel or Unwrap, so the model's
 * own list is stale until one of those runs. TopLiteHeight derives a height from OriginalHeight
 * and the profiles of the assigned framing system.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Common;

public class ElevationWrapper : ValidatableBindableBase
{
    /// <summary>
    /// Both punch values are kept only in the wrapper and never written to Model, so Unwrap does
    /// not carry them.
    /// </summary>
    private double _originalWidthPunch;

    private double _originalHeightPunch;

    /// <summary>
    /// Not part of Model; TopLiteHeight requires it to be set before it is read.
    /// </summary>
    private FramingSystem _framingSystem;

    public ElevationWrapper(Elevation elevation)
    {
        Model = elevation;
        // The collection is a new list holding the model's commands, so adds and removes here
        // leave Model.Commands untouched until UpdateModel.
        ElevationCommands = new ObservableCollection<ElevationCommand>(elevation.Commands);
    }

    /// <summary>
    /// Assigning a different Model does not refresh ElevationCommands, so a later UpdateModel
    /// writes this wrapper's commands into the new model.
    /// </summary>
    public Elevation Model { get; set; }

    public string Id => Model.Id;

    public string Name
    {
        get => Model.Name;
        set
        {
            Model.Name = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    [Range(0, 400)]
    public int Quantity
    {
        get => Model.Quantity;
        set
        {
            Model.Quantity = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    [Range(0, 200)]
    public int NumberOfPanels
    {
        get => Model.NumberOfPanels;
        set
        {
            Model.NumberOfPanels = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    [MaxLength(24, ErrorMessage = "Mark should contain no more than 24 characters"),Required]
    public string Code
    {
        get => Model.Code;
        set
        {
            Model.Code = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public bool MakeUnmodifiedPanelsEqual
    {
        get => Model.MakeUnmodifiedPanelsEqual;
        set
        {
            Model.MakeUnmodifiedPanelsEqual = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public double OriginalWidth
    {
        get => Model.OriginalWidth;
        set
        {
            Model.OriginalWidth = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public double OriginalWidthPunch
    {
        get => _originalWidthPunch;
        set => SetProperty(ref _originalWidthPunch, value);
    }

    public double OriginalHeight
    {
        get => Model.OriginalHeight;
        set
        {
            // Unlike most setters here, validation runs before the model is assigned; in both
            // orders the assignment does not depend on the validation result.
            ValidateProperty(value);
            Model.OriginalHeight = value;
            RaisePropertyChanged();
        }
    }

    public double OriginalHeightPunch
    {
        get => _originalHeightPunch;
        set => SetProperty(ref _originalHeightPunch, value);
    }

    [Range(0d, 2d)] public double? CaulkJointTop
    {
        get => Model.CaulkJoints.Top;
        set
        {
            // The four caulk joint setters write into Model.CaulkJoints, one nullable value per
            // side, and each Range attribute declares 0 to 2.
            ValidateProperty(value);
            Model.CaulkJoints.Top = value;
            RaisePropertyChanged();
        }
    }

    [Range(0d, 2d)] public double? CaulkJointRight
    {
        get => Model.CaulkJoints.Right;
        set
        {
            ValidateProperty(value);
            Model.CaulkJoints.Right = value;
            RaisePropertyChanged();
        }
    }

    [Range(0d, 2d)] public double? CaulkJointBottom
    {
        get => Model.CaulkJoints.Bottom;
        set
        {
            ValidateProperty(value);
            Model.CaulkJoints.Bottom = value;
            RaisePropertyChanged();
        }
    }

    [Range(0d, 2d)] public double? CaulkJointLeft
    {
        get => Model.CaulkJoints.Left;
        set
        {
            ValidateProperty(value);
            Model.CaulkJoints.Left = value;
            RaisePropertyChanged();
        }
    }

    public FramingSystem FramingSystem
    {
        get => _framingSystem;
        set => SetProperty(ref _framingSystem, value);
    }

    public bool IsPunchOpening => Model.IsPunchOpening;

    public ObservableCollection<ElevationCommand> ElevationCommands { get; }

    public double TopLiteHeight
    {
        get
        {
            if (FramingSystem is null)
            {
                throw new InvalidOperationException(
                    $"Should only access '{nameof(TopLiteHeight)}' property if there is a {nameof(FramingSystem)} set.");
            }

            //get from assemblies the interior or perimeter profile
            var topLite = FramingSystem.Profile;
            // The first Interior assembly's profile replaces the framing system profile for the
            // top lite and the first Perimeter assembly's profile for the bottom; each falls back
            // to FramingSystem.Profile when no such assembly exists.
            if(FramingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Interior) != null)
            {
                topLite = FramingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Interior)!.Profile;
            }

            var bottomLite = FramingSystem.Profile;
            if(FramingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Perimeter) != null)
            {
                bottomLite = FramingSystem.Assemblies.FirstOrDefault(x => x.Type == AssemblyType.Perimeter)!.Profile;
            }

            // Example: OriginalHeight 120, Perimeter profile 4.5 and Interior profile 2 give 113.5
            // with a continuous head and 115.5 without, since then only the bottom profile is
            // subtracted.
            if (FramingSystem.HasContinuousHead)
            {
                return OriginalHeight - bottomLite - topLite;
            }

            return OriginalHeight - bottomLite;
        }
    }

    public List<Annotation> Annotations
    {
        // The getter returns the model's own list, so edits made to it change the model directly
        // and raise no change notification.
        get => Model.Annotations;
        set
        {
            Model.Annotations = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public void UpdateModel()
    {
        // Clear then AddRange replaces the model's commands with the wrapper's, in their current
        // order.
        Model.Commands.Clear();
        Model.Commands.AddRange(ElevationCommands);
    }

    private void RemoveAlternateCommands()
    {
        // Matches are gathered first and removed afterwards, because removing from
        // ElevationCommands while enumerating it would throw.
        var updateFramingSystemCommandsToRemove = new List<ElevationCommand>();
        foreach (var updateAssemblyCommand in ElevationCommands.OfType<UpdateAssemblyCommand>())
        {
            // Commands without a parent are kept.
            if (updateAssemblyCommand.ParentCommandId is null)
            {
                continue;
            }

            // An UpdateAssemblyCommand is removed only when its ParentCommandId equals the string
            // form of no other command's Id, that is, its parent is no longer in the list.
            var inElevationCommands = ElevationCommands
                .Where(x => x is not UpdateAssemblyCommand)
                .All(y => y.Id.ToString() != updateAssemblyCommand.ParentCommandId);
            var inEntranceCommands = ElevationCommands
                .OfType<EntranceCommand>()
                .All(e => e.Id.ToString() != updateAssemblyCommand.ParentCommandId);
            if (inElevationCommands && inEntranceCommands)
            {
                updateFramingSystemCommandsToRemove.Add(updateAssemblyCommand);
            }
        }

        foreach (var commandToRemove in updateFramingSystemCommandsToRemove)
        {
            ElevationCommands.Remove(commandToRemove);
        }
    }

    public Elevation Unwrap()
    {
        // Returns the same Model instance, not a copy, after syncing its command list.
        UpdateModel();
        return Model;
    }
}
