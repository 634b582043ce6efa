namespace FendeVio.UIFramework.Mvvm
{
    /// <summary>
    /// Base of the dialog and list view models: MvvmLight's view model base (Set in all its forms,
    /// RaisePropertyChanged), under the framework's own name.
    /// </summary>
    public class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
    }
}
