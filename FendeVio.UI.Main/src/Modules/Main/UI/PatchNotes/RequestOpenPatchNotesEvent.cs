/*
 * A Prism event with no payload; publishing it sends only the signal.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.PatchNotes
{
    public class RequestOpenPatchNotesEvent : PubSubEvent { }
}
