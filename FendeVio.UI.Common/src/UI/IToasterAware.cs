/*
 * Declares four nullable toast notifier properties; ContextToaster has a default body that returns
 * null and ignores assignments.
 */
using ToastNotifications;

namespace FendeVio.UI.Common.UI
{
    public interface IToasterAware
    {
        Notifier? Toaster { get; set; }
        Notifier? QuickToaster { get; set; }
        Notifier? ToasterQuickTip { get; set; }
        Notifier? ContextToaster { get { return null; } set { } }
    }
}
