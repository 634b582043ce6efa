/*
 * Gives a window four toast notifiers and hands them to its view model when the DataContext
 * implements IToasterAware; later it clears or disposes those same four through it. Each notifier
 * has its own corner, offset, lifetime and count limit. The view model's properties are the only
 * place the notifiers are kept, so clearing and disposal reach only what those properties hold at
 * that moment. Every method swallows all exceptions, so a failure leaves the window without toasts
 * instead of failing.
 */
using System;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Position;
using FendeVio.UI.Common.Popups;

namespace FendeVio.UI.Common.UI
{
    public static class ToasterAware
    {
        public static void CreateAndSetToaster(this Window window)
        {
            try
            {
                // Registers the height cap before any toast can load, so even the first toast gets
                // the scroll wrapper.
                ToastNotificationMaxHeight.EnsureInitialized();

                // General toasts appear bottom-right at offsets 10 and 10, close after 4 seconds,
                // and show at most 5 at once.
                var toaster = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(window,
                        ToastNotifications.Position.Corner.BottomRight, 10, 10);
                    cfg.LifetimeSupervisor =
                        new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(4),
                            MaximumNotificationCount.FromCount(5));
                    cfg.Dispatcher = Application.Current.Dispatcher;
                });

                // Same limits as the general toaster, but with a vertical offset of 60, so these
                // toasts sit higher in the same corner.
                var quickToaster = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(window,
                        ToastNotifications.Position.Corner.BottomRight, 10, 60);
                    cfg.LifetimeSupervisor =
                        new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(4),
                            MaximumNotificationCount.FromCount(5));
                    cfg.Dispatcher = Application.Current.Dispatcher;
                });

                // Quick tips share the general toaster's corner and offsets, last 20 seconds, are
                // 400 wide and show one at a time.
                var toasterQuickTip = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(window,
                        ToastNotifications.Position.Corner.BottomRight, 10, 10);
                    cfg.LifetimeSupervisor =
                        new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(20),
                            MaximumNotificationCount.FromCount(1));
                    cfg.DisplayOptions.Width = 400;
                    cfg.Dispatcher = Application.Current.Dispatcher;
                });
                // Context toasts appear bottom-left, last 6 seconds and show one at a time.
                var contextToaster = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(window,
                        ToastNotifications.Position.Corner.BottomLeft, 10, 10);
                    cfg.LifetimeSupervisor =
                        new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(6),
                            MaximumNotificationCount.FromCount(1));
                    cfg.Dispatcher = Application.Current.Dispatcher;
                });

                // The DataContext must already be set when this runs. If it is null or not
                // IToasterAware, the four notifiers are created but not stored anywhere here.
                var toaster_aware = window?.DataContext as IToasterAware;
                if (toaster_aware != null)
                {
                    toaster_aware.Toaster = toaster;
                    toaster_aware.QuickToaster = quickToaster;
                    toaster_aware.ToasterQuickTip = toasterQuickTip;
                    toaster_aware.ContextToaster = contextToaster;
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void TryDisposeToaster(this Window window)
        {
            try
            {
                var window2 = window?.DataContext as IToasterAware;

                if (window2 != null)
                {
                    // Each notifier is null-checked on its own, so an unset property does not stop
                    // the others from being disposed. An exception from one Dispose goes to the
                    // catch, and the remaining ones are skipped.
                    var toaster = window2.Toaster;
                    var quickToaster = window2.QuickToaster;
                    var toasterQuickTip = window2.ToasterQuickTip;
                    var contextToaster = window2.ContextToaster;
                    toaster?.Dispose();
                    quickToaster?.Dispose();
                    toasterQuickTip?.Dispose();
                    contextToaster?.Dispose();
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void ClearToasterMessages(this Window window)
        {
            try
            {
                var window2 = window?.DataContext as IToasterAware;

                if (window2 != null)
                {
                    var toaster = window2.Toaster;
                    var quickToaster = window2.QuickToaster;
                    var toasterQuickTip = window2.ToasterQuickTip;
                    var contextToaster = window2.ContextToaster;
                    // One ClearAll instance serves all four notifiers.
                    var clearAll = new ClearAll();
                    toaster?.ClearMessages(clearAll);
                    quickToaster?.ClearMessages(clearAll);
                    toasterQuickTip?.ClearMessages(clearAll);
                    contextToaster?.ClearMessages(clearAll);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
