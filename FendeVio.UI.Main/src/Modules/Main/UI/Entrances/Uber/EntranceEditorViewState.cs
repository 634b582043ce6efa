/*
 * Holds one bindable flag that tells whether the assemblies tab is active; setting the same value
 * raises no change.
 */
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public class EntranceEditorViewState : BindableBase
{
    private bool _isAssembliesTabActive;

    public bool IsAssembliesTabActive
    {
        get => _isAssembliesTabActive;
        set => SetProperty(ref _isAssembliesTabActive, value);
    }
}
