/*
 * A Prism view model that keeps the injected app and error-logging services, exposes a lazily
 * created command bound to Test, and takes a settable window manager.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Reporting
{
    public class TestWindowViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        readonly IAppService _appService;
        DelegateCommand _testCommand;

        IErrorLogger ErrorLogger;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public DelegateCommand TestCommand => _testCommand ?? (_testCommand = new DelegateCommand(Test));

        public IWindowManager WindowManager { get; set; }

        public TestWindowViewModel(IAppService appService, IErrorLogger errorLogger)
        {
            _appService = appService;
            ErrorLogger = errorLogger;
        }
        public void Test()
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        /// <summary>
        /// True lets Prism reuse an existing instance when this view is navigated to again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

    }
}
