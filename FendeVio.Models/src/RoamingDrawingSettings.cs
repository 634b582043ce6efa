/*
 * Holds the persisted drawing display options, which are per-layer visibility, colours, fill
 * patterns and CAD line types plus label text and dimension switches, and builds named presets
 * from them. The constructor fills every value with on-screen defaults. Each factory starts from
 * either a new instance or a JSON deep copy of a caller's settings, then overwrites only the
 * fields it names, so anything it leaves alone keeps its earlier value.
 * ApplyDoorEditorDisplayOverrides is shared by the door preset and the door editor overlay, and
 * the overlay sets its own fields after calling it so its choices win.
 */
using System.Drawing;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    using MongoDB.Bson.Serialization.Attributes;
    using Newtonsoft.Json;
    using System;
    using System.Drawing;
    using System.Xml.Serialization;

    /// <summary>
    /// The setting is to control how the drawing is shown in software. We have clarified into two different settings files.
    /// The drawing settings, and the print settings.
    /// The drawing settings is to control what is visible on screen,
    /// if the object (glimpse) is visible. (glazing pocket bottom),
    /// how the object is displayed in colour (web colours, hexad colours).
    /// What the line type of the object is. (Continuous, solid, dashed, dashdotted)
    /// line thickness/scale in millimeters or inches depending on which metric system is set currently
    /// </summary>
    public class RoamingDrawingSettings : MongoModel
    {
        /// <summary>
        /// Preset names written to Name by the factories; the constructor assigns the literal
        /// "Default", which equals this constant.
        /// </summary>
        public const string Default = "Default";
        public const string Paper = "Paper";
        public const string Doors = "Doors";
        /// <summary>
        /// Name given to copies produced by CreateDoorEditorOverlay; its text differs from the
        /// member name.
        /// </summary>
        public const string DoorEditorOverlay = "Entrance editor";
        public const string Proposal = "Proposal";
        /// <summary>
        /// Five brace placeholders, one per line, joined by CRLF. It is returned whenever no
        /// entrance format has been set, and the overlay writes it when the stored format is blank.
        /// </summary>
        public const string DefaultEntranceDescriptionFormat =
            "{EntranceDescription}\r\n{Mark}\r\n{HandingAcronym}\r\n{DoorFrameNotes}\r\n{DoorLeafNotes}";
        /// <summary>
        /// Backing field for EntranceDescriptionFormat; null means not set, which the getter
        /// reports as DefaultEntranceDescriptionFormat.
        /// </summary>
        private string _entranceDescriptionFormat;

        /// <summary>
        /// Builds the paper preset from constructor defaults. The background becomes opaque
        /// near-white and the layers drawn white on screen turn black, while visibility flags, line
        /// types, the HotPink layers and the red glass type label keep their constructor values.
        /// </summary>
        public static RoamingDrawingSettings CreatePaperProfile()
        {
            var model = new RoamingDrawingSettings();
            model.Name = Paper;
            //256 - 245 = 11
            model.DrawingBackgroundColor = Color.FromArgb(255, 245,245,245);
            // Each layer the constructor paints white is set to black so it shows on the light
            // background; overridden dimensions take DimGray in place of the default Bisque.
            model.GlassSizesColor = Color.Black;
            model.GlassLocationLabelsColor = Color.Black;
            model.PressurePlatesColor = Color.Black;
            model.FaceCoversColor = Color.Black;
            model.ElevationDescriptionColor = Color.Black;
            model.BackMemberColor = Color.Black;
            model.DimensionsLabelColor = Color.Black;
            model.OverriddenDimensionColor = Color.DimGray;
            model.PanelNumberColor = Color.Black;
            model.FrameColor = Color.Black;
            model.MuntinColor = Color.Black;
            model.CaulkColor = Color.Black;
            model.InfillColor = Color.Black;
            model.ReceptorColor = Color.Black;
            // ClickDeselected is a nullable colour; black here replaces the constructor's white.
            model.ClickDeselected = Color.Black;

            return model;
        }

        /// <summary>
        /// Mutates the given instance in place and returns nothing: it turns on the door plan view
        /// and mid rail height dimensions and hides panel numbers and elevation descriptions. Every
        /// other field is untouched, so the result depends on what the instance held before. A null
        /// argument throws NullReferenceException at the first assignment.
        /// </summary>
        public static void ApplyDoorEditorDisplayOverrides(RoamingDrawingSettings settings)
        {
            settings.DoorPlanViewVisible = true;
            settings.ShowDimensionsForMidRailHeights = true;
            settings.PanelNumberVisible = false;
            settings.ElevationDescriptionVisible = false;
        }

        /// <summary>
        /// Builds the door editor overlay without changing the source: the source is deep-copied
        /// first, so later edits to the overlay do not reach the caller's object.
        /// </summary>
        public static RoamingDrawingSettings CreateDoorEditorOverlay(RoamingDrawingSettings source)
        {
            // A null source throws here, and DeepCopy throws if the JSON round-trip yields null.
            var settings = source.DeepCopy();
            settings.Name = DoorEditorOverlay;
            // The shared overrides set ElevationDescriptionVisible to false, so this call must
            // come before the explicit true below; swapping the order would leave elevation
            // descriptions hidden in the overlay.
            ApplyDoorEditorDisplayOverrides(settings);
            settings.ShowEntranceDescriptions = true;
            settings.ElevationDescriptionVisible = true;
            // The getter already turns a null backing field into the default, so this branch only
            // fires for an empty or whitespace format; for example a stored "" is replaced by
            // DefaultEntranceDescriptionFormat.
            if (string.IsNullOrWhiteSpace(settings.EntranceDescriptionFormat))
                settings.EntranceDescriptionFormat = DefaultEntranceDescriptionFormat;
            return settings;
        }

        /// <summary>
        /// Applies a caller's entrance description choice to an existing settings object. The show
        /// flag and alignment are written on every call; the format and ElevationDescriptionVisible
        /// change only when show is true, so hiding descriptions keeps the previous format for the
        /// next time they are shown.
        /// </summary>
        public static void ApplyDoorEditorDescriptionOverride(RoamingDrawingSettings settings,
            bool show, string format, EntranceDescriptionAlignment alignment)
        {
            settings.ShowEntranceDescriptions = show;
            settings.EntranceDescriptionAlignment = alignment;
            if (!show)
                return;

            // Stored as given: a null format reads back as DefaultEntranceDescriptionFormat
            // through the getter, while an empty string is kept and reads back empty.
            settings.EntranceDescriptionFormat = format;
            // Re-enables the elevation description layer that ApplyDoorEditorDisplayOverrides
            // hides; passing show as false does not hide it again.
            settings.ElevationDescriptionVisible = true;
        }

        /// <summary>
        /// Door preset: default settings with the door editor display overrides applied.
        /// </summary>
        public static RoamingDrawingSettings CreateDoorProfile()
        {
            // Unlike CreateDoorEditorOverlay this starts from a fresh instance, so
            // ShowEntranceDescriptions stays false and ElevationDescriptionVisible ends false
            // after the overrides.
            var model = new RoamingDrawingSettings();
            model.Name = Doors;
            ApplyDoorEditorDisplayOverrides(model);
            return model;
        }

        /// <summary>
        /// Elevation proposal preset, modelled on CreatePaperProfile with a black colour pass.
        /// A fresh instance is returned on every call, so callers never share one persisted document.
        /// Visibility shows frame, glass, stops, adaptors, back members, pressure plates, face covers,
        /// concealed frames, doors, operable windows and dimensions, and hides panel numbers, glass text,
        /// elevation descriptions, caulk and receptors. Only D.L.O. and R.O. dimensions stay on.
        /// </summary>
        public static RoamingDrawingSettings CreateProposalProfile()
        {
            // Starts from constructor defaults; every field not listed below keeps its constructor
            // value, so changing a default in the constructor also changes this preset.
            var model = new RoamingDrawingSettings();
            model.Name = Proposal;

            // Page background (256 - 245 = 11)
            model.DrawingBackgroundColor = Color.FromArgb(255, 245, 245, 245);

            // Ink pass: colour-controlled layers onto black.
            var ink = Color.Black;
            // Same layer list as CreatePaperProfile, so GlassTypeLabelColor stays red and the
            // HotPink layers (adaptors, doors, door plan view, concealed frames, stops, operable
            // window frame and swing) keep their constructor colours.
            model.GlassSizesColor = ink;
            model.GlassLocationLabelsColor = ink;
            model.PressurePlatesColor = ink;
            model.FaceCoversColor = ink;
            model.ElevationDescriptionColor = ink;
            model.BackMemberColor = ink;
            model.DimensionsLabelColor = ink;
            // Overridden dimensions use DimGray rather than the ink colour, matching the paper
            // preset.
            model.OverriddenDimensionColor = Color.DimGray;
            model.PanelNumberColor = ink;
            model.FrameColor = ink;
            model.MuntinColor = ink;
            model.CaulkColor = ink;
            model.InfillColor = ink;
            model.ReceptorColor = ink;
            model.ClickDeselected = ink;

            // Visibility.
            model.FrameVisible = true;
            // InfillVisible, MuntinVisible and DoorPlanViewVisible are not set here, so they keep
            // their constructor values of true, true and false.
            model.GlassVisible = true;
            model.StopsVisible = true;
            model.AdaptorVisible = true;
            model.BackMemberVisible = true;
            model.PressurePlatesVisible = true;
            model.FaceCoversVisible = true;
            model.ConcealedFrameVisible = true;
            model.DoorVisible = true;
            model.OperableWindowFrameVisible = true;
            model.OperableWindowSwingVisible = true;
            model.OperableWindowGlassVisible = true;
            model.PanelNumberVisible = false;
            model.GlassSizesVisible = false;
            model.GlassLocationLabelsVisible = false;
            model.GlassTypeLabelVisible = false;
            model.ElevationDescriptionVisible = false;
            model.CaulkVisible = false;
            model.ReceptorVisible = false;
            // The dimension label layer stays on while most of the dimension switches below are
            // turned off.
            model.DimensionsLabelVisible = true;

            // Dimensions.
            model.ShowDimensionsForDayLightOpening = true;
            // ShowDimensionsForBulkhead and ShowDimensionsForMidRailHeights are not assigned in
            // this block, so they keep the constructor's true and false.
            model.ShowDimensionsForRoughOpening = true;
            model.ShowDimensionsForFrame = false;
            model.ShowDimensionsForOverallHeight = false;
            model.ShowDimensionsForRakes = false;
            model.ShowDimensionsForEntrances = false;
            model.ShowDimensionsForDoorLeafDayLightOpening = false;
            model.ShowDimensionsForJamb = false;
            model.ShowDimensionsForDoorJamb = false;
            model.ShowDimensionsForCaulk = false;
            model.ShowHeightDimensionsForHorizontals = false;
            model.ShowAllDimensionsForNonRectangularGlass = false;
            // None repeats the constructor value.
            model.ShowMemberProfileDimensions = MemberProfileDimensionMode.None;

            // Annotations and arch.
            model.ShowArchRadius = false;
            // Arch points are already off in the constructor; the arch radius and annotations,
            // which start on, are switched off here.
            model.ShowArchPoints = false;
            model.ShowAnnotations = false;

            // Operable windows.
            model.ShowOperableWindowShowLabel = false;
            // Both operable window labels start on and are turned off for this preset.
            model.ShowOperableWindowPanelIndex = false;

            // A new object on every call, so callers can change it without affecting other
            // presets.
            return model;
        }

        /// <summary>
        /// Sets the on-screen defaults that every factory builds on: a translucent dark background
        /// with white or coloured layers, every layer visible except the door plan view, and most
        /// dimension switches on. DefaultFontName and DefaultTextHeight are not assigned here and
        /// stay null.
        /// </summary>
        public RoamingDrawingSettings()
        {
            // Equals the Default constant.
            Name = "Default";
        
            // All three cursor aids start hidden.
            IsMetric = false;
            CrossHairsInfoVisible = false;
            CrossHairsVisible = false;
            NearbyCoordinatesVisible = false;


            //Visible
            GlassVisible = true;
            GlassSizesVisible = true;
            GlassLocationLabelsVisible = true;
            GlassTypeLabelVisible = true;
            PressurePlatesVisible = true;
            FaceCoversVisible = true;
            ElevationDescriptionVisible = true;
            AdaptorVisible = true;
            DoorVisible = true;
            // The only visibility flag that starts off; ApplyDoorEditorDisplayOverrides turns it
            // on for door views.
            DoorPlanViewVisible = false;
            BackMemberVisible = true;
            DimensionsLabelVisible = true;
            PanelNumberVisible = true;
            FrameVisible = true;
            ConcealedFrameVisible = true;
            StopsVisible = true;
            CaulkVisible = true;
            InfillVisible = true;
            OperableWindowGlassVisible = true;
            OperableWindowFrameVisible = true;
            OperableWindowSwingVisible = true;
            ReceptorVisible = true;
            MuntinVisible = true;





            //Colours
            GlassPlaceholderColor = Color.FromArgb(155, 0, 191, 254);
            GlassAssignedColor = Color.LightSeaGreen;
            HoverSelected = Color.LightGreen;
            HoverDeselected = Color.LightSlateGray;
            ClickSelected = Color.Green;
            ClickDeselected = Color.White;
            // These layers start white on the dark background; the paper and proposal presets turn
            // them black.
            GlassSizesColor = Color.White;
            GlassLocationLabelsColor = Color.White;
            // Glass type labels start red, and none of the factories here change that colour.
            GlassTypeLabelColor = Color.Red;
            PressurePlatesColor = Color.White;
            FaceCoversColor = Color.White;
            ElevationDescriptionColor = Color.White;
            // The HotPink layers are the ones the paper and proposal presets leave untouched.
            AdaptorColor = Color.HotPink;
            DoorColor = Color.HotPink;
            DoorPlanViewColor = Color.HotPink;
            BackMemberColor = Color.White;
            DimensionsLabelColor = Color.White;
            // Bisque keeps overridden dimensions apart from the white dimension labels; the light
            // presets use DimGray.
            OverriddenDimensionColor = Color.Bisque;
            PanelNumberColor = Color.White;
            // Alpha 155 of 255, about 61% opaque, over dark grey 32,32,32; the glass placeholder
            // and operable window glass colours use the same alpha.
            DrawingBackgroundColor = Color.FromArgb(155, 32, 32, 32);
            FrameColor = Color.White;
            MuntinColor = Color.White;
            ConcealedFrameColor = Color.HotPink;
            StopsColor = Color.HotPink;
            CaulkColor = Color.White;
            InfillColor = Color.White;
            // Same colour as GlassPlaceholderColor, so placeholder glass and operable window glass
            // look alike by default.
            OperableWindowGlassColor = Color.FromArgb(155, 0, 191, 254);
            OperableWindowFrameColor = Color.HotPink;
            OperableWindowSwingColor = Color.HotPink;
            ReceptorColor = Color.White;
            // FromArgb(alpha, baseColor) keeps Gold's RGB and replaces its alpha with 112, about
            // 44% opaque.
            HighlightColor = Color.FromArgb(112, Color.Gold);


            //FillPatterns
            GlassPattern = FillPatterns.Solid;
            // Both fill patterns start solid.
            OperableWindowPattern = FillPatterns.Solid;




            //Line Settings


            //GlassReflectionLayer:
            GlassReflectionLineType = CadLineType.Dash;

            //BackMemRevLayer: 
            BackMemberLineType = CadLineType.SsgDash;
            
            //DoorOpenAC30633Layer || DoorOpenLayer:
            DoorSwingLineType = CadLineType.LongDash;

            //ConcFramingWindowLayer || ConcFramingDoorLayer
            ConcealedFrameLineType = CadLineType.ShortDash;

            //StopHiddenLayer:
            StopHiddenLineType = CadLineType.SsgDash;

            OperableWindowSwingLineType = CadLineType.LongDash;

            // Every layer from here to the end of this block starts Continuous; only the
            // reflection, back member, door swing, concealed frame, stop hidden and operable
            // window swing types above use dashed styles.
            FrameLineType = CadLineType.Continuous;

            ReceptorLineType = CadLineType.Continuous;

            FaceCoversLineType = CadLineType.Continuous;

            PressurePlatesLineType = CadLineType.Continuous;

            AdaptorLineType = CadLineType.Continuous;

            DoorPlanViewLineType = CadLineType.Continuous;

            CaulkLineType = CadLineType.Continuous;

            InfillLineType = CadLineType.Continuous;

            GlassSizesLineType = CadLineType.Continuous;

            GlassLocationLabelsLineType = CadLineType.Continuous;

            GlassTypeLabelLineType = CadLineType.Continuous;

            MuntinLineType = CadLineType.Continuous;

            OperableWindowFrameLineType = CadLineType.Continuous;

            OperableWindowGlassLineType = CadLineType.Continuous;

            DimensionsLabelLineType = CadLineType.Continuous;

            ElevationDescriptionLineType =CadLineType.Continuous;

            PanelNumberLineType = CadLineType.Continuous;


            
            #region Strings
            // Brace placeholders are kept as literal text in the setting; the CRLF puts the
            // framing system on a second line.
            ElevationDescriptionFormat = "{JobName}-({Mark}) - {Finish}- {ElevationDescription} ({Quantity}Thus) \r\n Frame: {FramingSystem}";
            ElevationDescriptionAlignment = ElevationDescriptionAlignment.CenterBottom;
            ShowElevationDescriptions = true;
            // Entrance descriptions start hidden, and the door editor overlay and
            // ApplyDoorEditorDescriptionOverride turn them on. EntranceDescriptionFormat is not
            // set here, so it reads as DefaultEntranceDescriptionFormat.
            ShowEntranceDescriptions = false;
            EntranceDescriptionAlignment = EntranceDescriptionAlignment.Left;
            DayLightOpeningLabel = "D.L.O.";
            RoughOpeningLabel = "R.O.";
            FrameDimenionLabel = "Frame";
            TopOfFrameDimensionLabel = "Frame";
            // Overwrites the "Frame" text just assigned, so new instances carry "Top Of Frame".
            TopOfFrameDimensionLabel = "Top Of Frame";
            BulkheadDimensionLabel = "Bulkhead";
            EntranceDimensionLabel = "Entrance";





            #endregion










            #region General Settings

            IsMetric = false;
            // These three assigned-lite options start on.
            ShowLocationForAssignedLitesOnly = true;
            ShowDimensionsForAssignedLitesOnly = true;
            UseGlassTypeColorsForAssignedLites  = true;
            // Of the dimension switches, only overall height, door jamb, mid rail heights and
            // all-dimensions for non-rectangular glass start off.
            ShowDimensionsForOverallHeight = false;
            ShowDimensionsForRakes = true;
            ShowDimensionsForEntrances = true;
            ShowDimensionsForDayLightOpening = true;
            ShowDimensionsForDoorLeafDayLightOpening = true;
            ShowDimensionsForFrame = true;
            ShowDimensionsForRoughOpening = true;
            ShowDimensionsForJamb = true;
            ShowDimensionsForDoorJamb = false;
            ShowDimensionsForCaulk = true;
            ShowDimensionsForBulkhead = true;
            ShowHeightDimensionsForHorizontals = true;
            // Off here; ApplyDoorEditorDisplayOverrides turns it on for door views.
            ShowDimensionsForMidRailHeights = false;
            ShowAllDimensionsForNonRectangularGlass = false;
            ShowMemberProfileDimensions = MemberProfileDimensionMode.None;
            DimensionFormat = DimensionFormat.Fractional;
            DimensionRounding = DimensionRounding.Raw;
            ApplyDimensionRoundingToGlassLites = true;
            ShowOperableWindowShowLabel = true;
            ShowAnnotations = true;
            ShowOperableWindowPanelIndex = true;
            ShowArchRadius = true;
            // Arch defaults: preferred radius angle 90 and angle offset 15, with the radius shown
            // and arch points hidden.
            PrefferedRadiusAngle = 90;
            PreferredAngleDimOffset = 15;
            ShowArchPoints = false;
            // Horizontal height dimensions start from the finish floor.
            StartHorizontalHeightFrom =
                DimensionStartY.AtFinishFloor;
            RightDimensionLayout = RightDimensionLayout.Default;
            #endregion
        }

        /// <summary>
        /// Preset identifier taken from the constants above; a deep copy keeps it unless the
        /// factory reassigns it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Each visibility flag from here to MuntinVisible is read and written through
        /// LegacyDisplayStateToBooleanConverter for both Newtonsoft JSON and MongoDB BSON, so that
        /// converter also takes part in every DeepCopy round-trip.
        /// </summary>
        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool GlassVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool GlassSizesVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool GlassLocationLabelsVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool GlassTypeLabelVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool PressurePlatesVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool FaceCoversVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool ConcealedFrameVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool ElevationDescriptionVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool AdaptorVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool DoorVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool DoorPlanViewVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool BackMemberVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool DimensionsLabelVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool PanelNumberVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool FrameVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool StopsVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool CaulkVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool InfillVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool OperableWindowGlassVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool OperableWindowFrameVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool OperableWindowSwingVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool ReceptorVisible { get; set; }

        [JsonConverter(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        [BsonSerializer(typeof(Converters.LegacyDisplayStateToBooleanConverter))]
        public bool MuntinVisible { get; set; }

        /// <summary>
        /// Selection and glass state colours are nullable, unlike the layer colours below; the
        /// constructor gives each of them a value.
        /// </summary>
        public Color? GlassPlaceholderColor { get; set; }
        public Color? GlassAssignedColor { get; set; }
        public Color? HoverSelected { get; set; }
        public Color? HoverDeselected { get; set; }
        public Color? ClickSelected { get; set; }
        public Color? ClickDeselected { get; set; }
        public Color GlassSizesColor { get; set; }
        public Color GlassLocationLabelsColor { get; set; }
        public Color GlassTypeLabelColor { get; set; }
        public Color PressurePlatesColor { get; set; }
        public Color FaceCoversColor { get; set; }
        public Color ElevationDescriptionColor { get; set; }
        public Color AdaptorColor { get; set; }
        public Color DoorColor { get; set; }
        public Color DoorPlanViewColor { get; set; }
        public Color BackMemberColor { get; set; }
        public Color DimensionsLabelColor { get; set; }
        public Color OverriddenDimensionColor { get; set; }
        public Color PanelNumberColor { get; set; }
        /// <summary>
        /// The constructor's background is translucent, while the paper and proposal presets use an
        /// opaque one.
        /// </summary>
        public Color DrawingBackgroundColor { get; set; }
        public Color FrameColor { get; set; }
        public Color MuntinColor { get; set; }
        public Color ConcealedFrameColor { get; set; }
        public Color StopsColor { get; set; }
        public Color CaulkColor { get; set; }
        public Color InfillColor { get; set; }
        public Color OperableWindowGlassColor { get; set; }
        public Color OperableWindowFrameColor { get; set; }
        public Color OperableWindowSwingColor { get; set; }
        public Color ReceptorColor { get; set; }
        public Color HighlightColor { get; set; }

        public FillPatterns GlassPattern { get; set; }
        public FillPatterns OperableWindowPattern { get; set; }

        /// <summary>
        /// Line types are nullable; the constructor sets each one, so a null can arrive only from a
        /// later assignment or from deserialized data.
        /// </summary>
        public CadLineType? GlassReflectionLineType { get; set; }
        public CadLineType? BackMemberLineType { get; set; }
        public CadLineType? DoorSwingLineType { get; set; }
        public CadLineType? ConcealedFrameLineType  { get; set; }
        public CadLineType? StopHiddenLineType  { get; set; }
        public CadLineType? OperableWindowSwingLineType  { get; set; }
        public CadLineType? FrameLineType  { get; set; }
        public CadLineType? ReceptorLineType  { get; set; }
        public CadLineType? FaceCoversLineType  { get; set; }
        public CadLineType? PressurePlatesLineType  { get; set; }
        public CadLineType? AdaptorLineType  { get; set; }
        public CadLineType? DoorPlanViewLineType  { get; set; }
        public CadLineType? CaulkLineType  { get; set; }
        public CadLineType? InfillLineType  { get; set; }
        public CadLineType? GlassSizesLineType  { get; set; }
        public CadLineType? GlassLocationLabelsLineType  { get; set; }
        public CadLineType? GlassTypeLabelLineType  { get; set; }
        public CadLineType? MuntinLineType  { get; set; }
        public CadLineType? OperableWindowFrameLineType  { get; set; }
        public CadLineType? OperableWindowGlassLineType  { get; set; }
        public CadLineType? DimensionsLabelLineType  { get; set; }
        public CadLineType? ElevationDescriptionLineType { get; set; }
        public CadLineType? PanelNumberLineType  { get; set; }


        /// <summary>
        /// Starts false, and none of the factories here change it.
        /// </summary>
        public bool IsMetric { get; set; }
        public bool CrossHairsVisible { get; set; }
        public bool CrossHairsInfoVisible { get; set; }
        public bool NearbyCoordinatesVisible { get; set; }
        public bool ShowLocationForAssignedLitesOnly { get; set; }
        public bool UseGlassTypeColorsForAssignedLites { get; set; }
        public bool ShowDimensionsForAssignedLitesOnly { get; set; }
        public bool ShowOperableWindowShowLabel { get; set; }
        public bool ShowAnnotations { get; set; }
        


        public  string ElevationDescriptionFormat { get; set; }
        public  ElevationDescriptionAlignment ElevationDescriptionAlignment { get; set; }
        public bool ShowElevationDescriptions { get; set; }

        /// <summary>
        /// Off by default; the door editor overlay turns it on.
        /// </summary>
        public bool ShowEntranceDescriptions { get; set; }

        /// <summary>
        /// Readers never get null, because an unset or null-assigned value reads as
        /// DefaultEntranceDescriptionFormat, yet an empty or whitespace string is returned as
        /// stored. Newtonsoft serializes through this getter, so DeepCopy writes the default text
        /// into the copy's backing field.
        /// </summary>
        public string EntranceDescriptionFormat
        {
            get => _entranceDescriptionFormat ?? DefaultEntranceDescriptionFormat;
            set => _entranceDescriptionFormat = value;
        }
        public EntranceDescriptionAlignment EntranceDescriptionAlignment { get; set; }
        /// <summary>
        /// Not assigned in the constructor, so both stay null until set.
        /// </summary>
        public string DefaultFontName { get; set; }
        public double? DefaultTextHeight { get; set; }
        public string DayLightOpeningLabel { get; set; }
        public string RoughOpeningLabel { get; set; }
        public string FrameDimenionLabel { get; set; }
        public string TopOfFrameDimensionLabel { get; set; }
        public string BulkheadDimensionLabel { get; set; }
        public string EntranceDimensionLabel { get; set; }
        public bool ShowDimensionsForRoughOpening { get; set; }
        public bool ShowDimensionsForFrame { get; set; }
        public bool ShowDimensionsForDayLightOpening { get; set; }
        public bool ShowDimensionsForDoorLeafDayLightOpening { get; set; }
        public bool ShowDimensionsForEntrances { get; set; }
        public bool ShowDimensionsForRakes { get; set; }
        public bool ShowDimensionsForOverallHeight { get; set; }
        public bool ShowDimensionsForJamb { get; set; }
        public bool ShowDimensionsForDoorJamb { get; set; }
        public bool ShowDimensionsForCaulk { get; set; }
        public bool ShowDimensionsForBulkhead { get; set; }
        /// <summary>
        /// If false (legacy default), horizontal height dimensions only for bottom rails and the bottom-most
        /// head-height painting. If true, height dimensions for bottom and head, plus each mid rail, and top span
        /// for rows that already allow plural heads.
        /// </summary>
        public bool ShowHeightDimensionsForHorizontals { get; set; }
        /// <summary>
        /// Starts off; ApplyDoorEditorDisplayOverrides sets it on for door views.
        /// </summary>
        public bool ShowDimensionsForMidRailHeights { get; set; }
        public bool ShowAllDimensionsForNonRectangularGlass { get; set; }

        /// <summary>
        /// Which member profile dimensions are drawn.
        /// </summary>
        public MemberProfileDimensionMode ShowMemberProfileDimensions { get; set; }

        /// <summary>
        /// How dimension values are stringified for the user-selected fractional vs decimal presentation.
        /// </summary>
        public DimensionFormat DimensionFormat { get; set; }

        /// <summary>
        /// Whether to round dimension values to whole units for display.
        /// Default (Raw) applies no rounding.
        /// </summary>
        public DimensionRounding DimensionRounding { get; set; }

        /// <summary>
        /// Round assign-lite annotation dimensions (when enabled) even when DimensionRounding is Raw.
        /// </summary>
        public bool ApplyDimensionRoundingToGlassLites { get; set; }

        /// <summary>
        /// Parent-driven: where all horizontals' height dimensions originate from (by default)
        /// </summary>
        public DimensionStartY StartHorizontalHeightFrom { get; set; }

        /// <summary>
        /// Door/entrance right-edge column layout. Default = current side-by-side; Propose = stack plus offset.
        /// </summary>
        public RightDimensionLayout RightDimensionLayout { get; set; }
        public bool ShowOperableWindowPanelIndex { get; set; }
        public bool ShowArchRadius { get; set; }
        /// <summary>
        /// Defaults to 90 in the constructor.
        /// </summary>
        public double PrefferedRadiusAngle { get; set; }
        public bool ShowArchPoints { get; set; }
        /// <summary>
        /// Preferred angle offset dimenision in arches (eg. offset from one point to a tangent below in at degree n)
        /// </summary>
        public double PreferredAngleDimOffset { get; set; }

        /// <summary>
        /// Round-trips the settings through Newtonsoft JSON to produce an independent copy.
        /// </summary>
        public RoamingDrawingSettings DeepCopy()
        {
            // New serializer settings on every call; the same two converters are passed to both
            // the serialize and the deserialize calls.
            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.Converters.Add(new Json.AssemblyPartConverter());
            jsonSettings.Converters.Add(new Json.AssemblyBaseConverter());
            // Only members Newtonsoft writes are copied, and the converter attributes on the
            // visibility flags apply in both directions.
            string payload = JsonConvert.SerializeObject(this, jsonSettings);
            // Deserializing builds a new object, so changing the copy leaves this instance
            // untouched; a null result throws a plain Exception.
            return JsonConvert.DeserializeObject<RoamingDrawingSettings>(payload, jsonSettings)
                   ?? throw new Exception("Deep copy produced a null object.");
        }
    }
}
