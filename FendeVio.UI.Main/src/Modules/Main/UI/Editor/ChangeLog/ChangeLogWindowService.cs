/*
 * Opens the change log in its own window, on a dedicated STA background thread that runs its own
 * dispatcher loop. Show takes a lock and then either activates the window registered in
 * AppService.ChangeLogWindow or sets a _starting flag, which keeps further calls from starting
 * another thread until that window is registered, closed or fails. RunWindow builds the window,
 * view and view model, restores the saved position, and wires up closing, app exit and activation.
 * It then starts listening with the latest target received through ChangeLogTargetChangedEvent and
 * pumps messages until Closed shuts the dispatcher down. The onClosed callback runs on the main
 * application dispatcher.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Events;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Settings;
using CalvaVex.MVVM.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

public class ChangeLogWindowService : IChangeLogWindowService
{
    /// <summary>
    /// Key under which the window position is saved on closing and read back by ApplySavedPosition.
    /// </summary>
    private const string FormSettingsKey = "ChangeFeedView";
    /// <summary>
    /// Also the minimum width when a saved position is restored.
    /// </summary>
    private const double DefaultWidth = 1100;
    private const double DefaultHeight = 640;

    private readonly IEventAggregator _eventAggregator;
    private readonly IAppService _appService;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IFormSettingsService _formSettingsService;
    private readonly IFileService _fileService;
    private readonly IAuditLogCache _auditLogCache;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMessageDialog _messageDialog;

    /// <summary>
    /// True from the moment Show commits to a new thread until the window is registered, closed or
    /// fails to build; read and written under _gate.
    /// </summary>
    private bool _starting;
    /// <summary>
    /// Replaced on every Show call, even one that only activates an existing window, so the latest
    /// caller's callback is the one run on close.
    /// </summary>
    private Action? _onClosed;
    /// <summary>
    /// Read once when a window starts; null if nothing has been published yet.
    /// </summary>
    private ChangeLogTarget? _currentTarget;
    private readonly object _gate = new();

    public ChangeLogWindowService(
        IEventAggregator eventAggregator,
        IAppService appService,
        IApiClient apiClient,
        IErrorLogger errorLogger,
        IFormSettingsService formSettingsService,
        IFileService fileService,
        IAuditLogCache auditLogCache,
        IUserSettingsService userSettingsService,
        IMessageDialog messageDialog)
    {
        _eventAggregator = eventAggregator;
        _appService = appService;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _formSettingsService = formSettingsService;
        _fileService = fileService;
        _auditLogCache = auditLogCache;
        _userSettingsService = userSettingsService;
        _messageDialog = messageDialog;

        _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Subscribe(target => _currentTarget = target);
    }

    public void Show(Action? onClosed = null)
    {
        lock (_gate)
        {
            _onClosed = onClosed;

            // The window belongs to its own thread, so Activate has to go through that window's
            // dispatcher.
            if (AppService.ChangeLogWindow != null)
            {
                AppService.ChangeLogWindow.Dispatcher.InvokeAsync(() => AppService.ChangeLogWindow?.Activate());
                return;
            }

            // A window is being built on another thread but is not registered yet; returning keeps
            // a second one from starting.
            if (_starting) return;
            _starting = true;
        }

        var thread = new Thread(RunWindow)
        {
            IsBackground = true,
            Name = "ChangeLogWindow"
        };

        // WPF windows need an STA thread; a background thread does not keep the process alive on
        // its own.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public void Close()
    {
        Window? window = AppService.ChangeLogWindow;
        if (window == null)
            return;

        // Close may be called from any thread; it closes directly only on the window's own thread.
        if (window.CheckAccess())
            window.Close();
        else
            window.Dispatcher.InvokeAsync(() => window.Close());
    }

    private void RunWindow()
    {
        AuditActivityViewModel? viewModel = null;
        try
        {
            var window = ThemedDialogWindow.Create(
                "Change Log",
                width: DefaultWidth,
                height: DefaultHeight,
                resizeMode: ResizeMode.CanResize,
                startupLocation: WindowStartupLocation.CenterScreen);

            viewModel = new AuditActivityViewModel(
                _appService,
                _apiClient,
                _errorLogger,
                _eventAggregator,
                _auditLogCache,
                _userSettingsService,
                _messageDialog);

            var view = new ChangeLogShellView();
            view.AttachActivity(new AuditActivityView(_fileService, _errorLogger)
            {
                DataContext = viewModel
            });

            ThemedDialogWindow.SetDialogContent(window, view);
            // Starts on top; afterwards the activation subscription below ties Topmost to whether
            // the app is active.
            window.Topmost = true;

            ApplySavedPosition(window);

            Application appOnMainThread = Application.Current;
            // Closes this window when the main application exits, marshalling the close to the
            // window's thread if needed.
            ExitEventHandler exitHandler = delegate
            {
                if (window.CheckAccess()) window.Close();
                else window.Dispatcher.Invoke(() => window.Close());
            };

            window.Closing += delegate
            {
                _formSettingsService.Save(new FormPosition
                {
                    Left = window.Left,
                    Top = window.Top,
                    Height = window.Height,
                    Width = window.Width
                }, FormSettingsKey);
            };

            // Declared here so the Closed handler can unsubscribe the token that is assigned
            // further down.
            SubscriptionToken? activationToken = null;

            window.Closed += delegate
            {
                viewModel.StopListening();

                if (activationToken != null)
                    _eventAggregator.GetEvent<AppActivationStateChangedEvent>().Unsubscribe(activationToken);

                // Clearing both the registration and the flag lets the next Show start a fresh
                // window.
                AppService.ChangeLogWindow = null;
                lock (_gate) _starting = false;

                // Taken and cleared here so each close runs the callback at most once.
                Action? closed = _onClosed;
                _onClosed = null;

                try
                {
                    // The Exit handler is removed, and the callback run, on the main application's
                    // dispatcher.
                    appOnMainThread.Dispatcher.InvokeAsync(() =>
                    {
                        appOnMainThread.Exit -= exitHandler;
                        closed?.Invoke();
                    });
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch2(ex);
                }

                // Ends the Dispatcher.Run call below, so the thread can finish.
                window.Dispatcher.InvokeShutdown();
            };

            activationToken = _eventAggregator.GetEvent<AppActivationStateChangedEvent>()
                .Subscribe(payload =>
                {
                    // BeginInvoke because the event may be raised on another thread; the window
                    // stays on top only while the app is active.
                    window.Dispatcher.BeginInvoke(() => window.Topmost = payload.IsActive);
                });

            // Subscribing to Application.Exit goes through the main application's dispatcher.
            appOnMainThread.Dispatcher.Invoke(() => appOnMainThread.Exit += exitHandler);

            // Registered only after every handler is wired, with the flag cleared just after, so
            // Show always finds either a starting or a registered window.
            AppService.ChangeLogWindow = window;
            lock (_gate) _starting = false;

            // Awaited continuations on this thread then resume on the window's dispatcher.
            SynchronizationContext.SetSynchronizationContext(
                new DispatcherSynchronizationContext(System.Windows.Threading.Dispatcher.CurrentDispatcher));

            viewModel.StartListening(_currentTarget);

            window.Show();
            // Blocks, pumping this window's messages until InvokeShutdown runs in Closed.
            System.Windows.Threading.Dispatcher.Run();
        }
        catch (Exception ex)
        {
            // On failure, clearing the flag and the registration lets a later Show try again.
            lock (_gate) _starting = false;
            AppService.ChangeLogWindow = null;

            viewModel?.StopListening();

            _errorLogger.Catch2(ex);
        }
    }

    private void ApplySavedPosition(Window window)
    {
        FormPosition? saved = _formSettingsService.Load(FormSettingsKey);
        if (saved != null)
        {
            // A saved width below the default is raised to the default; height, top and left are
            // used as saved.
            window.Width = saved.Width < DefaultWidth ? DefaultWidth : saved.Width;
            window.Height = saved.Height;
            window.Top = saved.Top;
            window.Left = saved.Left;

            Rect workArea = SystemParameters.WorkArea;
            // Only the right edge is clamped: with a work-area right of 1920, a left of 1500 and a
            // width of 1100, left becomes 820.
            if (window.Left + window.Width > workArea.Right)
                window.Left = Math.Max(workArea.Left, workArea.Right - window.Width);

            // Manual, so the assigned Left and Top are not replaced by centering.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
        }
        else
        {
            window.Width = DefaultWidth;
            window.Height = DefaultHeight;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
