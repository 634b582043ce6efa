/*
 * Wraps one MidRail for a row in the editor. It writes the assembly choice and the height straight
 * into the model and calls the owner's callback after each change made through its properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public class EntranceMidRailRowViewModel : BindableBase
{
    private readonly MidRail _model;
    private readonly IReadOnlyList<DoorLeafAssembly> _assemblies;
    private readonly Action _onChanged;

    public EntranceMidRailRowViewModel(
        MidRail model,
        IReadOnlyList<DoorLeafAssembly> assemblies,
        Action onChanged)
    {
        _model = model;
        _assemblies = assemblies;
        _onChanged = onChanged;
    }

    public MidRail Model => _model;

    public DoorLeafAssembly SelectedAssembly
    {
        // When no assembly matches AssemblyId, the first one in the list is shown, but the model's
        // id is not changed; an empty list gives null.
        get => _assemblies.FirstOrDefault(a => a.Id == _model.AssemblyId) ?? _assemblies.FirstOrDefault();
        set
        {
            // Null and the id already stored are ignored, so the callback does not fire.
            if (value is null || value.Id == _model.AssemblyId) return;
            _model.AssemblyId = value.Id;
            RaisePropertyChanged(nameof(SelectedAssembly));
            _onChanged();
        }
    }

    public double Height
    {
        get => _model.Height;
        set
        {
            // A value approximately equal to the current height is ignored.
            if (MathEx.AreApproximatelySame(_model.Height, value)) return;
            _model.Height = value;
            RaisePropertyChanged(nameof(Height));
            _onChanged();
        }
    }

    /// <summary>
    /// Updates the model and raises Height for bindings, but does not invoke the onChanged
    /// callback.
    /// </summary>
    public void SetHeightWithoutNotification(double height)
    {
        if (MathEx.AreApproximatelySame(_model.Height, height)) return;
        _model.Height = height;
        RaisePropertyChanged(nameof(Height));
    }
}
