using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Prism.Events;
using System;
using System.Collections.Generic;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Editor.Explorer;

namespace FendeVio.Modules.Main.UI.Editor
{
    public class CancelSelectionEvent : PubSubEvent { }
    public class AddSelectedVerticalEvent : PubSubEvent { }
    public class CancelVerticalSelectionEvent : PubSubEvent { }
    public class CancelMergeSelectionEvent : PubSubEvent { }
    /// <summary>
    /// Select carries the direction: true picks every vertical, false clears them.
    /// </summary>
    public class SelectAllVerticalsEvent : PubSubEvent<SelectAllVerticalsEventArgs> { }
    public class SelectAllVerticalsEventArgs
    {
        public bool Select { get; set; }
    }

    public class LiteSelectionChangedEventArgs : EventArgs
    {
        public LiteSelectionChangedEventArgs(List<MetaLite> selectedLites)
        {
            SelectedLites = selectedLites;
        }

        public List<MetaLite> SelectedLites { get; set; }
    }
    /// <summary>
    /// Published with the full list of lites picked; the list is passed by reference, so
    /// subscribers see later changes made to it by the publisher.
    /// </summary>
    public class LiteSelectionEvent : PubSubEvent<LiteSelectionChangedEventArgs> { }


    /// <summary>
    /// A generic event for allowing the active editor tool tab to notify
    /// which lite is selected while the editor is in Selection Mode.
    /// </summary>
    public class SelectedLiteEvent : PubSubEvent<SelectedLiteEventArgs>
    {
        /// <summary>
        /// Subscriptions is re-exposed publicly so code outside the event can inspect or count the
        /// current handlers, which the protected base member does not allow.
        /// </summary>
        public new ICollection<IEventSubscription> Subscriptions => base.Subscriptions;
    }

    /// <summary>
    /// Payload for SelectedLiteEvent; see ActOnSingleEntity for how SelectedEntity and Entities
    /// relate.
    /// </summary>
    public class SelectedLiteEventArgs : EventArgs
    {
        public SelectedLiteAction Action { get; set; }
        public Entity SelectedEntity { get; set; }
        public EntityList Entities { get; set; }

        /// <summary>
        /// When true, the event handler should only act on SelectedEntity
        /// regardless of what else is in Entities.
        /// When false, the handler should use SelectedEntity to identify
        /// the group and then process all Entities in that group.
        /// </summary>
        public bool ActOnSingleEntity { get; set; }
    }
}
