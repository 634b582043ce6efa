// Stand-in for ToastNotifications.Messages: the namespaces of the four message kinds, each with its
// message class (a text toast of that kind).
using ToastNotifications.Core;
using ToastNotifications.Messages;

namespace ToastNotifications.Messages.Success
{
    public class SuccessMessage : TextMessage
    {
        public SuccessMessage(string message, MessageOptions options) : base(MessageKind.Success, message, options) { }
    }
}

namespace ToastNotifications.Messages.Error
{
    public class ErrorMessage : TextMessage
    {
        public ErrorMessage(string message, MessageOptions options) : base(MessageKind.Error, message, options) { }
    }
}

namespace ToastNotifications.Messages.Warning
{
    public class WarningMessage : TextMessage
    {
        public WarningMessage(string message, MessageOptions options) : base(MessageKind.Warning, message, options) { }
    }
}

namespace ToastNotifications.Messages.Information
{
    public class InformationMessage : TextMessage
    {
        public InformationMessage(string message, MessageOptions options) : base(MessageKind.Information, message, options) { }
    }
}
