// Stand-in for ToastNotifications (v2): only the members this tree calls.
// A Notifier keeps the notifications it is given until they close or are cleared; it draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    public interface INotification
    {
        int Id { get; set; }
        string Message { get; }
        NotificationDisplayPart DisplayPart { get; }
        MessageOptions Options { get; }
        Action<INotification> NotifyClosed { get; set; }
        void Bind(Action<INotification> closeAction);
        void Close();
    }

    public class MessageOptions
    {
        public double? FontSize { get; set; }
        public object Tag { get; set; }
        public bool FreezeOnMouseEnter { get; set; } = true;
        public bool UnfreezeOnMouseLeave { get; set; }
        public Action<NotificationBase> NotificationClickAction { get; set; }
    }

    public abstract class NotificationBase : INotification
    {
        private Action<INotification> _closeAction;

        protected NotificationBase(string message, MessageOptions options)
        {
            Message = message;
            Options = options ?? new MessageOptions();
        }

        public int Id { get; set; }

        public string Message { get; }

        public MessageOptions Options { get; }

        public abstract NotificationDisplayPart DisplayPart { get; }

        public Action<INotification> NotifyClosed { get; set; }

        public void Bind(Action<INotification> closeAction) => _closeAction = closeAction;

        public virtual void Close()
        {
            _closeAction?.Invoke(this);
            NotifyClosed?.Invoke(this);
        }
    }

    /// <summary>The element a notification is drawn with; its DataContext is the notification.</summary>
    public class NotificationDisplayPart : UserControl
    {
        public INotification Notification { get; private set; }

        public void Bind<TNotification>(TNotification notification) where TNotification : INotification
        {
            Notification = notification;
            DataContext = notification;
        }

        public virtual MessageOptions GetOptions() => Notification?.Options;
    }

    public class DisplayOptions
    {
        public double Width { get; set; } = 250;
        public bool TopMost { get; set; }
    }

    public class NotifierConfiguration
    {
        public IPositionProvider PositionProvider { get; set; }
        public INotificationsLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft,
        TopCenter,
        BottomCenter
    }

    public interface IPositionProvider : IDisposable
    {
        Window ParentWindow { get; }
    }

    public class WindowPositionProvider : IPositionProvider
    {
        public WindowPositionProvider(Window window, Corner corner, double offsetX, double offsetY)
        {
            ParentWindow = window;
            Corner = corner;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public Window ParentWindow { get; }
        public Corner Corner { get; }
        public double OffsetX { get; }
        public double OffsetY { get; }

        public void Dispose() { }
    }
}

namespace ToastNotifications.Lifetime
{
    public interface INotificationsLifetimeSupervisor : IDisposable { }

    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount(count);
    }

    /// <summary>
    /// The lifetime and maximum count are only stored, so this stub never closes a notification
    /// when its time runs out and never trims the oldest past the count; the library's supervisor
    /// does both.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor : INotificationsLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }

        public TimeSpan NotificationLifetime { get; }
        public MaximumNotificationCount MaximumNotificationCount { get; }

        public void Dispose() { }
    }
}

namespace ToastNotifications.Lifetime.Clear
{
    public interface IClearStrategy
    {
        IEnumerable<INotification> GetNotificationsToRemove(IEnumerable<INotification> notifications);
    }

    public class ClearAll : IClearStrategy
    {
        public IEnumerable<INotification> GetNotificationsToRemove(IEnumerable<INotification> notifications) => notifications.ToList();
    }
}

namespace ToastNotifications
{
    /// <summary>Holds the notifications shown through it.</summary>
    public class Notifier : IDisposable
    {
        private readonly List<INotification> _notifications = new List<INotification>();
        private int _lastId;

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            Configuration = new NotifierConfiguration();
            configureAction?.Invoke(Configuration);
        }

        public NotifierConfiguration Configuration { get; }

        /// <summary>The notifications shown and not yet closed.</summary>
        public IReadOnlyList<INotification> Notifications => _notifications.ToList();

        /// <summary>
        /// The notification is created at once on the calling thread and is never drawn; the
        /// library creates it through the configured Dispatcher and shows it in a window at the
        /// position provider's corner.
        /// </summary>
        public void Notify<TMessage>(Func<INotification> createNotificationFunc) => Add(createNotificationFunc());

        public void Notify(Func<INotification> createNotificationFunc) => Add(createNotificationFunc());

        private void Add(INotification notification)
        {
            if (notification == null) return;
            notification.Id = ++_lastId;
            notification.Bind(n => _notifications.Remove(n));
            _notifications.Add(notification);
        }

        public void ClearMessages(IClearStrategy clearStrategy)
        {
            foreach (var notification in clearStrategy.GetNotificationsToRemove(_notifications.ToList()))
            {
                _notifications.Remove(notification);
            }
        }

        public void Dispose()
        {
            _notifications.Clear();
            Configuration.PositionProvider?.Dispose();
            Configuration.LifetimeSupervisor?.Dispose();
        }
    }
}

namespace ToastNotifications.Messages
{
    public enum MessageKind
    {
        Information,
        Success,
        Warning,
        Error
    }

    /// <summary>A plain text toast of one kind.</summary>
    public class TextMessage : NotificationBase
    {
        private NotificationDisplayPart _displayPart;

        public TextMessage(MessageKind kind, string message, MessageOptions options) : base(message, options)
        {
            Kind = kind;
        }

        public MessageKind Kind { get; }

        /// <summary>
        /// The same plain wrapped TextBlock is used for every Kind; the library gives success,
        /// error, warning and information messages their own styled display parts with a color and
        /// icon for each kind.
        /// </summary>
        public override NotificationDisplayPart DisplayPart
        {
            get
            {
                if (_displayPart == null)
                {
                    _displayPart = new NotificationDisplayPart { Content = new TextBlock { Name = "Text", Text = Message, TextWrapping = TextWrapping.Wrap } };
                    _displayPart.Bind(this);
                }
                return _displayPart;
            }
        }
    }

    public static class SuccessExtensions
    {
        public static void ShowSuccess(this Notifier notifier, string message) => notifier.ShowSuccess(message, new MessageOptions());

        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions displayOptions)
            => notifier.Notify(() => new TextMessage(MessageKind.Success, message, displayOptions));
    }

    public static class ErrorExtensions
    {
        public static void ShowError(this Notifier notifier, string message) => notifier.ShowError(message, new MessageOptions());

        public static void ShowError(this Notifier notifier, string message, MessageOptions displayOptions)
            => notifier.Notify(() => new TextMessage(MessageKind.Error, message, displayOptions));
    }

    public static class WarningExtensions
    {
        public static void ShowWarning(this Notifier notifier, string message) => notifier.ShowWarning(message, new MessageOptions());

        public static void ShowWarning(this Notifier notifier, string message, MessageOptions displayOptions)
            => notifier.Notify(() => new TextMessage(MessageKind.Warning, message, displayOptions));
    }

    public static class InformationExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message) => notifier.ShowInformation(message, new MessageOptions());

        public static void ShowInformation(this Notifier notifier, string message, MessageOptions displayOptions)
            => notifier.Notify(() => new TextMessage(MessageKind.Information, message, displayOptions));
    }
}
