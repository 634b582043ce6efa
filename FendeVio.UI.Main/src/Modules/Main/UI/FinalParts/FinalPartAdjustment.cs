/*
 * Holds one quantity adjustment on a final part, with a reason, a source that decides whether it
 * can be edited, and a link to its parent FinalPartViewModel.
 */
using MongoDB.Bson.Serialization.Attributes;
using Prism.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartAdjustment : ValidatableBindableBase
    {
        /// <summary>
        /// The string id is stored as a BSON ObjectId when serialized with MongoDB.
        /// </summary>
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }

        int _quantity;

        /// <summary>
        /// Negative quantities pass validation as well as positive ones.
        /// </summary>
        [Range(-100000, 100000)]
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                SetProperty(ref _quantity, value);
            }
        }

        string _reason;

        public string Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                SetProperty(ref _reason, value);
            }
        }

        public MiscPartSource Source { get; set; }

        /// <summary>
        /// Any source other than UserAdded, including computed adjustments, is read-only.
        /// </summary>
        public bool IsReadOnly => Source is not MiscPartSource.UserAdded;

        public FinalPartViewModel Parent { get; internal set; }

        /// <summary>
        /// Copies only the quantity and reason from the list item, leaving source, id and parent as
        /// they are. A read-only adjustment throws instead of being updated.
        /// </summary>
        public void UpdateFromMiscPartListItem(FendeVio.Models.MiscPartListItem item)
        {
            if (IsReadOnly is true)
                throw new Exception("This adjustment is read-only");

            Quantity = (int)item.Quantity;
            Reason = item.Reason;
        }
    }
}
