/*
 * Describes a navigation to door frame editing as an object whose own properties are all
 * read-only: the vendor, whether an object is created or edited, in which scope, and optional seed
 * data such as a frame id, copy source, predefined values, entrance, predefined flag and job
 * command. One constructor takes each value separately and checks the combination; the other wraps
 * a door frame that is already loaded.
 */
using FendeVio.UI.Common.Controls;
using FendeVio.UI.Common.UI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Reflection.PortableExecutable;
using System.Windows;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common;

namespace FendeVio.UI.Main.Modules.EntranceModeling.ViewModels
{
    public class EditDoorFrameNavigationRequest
    {
        public EditDoorFrameNavigationRequest(string vendorId, ModificationMode mode, ObjectScope targetScope, string? doorFrameId = null, VendorObjectCopySource copySource = VendorObjectCopySource.None, DoorFramePredefinedValues? predefinedValues = null, string? entranceId = null, bool? isPredefined = null, EntranceCommand? jobCommand = null)
        {
            if (vendorId == null) throw new ArgumentNullException(nameof(vendorId));
            // Create together with Job scope is rejected, so a job-scoped request can only come
            // from another mode.
            if (mode == ModificationMode.Create && targetScope == ObjectScope.Job) throw new InvalidOperationException("Cannot create a new door leaf in the job scope");
            VendorId = vendorId;
            Mode = mode;
            TargetScope = targetScope;
            DoorFrameId = doorFrameId;
            CopySource = copySource;
            PredefinedValues = predefinedValues;
            EntranceId = entranceId;
            IsPredefined = isPredefined;
            JobCommand = jobCommand;
        }
        /// <summary>
        /// Always Edit in Catalog scope, and this path skips the null check on the vendor id;
        /// DoorFrameId, EntranceId, CopySource and the other optional values keep their defaults,
        /// so the frame object alone identifies the target.
        /// </summary>
        public EditDoorFrameNavigationRequest(string userVendorId, DoorFrame doorFrame)
        {
            VendorId = userVendorId;
            Mode = ModificationMode.Edit;
            TargetScope = ObjectScope.Catalog;
            DoorFrame = doorFrame;
        }
        public string VendorId { get; }
        public ModificationMode Mode { get; }
        public ObjectScope TargetScope { get; }
        public string? DoorFrameId { get; }
        public VendorObjectCopySource CopySource { get; }
        public DoorFramePredefinedValues? PredefinedValues { get; }
        public string? EntranceId { get; }
        public DoorFrame? DoorFrame { get; }
        public bool? IsPredefined { get; }
        public EntranceCommand? JobCommand { get; }
        /// <summary>
        /// Mutable bag of preset frame attributes.
        /// </summary>
        public class DoorFramePredefinedValues
        {
            public Hand Hand { get; set; }
            public ClosureType ClosureType { get; set; }
            public Swing Swing { get; set; }
            public Pivot Hinge { get; set; }
            public DoorFrameType DoorFrameType { get; set; }
        }
    }
}
