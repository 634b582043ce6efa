/*
 * Holds the filter handed to a door leaf picker: the vendor, optional width, height and hand, and
 * whether the leaves must suit a given door frame. Width, Height, Hand, IsPredefined and
 * IsSelectMode stay settable after construction, while Pivot and ClosureType can only come from a
 * door frame.
 */
using FendeVio.UI.Common;
using FendeVio.UI.Common.Controls;
using FendeVio.UI.Common.UI;
using Prism.Ioc;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using FendeVio.Models;
using DoorLeaf = FendeVio.Models.DoorLeaf;

namespace FendeVio.UI.Main.Modules.EntranceModeling.Views
{
    public sealed class DoorLeavesPickerRequest
    {
        public string VendorId { get; }
        public bool DoorFrameCompatible { get; }
        public Pivot? Pivot { get; }
        /// <summary>
        /// Defaults to true, so every constructor except the one taking isSelectMode leaves the
        /// picker in select mode.
        /// </summary>
        private bool _isSelectMode = true;
        public bool IsSelectMode {
            get => _isSelectMode;
            set => _isSelectMode = value; }

        public bool IsPredefined { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public Hand? Hand { get; set; }
        public ClosureType? ClosureType { get; }
        public DoorLeavesPickerRequest(string vendorId)
        {
            // Only an empty id is rejected here; a null id passes this check.
            if (vendorId == string.Empty)
                throw new ArgumentException(nameof(vendorId));
            VendorId = vendorId;

        }
        public DoorLeavesPickerRequest(string vendorId, bool isSelectMode)
        {
            if (vendorId == string.Empty)
                throw new ArgumentException(nameof(vendorId));
            IsSelectMode = isSelectMode;
            VendorId = vendorId;
        }
        /// <summary>
        /// Chains to the vendor-only constructor, so the empty-id check applies.
        /// </summary>
        public DoorLeavesPickerRequest(string vendorId, double width, double height, Hand hand)
            : this(vendorId)
        {
            Width = width;
            Height = height;
            Hand = hand;
        }
        /// <summary>
        /// Copies pivot, hand, closure type and size from the frame and sets DoorFrameCompatible;
        /// the vendor id is not checked here, and a null frame throws on first access.
        /// </summary>
        public DoorLeavesPickerRequest(string vendorId, DoorFrame doorFrame)
        {
            VendorId = vendorId;
            Pivot = doorFrame.Pivot;
            Hand = doorFrame.Hand;
            ClosureType = doorFrame.ClosureType;
            Height = doorFrame.Height;
            Width = doorFrame.Width;
            DoorFrameCompatible = true;
        }
    }
}
