using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Main.Services;

namespace FendeVio.Modules.Main.UI.Settings;

/// <summary>
/// Binds user <see cref="RoamingDrawingSettings"/>
/// </summary>
public class RoamingDrawingSettingsViewModel : BindableBase
{
    /// <summary>
    /// Sentinel entry in <see cref="FontOptions"/> meaning "no default font — leave CAD fonts unset".
    /// </summary>
    public const string DefaultFontOption = "Default";

    /// <inheritdoc />
    public RoamingDrawingSettingsViewModel(
        IUserSettingsService userSettingsService,
        IEventAggregator eventAggregator,
        RoamingDrawingSettings roamingDrawingSettings,
        IErrorLogger errorLogger,
        IFontService fontService)
    {
        // The font service is stored before FromModel runs because the font list and
        // FontsDirectory depend on it.
        _fontService = fontService;
        // The sentinel is always the first entry, ahead of the service's font names. The list is
        // built once here, so fonts the service reports later do not appear until a new instance
        // is created. If a font has the same name as the sentinel, the two entries cannot be told
        // apart.
        FontOptions = new[] { DefaultFontOption }.Concat(fontService.AvailableFonts.Select(f => f.Name)).ToList();
        OpenFontsFolderCommand = new DelegateCommand(OpenFontsFolder);
        // FromModel runs before the settings service, event aggregator and error logger are
        // assigned. This works only because FromModel suspends hot reload for its whole run, so
        // HotReloadUserSettings returns before it touches any of them. If that suspension is
        // removed, or a set happens outside it, this order will hit null fields.
        FromModel(roamingDrawingSettings);
        // These dependencies are assigned after FromModel. Nothing between the start of the
        // constructor and this point may call HotReloadUserSettings with hot reload active.
        _userSettingsService = userSettingsService;
        _eventAggregator = eventAggregator;
        _errorLogger = errorLogger;

    }

    /// <summary>
    /// Default font choices for the Drawing Settings dropdown. 
    /// </summary>
    public IReadOnlyList<string> FontOptions { get; }

    /// <summary>
    /// The folder that is scanned for font files. For the UI only
    /// </summary>
    public string FontsDirectory => _fontService.FontsDirectory;

    /// <summary>
    /// The command to open the font location folder in File Explorer.
    /// </summary>
    public DelegateCommand OpenFontsFolderCommand { get; }

    /// <summary>
    /// Opens the fonts folder in the shell so the user can add font files. Failures are logged and
    /// never thrown back to the UI.
    /// </summary>
    private void OpenFontsFolder()
    {
        try
        {
            // The path is read fresh on each call, so it follows whatever the font service reports
            // at that moment.
            string folder = _fontService.FontsDirectory;
            // The folder is created first so the shell always has an existing folder to open, even
            // on first use. CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            // UseShellExecute must be true on .NET for a folder path to open in File Explorer.
            // Without it, Process.Start tries to run the path as an executable and fails.
            Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Any failure, such as path, permission or shell errors, is reported through the error
            // logger instead of crashing the command.
            _errorLogger.Catch(ex, true);
        }
    }
    /// <summary>
    /// The settings' list name:
    /// </summary>
    public string Name
    {
        get => _name;
        // Name is also the fallback source name passed to SetActiveDrawingSettings when the
        // roaming user settings are null.
        set => SetPropertyAndSave(ref _name, value);
    }
    /// <summary>
    /// Dim overall height — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForOverallHeight
    {
        get => _showDimensionsForOverallHeight;
        // The dimension toggles below pass redraw: true. The published event then asks open
        // drawings for a full redraw instead of a lighter update.
        set => SetPropertyAndSave(ref _showDimensionsForOverallHeight, value, redraw: true);
    }

    /// <summary>
    /// Dùng rake dimension cho góc thực trên channel edge — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForRakes
    {
        get => _showDimensionsForRakes;
        set => SetPropertyAndSave(ref _showDimensionsForRakes, value, redraw: true);
    }


