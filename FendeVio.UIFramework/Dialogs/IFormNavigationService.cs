using System;
using System.Windows;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>
    /// Opens dialogs by name. A dialog is a view and its view model, registered under the view's
    /// class name and shown inside the registered window type.
    /// </summary>
    public interface IFormNavigationService
    {
        void RegisterForm<TWindow>() where TWindow : Window;
        void RegisterDialog<TView, TViewModel>() where TView : FrameworkElement where TViewModel : class;

        void ShowDialog(string name);
        void ShowDialog(string name, Action<object> callback);
        void ShowDialog(string name, DialogParameters parameters);
        void ShowDialog(string name, DialogParameters parameters, Action<object> callback);
        void Show(string name, DialogParameters parameters);
    }
}
