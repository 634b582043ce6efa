/*
 * Signals, without a payload, that the user accepted the terms.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Setup
{
    public class UserAgreedToTermsEvent : PubSubEvent
    {
    }
}
