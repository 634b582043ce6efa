using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Editor.Menu
{
    /// <summary>A vendor under the editor's vendor catalogs menu, with its catalog commands.</summary>
    public class VendorMenuItemViewModel : BindableBase
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public ObservableCollection<VendorSubMenuItemViewModel> SubItems { get; } = new ObservableCollection<VendorSubMenuItemViewModel>();
    }

    /// <summary>One catalog command of a vendor; the parameter names the vendor.</summary>
    public class VendorSubMenuItemViewModel : BindableBase
    {
        public string Text { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }
}
