/*
 * Carries the parameters for opening the entrances list: a required vendor id, picker mode, an
 * optional door frame type filter and the framing system an entrance would be applied to.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Entrances
{
   public sealed class EntrancesListViewRequest
   {
      public string VendorId { get; }
      public bool AnyVerticalWithSsg { get; }
      public bool IsPickerMode { get; set; }
      public DoorFrameType? DoorFrameTypeFilter { get; set; }
      public FramingSystem FramingSystemToApplyEntranceTo { get; }
      public EntrancesListViewRequest(
        string vendorId,
        bool isPickerMode = false,
        DoorFrameType? doorFrameTypeFilter = default,
        FramingSystem framingSystem = null)
      {
         // A null or empty vendor id throws ArgumentException, and the parameter name is passed as
         // its message.
         if (string.IsNullOrEmpty(vendorId))
            throw new ArgumentException(nameof(vendorId));

         VendorId = vendorId;
         IsPickerMode = isPickerMode;
         DoorFrameTypeFilter = doorFrameTypeFilter;
         FramingSystemToApplyEntranceTo = framingSystem;
      }
   }
}
