/*
 * Prism pub-sub event that carries a list of Elevation objects to its subscribers.
 */
using Prism.Events;
using System.Collections.Generic;
using FendeVio.Core;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ElevationsImportedEvent : PubSubEvent<List<Elevation>>
    {
    }
}
