using Prism.Mvvm;
using FendeVio.Modules.Main.UI.Assemblies;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
  /// <summary>
  /// View model for mid rail rows used in door leaf planning.
  /// </summary>
  public class MidRailRowViewModel : BindableBase
  {
    /// <summary>
    /// Both callback-raising setters call onChanged only when SetProperty reports a real change, so
    /// assigning an equal value stays silent.
    /// </summary>
    private DoorLeafAssemblyViewModel _selectedAssembly;
    private double _height;
    private readonly Action _onChanged;

    /// <summary>
    /// onChanged may be null; the setters then skip the callback.
    /// </summary>
    public MidRailRowViewModel(DoorLeafAssemblyViewModel selectedAssembly, double height, Action onChanged)
    {
      _selectedAssembly = selectedAssembly;
      _height = height;
      _onChanged = onChanged;
    }

    public DoorLeafAssemblyViewModel SelectedAssembly
    {
      get => _selectedAssembly;
      set
      {
        if (SetProperty(ref _selectedAssembly, value))
        {
          _onChanged?.Invoke();
        }
      }
    }

    public double Height
    {
      get => _height;
      set
      {
        if (SetProperty(ref _height, value))
        {
          _onChanged?.Invoke();
        }
      }
    }

    /// <summary>
    /// Updates the height without invoking the change callback.
    /// Used internally to avoid recursion when recalculating heights.
    /// </summary>
    public void SetHeightWithoutNotification(double height)
    {
      // Still raises PropertyChanged for Height so bindings refresh, but skips onChanged so a
      // recalculation that writes heights does not re-enter itself.
      SetProperty(ref _height, height);
    }
  }
}