    /// <summary>
    /// Khoảng cách mặc định cho dimension theo góc — toggle for dimension; enables refresh
    /// </summary>
    public double PreferredAngleDimOffset
    {
        get => _prefferedAngleDimOffset;
        // Offset value passed through unchecked. Any double, including zero or a negative number,
        // is stored and published.
        set => SetPropertyAndSave(ref _prefferedAngleDimOffset, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho entrance — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForEntrances
    {
        get => _showDimensionsForEntrances;
        set => SetPropertyAndSave(ref _showDimensionsForEntrances, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho kích thước lọt sáng — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForDayLightOpening
    {
        get => _showDimensionsForDayLightOpening;
        set => SetPropertyAndSave(ref _showDimensionsForDayLightOpening, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho frame — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForFrame
    {
        get => _showDimensionsForFrame;
        set => SetPropertyAndSave(ref _showDimensionsForFrame, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho lỗ mở thông — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForRoughOpening
    {
        get => _showDimensionsForRoughOpening;
        set => SetPropertyAndSave(ref _showDimensionsForRoughOpening, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho jamb — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForJamb
    {
        get => _showDimensionsForJamb;
        set => SetPropertyAndSave(ref _showDimensionsForJamb, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho door jamb — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForDoorJamb
    {
        get => _showDimensionsForDoorJamb;
        set => SetPropertyAndSave(ref _showDimensionsForDoorJamb, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho caulk — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForCaulk
    {
        get => _showDimensionsForCaulk;
        set => SetPropertyAndSave(ref _showDimensionsForCaulk, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho bulkhead dimension — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForBulkhead
    {
        get => _showDimensionsForBulkhead;
        set => SetPropertyAndSave(ref _showDimensionsForBulkhead, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension cho đường nằm ngang — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowHeightDimensionsForHorizontals
    {
        get => _showHeightDimensionsForHorizontals;
        set => SetPropertyAndSave(ref _showHeightDimensionsForHorizontals, value, redraw: true);
    }


    /// <summary>
    /// Đặt dimension bên phải cột LH cùng width hoặc trong phần angled.
    /// </summary>
    public RightDimensionLayout RightDimensionLayout
    {
        get => _rightDimensionLayout;
        // Layout choice passed through as set. Redraw is requested because dimension placement
        // changes.
        set => SetPropertyAndSave(ref _rightDimensionLayout, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị dimension ở chiều cao giữa thanh khép kín — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowDimensionsForMidRailHeights
    {
        get => _showDimensionsForMidRailHeights;
        set => SetPropertyAndSave(ref _showDimensionsForMidRailHeights, value, redraw: true);
    }

    /// <summary>
    /// Show RO/DH/RH/JH dimensions and labels for custom-profile members — enables refresh
    /// </summary>
    public MemberProfileDimensionMode ShowMemberProfileDimensions
    {
        get => _showMemberProfileDimensions;
        // Enum mode, not a bool. Any enum value set here is stored and published with a redraw
        // request.
        set => SetPropertyAndSave(ref _showMemberProfileDimensions, value, redraw: true);
    }

    /// <summary>
    /// Đơn vị đo của dimension — decimal, fractional hay architectural (ft-in).
    /// </summary>
    public DimensionFormat DimensionFormat
    {
        get => _dimensionFormat;
        set => SetPropertyAndSave(ref _dimensionFormat, value, redraw: true);
    }


    /// <summary>
    /// Rounding applied to dimension values.
    /// </summary>
    public DimensionRounding DimensionRounding
    {
        get => _dimensionRounding;
        set
        {
            // Stores the value and publishes it first. The derived flag is raised afterwards so
            // bindings see the new rounding value.
            SetPropertyAndSave(ref _dimensionRounding, value, redraw: true);
            // Raised on every set, even when the value is unchanged or hot reload is suspended,
            // because IsDimensionRoundingCoarse has no backing field and cannot notify by itself.
            RaisePropertyChanged(nameof(IsDimensionRoundingCoarse));
        }
    }
    
    /// <summary>
    /// True when dimension rounding is not precise.
    /// </summary>
    public bool IsDimensionRoundingCoarse => DimensionRounding != DimensionRounding.Raw;

    /// <summary>
    /// Áp dụng dimension rounding cho kính.
    /// </summary>
    public bool ApplyDimensionRoundingToGlassLites
    {
        get => _applyDimensionRoundingToGlassLites;
        set => SetPropertyAndSave(ref _applyDimensionRoundingToGlassLites, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị tất cả dimension cho kính không vuông — toggle for dimension; enables refresh
    /// </summary>
    public bool ShowAllDimensionsForNonRectangularGlass
    {
        get => _showAllDimensionsForNonRectangularGlass;
        set => SetPropertyAndSave(ref _showAllDimensionsForNonRectangularGlass, value, redraw: true);
    }

    /// <summary>
    /// Show loại operable window (giá trị thực) trên drawing — triggers redraw.
    /// </summary>
    public bool ShowOperableWindowShowLabel
    {
        get => _showOperableWindowShowLabel;
        // Redraw is requested, as for the other dimension and label options in this group.
        set => SetPropertyAndSave(ref _showOperableWindowShowLabel, value, redraw: true); // triggers redraw
    }

    /// <summary>
    /// Có hiển thị Operable Panel Index hay không
    /// </summary>
    public bool ShowOperableWindowPanelIndex
    {
        get => _showOperableWindowPanelIndex;
        set => SetPropertyAndSave(ref _showOperableWindowPanelIndex, value, redraw: true);
    }
    /// <summary>
    /// Vẽ annotations — toggle; enables refresh
    /// </summary>
    public bool ShowAnnotations
    {
        get => _showAnnotations;
        set => SetPropertyAndSave(ref _showAnnotations, value, redraw: true);
    }

    /// <summary>
    /// Chiều cao dimension ngang tính từ đâu.
    /// </summary>
    public DimensionStartY StartHorizontalHeightFrom
    {
        get => _startHorizontalHeightFrom;
        set => SetPropertyAndSave(ref _startHorizontalHeightFrom, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị arch radius dimensions.
    /// </summary>
    public bool ShowArchRadius
    {
        get => _showArchRadius;
        set => SetPropertyAndSave(ref _showArchRadius, value, redraw: true);
    }


    /// <summary>
    /// Preffered angle for arch radius and arch length dimensions
    /// </summary>
    public double PrefferedRadiusAngle
    {
        get => _prefferedRadiusAngle;
        // Angle value stored unchecked. Any double is accepted and published with a redraw
        // request.
        set => SetPropertyAndSave(ref _prefferedRadiusAngle, value, redraw: true);
    }

    /// <summary>
    /// Hiển thị arch points.
    /// </summary>
    public bool ShowArchPoints
    {
        get => _showArchPoints;
        set => SetPropertyAndSave(ref _showArchPoints, value, redraw: true);
    }

    /// <summary>
    /// Day light opening dimensions for door leaf.
    /// </summary>
    public bool ShowDimensionsForDoorLeafDayLightOpening
    {
        get => _showDimensionsForDoorLeafDayLightOpening;
        set => SetPropertyAndSave(ref _showDimensionsForDoorLeafDayLightOpening, value, redraw: true);
    }


    #region visibility toggles
    /// <summary>
    /// Show glass.
    /// </summary>
    public bool GlassVisible
        {
        get => _glassVisible;
        // The visibility toggles in this region publish without redraw, except
        // DoorPlanViewVisible. Listeners get redraw false and decide themselves how to apply the
        // change.
        set => SetPropertyAndSave(ref _glassVisible, value); 
    }

    /// <summary>
    /// Visibility of glass size labels.
    /// </summary>
    public bool GlassSizesVisible
        {
        get => _glassSizesVisible;
        set => SetPropertyAndSave(ref _glassSizesVisible, value); 
    }

    /// <summary>
    /// Hiển thị nhãn vị trí - vị trí của mỗi ô kính.
    /// </summary>
    public bool GlassLocationLabelsVisible
    {
        get => _glassLocationLabelsVisible;
        set => SetPropertyAndSave(ref _glassLocationLabelsVisible, value); 
    }

    /// <summary>
    /// Hiển thị nhãn loại kính.
    /// </summary>
    public bool GlassTypeLabelVisible
    {
        get => _glassTypesLabelVisible;
        set => SetPropertyAndSave(ref _glassTypesLabelVisible, value); 
    }

    /// <summary>
    /// Show pressure plates.
    /// </summary>
    public bool PressurePlatesVisible
    {
        get => _pressurePlatesVisible;
        set => SetPropertyAndSave(ref _pressurePlatesVisible, value); 
    }

    /// <summary>
    /// Hiển thị face covers
    /// </summary>
    public bool FaceCoversVisible
    {
        get => _faceCoversVisible;
        set => SetPropertyAndSave(ref _faceCoversVisible, value); 
    }

    /// <summary>
    /// Hiển thị elevation description.
    /// </summary>
    public bool ElevationDescriptionVisible
    {
        get => _elevationDescriptionVisible;
        set => SetPropertyAndSave(ref _elevationDescriptionVisible, value); 
    }

    /// <summary>
    /// Hiển thị adaptor.
    /// </summary>
    public bool AdaptorVisible
    {
        get => _adaptorVisible;
        set => SetPropertyAndSave(ref _adaptorVisible, value); 
    }

    /// <summary>
    /// Hiển thị door.
    /// </summary>
    public bool DoorVisible
    {
        get => _doorVisible;
        set => SetPropertyAndSave(ref _doorVisible, value); 
    }
    /// <summary>
    /// Hiển thị door plan view
    /// </summary>
    public bool DoorPlanViewVisible
    {
        get => _doorPlanViewVisible;
        // Unlike the other visibility toggles, this one requests a full redraw.
        set => SetPropertyAndSave(ref _doorPlanViewVisible, value, redraw: true); 
    }

    /// <summary>
    /// Hiển thị back member.
    /// </summary>
    public bool BackMemberVisible
    {
        get => _backMemberVisible;
        set => SetPropertyAndSave(ref _backMemberVisible, value); 
    }

    /// <summary>
    /// Hiển thị dims
    /// </summary>
    public bool DimensionsLabelVisible
    {
        get => _dimensionLabelVisible;
        set => SetPropertyAndSave(ref _dimensionLabelVisible, value); 
    }
    /// <summary>
    /// Hiển thị panel number
    /// </summary>
    public bool PanelNumberVisible
    {
        get => _panelNumberVisible;
        set => SetPropertyAndSave(ref _panelNumberVisible, value); 
    }

    /// <summary>
    /// Hiển thị frame.
    /// </summary>
    public bool FrameVisible
    {
        get => _frameVisible;
        set => SetPropertyAndSave(ref _frameVisible, value); 
    }
    /// <summary>
    /// Hiển thị concealed frame
    /// </summary>
    public bool ConcealedFrameVisible
    {
        get => _concealedFrameVisible;
        set => SetPropertyAndSave(ref _concealedFrameVisible, value); 
    }

    /// <summary>
    /// Hiển thị stops.
    /// </summary>
    public bool StopsVisible
    {
        get => _stopsVisible;
        set => SetPropertyAndSave(ref _stopsVisible, value); 
    }

    /// <summary>
    /// Hiển thị caulk.
    /// </summary>    
    public bool CaulkVisible
    {
        get => _caulkVisible;
        set => SetPropertyAndSave(ref _caulkVisible, value); 
    }

    /// <summary>
    /// Hiển thị infill.
    /// </summary>
    public bool InfillVisible
    {
        get => _infillVisible;
        set => SetPropertyAndSave(ref _infillVisible, value); 
    }

    /// <summary>
    /// Hiển thị operable window  kính.
    /// </summary>    
    public bool OperableWindowGlassVisible
    {
        get => _operableWindowGlassVisible;
        set => SetPropertyAndSave(ref _operableWindowGlassVisible, value); 
    }

    /// <summary>
    /// Hiển thị operable window frame.
    /// </summary>
    public bool OperableWindowFrameVisible
    {
        get => _operableWindowFrameVisible;
        set => SetPropertyAndSave(ref _operableWindowFrameVisible, value); 
    }

    /// <summary>
    /// Hiển thị operable window swing.
    /// </summary>
    public bool OperableWindowSwingVisible
    {
        get => _operableWindowSwingVisible;
        set => SetPropertyAndSave(ref _operableWindowSwingVisible, value); 
    }

    /// <summary>
    /// Hiển thị receptor.
    /// </summary>
    public bool ReceptorVisible
    {
        get => _receptorVisible;
        set => SetPropertyAndSave(ref _receptorVisible, value); 
    }

    /// <summary>
    /// Hiển thị muntin.
    /// </summary>
    public bool MuntinVisible
    {
        get => _muntinVisible;
        set => SetPropertyAndSave(ref _muntinVisible, value); 
    }
    #endregion


    #region colors

    /// <summary>
    /// Color of placeholder (gray) glass.
    /// </summary>
    public Color? GlassPlaceholderColor
        {
        get => _glassPlaceholderColor;
        // Nullable colours: null is stored and published as null, with no fallback applied here.
        set => SetPropertyAndSave(ref _glassPlaceholderColor, value); 
    }

    /// <summary>
    /// Color of assigned glass.
    /// </summary>
    public Color? GlassAssignedColor
    {
        get => _glassAssignedColor;
        set => SetPropertyAndSave(ref _glassAssignedColor, value); 
    }

    /// <summary>
    /// Hover color for selected objects.
    /// </summary>
    public Color? HoverSelected
    {
        get => _hoverSelected;
        set => SetPropertyAndSave(ref _hoverSelected, value); 
    }

    /// <summary>
    /// Hover color for deselected objects.
    /// </summary>
    public Color? HoverDeselected
    {
        get => _hoverDeselected;
        set => SetPropertyAndSave(ref _hoverDeselected, value); 
    }

    /// <summary>
    /// Color dùng để highlight các "user selected" objects.
    /// </summary>
    public Color? ClickSelected
    {
        get => _clickSelected;
        set => SetPropertyAndSave(ref _clickSelected, value); 
    }

    /// <summary>
    /// Color dùng cho các objects đã bỏ chọn.
    /// </summary>
    public Color? ClickDeselected
    {
        get => _clickDeselected;
        set => SetPropertyAndSave(ref _clickDeselected, value); 
    }

    /// <summary>
    /// Color của glass labels.
    /// </summary>
    public Color GlassSizesColor
    {
        // The non-nullable colours in this region publish without redraw, except
        // GlassTypeLabelColor, OverriddenDimensionColor and HighlightColor.
        get => _glassSizesColor;
        set => SetPropertyAndSave(ref _glassSizesColor, value); 
    }

    /// <summary>
    /// Color của letter/number location reference labels on glass.
    /// </summary>
    public Color GlassLocationLabelsColor
    {
        get => _glassLocationLabelsColor;
        set => SetPropertyAndSave(ref _glassLocationLabelsColor, value); 
    }

    /// <summary>
    /// Color của glass type labels.
    /// </summary>
    public Color GlassTypeLabelColor
    {
        get => _glassTypeLabelColor;
        // Requests a redraw, unlike most other label colours.
        set => SetPropertyAndSave(ref _glassTypeLabelColor, value, redraw: true); 
    }

    /// <summary>
    /// Màu của pressure plates.
    /// </summary>
    public Color PressurePlatesColor 
    {
        get => _pressurePlatesColor;
        set => SetPropertyAndSave(ref _pressurePlatesColor, value); 
    }

    /// <summary>
    /// Color của face caps.
    /// </summary>
    public Color FaceCoversColor
    {
        get => _faceCoversColor;
        set => SetPropertyAndSave(ref _faceCoversColor, value); 
    }

    /// <summary>
    /// Màu của mô tả elevation.
    /// </summary>
    public Color ElevationDescriptionColor
    {
        get => _elevationDescriptionColor;
        set => SetPropertyAndSave(ref _elevationDescriptionColor, value); 
    }

    /// <summary>
    /// Màu của adaptor.
    /// </summary>
    public Color AdaptorColor
    {
        get => _adaptorColor;
        set => SetPropertyAndSave(ref _adaptorColor, value); 
    }

    /// <summary>
    /// Color của door.
    /// </summary>
    public Color DoorColor
    {
        get => _doorColor;
        set => SetPropertyAndSave(ref _doorColor, value); 
    }

    /// <summary>
    /// Màu của door plan view.
    /// </summary>
    public Color DoorPlanViewColor
    {
        get => _doorPlanViewColor;
        set => SetPropertyAndSave(ref _doorPlanViewColor, value); 
    }

    /// <summary>
    /// Màu của back member.
    /// </summary>
    public Color BackMemberColor
    {
        get => _backMemberColor;
        set => SetPropertyAndSave(ref _backMemberColor, value); 
    }

    /// <summary>
    /// Color nhãn dims.
    /// </summary>
    public Color DimensionsLabelColor
    {
        get => _dimensionLabelColor;
        set => SetPropertyAndSave(ref _dimensionLabelColor, value); 
    }

    /// <summary>
    /// Color overridden dims
    /// </summary>
    public Color OverriddenDimensionColor
    {
        get => _overriddenDimensionColor;
        // Requests a redraw, unlike most other dimension colours.
        set => SetPropertyAndSave(ref _overriddenDimensionColor, value, redraw: true); 
    }

    /// <summary>
    /// Màu của panel number.
    /// </summary>
    public Color PanelNumberColor
    {
        get => _panelNumberColor;
        set => SetPropertyAndSave(ref _panelNumberColor, value); 
    }

    /// <summary>
    /// Màu của background.
    /// </summary>
    public Color DrawingBackgroundColor
    {
        get => _drawingBackgroundColor;
        set => SetPropertyAndSave(ref _drawingBackgroundColor, value); 
    }

    /// <summary>
    /// Màu của frame.
    /// </summary>
    public Color FrameColor
    {
        get => _frameColor;
        set => SetPropertyAndSave(ref _frameColor, value); 
    }

    /// <summary>
    /// Màu của muntin.
    /// </summary>
    public Color MuntinColor
    {
        get => _muntinColor;
        set => SetPropertyAndSave(ref _muntinColor, value); 
    }

    /// <summary>
    /// Màu của concealed frame.
    /// </summary>
    public Color ConcealedFrameColor
    {
        get => _consealedFrameColor;
        set => SetPropertyAndSave(ref _consealedFrameColor, value); 
    }

    /// <summary>
    /// Màu của stops.
    /// </summary>
    public Color StopsColor
    {
        get => _stopsColor;
        set => SetPropertyAndSave(ref _stopsColor, value); 
    }

    /// <summary>
    /// Màu của caulk.
    /// </summary>
    public Color CaulkColor
    {
        get => _caulkColor;
        set => SetPropertyAndSave(ref _caulkColor, value); 
    }

    /// <summary>
    /// Màu của infill.
    /// </summary>
    public Color InfillColor
    {
        get => _infillColor;
        // Values set through the property are stored as given, including Color.Empty. The white
        // fallback is applied only when loading in FromModel.
        set => SetPropertyAndSave(ref _infillColor, value); 
    }

    /// <summary>
    /// Color của operable window kính.
    /// </summary>
    public Color OperableWindowGlassColor
    {
        get => _operableWindowGlassColor;
        set => SetPropertyAndSave(ref _operableWindowGlassColor, value); 
    }

    /// <summary>
    /// Màu của operable window frame.
    /// </summary>
    public Color OperableWindowFrameColor
    {
        get => _operableWindowFrameColor;
        set => SetPropertyAndSave(ref _operableWindowFrameColor, value); 
    }

    /// <summary>
    /// Color của operable window swing.
    /// </summary>
    public Color OperableWindowSwingColor
    {
        get => _operableWindowSwingColor;
        set => SetPropertyAndSave(ref _operableWindowSwingColor, value); 
    }

    /// <summary>
    /// Color của receptors.
    /// </summary>
    public Color ReceptorColor
    {
        get => _receptorColor;
        set => SetPropertyAndSave(ref _receptorColor, value); 
    }

    /// <summary>
    /// Màu highlight.
    /// </summary>
    public Color HighlightColor
    {
        get => _highlightColor;
        // Requests a redraw, unlike most other colours.
        set => SetPropertyAndSave(ref _highlightColor, value, redraw: true); 
    }

    #endregion


    #region fill patterns

    /// <summary>
    /// Pattern cho glass fills.
    /// </summary>
    public FillPatterns GlassPattern
        {
        get => _glassPattern;
        // Fill pattern changes always request a redraw.
        set => SetPropertyAndSave(ref _glassPattern, value, redraw: true); 
    }


    /// <summary>
    /// Kiểu tô của operable window.
    /// </summary>
    public FillPatterns OperableWindowPattern
    {
        get => _operableWindowPattern;
        set => SetPropertyAndSave(ref _operableWindowPattern, value, redraw: true); 
    }

    #endregion


    #region line types

    /// <summary>
    /// Kiểu đường cho glass reflection lines.
    /// </summary>
    public CadLineType GlassReflectionLineType
    {
        get => _glassReflectionLineType;
        // Line type changes in this region publish without redraw.
        set => SetPropertyAndSave(ref _glassReflectionLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho back member.
    /// </summary>
    public CadLineType BackMemberLineType
    {
        get => _backMemberLineType;
        set => SetPropertyAndSave(ref _backMemberLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho door swing.
    /// </summary>
    public CadLineType DoorSwingLineType
    {
        get => _doorSwingLineType;
        set => SetPropertyAndSave(ref _doorSwingLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho concealed frame.
    /// </summary>
    public CadLineType ConcealedFrameLineType
    {
        get => _concealedFrameLineType;
        set => SetPropertyAndSave(ref _concealedFrameLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho hidden stops.
    /// </summary>
    public CadLineType StopHiddenLineType
    {
        get => _stopHiddenLineType;
        set => SetPropertyAndSave(ref _stopHiddenLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho operable window swing.
    /// </summary>
    public CadLineType OperableWindowSwingLineType
    {
        get => _operableWindowSwingLineType;
        set => SetPropertyAndSave(ref _operableWindowSwingLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho frame.
    /// </summary>
    public CadLineType FrameLineType
    {
        get => _frameLineType;
        set => SetPropertyAndSave(ref _frameLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho receptor.
    /// </summary>
    public CadLineType ReceptorLineType
    {
        get => _receptorLineType;
        set => SetPropertyAndSave(ref _receptorLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho face covers.
    /// </summary>
    public CadLineType FaceCoversLineType
    {
        get => _faceCoversLineType;
        set => SetPropertyAndSave(ref _faceCoversLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho pressure plates.
    /// </summary>
    public CadLineType PressurePlatesLineType
    {
        get => _pressurePlatesLineType;
        set => SetPropertyAndSave(ref _pressurePlatesLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho adaptor.
    /// </summary>
    public CadLineType AdaptorLineType
    {
        get => _adaptorLineType;
        set => SetPropertyAndSave(ref _adaptorLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho door plan view.
    /// </summary>
    public CadLineType DoorPlanViewLineType
    {
        get => _doorPlanViewLineType;
        set => SetPropertyAndSave(ref _doorPlanViewLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho caulk.
    /// </summary>
    public CadLineType CaulkLineType
    {
        get => _caulkLineType;
        set => SetPropertyAndSave(ref _caulkLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho infill.
    /// </summary>
    public CadLineType InfillLineType
    {
        get => _infillLineType;
        set => SetPropertyAndSave(ref _infillLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho glass sizes.
    /// </summary>
    public CadLineType GlassSizesLineType
    {
        get => _glassSizesLineType;
        set => SetPropertyAndSave(ref _glassSizesLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho glass location labels.
    /// </summary>
    public CadLineType GlassLocationLabelsLineType
    {
        get => _glassLocationLabelsLineType;
        set => SetPropertyAndSave(ref _glassLocationLabelsLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho glass type labels.
    /// </summary>
    public CadLineType GlassTypeLabelLineType
    {
        get => _glassTypeLabelLineType;
        set => SetPropertyAndSave(ref _glassTypeLabelLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho muntin.
    /// </summary>
    public CadLineType MuntinLineType
    {
        get => _muntinLineType;
        set => SetPropertyAndSave(ref _muntinLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho operable window frames.
    /// </summary>
    public CadLineType OperableWindowFrameLineType
    {
        get => _operableWindowFrameLineType;
        set => SetPropertyAndSave(ref _operableWindowFrameLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho operable window glass.
    /// </summary>
    public CadLineType OperableWindowGlassLineType
    {
        get => _operableWindowGlassLineType;
        set => SetPropertyAndSave(ref _operableWindowGlassLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho dimensions.
    /// </summary>
    public CadLineType DimensionsLabelLineType
    {
        get => _dimensionsLabelLineType;
        set => SetPropertyAndSave(ref _dimensionsLabelLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho elevation description.
    /// </summary>
    public CadLineType ElevationDescriptionLineType
    {
        get => _elevationDescriptionLineType;
        set => SetPropertyAndSave(ref _elevationDescriptionLineType, value); 
    }

    /// <summary>
    /// Kiểu đường cho panel numbers.
    /// </summary>
    public CadLineType PanelNumberLineType
    {
        get => _panelNumberLineType;
        set => SetPropertyAndSave(ref _panelNumberLineType, value); 
    }

    #endregion


    #region text content

    /// <summary>
    /// Format string for elevation description labels.
    /// </summary>
    public string ElevationDescriptionFormat
    {
        get => _elevationDescriptionFormat;
        // Format string stored as given. Null or empty is not replaced here.
        set => SetPropertyAndSave(ref _elevationDescriptionFormat, value, redraw: true); 
    }


    /// <summary>
    /// Elevation description alignment.
    /// </summary>
    public ElevationDescriptionAlignment ElevationDescriptionAlignment
    {
        get => _elevationDescriptionAlignment;
        set => SetPropertyAndSave(ref _elevationDescriptionAlignment, value, redraw: true); 
    }

    /// <summary>
    /// Hiển thị descriptions for each elevation.
    /// </summary>
    public bool ShowElevationDescriptions
    {
        get => _showElevationDescriptions;
        set => SetPropertyAndSave(ref _showElevationDescriptions, value, redraw: true); 
    }

    /// <summary>
    /// Hiển thị descriptions for each entrance.
    /// </summary>
    public bool ShowEntranceDescriptions
    {
        get => _showEntranceDescriptions;
        // Redraw is requested, as for all text content settings in this region.
        set => SetPropertyAndSave(ref _showEntranceDescriptions, (value), redraw: true); 
    }
    /// <summary>
    /// Gets or sets selected text font.
    /// </summary>
    public string SelectedFont
    {
        // Never null or blank after any set, because blank input is replaced with the sentinel.
        get => _selectedFont;
        // Null, empty or whitespace becomes the sentinel. ToModel maps the sentinel back to a null
        // DefaultFontName, so "no default font" survives a round trip. Example: "  " becomes
        // "Default" here and is saved as null.
        set => SetPropertyAndSave(ref _selectedFont, (string.IsNullOrWhiteSpace(value) ? DefaultFontOption : value), redraw: true); 
    }
    /// <summary>
    /// Default height for next new text.
    /// </summary>
    public double? DefaultTextHeight
    {
        get => _defaultTextHeight;
        // Null is allowed and kept. It is copied to the model unchanged.
        set => SetPropertyAndSave(ref _defaultTextHeight, value, redraw: true); 
    }
    /// <summary>
    /// Format string for entrance description labels.
    /// </summary>
    public string EntranceDescriptionFormat
        {
        get => _entranceDescriptionFormat;
        set => SetPropertyAndSave(ref _entranceDescriptionFormat, value, redraw: true); 
    }

    /// <summary>
    /// Vị trí của entrance description.
    /// </summary>
    public EntranceDescriptionAlignment EntranceDescriptionAlignment
    {
        get => _entranceDescriptionAlignment;
        set => SetPropertyAndSave(ref _entranceDescriptionAlignment, value, redraw: true); 
    }

    /// <summary>
    /// Override nhãn cho day light opening.
    /// </summary>
    public string DayLightOpeningLabel
    {
        get => _daylightOpeningLabel;
        // Label overrides are stored exactly as given, including null. FromModel sets the backing
        // fields directly as well.
        set => SetPropertyAndSave(ref _daylightOpeningLabel, value, redraw: true); 
    }

    
    /// <summary>
    /// Label cho RO dim
    /// </summary>
    public string RoughOpeningLabel
    {
        get => _roughOpeningLabel;
        set => SetPropertyAndSave(ref _roughOpeningLabel, value, redraw: true); 
    }

    /// <summary>
    /// Label cho the frame dim
    /// </summary>
    public string FrameDimenionLabel
    {
        get => _frameDimenionLabel;
        set => SetPropertyAndSave(ref _frameDimenionLabel, value, redraw: true); 
    }

    /// <summary>
    /// Label cho the top of the frame dim
    /// </summary>
    public string TopOfFrameDimensionLabel
    {
        get => _topOfFrameDimensionLabel;
        set => SetPropertyAndSave(ref _topOfFrameDimensionLabel, value, redraw: true); 
    }

    /// <summary>
    /// Label cho the bulkhead dim
    /// </summary>
    public string BulkheadDimensionLabel
    {
        get => _bulkheadDimensionLabel;
        set => SetPropertyAndSave(ref _bulkheadDimensionLabel, value, redraw: true); 
    }

    /// <summary>
    /// Label cho dimensions categorized as entrance dimensions.
    /// </summary>    
    public string EntranceDimensionLabel
    {
        get => _entranceDimensionLabel;
        set => SetPropertyAndSave(ref _entranceDimensionLabel, value, redraw: true); 
    }

    #endregion


    #region extended

    /// <summary>
    /// Chỉ vẽ location marks for assigned glass lites.
    /// </summary>
    public bool ShowLocationForAssignedLitesOnly
    {
        get => _showLocationForAssignedLitesOnly;
        // Options in this region that change what is drawn request a redraw. IsMetric and the
        // cross-hair options below do not.
        set => SetPropertyAndSave(ref _showLocationForAssignedLitesOnly, value, redraw: true); 
    }

    /// <summary>
    /// Chỉ vẽ full dimensions for assigned glass lites.
    /// </summary>
    public bool ShowDimensionsForAssignedLitesOnly
    {
        get => _showDimensionsForAssignedLitesOnly;
        set => SetPropertyAndSave(ref _showDimensionsForAssignedLitesOnly, value, redraw: true); 
    }

    /// <summary>
    /// Use glass type colors for assigned lites.
    /// </summary>
    public bool UseGlassTypeColorsForAssignedLites
    {
        get => _useGlassTypeColorsForAssignedLites;
        set => SetPropertyAndSave(ref _useGlassTypeColorsForAssignedLites, value, redraw: true); 
    }

    /// <summary>
    /// metric or imperial
    /// </summary>
    public bool IsMetric
    {
        get => _isMetric;
        // Publishes without redraw. Listeners receive redraw false.
        set => SetPropertyAndSave(ref _isMetric, value); 
    }

    /// <summary>
    /// Hiển thị cross hairs.
    /// </summary>
    public bool CrossHairsVisible
    {
        get => _crossHairsVisible;
        set => SetPropertyAndSave(ref _crossHairsVisible, value); 
    }

    /// <summary>
    /// Hiển thị nhãn cross hairs.
    /// </summary>
    public bool CrossHairsInfoVisible
    {
        get => _crossHairsInfoVisible;
        set => SetPropertyAndSave(ref _crossHairsInfoVisible, (value)); 
    }

    /// <summary>
    /// Hiển thị nhãn tọa độ gần đó.
    /// </summary>
    public bool NearbyCoordinatesVisible
    {
        get => _nearbyCoordinatesVisible;
        set => SetPropertyAndSave(ref _nearbyCoordinatesVisible, value); 
    }

    #endregion


    #region from/to model

    /// <summary>
    /// Every setter calls this. Hot reload runs after each set, including when SetProperty found
    /// the value unchanged and raised no PropertyChanged, because its result is not checked. The
    /// redraw flag is passed on to listeners as given.
    /// </summary>
    void SetPropertyAndSave<T>(ref T storage, T value, [CallerMemberName] string propertyName = null, bool redraw = false)
    {
        // Prism updates the field and raises PropertyChanged only if the value differs.
        SetProperty(ref storage, value, propertyName);
        // Publishes the whole settings snapshot, not just the changed property, so listeners
        // always get a complete model.
        HotReloadUserSettings(redraw);
    }

    /// <summary>
    /// Applies the current values as the active drawing settings and notifies listeners.
    /// </summary>
    public void HotReloadUserSettings(bool redraw)
    {
        try
        {
            // This check must come before ToModel and the service calls. The constructor relies on
            // it, because the services are still null during the initial FromModel.
            if (SuspendHotReload) return;

            // ToModel sets SuspendHotReload to false when it returns. This call only happens when
            // the flag is already false, so the state does not change.
            RoamingDrawingSettings drawingSettings = ToModel();
            // When the roaming user settings are null, the source falls back to Personal with this
            // view model's Name. Otherwise the existing source kind and name are kept, so editing
            // here does not rename the source.
            _userSettingsService.SetActiveDrawingSettings(drawingSettings,
                _userSettingsService.RoamingUserSettings?.DrawingSettingsSourceKind ?? DrawingSettingsSourceKind.Personal,
                _userSettingsService.RoamingUserSettings?.DrawingSettingsSourceName ?? Name, isDirty: true);
            // The same model instance is given to the settings service and to the event, so
            // listeners see exactly what was made active.
            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Publish(new DrawingSettingsChangedEventArgs(drawingSettings, redraw)); 
        }
        catch (Exception ex)
        {
            // Errors from the service, the event or a listener are logged and swallowed. The
            // property keeps its new value even if the change was not applied or published.
            _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Suppresses hot reload while values are being copied.
    /// </summary>
    public bool SuspendHotReload { get; set; }

    /// <inheritdoc />
    [MemberNotNull(nameof(_name)), MemberNotNull(nameof(_elevationDescriptionFormat)), MemberNotNull(nameof(_entranceDescriptionFormat))]
    [MemberNotNull(nameof(_daylightOpeningLabel)), MemberNotNull(nameof(_roughOpeningLabel)), MemberNotNull(nameof(_frameDimenionLabel))]
    [MemberNotNull(nameof(_topOfFrameDimensionLabel)), MemberNotNull(nameof(_bulkheadDimensionLabel)), MemberNotNull(nameof(_entranceDimensionLabel))]
    public void FromModel(RoamingDrawingSettings ds)
    {
        // The flag is set first so none of the setters below triggers a save or publish. It is
        // cleared only at the very end.
        SuspendHotReload = true;
        Name = ds.Name;
        _name = ds.Name; // backing field set directly as well, so the nullability analysis is satisfied
        IsMetric = ds.IsMetric;
        CrossHairsVisible = ds.CrossHairsVisible;
        CrossHairsInfoVisible = ds.CrossHairsInfoVisible;
        NearbyCoordinatesVisible = ds.NearbyCoordinatesVisible;

        GlassVisible = ds.GlassVisible;
        GlassSizesVisible = ds.GlassSizesVisible;
        GlassLocationLabelsVisible = ds.GlassLocationLabelsVisible;
        GlassTypeLabelVisible = ds.GlassTypeLabelVisible;
        PressurePlatesVisible = ds.PressurePlatesVisible;
        FaceCoversVisible = ds.FaceCoversVisible;
        ElevationDescriptionVisible = ds.ElevationDescriptionVisible;
        AdaptorVisible = ds.AdaptorVisible;
        DoorVisible = ds.DoorVisible;
        DoorPlanViewVisible = ds.DoorPlanViewVisible;
        BackMemberVisible = ds.BackMemberVisible;
        DimensionsLabelVisible = ds.DimensionsLabelVisible;
        PanelNumberVisible = ds.PanelNumberVisible;
        FrameVisible = ds.FrameVisible;
        ConcealedFrameVisible = ds.ConcealedFrameVisible;
        StopsVisible = ds.StopsVisible;
        CaulkVisible = ds.CaulkVisible;
        InfillVisible = ds.InfillVisible;
        OperableWindowGlassVisible = ds.OperableWindowGlassVisible;
        OperableWindowSwingVisible = ds.OperableWindowSwingVisible;
        OperableWindowFrameVisible = ds.OperableWindowFrameVisible;
        ReceptorVisible = ds.ReceptorVisible;
        MuntinVisible = ds.MuntinVisible;

        GlassPlaceholderColor = ds.GlassPlaceholderColor;
        GlassAssignedColor = ds.GlassAssignedColor;
        HoverSelected = ds.HoverSelected;
        HoverDeselected = ds.HoverDeselected;
        ClickSelected = ds.ClickSelected;
        ClickDeselected = ds.ClickDeselected;

        GlassSizesColor = ds.GlassSizesColor;
        GlassLocationLabelsColor = ds.GlassLocationLabelsColor;
        GlassTypeLabelColor = ds.GlassTypeLabelColor;
        PressurePlatesColor = ds.PressurePlatesColor;
        FaceCoversColor = ds.FaceCoversColor;
        ElevationDescriptionColor = ds.ElevationDescriptionColor;
        AdaptorColor = ds.AdaptorColor;
        DoorColor = ds.DoorColor;
        DoorPlanViewColor = ds.DoorPlanViewColor;
        BackMemberColor = ds.BackMemberColor;
        DimensionsLabelColor = ds.DimensionsLabelColor;
        OverriddenDimensionColor = ds.OverriddenDimensionColor;
        PanelNumberColor = ds.PanelNumberColor;
        DrawingBackgroundColor = ds.DrawingBackgroundColor;
        FrameColor = ds.FrameColor;
        MuntinColor = ds.MuntinColor;
        ConcealedFrameColor = ds.ConcealedFrameColor;
        StopsColor = ds.StopsColor;
        CaulkColor = ds.CaulkColor;
        // An empty infill colour is loaded as white, so the infill never holds Color.Empty after
        // loading. The other colours keep whatever the model holds.
        InfillColor = ds.InfillColor.IsEmpty ? Color.White : ds.InfillColor;
        OperableWindowGlassColor = ds.OperableWindowGlassColor;
        OperableWindowFrameColor = ds.OperableWindowFrameColor;
        OperableWindowSwingColor = ds.OperableWindowSwingColor;
        ReceptorColor = ds.ReceptorColor;
        HighlightColor = ds.HighlightColor;
        GlassPattern = ds.GlassPattern;
        OperableWindowPattern = ds.OperableWindowPattern;
        // A null line type from the model falls back to a fixed series for these six entries. The
        // others below fall back to the CadLineType default value.
        GlassReflectionLineType = ds.GlassReflectionLineType ?? CadLineType.Dash;
        BackMemberLineType = ds.BackMemberLineType ?? CadLineType.SsgDash;
        DoorSwingLineType = ds.DoorSwingLineType ?? CadLineType.LongDash;
        ConcealedFrameLineType = ds.ConcealedFrameLineType ?? CadLineType.ShortDash;
        StopHiddenLineType = ds.StopHiddenLineType ?? CadLineType.SsgDash;
        OperableWindowSwingLineType = ds.OperableWindowSwingLineType ?? CadLineType.LongDash;
        // Null becomes the default value of CadLineType, not a specific series.
        FrameLineType = ds.FrameLineType ?? default;
        ReceptorLineType = ds.ReceptorLineType ?? default;
        FaceCoversLineType = ds.FaceCoversLineType ?? default;
        PressurePlatesLineType = ds.PressurePlatesLineType ?? default;
        AdaptorLineType = ds.AdaptorLineType ?? default;
        DoorPlanViewLineType = ds.DoorPlanViewLineType ?? default;
        CaulkLineType = ds.CaulkLineType ?? default;
        InfillLineType = ds.InfillLineType ?? default;
        GlassSizesLineType = ds.GlassSizesLineType ?? default;
        GlassLocationLabelsLineType = ds.GlassLocationLabelsLineType ?? default;
        GlassTypeLabelLineType = ds.GlassTypeLabelLineType ?? default;
        MuntinLineType = ds.MuntinLineType ?? default;
        OperableWindowFrameLineType = ds.OperableWindowFrameLineType ?? default;
        OperableWindowGlassLineType = ds.OperableWindowGlassLineType ?? default;
        DimensionsLabelLineType = ds.DimensionsLabelLineType ?? default;
        ElevationDescriptionLineType = ds.ElevationDescriptionLineType ?? default;
        PanelNumberLineType = ds.PanelNumberLineType ?? default;

        ElevationDescriptionFormat = ds.ElevationDescriptionFormat;
        // Setting the backing field directly as well, as for Name, satisfies the MemberNotNull
        // contract on this method.
        _elevationDescriptionFormat = ds.ElevationDescriptionFormat;
        ElevationDescriptionAlignment = ds.ElevationDescriptionAlignment;
        ShowElevationDescriptions = ds.ShowElevationDescriptions;
        // A blank font name in the model loads as the sentinel. The setter would do the same, so
        // this mapping is repeated on purpose to make it explicit.
        SelectedFont = string.IsNullOrWhiteSpace(ds.DefaultFontName) ? DefaultFontOption : ds.DefaultFontName;
        DefaultTextHeight = ds.DefaultTextHeight;
        ShowEntranceDescriptions = ds.ShowEntranceDescriptions;

        EntranceDescriptionFormat = ds.EntranceDescriptionFormat;
        _entranceDescriptionFormat = ds.EntranceDescriptionFormat;
        EntranceDescriptionAlignment = ds.EntranceDescriptionAlignment;
        DayLightOpeningLabel = ds.DayLightOpeningLabel;
        _daylightOpeningLabel = ds.DayLightOpeningLabel;
        RoughOpeningLabel = ds.RoughOpeningLabel;
        _roughOpeningLabel = ds.RoughOpeningLabel;
        FrameDimenionLabel = ds.FrameDimenionLabel;
        _frameDimenionLabel = ds.FrameDimenionLabel;
        TopOfFrameDimensionLabel = ds.TopOfFrameDimensionLabel;
        _topOfFrameDimensionLabel = ds.TopOfFrameDimensionLabel;
        BulkheadDimensionLabel = ds.BulkheadDimensionLabel;
        _bulkheadDimensionLabel = ds.BulkheadDimensionLabel;
        EntranceDimensionLabel = ds.EntranceDimensionLabel;
        _entranceDimensionLabel = ds.EntranceDimensionLabel;

        ShowLocationForAssignedLitesOnly = ds.ShowLocationForAssignedLitesOnly;
        ShowDimensionsForAssignedLitesOnly = ds.ShowDimensionsForAssignedLitesOnly;
        UseGlassTypeColorsForAssignedLites = ds.UseGlassTypeColorsForAssignedLites;

        ShowDimensionsForOverallHeight = ds.ShowDimensionsForOverallHeight;
        ShowDimensionsForRakes = ds.ShowDimensionsForRakes;
        PreferredAngleDimOffset = ds.PreferredAngleDimOffset;
        ShowDimensionsForEntrances = ds.ShowDimensionsForEntrances;
        ShowDimensionsForDayLightOpening = ds.ShowDimensionsForDayLightOpening;
        ShowDimensionsForFrame = ds.ShowDimensionsForFrame;
        ShowDimensionsForRoughOpening = ds.ShowDimensionsForRoughOpening;
        ShowDimensionsForJamb = ds.ShowDimensionsForJamb;
        ShowDimensionsForDoorJamb = ds.ShowDimensionsForDoorJamb;
        ShowDimensionsForCaulk = ds.ShowDimensionsForCaulk;
        ShowDimensionsForBulkhead = ds.ShowDimensionsForBulkhead;
        ShowHeightDimensionsForHorizontals = ds.ShowHeightDimensionsForHorizontals;
        ShowDimensionsForMidRailHeights = ds.ShowDimensionsForMidRailHeights;
        ShowMemberProfileDimensions = ds.ShowMemberProfileDimensions;
        DimensionFormat = ds.DimensionFormat;
        DimensionRounding = ds.DimensionRounding;
        ApplyDimensionRoundingToGlassLites = ds.ApplyDimensionRoundingToGlassLites;
        ShowAllDimensionsForNonRectangularGlass = ds.ShowAllDimensionsForNonRectangularGlass;
        ShowAllDimensionsForNonRectangularGlass = ds.ShowAllDimensionsForNonRectangularGlass;
        ShowOperableWindowShowLabel = ds.ShowOperableWindowShowLabel;
        ShowAnnotations = ds.ShowAnnotations;
        ShowOperableWindowPanelIndex = ds.ShowOperableWindowPanelIndex;
        ShowArchRadius = ds.ShowArchRadius;
        PrefferedRadiusAngle = ds.PrefferedRadiusAngle;
        ShowArchPoints = ds.ShowArchPoints;
        ShowDimensionsForDoorLeafDayLightOpening = ds.ShowDimensionsForDoorLeafDayLightOpening;
        StartHorizontalHeightFrom = ds.StartHorizontalHeightFrom;
        RightDimensionLayout = ds.RightDimensionLayout;

        // Hot reload is active again only after every field is loaded. A set before this point
        // publishes nothing.
        SuspendHotReload = false;
    }

    /// <summary>
    /// Dimension format choices for the dropdown.
    /// </summary>
    public IReadOnlyList<DropdownItem<DimensionFormat>> DimensionFormatOptions { get; } =
    [
        new(DimensionFormat.Decimal, "Decimal"),
        new(DimensionFormat.Fractional, "Fractional"),
        new(DimensionFormat.Architectural, "Architectural")
    ];
    /// <inheritdoc />
    public RoamingDrawingSettings ToModel()
    {
        // Only getters are read here, so suspending has no effect on the copy itself. However, the
        // reset at the end means this must not be called between the suspend and resume steps of a
        // bulk load.
        SuspendHotReload = true;
        var m = new RoamingDrawingSettings
        {
            Name = Name,
            IsMetric = IsMetric,
            CrossHairsVisible = CrossHairsVisible,
            CrossHairsInfoVisible = CrossHairsInfoVisible,
            NearbyCoordinatesVisible = NearbyCoordinatesVisible,

            GlassVisible = GlassVisible,
            GlassSizesVisible = GlassSizesVisible,
            GlassLocationLabelsVisible = GlassLocationLabelsVisible,
            GlassTypeLabelVisible = GlassTypeLabelVisible,
            PressurePlatesVisible = PressurePlatesVisible,
            FaceCoversVisible = FaceCoversVisible,
            ElevationDescriptionVisible = ElevationDescriptionVisible,
            AdaptorVisible = AdaptorVisible,
            DoorVisible = DoorVisible,
            DoorPlanViewVisible = DoorPlanViewVisible,
            BackMemberVisible = BackMemberVisible,
            DimensionsLabelVisible = DimensionsLabelVisible,
            PanelNumberVisible = PanelNumberVisible,
            FrameVisible = FrameVisible,
            ConcealedFrameVisible = ConcealedFrameVisible,
            StopsVisible = StopsVisible,
            CaulkVisible = CaulkVisible,
            InfillVisible = InfillVisible,
            OperableWindowGlassVisible = OperableWindowGlassVisible,
            OperableWindowSwingVisible = OperableWindowSwingVisible,
            OperableWindowFrameVisible = OperableWindowFrameVisible,
            ReceptorVisible = ReceptorVisible,
            MuntinVisible = MuntinVisible,

            GlassPlaceholderColor = GlassPlaceholderColor,
            GlassAssignedColor = GlassAssignedColor,
            HoverSelected = HoverSelected,
            HoverDeselected = HoverDeselected,
            ClickSelected = ClickSelected,
            ClickDeselected = ClickDeselected,

            GlassSizesColor = GlassSizesColor,
            GlassLocationLabelsColor = GlassLocationLabelsColor,
            GlassTypeLabelColor = GlassTypeLabelColor,
            PressurePlatesColor = PressurePlatesColor,
            FaceCoversColor = FaceCoversColor,
            ElevationDescriptionColor = ElevationDescriptionColor,
            AdaptorColor = AdaptorColor,
            DoorColor = DoorColor,
            DoorPlanViewColor = DoorPlanViewColor,
            BackMemberColor = BackMemberColor,
            DimensionsLabelColor = DimensionsLabelColor,
            OverriddenDimensionColor = OverriddenDimensionColor,
            PanelNumberColor = PanelNumberColor,
            DrawingBackgroundColor = DrawingBackgroundColor,
            FrameColor = FrameColor,
            MuntinColor = MuntinColor,
            ConcealedFrameColor = ConcealedFrameColor,
            StopsColor = StopsColor,
            CaulkColor = CaulkColor,
            InfillColor = InfillColor,
            OperableWindowFrameColor = OperableWindowFrameColor,
            OperableWindowSwingColor = OperableWindowSwingColor,
            OperableWindowGlassColor = OperableWindowGlassColor,
            ReceptorColor = ReceptorColor,
            HighlightColor = HighlightColor,

            GlassPattern = GlassPattern,
            OperableWindowPattern = OperableWindowPattern,

            GlassReflectionLineType = GlassReflectionLineType,
            BackMemberLineType = BackMemberLineType,
            DoorSwingLineType = DoorSwingLineType,
            ConcealedFrameLineType = ConcealedFrameLineType,
            StopHiddenLineType = StopHiddenLineType,
            OperableWindowSwingLineType = OperableWindowSwingLineType,
            FrameLineType = FrameLineType,
            ReceptorLineType = ReceptorLineType,
            FaceCoversLineType = FaceCoversLineType,
            PressurePlatesLineType = PressurePlatesLineType,
            AdaptorLineType = AdaptorLineType,
            DoorPlanViewLineType = DoorPlanViewLineType,
            CaulkLineType = CaulkLineType,
            InfillLineType = InfillLineType,
            GlassSizesLineType = GlassSizesLineType,
            GlassLocationLabelsLineType = GlassLocationLabelsLineType,
            GlassTypeLabelLineType = GlassTypeLabelLineType,
            MuntinLineType = MuntinLineType,
            OperableWindowFrameLineType = OperableWindowFrameLineType,
            OperableWindowGlassLineType = OperableWindowGlassLineType,
            DimensionsLabelLineType = DimensionsLabelLineType,
            ElevationDescriptionLineType = ElevationDescriptionLineType,
            PanelNumberLineType = PanelNumberLineType,

            ElevationDescriptionFormat = ElevationDescriptionFormat,
            ElevationDescriptionAlignment = ElevationDescriptionAlignment,
            ShowElevationDescriptions = ShowElevationDescriptions
        };

        // The sentinel is stored as null, meaning no default font. Any other name, including one
        // not in FontOptions, is stored as is.
        m.DefaultFontName = SelectedFont == DefaultFontOption ? null : SelectedFont;
        // Copied after the initializer. The order of these assignments does not matter because
        // they read only this view model's own values.
        m.DefaultTextHeight = DefaultTextHeight;
        m.ShowEntranceDescriptions = ShowEntranceDescriptions;
        m.EntranceDescriptionFormat = EntranceDescriptionFormat;
        m.EntranceDescriptionAlignment = EntranceDescriptionAlignment;
        m.DayLightOpeningLabel = DayLightOpeningLabel;
        m.RoughOpeningLabel = RoughOpeningLabel;
        m.FrameDimenionLabel = FrameDimenionLabel;
        m.TopOfFrameDimensionLabel = TopOfFrameDimensionLabel;
        m.BulkheadDimensionLabel = BulkheadDimensionLabel;
        m.EntranceDimensionLabel = EntranceDimensionLabel;
        m.ShowLocationForAssignedLitesOnly = ShowLocationForAssignedLitesOnly;
        m.ShowDimensionsForAssignedLitesOnly = ShowDimensionsForAssignedLitesOnly;
        m.UseGlassTypeColorsForAssignedLites = UseGlassTypeColorsForAssignedLites;

        m.ShowDimensionsForOverallHeight = ShowDimensionsForOverallHeight;
        m.ShowDimensionsForRakes = ShowDimensionsForRakes;
        m.PreferredAngleDimOffset = PreferredAngleDimOffset;
        m.ShowDimensionsForEntrances = ShowDimensionsForEntrances;
        m.ShowDimensionsForDayLightOpening = ShowDimensionsForDayLightOpening;
        m.ShowDimensionsForFrame = ShowDimensionsForFrame;
        m.ShowDimensionsForRoughOpening = ShowDimensionsForRoughOpening;
        m.ShowDimensionsForJamb = ShowDimensionsForJamb;
        m.ShowDimensionsForDoorJamb = ShowDimensionsForDoorJamb;
        m.ShowDimensionsForCaulk = ShowDimensionsForCaulk;
        m.ShowDimensionsForBulkhead = ShowDimensionsForBulkhead;
        m.ShowHeightDimensionsForHorizontals = ShowHeightDimensionsForHorizontals;
        m.ShowDimensionsForMidRailHeights = ShowDimensionsForMidRailHeights;
        m.ShowMemberProfileDimensions = ShowMemberProfileDimensions;
        m.DimensionFormat = DimensionFormat;
        m.DimensionRounding = DimensionRounding;
        m.ApplyDimensionRoundingToGlassLites = ApplyDimensionRoundingToGlassLites;
        m.ShowAllDimensionsForNonRectangularGlass = ShowAllDimensionsForNonRectangularGlass;
        m.ShowOperableWindowShowLabel = ShowOperableWindowShowLabel;
        m.ShowAnnotations = ShowAnnotations;
        m.ShowOperableWindowPanelIndex = ShowOperableWindowPanelIndex;
        m.ShowArchRadius = ShowArchRadius;
        m.PrefferedRadiusAngle = PrefferedRadiusAngle;
        m.ShowArchPoints = ShowArchPoints;
        m.ShowDimensionsForDoorLeafDayLightOpening = ShowDimensionsForDoorLeafDayLightOpening;
        m.StartHorizontalHeightFrom = StartHorizontalHeightFrom;
        m.RightDimensionLayout = RightDimensionLayout;
        // Always cleared, not restored, so a caller that had suspended hot reload finds it active
        // again.
        SuspendHotReload = false;

        // The caller owns the returned instance. A new one is built on every call.
        return m;
    }


    #endregion


    #region fields

    private readonly IUserSettingsService _userSettingsService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IErrorLogger _errorLogger;
    private readonly IFontService _fontService;
    private string _name;
    private bool _showDimensionsForOverallHeight;
    private bool _showDimensionsForRakes;
    private double _prefferedAngleDimOffset;
    private bool _showDimensionsForEntrances;
    private bool _showDimensionsForDayLightOpening;
    private bool _showDimensionsForFrame;
    private bool _showDimensionsForRoughOpening;
    private bool _showDimensionsForJamb;
    private bool _showDimensionsForDoorJamb;
    private bool _showDimensionsForCaulk;
    private bool _showDimensionsForBulkhead;
    private bool _showHeightDimensionsForHorizontals;
    private RightDimensionLayout _rightDimensionLayout;
    private bool _showDimensionsForMidRailHeights;
    private MemberProfileDimensionMode _showMemberProfileDimensions;
    private DimensionFormat _dimensionFormat;
    private DimensionRounding _dimensionRounding;
    private bool _applyDimensionRoundingToGlassLites;
    private bool _showAllDimensionsForNonRectangularGlass;
    private bool _showOperableWindowShowLabel;
    private bool _showOperableWindowPanelIndex;
    private bool _showAnnotations;
    private DimensionStartY _startHorizontalHeightFrom;
    private bool _showArchRadius;
    private double _prefferedRadiusAngle;
    private bool _showArchPoints;
    private bool _showDimensionsForDoorLeafDayLightOpening;
    private bool _glassVisible;
    private bool _glassSizesVisible;
    private bool _glassLocationLabelsVisible;
    private bool _glassTypesLabelVisible;
    private bool _pressurePlatesVisible;
    private bool _faceCoversVisible;
    private bool _elevationDescriptionVisible;
    private bool _adaptorVisible;
    private bool _doorVisible;
    private bool _doorPlanViewVisible;
    private bool _backMemberVisible;
    private bool _dimensionLabelVisible;
    private bool _panelNumberVisible;
    private bool _frameVisible;
    private bool _concealedFrameVisible;
    private bool _stopsVisible;
    private bool _caulkVisible;
    private bool _infillVisible;
    private bool _operableWindowGlassVisible;
    private bool _operableWindowFrameVisible;
    private bool _operableWindowSwingVisible;
    private bool _receptorVisible;
    private bool _muntinVisible;
    private Color? _glassPlaceholderColor;
    private Color? _glassAssignedColor;
    private Color? _hoverSelected;
    private Color? _hoverDeselected;
    private Color? _clickSelected;
    private Color? _clickDeselected;
    private Color _glassSizesColor;
    private Color _glassLocationLabelsColor;
    private Color _glassTypeLabelColor;
    private Color _pressurePlatesColor;
    private Color _faceCoversColor;
    private Color _elevationDescriptionColor;
    private Color _adaptorColor;
    private Color _doorColor;
    private Color _doorPlanViewColor;
    private Color _backMemberColor;
    private Color _dimensionLabelColor;
    private Color _overriddenDimensionColor;
    private Color _panelNumberColor;
    private Color _drawingBackgroundColor;
    private Color _frameColor;
    private Color _muntinColor;
    private Color _consealedFrameColor;
    private Color _stopsColor;
    private Color _caulkColor;
    private Color _infillColor;
    private Color _operableWindowGlassColor;
    private Color _operableWindowFrameColor;
    private Color _operableWindowSwingColor;
    private Color _receptorColor;
    private Color _highlightColor;
    private FillPatterns _glassPattern;
    private FillPatterns _operableWindowPattern;
    private CadLineType _glassReflectionLineType;
    private CadLineType _backMemberLineType;
    private CadLineType _doorSwingLineType;
    private CadLineType _concealedFrameLineType;
    private CadLineType _stopHiddenLineType;
    private CadLineType _operableWindowSwingLineType;
    private CadLineType _frameLineType;
    private CadLineType _receptorLineType;
    private CadLineType _faceCoversLineType;
    private CadLineType _pressurePlatesLineType;
    private CadLineType _adaptorLineType;
    private CadLineType _doorPlanViewLineType;
    private CadLineType _caulkLineType;
    private CadLineType _infillLineType;
    private CadLineType _glassSizesLineType;
    private CadLineType _glassLocationLabelsLineType;
    private CadLineType _glassTypeLabelLineType;
    private CadLineType _muntinLineType;
    private CadLineType _operableWindowFrameLineType;
    private CadLineType _operableWindowGlassLineType;
    private CadLineType _dimensionsLabelLineType;
    private CadLineType _elevationDescriptionLineType;
    private CadLineType _panelNumberLineType;
    private string _elevationDescriptionFormat;
    private ElevationDescriptionAlignment _elevationDescriptionAlignment;
    private bool _showElevationDescriptions;
    private bool _showEntranceDescriptions;
    private double? _defaultTextHeight;
    private string _entranceDescriptionFormat;
    private EntranceDescriptionAlignment _entranceDescriptionAlignment;
    private string _daylightOpeningLabel;
    private string _roughOpeningLabel;
    private string _frameDimenionLabel;
    private string _topOfFrameDimensionLabel;
    private string _bulkheadDimensionLabel;
    private string _entranceDimensionLabel;
    private bool _showLocationForAssignedLitesOnly;
    private bool _showDimensionsForAssignedLitesOnly;
    private bool _useGlassTypeColorsForAssignedLites;
    private bool _isMetric;
    private bool _crossHairsVisible;
    private bool _crossHairsInfoVisible;
    private bool _nearbyCoordinatesVisible;
    /// <summary>
    /// Starts at the sentinel so SelectedFont is never null before FromModel runs.
    /// </summary>
    private string _selectedFont = DefaultFontOption;

    #endregion
}
