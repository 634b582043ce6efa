/*
 * Holds the settings an uber entrance viewer is opened with and hosts the control that tells its
 * view model when it has loaded. The request is immutable and requires a vendor id. The control
 * handles only its first Loaded event, so OnViewLoaded runs once per control instance.
 */
using System;
using System.Windows.Controls;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Entrances;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    /// <summary>Viewer request: config for the uber viewer.</summary>
    public class UberEntranceViewerRequest
    {
        /// <summary>
        /// Optional arguments default to copying from the predefined catalog, not predefined, and
        /// no ids or job command.
        /// </summary>
        public UberEntranceViewerRequest(
            string vendorId,
            ModificationMode mode,
            ObjectScope scope,
            EntranceEditorMode editorMode,
            VendorObjectCopySource copySource = VendorObjectCopySource.PredefinedCatalog,
            string? entranceId = null,
            string? doorFrameId = null,
            string? doorLeafId = null,
            bool isPredefined = false,
            EntranceCommand? jobCommand = null)
        {
            // Only the vendor id is checked; a null here throws ArgumentNullException, while the
            // other ids may stay null.
            VendorId = vendorId ?? throw new ArgumentNullException(nameof(vendorId));
            Mode = mode;
            Scope = scope;
            EditorMode = editorMode;
            CopySource = copySource;
            EntranceId = entranceId;
            DoorFrameId = doorFrameId;
            DoorLeafId = doorLeafId;
            IsPredefined = isPredefined;
            JobCommand = jobCommand;
        }

        public string VendorId { get; }
        public ModificationMode Mode { get; }
        public ObjectScope Scope { get; }
        public EntranceEditorMode EditorMode { get; }
        public VendorObjectCopySource CopySource { get; }
        public string? EntranceId { get; }
        public string? DoorFrameId { get; }
        public string? DoorLeafId { get; }
        public bool IsPredefined { get; }
        public EntranceCommand? JobCommand { get; }
    }

    public partial class UberEntranceViewer : UserControl
    {
        public UberEntranceViewer()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters the visual tree, so
            // unsubscribing here stops the view model from being notified twice.
            Loaded -= OnLoaded;
            (DataContext as UberEntranceViewerViewModel)?.OnViewLoaded();
        }
    }
}
