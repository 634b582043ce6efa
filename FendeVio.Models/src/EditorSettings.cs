using System.Drawing;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models;

namespace FendeVio.Models;

public class EditorSettings : MongoModel
{
    /// <summary>
    /// These defaults apply to new users. The serializer may overwrite them with stored values when
    /// a saved document is loaded.
    /// </summary>
    public EditorSettings()
    {
        ShowSplashTabOnStartup = true;
        DocumentsPaneShowOnlyMyJobs = true;
        ShowSettingsDockOnStartup = false;
        ShowLaborConfigurationsInNewElevation = true;
        EnableBetaFeatures = false;
        EnableVisualEntranceEditorOnDoorsToolTab = false;
        AutoSpliceAtLength = false;
        DoNotAskAgainAutoSplice = false;
        LastUsedAnnotationColor = Color.White;
        ShowAutomaticVendorUpdatePopups = true;
        ShowReportsExplorer = true;
        ShowElevationTotals = true;
        ShowToolTabs = true;
        ShowChangeLog = false;
        ChangeLogCacheMode = ChangeLogCacheMode.Recent;
        // The joint colors are fixed ARGB values. Member-to-member and receptor share the same
        // green, with full alpha and RGB 50, 205, 50.
        JointUnassignedColor = Color.FromArgb(255, 226, 226, 226);
        JointMemberToMemberColor = Color.FromArgb(255, 50, 205, 50);
        JointEdgeColor = Color.Yellow;
        JointReceptorColor = Color.FromArgb(255, 50, 205, 50);
        JointBridgeColor = Color.Red;
        ChainActiveElevationAndSplitScreen = true;
        MeasureToolFontSize = MeasureToolFontSize.Large;
        ExportInvisibleLayers = false;
    }

    // ---------------------------------------------------------------
    // Startup behaviour
    // ---------------------------------------------------------------

    /// <summary>
    /// Obsolete: migrated to <see cref="SuppressPatchNotesWindowOnUpdates"/> on startup; unused.
    /// </summary>
    [Obsolete("Use SuppressPatchNotesWindowOnUpdates. This splash-tab flag is no longer read.")]
    public bool ShowSplashTabOnStartup { get; set; }

    /// <summary>
    /// When true, the standalone release-notes window is not auto-shown after install updates
    /// (patch notes remain available via Help → Patch Notes and the can't-find-jobs hyperlink).
    /// </summary>
    public bool SuppressPatchNotesWindowOnUpdates { get; set; }

    public bool DocumentsPaneShowOnlyMyJobs { get; set; }

    public bool ShowSettingsDockOnStartup { get; set; }

    public bool ShowLaborConfigurationsInNewElevation { get; set; }


    public bool EnableBetaFeatures { get; set; }

    /// <summary>
    /// When true, the Quick Filter drawer is forced open on door-leaf selection instead of
    /// auto-switching to the Parts Editor tab. Persisted to the user's <c>EditorSettings</c>
    /// so the choice survives across sessions. Toggled from the Settings → Doors section.
    /// </summary>
    public bool KeepQuickFilterClosed { get; set; }

    /// <summary>
    /// When true, the tool dock keeps a separate floating "Visual Entrance Editor" tab that
    /// pops up whenever an Entrance Frame is selected. When false (the default), the same
    /// editor is embedded as an inline section at the bottom of every Doors sub-tab. The
    /// two modes are mutually exclusive — one mounts a dockable tool tab, the other a
    /// codebehind scroll row. Toggled from the Settings → Doors section.
    /// </summary>
    public bool EnableVisualEntranceEditorOnDoorsToolTab { get; set; }

    public bool ShowElevationTotals { get; set; }

    public bool ShowToolTabs { get; set; }

    public bool ShowReportsExplorer { get; set; }

    /// <summary>
    /// The stored element name differs from the property name, so renaming this property keeps
    /// existing documents readable while the attribute stays.
    /// </summary>
    [BsonElement("ShowChangeFeed")]
    public bool ShowChangeLog { get; set; }

    public ChangeLogCacheMode ChangeLogCacheMode { get; set; }


    public bool AutoSpliceAtLength { get; set; }

    public bool DoNotAskAgainAutoSplice { get; set; }
    /// <summary>
    /// Left at false by the constructor, so the prompt shows until the user opts out.
    /// </summary>
    public bool DoNotAskAgainSystemBifurcation { get; set; }

    public bool SelectingTheSameSystemFromCatalogForElevationCreatesNewReference { get; set; }

    /// <summary>
    /// Obsolete: migrated once into <see cref="DrawingProfileEditEntity.DimensionFormat"/>; do not read or write.
    /// </summary>
    [Obsolete("Migrated once into each drawing profile's DimensionFormat; do not read or write.")]
    [BsonIgnoreIfNull]
    public bool? IfIsFractionExportFractionalDimensionUnits { get; set; }


    public bool ShowAutomaticVendorUpdatePopups { get; set; }
    public bool MakeUnmodifiedPanelsEqualForNewElevations { get; set; }


    /// <summary>
    /// System.Drawing.Color has no built-in document mapping, so storing it depends on a serializer
    /// registered elsewhere.
    /// </summary>
    public Color LastUsedAnnotationColor { get; set; }
    public Color JointUnassignedColor { get; set; }
    public Color JointMemberToMemberColor { get; set; }
    public Color JointEdgeColor { get; set; }
    public Color JointReceptorColor { get; set; }
    public Color JointBridgeColor { get; set; }
    public bool ChainActiveElevationAndSplitScreen { get; set; }
    public MeasureToolFontSize MeasureToolFontSize { get; set; }

    public bool ExportInvisibleLayers { get; set; }
}
