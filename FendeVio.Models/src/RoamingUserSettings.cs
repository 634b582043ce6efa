/*
 * Keeps one user's roaming settings as a MongoDB document: a list of named drawing profiles,
 * name-and-kind pointers that pick the profile for general, shop and proposal drawings, and
 * assorted sub-settings and panel flags. The constructor seeds three profiles and points the
 * general and shop pointers at the first. After a load, EndInit fills missing sub-settings, runs
 * version-gated migrations and then calls EnsureActiveDrawingSettings, which resolves the general
 * pointer into a deep copy held in ActiveDrawingSettings. Shop and proposal getters fall back to
 * that copy, and the rename and clear methods keep pointers in line when profiles change.
 */
using FendeVio.Models.Json;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.ComponentModel;

namespace FendeVio.Models
{
    public class RoamingUserSettings : MongoModel, ISupportInitialize
    {
        /// <summary>
        /// Profile name used when the general pointer is blank or unmatched, and the name the shop
        /// pointer is reset to when its profile is cleared.
        /// </summary>
        public const string Default = "Default";

        /// <summary>
        /// List order matters: index 0 is the default-constructed personal profile, and both the
        /// general and shop pointers take its Name, while the proposal pointer gets the fixed name
        /// "Proposal".
        /// </summary>
        public RoamingUserSettings(string userId)
        {
            UserId = userId;
            DrawingSettingsConfigurations = new List<RoamingDrawingSettings>();
            var personal = new RoamingDrawingSettings();
            DrawingSettingsConfigurations.Add(personal);
            DrawingSettingsConfigurations.Add(RoamingDrawingSettings.CreatePaperProfile());
            DrawingSettingsConfigurations.Add(RoamingDrawingSettings.CreateProposalProfile());
            DrawingSettingsName = DrawingSettingsConfigurations.First().Name;
            DrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
            DrawingSettingsSourceName = DrawingSettingsName;
            ShopDrawingSettingsName = DrawingSettingsConfigurations.First().Name;
            ShopDrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
            ProposalDrawingSettingsName = "Proposal";
            ProposalDrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
            IsDrawingSettingsDirty = false;
            QuickTipSettings = new RoamingQuickTipSettings();
            Terms = new Terms();
            EditorSettings = new EditorSettings();
            ReportSettings = new ReportSettings();
            ExpanderMisc = false;
            ExpanderSelections = false;
            ExpanderGlass = true;
            ExpanderDimensions = true;
            ExpanderFrame = true;
            ExpanderDisplayedText = false;
            ExpanderOperableWindows = false;
            JobListFilterSettings = new JobListFilterSettings();
            CoverPageSettings = new CoverPageSettings();
            ShopDrawingSettings = new ShopDrawingSettings();
            UserGlassDrawingSettings = new UserGlassDrawingSettings();
        }

        /// <summary>
        /// Stored as an ObjectId in BSON but exposed as a string.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? UserId { get; set; }

        public List<RoamingDrawingSettings> DrawingSettingsConfigurations { get; set; }

        public List<ReportProfile>? ReportProfiles { get; set; }

        public string DrawingSettingsName { get; set; }

        /// <summary>
        /// A working copy rather than an entry of DrawingSettingsConfigurations, so edits to it
        /// leave the stored profile unchanged; omitted from BSON when null.
        /// </summary>
        [BsonIgnoreIfNull]
        public RoamingDrawingSettings? ActiveDrawingSettings { get; set; }

        public DrawingSettingsSourceKind DrawingSettingsSourceKind { get; set; }

        [BsonIgnoreIfNull]
        public string? DrawingSettingsSourceName { get; set; }

        public bool IsDrawingSettingsDirty { get; set; }

        public string? ShopDrawingSettingsName { get; set; }

        public DrawingSettingsSourceKind ShopDrawingSettingsSourceKind { get; set; }

        public string? ProposalDrawingSettingsName { get; set; }

        public DrawingSettingsSourceKind ProposalDrawingSettingsSourceKind { get; set; }

        /// <summary>
        /// When false, GetProposalLayerSettings ignores the proposal pointer and returns the active
        /// drawing settings; the shop flag below does the same for GetShopDrawingLayerSettings.
        /// </summary>
        public bool UseCustomProposalLayerSettings { get; set; }

        public bool UseCustomShopDrawingLayerSettings { get; set; }

        public ShopDrawingSettings ShopDrawingSettings { get; set; }

        public UserGlassDrawingSettings UserGlassDrawingSettings { get; set; }

        public RoamingQuickTipSettings QuickTipSettings { get; set; }

        public EditorSettings EditorSettings { get; set; }

        public CoverPageSettings CoverPageSettings { get; set; }

        public ReportSettings ReportSettings { get; set; }

        public JobListFilterSettings JobListFilterSettings { get; set; }

        public Terms Terms { get; set; }

        [BsonIgnoreIfNull]
        public DockLayoutSettings? DockLayoutSettings { get; set; }

