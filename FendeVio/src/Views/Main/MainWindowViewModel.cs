/*
 * Prism view model for the main window. It takes the event aggregator in its constructor and
 * exposes a settable window manager and three toast notifiers. It raises change notifications for
 * JobName and Title, and Title starts as "FendeVio".
 */
using Prism.Events;
using Prism.Mvvm;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.App.Views.Main;

public class MainWindowViewModel : BindableBase, IWindowManagerAware, IToasterAware
{
    public IEventAggregator EventAggregator { get; set; }

    private string _title = "FendeVio";

    public MainWindowViewModel(IEventAggregator eventAggregator)
    {
        EventAggregator = eventAggregator;
    }

    ///<summary>
    /// A reference to the WindowManager.
    /// </summary>
    public IWindowManager WindowManager { get; set; }
    public ToastNotifications.Notifier Toaster { get; set; }
    public ToastNotifications.Notifier QuickToaster { get; set; }
    public ToastNotifications.Notifier ToasterQuickTip { get; set; }

    private string _jobName;
    /// <summary>
    /// BindableBase.SetProperty raises PropertyChanged only when the new value differs from the
    /// stored one.
    /// </summary>
    public string JobName { get => _jobName; set => SetProperty(ref _jobName, value); }

    public string Title { get => _title; set => SetProperty(ref _title, value); }
}
