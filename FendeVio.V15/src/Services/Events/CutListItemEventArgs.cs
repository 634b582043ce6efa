/*
 * Event data carrying one cut list item, fixed at construction and read-only afterwards.
 */
using System;
using FendeVio.Entities;

namespace FendeVio.Services.Events
{
    public class CutListItemEventArgs : EventArgs
    {
        public CutListItemEventArgs(CutListItem cutListItem)
        {
            CutListItem = cutListItem;
        }

        public CutListItem CutListItem { get; }
    }
}