        [BsonIgnoreIfNull]
        public QuickReportsSettings? QuickReportsSettings { get; set; }

        public bool ExpanderMisc { get; set; }

        public bool ExpanderFrame { get; set; }

        public bool ExpanderGlass { get; set; }

        public bool ExpanderSelections { get; set; }

        public bool ExpanderDimensions { get; set; }

        public bool ExpanderDisplayedText { get; set; }

        public bool ExpanderOperableWindows { get; set; }

        /// <summary>
        /// Written only when true, so a missing element loads as false.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool DoorFramesList_HideCalvobexSystems { get; set; }

        [BsonIgnoreIfDefault]
        public bool DoorLeavesList_HideCalvobexSystems { get; set; }

        [BsonIgnoreIfDefault]
        public bool EntrancesList_HideCalvobexSystems { get; set; }

        [BsonIgnoreIfDefault]
        public bool FramingSystemsList_HideCalvobexSystems { get; set; }

        /// <summary>
        /// The null-forgiving operator relies on EnsureActiveDrawingSettings assigning
        /// ActiveDrawingSettings whenever it finds it null.
        /// </summary>
        public RoamingDrawingSettings GetDrawingSettings()
        {
            EnsureActiveDrawingSettings();
            return ActiveDrawingSettings!;
        }

        /// <summary>
        /// Returns at once when an active copy exists, so changing DrawingSettingsName alone does
        /// not switch profiles until ActiveDrawingSettings is set to null. Otherwise it resolves
        /// the name, falls back to "Default", and as a last resort appends a new profile.
        /// </summary>
        public void EnsureActiveDrawingSettings()
        {
            if (DrawingSettingsConfigurations == null)
                DrawingSettingsConfigurations = new List<RoamingDrawingSettings>();

            if (ActiveDrawingSettings != null)
                return;

            DrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
            // Example: name "Shop" with no match falls back to "Default"; if that is missing too,
            // a new profile is appended and its own Name becomes the pointer. Matching is exact
            // and case-sensitive, and the first match wins on duplicates.
            var name = string.IsNullOrWhiteSpace(DrawingSettingsName) ? Default : DrawingSettingsName!;
            var source = DrawingSettingsConfigurations.FirstOrDefault(c => c.Name == name);
            if (source == null)
            {
                source = DrawingSettingsConfigurations.FirstOrDefault(c => c.Name == Default);
                name = Default;
            }
            if (source == null)
            {
                source = new RoamingDrawingSettings();
                DrawingSettingsConfigurations.Add(source);
                name = source.Name;
            }

            // Both name fields are written back so they agree with the profile actually used.
            DrawingSettingsSourceName = name;
            DrawingSettingsName = name;
            // A deep copy, so editing the active settings does not alter the list entry; the dirty
            // flag restarts at false.
            ActiveDrawingSettings = source.DeepCopy();
            IsDrawingSettingsDirty = false;
        }

        /// <summary>
        /// A found profile is returned as the list entry itself, not a copy, unlike the fallback,
        /// which is the active working copy.
        /// </summary>
        public RoamingDrawingSettings GetShopDrawingLayerSettings(IEnumerable<RoamingDrawingSettings>? teamProfiles = null)
        {
            if (!UseCustomShopDrawingLayerSettings)
                return GetDrawingSettings();

            return FindSavedProfile(ShopDrawingSettingsSourceKind, ShopDrawingSettingsName, teamProfiles)
                   ?? GetDrawingSettings();
        }

        public RoamingDrawingSettings GetProposalLayerSettings(IEnumerable<RoamingDrawingSettings>? teamProfiles = null)
        {
            if (!UseCustomProposalLayerSettings)
                return GetDrawingSettings();

            return FindSavedProfile(ProposalDrawingSettingsSourceKind, ProposalDrawingSettingsName, teamProfiles)
                   ?? GetDrawingSettings();
        }

        /// <summary>
        /// Team kind searches teamProfiles and every other kind searches the personal list. Returns
        /// null for a blank name, for Team with no teamProfiles, or when nothing matches exactly.
        /// </summary>
        public RoamingDrawingSettings? FindSavedProfile(DrawingSettingsSourceKind kind, string? name, IEnumerable<RoamingDrawingSettings>? teamProfiles)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            var profiles = kind == DrawingSettingsSourceKind.Team
                ? teamProfiles
                : DrawingSettingsConfigurations;
            return profiles?.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>
        /// Moves every pointer that names (kind, oldName) to newName. DrawingSettingsName changes
        /// only for Personal, since it names an entry in the personal list, and the active copy's
        /// Name is updated so it still matches.
        /// </summary>
        public void RenameDrawingProfilePointer(DrawingSettingsSourceKind kind, string oldName, string newName)
        {
            if (DrawingSettingsSourceKind == kind && DrawingSettingsSourceName == oldName)
            {
                DrawingSettingsSourceName = newName;
                if (kind == DrawingSettingsSourceKind.Personal)
                    DrawingSettingsName = newName;
                if (ActiveDrawingSettings?.Name == oldName)
                    ActiveDrawingSettings.Name = newName;
            }
            if (ShopDrawingSettingsSourceKind == kind && ShopDrawingSettingsName == oldName)
                ShopDrawingSettingsName = newName;
            if (ProposalDrawingSettingsSourceKind == kind && ProposalDrawingSettingsName == oldName)
                ProposalDrawingSettingsName = newName;
        }

