using System;
using System.Collections.Generic;
using System.Windows;
using FendeVio.Core;
using FendeVio.UIFramework.Dialogs;
using Ninject;

namespace Estimating.Tests.V15Root
{
    /// <summary>
    /// The root's dialog service shows WPF windows, which do not run here. While this is bound in its
    /// place, a dialog opens as the service opens it, without the window: its view model comes from
    /// the root's kernel and is handed the parameters (kept in <see cref="Opened"/>), then it closes
    /// as a window the user closes (a null result). An error the program shows (its ErrorMessageView)
    /// is kept in <see cref="Errors"/>. Disposing binds the root's service again.
    /// </summary>
    internal sealed class DialogsWithoutWindows : IFormNavigationService, IDisposable
    {
        private readonly IFormNavigationService replaced = Container.Instance.Get<IFormNavigationService>();
        private readonly string name;
        private readonly Type viewModelType;

        public DialogsWithoutWindows(string name, Type viewModelType)
        {
            this.name = name;
            this.viewModelType = viewModelType;
            Container.Instance.Unbind<IFormNavigationService>();
            Container.Instance.Bind<IFormNavigationService>().ToConstant(this);
        }

        public object Opened { get; private set; }

        public List<string> Errors { get; } = new List<string>();

        public void RegisterForm<TWindow>() where TWindow : Window => throw new NotSupportedException();

        public void RegisterDialog<TView, TViewModel>() where TView : FrameworkElement where TViewModel : class => throw new NotSupportedException();

        public void ShowDialog(string name) => Open(name, null, null);

        public void ShowDialog(string name, Action<object> callback) => Open(name, null, callback);

        public void ShowDialog(string name, DialogParameters parameters) => Open(name, parameters, null);

        public void ShowDialog(string name, DialogParameters parameters, Action<object> callback) => Open(name, parameters, callback);

        public void Show(string name, DialogParameters parameters) => Open(name, parameters, null);

        private void Open(string dialog, DialogParameters parameters, Action<object> callback)
        {
            if (dialog == "ErrorMessageView")
                Errors.Add((string)parameters["errorMessage"]);
            else if (dialog != name)
                throw new InvalidOperationException("Opened " + dialog + ", not " + name);
            else
                Opened = Container.Instance.Get(viewModelType);
            if (dialog == name)
                ((IDialogAware)Opened).OnDialogOpening(parameters ?? new DialogParameters());
            callback?.Invoke(null);
        }

        public void Dispose()
        {
            Container.Instance.Unbind<IFormNavigationService>();
            Container.Instance.Bind<IFormNavigationService>().ToConstant(replaced);
        }
    }
}