        /// <summary>
        /// Resets only the shop and proposal pointers, to Personal profiles named "Default" and
        /// "Proposal"; the general pointer is left alone.
        /// </summary>
        public void ClearSavedProfilePointerIfMatch(DrawingSettingsSourceKind kind, string name)
        {
            if (ShopDrawingSettingsSourceKind == kind && ShopDrawingSettingsName == name)
            {
                ShopDrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
                ShopDrawingSettingsName = Default;
            }
            if (ProposalDrawingSettingsSourceKind == kind && ProposalDrawingSettingsName == name)
            {
                ProposalDrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
                ProposalDrawingSettingsName = "Proposal";
            }
        }

        /// <summary>
        /// Nothing needs preparing before properties are filled; all repair work happens in
        /// EndInit.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EnsureProposalDrawingSettings()
        {
            if (DrawingSettingsConfigurations == null)
                DrawingSettingsConfigurations = new List<RoamingDrawingSettings>();
        }

        /// <summary>
        /// Hides the base DeepCopy with a Newtonsoft JSON round trip using two converters, and
        /// throws when deserialization yields null.
        /// </summary>
        public new RoamingUserSettings DeepCopy()
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());
            var json = JsonConvert.SerializeObject(this, settings);
            return JsonConvert.DeserializeObject<RoamingUserSettings>(json, settings)
                ?? throw new Exception("Deep copy produced a null object.");
        }

        /// <summary>
        /// Runs after properties are loaded. Null sub-settings are replaced first so the migrations
        /// below can dereference them, and EnsureActiveDrawingSettings runs last so it sees
        /// migrated names and formats. A missing profile list is recreated with one default profile
        /// whose Name also becomes the proposal pointer.
        /// </summary>
        public void EndInit()
        {
            if (DrawingSettingsConfigurations == null)
            {
                DrawingSettingsConfigurations = new List<RoamingDrawingSettings>();
                var defaultSettings = new RoamingDrawingSettings();
                DrawingSettingsConfigurations.Add(defaultSettings);
                ProposalDrawingSettingsName = defaultSettings.Name;
            }

            if (QuickTipSettings == null)
                QuickTipSettings = new RoamingQuickTipSettings();
            if (EditorSettings == null)
                EditorSettings = new EditorSettings();
            if (DockLayoutSettings == null)
                DockLayoutSettings = new DockLayoutSettings();
            if (ShopDrawingSettings == null)
                ShopDrawingSettings = new ShopDrawingSettings();
            if (UserGlassDrawingSettings == null)
                UserGlassDrawingSettings = new UserGlassDrawingSettings();
            if (ReportSettings == null)
                ReportSettings = new ReportSettings();

            EnsureProposalDrawingSettings();

            // A null Version counts as 0. Step 1 points the general and shop pointers at the first
            // profile's name, or "Default" for an empty list, and resets six expander flags; each
            // step bumps Version so a later load skips it.
            if ((Version ?? 0) < 1)
            {
                var activeName = DrawingSettingsConfigurations.FirstOrDefault()?.Name ?? Default;
                DrawingSettingsName = activeName;
                ShopDrawingSettingsName = activeName;
                ExpanderMisc = false;
                ExpanderGlass = true;
                ExpanderDimensions = true;
                ExpanderFrame = true;
                ExpanderSelections = false;
                ExpanderDisplayedText = false;
                Version = 1;
            }

            // Step 2 appends the Paper profile only when no profile is named "Paper", leaving an
            // existing one untouched.
            if ((Version ?? 0) < 2)
            {
                AddBuiltInProfileIfMissing("Paper", RoamingDrawingSettings.CreatePaperProfile);
                Version = 2;
            }

            // Legacy flag: true sets every profile to MixedFractionInches and false to
            // DecimalInches; it is then nulled so the conversion runs once.
            if (EditorSettings.IfIsFractionExportFractionalDimensionUnits != null)
            {
                foreach (var c in DrawingSettingsConfigurations)
                    c.DimensionFormat = EditorSettings.IfIsFractionExportFractionalDimensionUnits.Value ? DimensionFormat.MixedFractionInches : DimensionFormat.DecimalInches;
                EditorSettings.IfIsFractionExportFractionalDimensionUnits = null;
            }

            EnsureActiveDrawingSettings();
        }

        /// <summary>
        /// The factory runs only when no profile already has the name.
        /// </summary>
        private void AddBuiltInProfileIfMissing(string name, Func<RoamingDrawingSettings> create)
        {
            if (DrawingSettingsConfigurations.Any(c => c.Name == name))
                return;
            DrawingSettingsConfigurations.Add(create());
        }
    }
}
