/*
 * Drives the splice tool tab of the elevation editor. The user picks a splice type, chooses what
 * to splice by clicking in the drawing or by typing indexes and a position, and then adds a
 * SpliceCommand to the active elevation or replaces one. Each splice type installs one selection
 * drawing behaviour, and its change events feed SelectedVerticals, SelectedHorizontals or
 * RelativeLocations. A shared HighlightPointsBehavior draws preview lines at Position.
 * SelectionText and the index lists rewrite each other, and the selectionIsChanging flag guards
 * that exchange. Selecting a type relies on Activate having already created the highlight
 * behaviour, because activation clears its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.Editor;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Splice;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice
{
    /// <summary>
    /// RegionManager and WindowManager come from the two aware interfaces and are assigned through
    /// their properties after construction. Cancel and AddSplice use RegionManager to navigate back
    /// to the splice tab view, so it must be set before either runs.
    /// </summary>
    public class SpliceToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        /// <summary>
        /// Marker index meaning every vertical or every horizontal row. A command whose Selection
        /// holds just this value applies to all of them. The command builders collapse a full
        /// selection to this marker, and OnNavigatedTo tests for the same value as the literal -1.
        /// </summary>
        private const int ALL_ROWS = -1;
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        /// <summary>
        /// Backs SelectedSpliceType. It holds one of the four SPLICE_TYPE strings, or null after
        /// Deactivate clears it without running the setter.
        /// </summary>
        private string _selectedCommandName;
        private double _position;
        /// <summary>
        /// Backs SelectedVerticals. These are vertical numbers as matched against
        /// MetaVertical.VerticalNumber in AddHightlightPoints.
        /// </summary>
        private List<int> _selectedIndexes;
        private List<int> _selectedHorizontals;
        private string _selectionText;
        private Vendor _vendor;
        private bool _isBusy;
        private bool _editMode;
        private bool _usePosition;
        /// <summary>
        /// The one selection behaviour currently registered with the drawing service, or null.
        /// There is never more than one, because ActivateBehaviorForSelectedCommand returns early
        /// while this is set and DeactivateBehaviorForCommand clears it after removing the
        /// behaviour.
        /// </summary>
        private DrawingSelectionBehavior activeSelectionBehavior;
        private IEnumerable<string> _availableCommands = new List<string>();

        public SpliceToolTabAddViewModel(IAppService appService,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _drawingBehaviorsService = drawingBehaviorsService;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// These strings are both the text shown in AvailableCommands and the keys that every
        /// branch in this class compares SelectedSpliceType against, so changing one changes both
        /// the label and the matching.
        /// </summary>
        public static string SPLICE_TYPE_VERTICAL = "Verticals";
        public static string SPLICE_TYPE_HEAD_SILL = "Head and Sill";
        public static string SPLICE_TYPE_CONTINUOUS_HEAD_SILL = "Receptors / Sub Sill";
        public static string SPLICE_TYPE_HORIZTONAL_PLATE_COVER = "Horizontals";

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        public IEnumerable<string> AvailableCommands
        {
            get => _availableCommands;
            set => SetProperty(ref _availableCommands, value);
        }

        /// <summary>
        /// Changing the type first tears down the current selection behaviour, then stores the new
        /// name, then builds the behaviour for the new type. Setting it also refreshes the preview
        /// lines and, for horizontals, re-applies the typed row text to the new behaviour.
        /// </summary>
        public string SelectedSpliceType
        {
            get => _selectedCommandName;
            set
            {
                DeactivateBehaviorForCommand();
                SetProperty(ref _selectedCommandName, value);
                // Head/sill and receptor types in position mode get no clickable behaviour. For
                // example, "Head and Sill" with UsePosition true skips activation, while "Head and
                // Sill" with UsePosition false or "Verticals" in either mode activates one.
                // EditMode is passed so the new behaviour can restore the command being edited.
                if ((SelectedSpliceType != SPLICE_TYPE_HEAD_SILL && SelectedSpliceType != SPLICE_TYPE_CONTINUOUS_HEAD_SILL) || !UsePosition)
                    ActivateBehaviorForSelectedCommand(EditMode);
                AddHightlightPoints();
                if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
                    UpdateSelectedHorizontalRows();
            }
        }

        /// <summary>
        /// Position is the splice height or offset typed by the user. Every change redraws the
        /// preview lines and forwards the value to an active horizontal behaviour. AddSplice and
        /// Cancel reset it to 0, which also clears the preview because AddHightlightPoints draws
        /// only when Position &gt; 0.
        /// </summary>
        public double Position
        {
            get => _position;
            set
            {
                SetProperty(ref _position, value);
                AddHightlightPoints();
                UpdatePosition();
            }
        }

        /// <summary>
        /// Only the horizontal plate/cover type shows a position marker inside its selection
        /// behaviour. Other types return at once, and a missing or different behaviour is ignored.
        /// </summary>
        private void UpdatePosition()
        {

            if (SelectedSpliceType != SPLICE_TYPE_HORIZTONAL_PLATE_COVER) return;
            // The pattern binds only when the active behaviour is a
            // HorizontalSelectionDrawingBehavior, so a vertical or location behaviour is left
            // untouched.
            if (activeSelectionBehavior as HorizontalSelectionDrawingBehavior is HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior)
            {
                horizontalSelectionDrawingBehavior.Position = Position;
                horizontalSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
            }
        }

        /// <summary>
        /// Set from the vertical behaviour's change event or from UpdateSelectedVerticals. When the
        /// change comes from the drawing, the flag is clear and the text box is rewritten. When it
        /// comes from the text, the flag is set and the text is not rewritten a second time.
        /// </summary>
        public List<int> SelectedVerticals
        {
            get => _selectedIndexes;
            set
            {
                SetProperty(ref _selectedIndexes, value);
                RaisePropertyChanged(nameof(SelectionText));
                AddHightlightPoints();
                if (!this.selectionIsChanging)
                {
                    UpdateSelectionText();
                }
            }
        }

        /// <summary>
        /// Same flow as SelectedVerticals, but for horizontal row indexes. It is fed by
        /// OnSelectedRowChanged or by UpdateSelectedHorizontalRows.
        /// </summary>
        public List<int> SelectedHorizontals
        {
            get => _selectedHorizontals;
            set
            {
                SetProperty(ref _selectedHorizontals, value);
                RaisePropertyChanged(nameof(SelectionText));
                AddHightlightPoints();
                if (!this.selectionIsChanging)
                {
                    UpdateSelectionText();
                }
            }
        }

        /// <summary>
        /// Typed text is parsed back into the selection only when the change did not come from
        /// UpdateSelectionText. That flag breaks the loop of text rewriting list, then list
        /// rewriting text. Text typed for Head and Sill or Receptors types is stored but never
        /// parsed.
        /// </summary>
        public string SelectionText
        {
            get => _selectionText;
            set
            {
                SetProperty(ref _selectionText, value);
                if (!this.selectionIsChanging)
                {
                    if (this.SelectedSpliceType == SPLICE_TYPE_VERTICAL)
                        this.UpdateSelectedVerticals();
                    else if (this.SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
                        this.UpdateSelectedHorizontalRows();
                }
            }
        }

        /// <summary>
        /// Parses comma separated row indexes, drops those past the last row, stores them and
        /// pushes them to the horizontal behaviour. The flag stays set throughout, so
        /// SelectedHorizontals does not rewrite the text. A parse failure is logged without
        /// rethrowing, and the finally block always clears the flag.
        /// </summary>
        private void UpdateSelectedHorizontalRows()
        {
            try
            {
                selectionIsChanging = true;
                if (SelectionText is not null)
                {
                    List<int> SelectedRows = new();
                    // Empty entries from doubled or trailing commas are removed before parsing.
                    // For example, "0,,2," becomes ["0","2"]. Any other non-numeric entry makes
                    // int.Parse throw, which the catch below logs.
                    List<string> stringList = SelectionText.Split(',').ToList();
                    stringList.RemoveAll(item => item == "");
                    SelectedRows = stringList.Select(int.Parse).ToList();
                    
                    if (ElevationMetadata is not null)
                    {
                        // This is the highest valid row index. With 3 rows, rows = 2, and text
                        // "0,2,5" keeps [0,2]. Negative values are not removed by this filter.
                        var rows = ElevationMetadata.HorizontalRows.Count - 1;

                        SelectedRows.RemoveAll(i => i > rows);
                    }

                    this.SelectedHorizontals = SelectedRows;
                    if (activeSelectionBehavior as HorizontalSelectionDrawingBehavior is HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior)
                    {
                        // When as many rows are selected as the behaviour has row regions, the
                        // behaviour's own select-all is used. Otherwise the exact list is applied.
                        if(horizontalSelectionDrawingBehavior.RowRegions.Count == SelectedRows.Count)
                        {
                            horizontalSelectionDrawingBehavior.SelectAllRows();
                        } else
                        {
                            horizontalSelectionDrawingBehavior.SetSelectedRows(SelectedHorizontals);
                        }

                        // In position mode the behaviour shows the Position marker and hides the
                        // sill snap points. In location mode it shows sill snap points for
                        // clicking instead.
                        if (_usePosition)
                        {
                            horizontalSelectionDrawingBehavior.Position = Position;
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = false;
                        }
                        else
                        {
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = true;
                        }
                        horizontalSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
                    }
                }
            } catch (Exception ex)
            {
                // The false flag is passed on a parse or behaviour error, unlike the true passed
                // by the Activate, Deactivate and AddSplice handlers. The user's text stays as
                // typed.
                _errorLogger.Catch(ex, false);
            }
            finally
            {
                selectionIsChanging = false;
            }
        }

        /// <summary>
        /// Set while one side of the text/list pair is being written from the other. Every setter
        /// that could start the reverse update checks it first.
        /// </summary>
        private bool selectionIsChanging { get; set; }
        /// <summary>
        /// Rebuilds the text box from the current index list for the vertical or horizontal type.
        /// It leaves the text unchanged for the other types. A null list or missing metadata yields
        /// an empty string. Setting SelectionText here does not reparse it, because the flag is
        /// already set.
        /// </summary>
        private void UpdateSelectionText()
        {
            selectionIsChanging = true;
            if (this.SelectedSpliceType == SPLICE_TYPE_VERTICAL)
            {
                if (this.SelectedVerticals is null || this.ElevationMetadata is null)
                {
                    this.SelectionText = string.Empty;
                }
                else
                {
                    // A list holding only ALL_ROWS is expanded in place by appending every
                    // vertical index from 0 to Verticals.Count − 1 before the text is joined.
                    if(SelectedVerticals.Count == 1 && SelectedVerticals.FirstOrDefault()== ALL_ROWS)
                    {
                        for (int i = 0; i < ElevationMetadata.Verticals.Count; i++)
                        {
                            SelectedVerticals.Add(i);
                        }
                    }
                    this.SelectionText = this.SelectedVerticals is null ? null : string.Join(",", this.SelectedVerticals);
                        
                }
            }
            else if (this.SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
            {
                if (this.SelectedHorizontals is null || this.ElevationMetadata is null)
                {
                    this.SelectionText = string.Empty;
                }
                else
                {
                    if (SelectedHorizontals.Count == 1 && SelectedHorizontals.FirstOrDefault() == ALL_ROWS)
                    {
                        // The upper bound here is HorizontalRows.Count − 1. For example, with 4
                        // rows, q = 3 and indexes 0, 1 and 2 are appended to the list holding the
                        // marker.
                        for (int i = 0, q = ElevationMetadata.HorizontalRows.Count - 1; i < q; i++)
                        {
                            SelectedHorizontals.Add(i);
                        }
                    }

                    this.SelectionText = this.SelectedHorizontals is null ? null : string.Join(",", this.SelectedHorizontals);
                }
            }
            selectionIsChanging = false;
        }

        /// <summary>
        /// Parses the typed vertical indexes, drops those past the last vertical, stores them and
        /// selects them in the vertical behaviour. There is no catch here, so an int.Parse failure
        /// propagates to whoever set SelectionText. The finally block still clears the flag.
        /// </summary>
        private void UpdateSelectedVerticals()
        {
            selectionIsChanging = true;
            try
            {
                if (SelectionText is not null)
                {
                    var stringList = this.SelectionText.Split(',').ToList();
                    stringList.RemoveAll(item => item == "");
                    var list = stringList.Select(int.Parse).ToList();
                    if (this.ElevationMetadata is not null)
                    {
                        var verticals = this.ElevationMetadata.Verticals.Count - 1;
                        list.RemoveAll(i => i > verticals);
                    }

                    this.SelectedVerticals = list;
                    // Writes the cleaned list back so the text box shows what was kept. For
                    // example, with 5 verticals, "3,,1,9" becomes "3,1". The flag is set, so this
                    // assignment does not parse again.
                    this.SelectionText = string.Join(",", list);
                    if (activeSelectionBehavior as VerticalSelectionDrawingBehavior is VerticalSelectionDrawingBehavior verticalSelectionDrawingBehavior)
                    {
                        verticalSelectionDrawingBehavior.SelectVerticalsFromList(SelectedVerticals);
                        verticalSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
                    }
                }
            }
            finally
            {
                selectionIsChanging = false;
            }
        }

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool EditMode
        {
            get => _editMode;
            set => SetProperty(ref _editMode, value);
        }

        /// <summary>
        /// While true, UsePosition stores its value and skips swapping behaviours. OnNavigatedTo
        /// sets it around restoring an edited command's mode, so the behaviour is built once,
        /// later, by the SelectedSpliceType setter.
        /// </summary>
        public bool IsInitilizing { get; set; }
        /// <summary>
        /// Switches between splicing at a typed Position and splicing at locations clicked in the
        /// drawing. For head/sill and receptor types, the clicking behaviour is removed and rebuilt
        /// only when position mode is off. For horizontals, the same behaviour stays and only its
        /// sill snap points and position marker change.
        /// </summary>
        public bool UsePosition
        {
            get => _usePosition;
            set
            {
                SetProperty(ref _usePosition, value);
                if (IsInitilizing)
                {
                    // Dont want to try to deactivate behaviors while initilizing.
                    return;
                }

                // In position mode no behaviour is re-created, so the user works only through
                // Position and the preview lines that AddHightlightPoints draws.
                if (SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL)
                {
                    DeactivateBehaviorForCommand();
                    if (!_usePosition)
                    {
                        ActivateContinuousHeadSillSelectionMode(EditMode);
                        
                    }
                    
                }
                else if (SelectedSpliceType == SPLICE_TYPE_HEAD_SILL)
                {
                    DeactivateBehaviorForCommand();
                    if (!_usePosition)
                    {
                        this.ActivateHorizontalBackMemberSelectionMode(EditMode);
                    }
                    
                }
                else if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
                {
                    // The horizontal behaviour is kept across the mode switch. This way its row
                    // selection survives, and only what it displays changes.
                    if (activeSelectionBehavior as HorizontalSelectionDrawingBehavior is HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior)
                    {
                        if (_usePosition)
                        {
                            horizontalSelectionDrawingBehavior.Position = Position;
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = false;
                        }
                        else
                        {
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = true;
                        }
                    }
                }
                AddHightlightPoints();
            }
        }

        private IList<RelativeLocation> _relativeLocations;
        /// <summary>
        /// These are the clicked splice locations, reported by the location or horizontal
        /// behaviours through OnSelectedLocationsChanged. The setter raises CanExecuteChanged
        /// because AddSpliceCommand does not observe this property.
        /// </summary>
        public IList<RelativeLocation> RelativeLocations
        {
            get => _relativeLocations;
            set
            {
                SetProperty(ref _relativeLocations, value);
                AddSpliceCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _fsHasHeadReceptor;
        public bool FSHasHeadReceptor
        {
            get => _fsHasHeadReceptor;
            set => SetProperty(ref _fsHasHeadReceptor, value);
        }

        private bool _fsHasSillReceptor;
        public bool FSHasSillReceptor
        {
            get => _fsHasSillReceptor;
            set => SetProperty(ref _fsHasSillReceptor, value);
        }

        private bool _continuousHeadIsChecked;
        /// <summary>
        /// Turns head receptor snap points on or off in a clicking behaviour and re-marks the
        /// stored locations so they stay shown as selected. In position mode, or with no location
        /// behaviour, it only redraws the preview lines, which depend on this flag.
        /// </summary>
        public bool ContinuousHeadIsChecked
        {
            get => _continuousHeadIsChecked;
            set
            {
                SetProperty(ref _continuousHeadIsChecked, value);
                AddSpliceCommand.RaiseCanExecuteChanged();

                if (activeSelectionBehavior as SpliceLocationSelectionDrawingBehavior is SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior && !UsePosition)
                {
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtHead = value;
                    spliceLocationSelectionDrawingBehavior.HighlightSelectableEntities();
                    // A null location list is replaced by an empty one, which also re-evaluates
                    // AddSpliceCommand through the RelativeLocations setter.
                    if (RelativeLocations is null)
                    {
                        RelativeLocations = new List<RelativeLocation>();
                    }
                    else
                    {
                        // Snap points are rebuilt when the head visibility changes, so each stored
                        // location is matched back to its snap point by RelativeLocation equality
                        // and marked selected.
                        foreach (var location in RelativeLocations)
                        {
                            var matchingSnapPoints = spliceLocationSelectionDrawingBehavior.SnapPoints.Where(sp => sp.RelativeLocation == location);

                            if (matchingSnapPoints.Any())
                            {
                                foreach (var snapPoint in matchingSnapPoints)
                                {
                                    snapPoint.IsSelected = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    AddHightlightPoints();
                }
            }
        }

        private bool _continuousSillIsChecked;
        /// <summary>
        /// Mirrors ContinuousHeadIsChecked but toggles the sill snap points. Both flags feed
        /// CanAddSplice, the preview lines and the Selection of head/sill and receptor commands.
        /// </summary>
        public bool ContinuousSillIsChecked
        {
            get => _continuousSillIsChecked;
            set
            {
                SetProperty(ref _continuousSillIsChecked, value);
                AddSpliceCommand.RaiseCanExecuteChanged();

                if (activeSelectionBehavior as SpliceLocationSelectionDrawingBehavior is SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior && !UsePosition)
                {
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtSill = value;
                    spliceLocationSelectionDrawingBehavior.HighlightSelectableEntities();

                    if (RelativeLocations is null)
                    {
                        RelativeLocations = new List<RelativeLocation>();
                    }
                    else
                    {
                        foreach (var location in RelativeLocations)
                        {
                            var matchingSnapPoints = spliceLocationSelectionDrawingBehavior.SnapPoints.Where(sp => sp.RelativeLocation == location);

                            if (matchingSnapPoints.Any())
                            {
                                foreach (var snapPoint in matchingSnapPoints)
                                {
                                    snapPoint.IsSelected = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    AddHightlightPoints();
                }
            }
        }

        private bool hasFaceCovers;
        public bool HasFaceCovers
        {
            get => this.hasFaceCovers;
            set => SetProperty(ref this.hasFaceCovers, value);
        }

        private bool hasPressurePlates;
        public bool HasPressurePlates
        {
            get => this.hasPressurePlates;
            set => SetProperty(ref this.hasPressurePlates, value);
        }

        private bool _hasGlazingAdaptor;
        public bool HasGlazingAdaptor
        {
            get => _hasGlazingAdaptor;
            set => SetProperty(ref _hasGlazingAdaptor, value);
        }

        private bool? _spliceFaceCovers;
        /// <summary>
        /// These splice flags are nullable so they can hold a value copied from CommandInEdit
        /// through the null-conditional operator. A new splice sets SpliceFaceCovers and
        /// SplicePressurePlates to true, while SpliceBackMembers starts unset.
        /// </summary>
        public bool? SpliceFaceCovers
        {
            get => _spliceFaceCovers;
            set => SetProperty(ref _spliceFaceCovers, value);
        }

        private bool? _splicePressurePlates;
        public bool? SplicePressurePlates
        {
            get => _splicePressurePlates;
            set => SetProperty(ref _splicePressurePlates, value);
        }

        private bool? _spliceBackMembers;
        public bool? SpliceBackMembers
        {
            get => _spliceBackMembers;
            set => SetProperty(ref _spliceBackMembers, value);
        }

        private bool _spliceGlassAdapter;
        public bool SpliceGlazingAdaptor
        {
            get => _spliceGlassAdapter;
            set => SetProperty(ref _spliceGlassAdapter, value);
        }

        /// <summary>
        /// The command being edited, or null for a new splice. AddSplice looks up its Id to find
        /// which elevation command to replace, and clears it after a successful edit.
        /// </summary>
        public SpliceCommand CommandInEdit { get; set; }

        /// <summary>
        /// Reads framing system capabilities into the visible flags. An EditSpliceCommandRequest
        /// restores the edited command's type, mode, selection and locations into both the
        /// properties and the active behaviour. Without one, it sets defaults for a new splice. The
        /// order of assignments inside each branch matters, because several setters build
        /// behaviours.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            var request = navigationContext.Parameters["request"];

            if (ActiveElevation is null)
            {
                throw new InvalidOperationException($"{nameof(ActiveElevation)} must not be null when navigating to {nameof(SpliceToolTabAddViewModel)}");
            }

            var fs = this.ActiveElevation.FramingSystem;

            if (fs is not null)
            {
                this.FSHasHeadReceptor = fs.HasContinuousHead;
                this.FSHasSillReceptor = fs.HasContinuousSill;
                this.HasFaceCovers = fs.HasFaceCovers;
                this.HasPressurePlates = fs.HasPressurePlates;
                // A glazing adaptor is offered when either adaptor allowance is above zero, or
                // when any standard or SSG glazing option has an interior or exterior adaptor.
                this.HasGlazingAdaptor = fs.HorizontalAdaptorATD > 0
                                         || fs.VerticalAdatporATD > 0
                                         || fs.GlazingOptions.Any(go => go.InteriorAdaptor != null || go.ExteriorAdaptor != null)
                                         || fs.SsgGlazingOptions.Any(go => go.InteriorAdaptor != null || go.ExteriorAdaptor != null);
            }

            if (request is EditSpliceCommandRequest editSpliceCommandRequest)
            {
                this.EditMode = true;
                this.CommandInEdit = editSpliceCommandRequest.SpliceCommand;
                SpliceFaceCovers = this.CommandInEdit.SpliceFaceCovers;
                SplicePressurePlates = this.CommandInEdit.SplicePressurePlates;
                SpliceGlazingAdaptor = this.CommandInEdit.SpliceGlazingAdaptor;
                // Setting SelectedSpliceType first builds the vertical behaviour, which selects
                // every vertical. The stored selection is applied afterwards, unless it is the
                // all-verticals marker, in which case the select-all result is kept.
                if (CommandInEdit.Type == SpliceType.Vertical)
                {
                    SelectedSpliceType = AvailableCommands.FirstOrDefault(s => s == SPLICE_TYPE_VERTICAL);
                    this.Position = this.CommandInEdit.SplicePosition;

                    if (!CommandInEdit.Selection.Contains(-1))
                    {
                        SelectedVerticals = CommandInEdit.Selection;
                        if (activeSelectionBehavior as VerticalSelectionDrawingBehavior is VerticalSelectionDrawingBehavior verticalSelectionDrawingBehavior)
                        {
                            verticalSelectionDrawingBehavior.SelectVerticalsFromList(SelectedVerticals);
                        }
                    }
                }
                else if (CommandInEdit.Type == SpliceType.Horizontal)
                {
                    // The rows are set before the type, so
                    // ActivateHorizontalFaceCoverAndPressurePlateSelectionMode, which runs in edit
                    // mode, can apply them through SetSelectedRows when the setter builds the
                    // behaviour.
                    SelectedHorizontals = CommandInEdit.Selection.ToList();
                     
                    SelectedSpliceType = AvailableCommands.FirstOrDefault(s => s == SPLICE_TYPE_HORIZTONAL_PLATE_COVER);
                    HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior = null;
                    if (activeSelectionBehavior as HorizontalSelectionDrawingBehavior is HorizontalSelectionDrawingBehavior h)
                    {
                        horizontalSelectionDrawingBehavior = h;
                    }
                    if (horizontalSelectionDrawingBehavior is not null)
                    {
                        horizontalSelectionDrawingBehavior.SetSelectedRows(SelectedHorizontals);
                        // IsInitilizing keeps the UsePosition setter from swapping behaviours
                        // here. The horizontal behaviour just built stays, and the mode is then
                        // applied to it directly below.
                        IsInitilizing = true;
                        UsePosition = CommandInEdit.UsePosition;
                        IsInitilizing = false;
                        if (CommandInEdit.UsePosition)
                        {
                            horizontalSelectionDrawingBehavior.Position = CommandInEdit.SplicePosition;
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = false;
                            Position = CommandInEdit.SplicePosition;
                        }
                        else
                        {
                            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = true;
                            // In location mode the saved locations are restored to
                            // RelativeLocations and their snap points are marked selected, so the
                            // user sees what the command splices.
                            RelativeLocations = CommandInEdit.RelativeLocations;
                            foreach(var location in CommandInEdit.RelativeLocations)
                            {
                                var matchingSnapPoints = horizontalSelectionDrawingBehavior?.SnapPoints.Where(sp => sp.RelativeLocation == location);

                                if (matchingSnapPoints is not null && matchingSnapPoints.Any())
                                {
                                    foreach (var snapPoint in matchingSnapPoints)
                                    {
                                        snapPoint.IsSelected = true;
                                    }
                                }
                            }
                        }
                        
                        horizontalSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
                    }
                }
                else if (CommandInEdit.Type == SpliceType.SillHead)
                {
                    // The mode is restored before the type is chosen. That way the
                    // SelectedSpliceType setter builds a clicking behaviour only when the command
                    // was saved in location mode.
                    this.IsInitilizing = true;
                    this.UsePosition = CommandInEdit.UsePosition;
                    this.IsInitilizing = false;
                    SelectedSpliceType = AvailableCommands.FirstOrDefault(s => s == SPLICE_TYPE_HEAD_SILL);
                    // The head and sill choices are stored in Selection as HorizontalMetaGroupType
                    // values, so they are recovered by testing for those values.
                    this.ContinuousSillIsChecked = CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousSill);
                    this.ContinuousHeadIsChecked = CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousHead);

                    if (this.UsePosition)
                    {
                        this.Position = this.CommandInEdit.SplicePosition;
                    }
                    else
                    {
                        if (activeSelectionBehavior as SpliceLocationSelectionDrawingBehavior is SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior && !UsePosition)
                        {
                            this.RelativeLocations = this.CommandInEdit.RelativeLocations;
                            if(RelativeLocations is not null)
                            {
                                foreach (var location in RelativeLocations)
                                {
                                    var matchingSnapPoints = spliceLocationSelectionDrawingBehavior?.SnapPoints.Where(sp => sp.RelativeLocation == location);

                                    if (matchingSnapPoints is not null && matchingSnapPoints.Any())
                                    {
                                        foreach (var snapPoint in matchingSnapPoints)
                                        {
                                            snapPoint.IsSelected = true;
                                        }
                                    }
                                }
                            }
                            spliceLocationSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
                        }
                    }
                }
                else if (CommandInEdit.Type == SpliceType.Receptor)
                {
                    // Same restore sequence as the head/sill branch, for receptor commands.
                    this.IsInitilizing = true;
                    this.UsePosition = CommandInEdit.UsePosition;
                    this.IsInitilizing = false;
                    SelectedSpliceType = AvailableCommands.FirstOrDefault(s => s == SPLICE_TYPE_CONTINUOUS_HEAD_SILL);
                    this.ContinuousSillIsChecked = CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousSill);
                    this.ContinuousHeadIsChecked = CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousHead);

                    if (this.UsePosition)
                    {
                        this.Position = this.CommandInEdit.SplicePosition;
                    }
                    else
                    {
                        if (activeSelectionBehavior as SpliceLocationSelectionDrawingBehavior is SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior && !UsePosition)
                        {
                            this.RelativeLocations = this.CommandInEdit.RelativeLocations;
                            if (RelativeLocations is not null)
                            {
                                foreach (var location in RelativeLocations)
                                {
                                    var matchingSnapPoints = spliceLocationSelectionDrawingBehavior?.SnapPoints.Where(sp => sp.RelativeLocation == location);

                                    if (matchingSnapPoints is not null && matchingSnapPoints.Any())
                                    {
                                        foreach (var snapPoint in matchingSnapPoints)
                                        {
                                            snapPoint.IsSelected = true;
                                        }
                                    }
                                }
                            }
                            spliceLocationSelectionDrawingBehavior?.ActiveDrawing?.Invalidate();
                        }
                    }
                }
            }
            else
            {
                // A new splice starts with face covers and pressure plates set to be spliced. For
                // horizontals, every row starts selected if a horizontal behaviour already exists.
                this.EditMode = false;
                SpliceFaceCovers = true;
                SplicePressurePlates = true;
                if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
                {
                    if (activeSelectionBehavior as HorizontalSelectionDrawingBehavior is HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior)
                    {
                        horizontalSelectionDrawingBehavior?.SelectAllRows();
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the tab becomes active. It loads the job's vendor once and caches it on the
        /// job, creates and registers the highlight behaviour, then builds the list of splice
        /// types. Because it is async void, callers do not wait for it, and errors are logged
        /// rather than thrown.
        /// </summary>
        public override async void Activate()
        {
            try
            {
                base.Activate();
                HintMessage = "Left click to select/deselect the verticals/horizontals which you want to splice.";
                if (this._appService.Job is not null)
                {
                    if (_appService.Job.Vendor is null)
                    {
                        // The vendor is fetched by VendorId only when the job has none, and stored
                        // back on the job so later activations reuse it.
                        Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                        _appService.Job.Vendor = Vendor;
                    }
                    else
                    {
                        Vendor = _appService.Job.Vendor;
                    }
                }
                // The highlight behaviour must exist before UpdateAvailableCommands runs, because
                // activating a selection behaviour clears its points.
                this.HighlightPointsBehavior = new(HighlightPointsBehavior.HighlightMode.HorizontalLines);
                this._drawingBehaviorsService.AddBehavior(HighlightPointsBehavior);

                this.UpdateAvailableCommands();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error while activating Splice Tool Tab", ex), true);
            }
        }

        /// <summary>
        /// Removes the highlight and selection behaviours and resets the selections, locations and
        /// position. UsePosition and SelectedSpliceType are written through their backing fields,
        /// so their setters do not rebuild behaviours during teardown.
        /// </summary>
        public override async void Deactivate()
        {
            try
            {
                base.Deactivate();
                if (this.HighlightPointsBehavior is not null)
                    this._drawingBehaviorsService.RemoveBehavior(this.HighlightPointsBehavior);
                DeactivateBehaviorForCommand();
                RelativeLocations = new List<RelativeLocation>();
                SelectedVerticals = new List<int>();
                SelectedHorizontals = new List<int>();
                Position = 0;
                SetProperty(ref _usePosition, false, nameof(UsePosition));
                SetProperty(ref _selectedCommandName, null, nameof(SelectedSpliceType));
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error while deactivating Splice Tool Tab", ex), true);
            }
        }

        /// <summary>
        /// Any change of elevation abandons the current splice and returns to the splice tab view,
        /// since indexes and locations belong to the old elevation.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            this.Cancel();
        }

        public HighlightPointsBehavior HighlightPointsBehavior { get; set; }

        /// <summary>
        /// Builds the selection behaviour for the current type only when none is active. Callers
        /// therefore deactivate first, as UpdateAvailableCommands does. For head/sill and receptor
        /// types in position mode, no behaviour is built; only the highlight mode is switched to
        /// vertical lines.
        /// </summary>
        private void ActivateBehaviorForSelectedCommand(bool isEditMode = false)
        {
            if (activeSelectionBehavior is not null)
            {
                return;
            }

            this.HighlightPointsBehavior.Points.Clear();

            if (SelectedSpliceType == SPLICE_TYPE_VERTICAL)
            {
                ActivateVerticalSelectionMode(isEditMode);
            }
            else if (SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL)
            {

                if(UsePosition)
                {
                    this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.VerticalLines;
                }
                else
                {
                    this.ActivateContinuousHeadSillSelectionMode(isEditMode);
                }
            }
            else if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
            {
                ActivateHorizontalFaceCoverAndPressurePlateSelectionMode(isEditMode);
            }
            else if (SelectedSpliceType == SPLICE_TYPE_HEAD_SILL)
            {
                if (UsePosition)
                {
                    this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.VerticalLines;
                }
                else
                {
                    this.ActivateHorizontalBackMemberSelectionMode(isEditMode);
                }
            }
        }

        /// <summary>
        /// Installs a location behaviour for head and sill back members. Both the elevation and its
        /// metadata must exist, otherwise it throws. It clears previously clicked locations and
        /// shows snap points only where the head or sill box is ticked.
        /// </summary>
        private void ActivateHorizontalBackMemberSelectionMode(bool isEditMode)
        {
            if(ActiveElevation is null)
            {
                throw new InvalidOperationException($"{nameof(ActivateHorizontalBackMemberSelectionMode)}() must not be called while ActiveElevation is null");
            }

            if(ElevationMetadata is null)
            {
                throw new InvalidOperationException($"{nameof(ActivateHorizontalBackMemberSelectionMode)}() must not be called while ElevationMetadata is null");
            }

            this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.VerticalLines;
            // It is constructed with true here, while the receptor selection mode passes false.
            SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior = new (true);
            RelativeLocations = new List<RelativeLocation>();
            spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtHead = ContinuousHeadIsChecked;
            spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtSill = ContinuousSillIsChecked;
            spliceLocationSelectionDrawingBehavior.SelectedLocationsChanged += OnSelectedLocationsChanged;
            _drawingBehaviorsService.AddBehavior(spliceLocationSelectionDrawingBehavior);
            activeSelectionBehavior = spliceLocationSelectionDrawingBehavior;
            
            // In edit mode the four splice flags are copied from the edited command. A missing
            // command yields null flags, and false for the glazing adaptor.
            if (isEditMode)
            {
                this.SpliceBackMembers = this.CommandInEdit?.SpliceBackMembers;
                this.SpliceFaceCovers = this.CommandInEdit?.SpliceFaceCovers;
                this.SplicePressurePlates = this.CommandInEdit?.SplicePressurePlates;
                this.SpliceGlazingAdaptor = this.CommandInEdit?.SpliceGlazingAdaptor ?? false;
            }
        }
        
        /// <summary>
        /// Installs the vertical behaviour and selects every vertical. The SelectedVerticalsChanged
        /// subscription then carries that selection into SelectedVerticals. The highlight mode
        /// draws horizontal lines across verticals.
        /// </summary>
        private void ActivateVerticalSelectionMode(bool isEditMode)
        {
            this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.HorizontalLines;
            VerticalSelectionDrawingBehavior verticalSelectionDrawingBehavior = new();
            verticalSelectionDrawingBehavior.SelectedVerticalsChanged += OnSelectedVerticalsChanged;
            _drawingBehaviorsService.AddBehavior(verticalSelectionDrawingBehavior);
            activeSelectionBehavior = verticalSelectionDrawingBehavior;
            verticalSelectionDrawingBehavior.SelectAllVerticals();
            if (isEditMode)
            {
                this.SpliceBackMembers = this.CommandInEdit?.SpliceBackMembers;
                this.SpliceFaceCovers = this.CommandInEdit?.SpliceFaceCovers;
                this.SplicePressurePlates = this.CommandInEdit?.SplicePressurePlates;
                this.SpliceGlazingAdaptor = this.CommandInEdit?.SpliceGlazingAdaptor ?? false;
            }
        }

        /// <summary>
        /// Installs a receptor location behaviour. In edit mode CommandInEdit must be set,
        /// otherwise it throws. The edit path can restore Position and the saved locations, while a
        /// new splice starts with no locations. In position mode, while editing, no behaviour is
        /// built.
        /// </summary>
        private void ActivateContinuousHeadSillSelectionMode(bool isEditMode = false)
        {
            if (isEditMode)
            {
                if (CommandInEdit is null)
                {
                    throw new Exception($"In {nameof(SpliceToolTabAddViewModel)} {nameof(CommandInEdit)} is cannot be null when in edit mode.");
                }
                if (CommandInEdit.UsePosition)
                {
                    Position = CommandInEdit.SplicePosition;
                }
                if (UsePosition)
                {
                    this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.VerticalLines;
                }
                else
                {
                    SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior = new(false);
                    // The snap point visibility is first set from the saved Selection, and is then
                    // set again from the current head and sill checkboxes.
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtHead = this.CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousHead);
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtSill = this.CommandInEdit.Selection.Contains((int)HorizontalMetaGroupType.ContinuousSill);
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtHead = ContinuousHeadIsChecked;
                    spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtSill = ContinuousSillIsChecked;
                    spliceLocationSelectionDrawingBehavior.SelectedLocationsChanged += OnSelectedLocationsChanged;
                    _drawingBehaviorsService.AddBehavior(spliceLocationSelectionDrawingBehavior);
                    activeSelectionBehavior = spliceLocationSelectionDrawingBehavior;
                    // Saved locations are restored and their matching snap points are marked
                    // selected, so the drawing shows the existing splice points.
                    if(this.CommandInEdit.RelativeLocations is not null)
                    {
                        RelativeLocations = this.CommandInEdit.RelativeLocations;
                        // The splice has its locations specified.
                        foreach (var location in this.CommandInEdit.RelativeLocations)
                        {
                            var matchingSnapPoints = spliceLocationSelectionDrawingBehavior.SnapPoints.Where(sp => sp.RelativeLocation == location);

                            if (matchingSnapPoints.Any())
                            {
                                foreach (var snapPoint in matchingSnapPoints)
                                {
                                    snapPoint.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A new receptor splice starts with an empty location list, which also disables
                // AddSpliceCommand until a location is clicked.
                SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior = new(false);
                RelativeLocations = new List<RelativeLocation>();
                spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtHead = ContinuousHeadIsChecked;
                spliceLocationSelectionDrawingBehavior.ShowSnapPointsAtSill = ContinuousSillIsChecked;
                spliceLocationSelectionDrawingBehavior.SelectedLocationsChanged += OnSelectedLocationsChanged;
                _drawingBehaviorsService.AddBehavior(spliceLocationSelectionDrawingBehavior);
                activeSelectionBehavior = spliceLocationSelectionDrawingBehavior;
            }
        }

        /// <summary>
        /// Installs the horizontal behaviour for the active elevation. It listens both to clicked
        /// locations and to row selection changes. A new splice selects every row, while an edit
        /// applies SelectedHorizontals, which OnNavigatedTo sets before calling this.
        /// </summary>
        private void ActivateHorizontalFaceCoverAndPressurePlateSelectionMode(bool isEditMode)
        {
            this.HighlightPointsBehavior.SelectedHighlightMode = HighlightPointsBehavior.HighlightMode.VerticalLines;
            HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior = new(ActiveElevation);
            horizontalSelectionDrawingBehavior.ShowSnapPointsAtSill = true;
            horizontalSelectionDrawingBehavior.SelectedLocationsChanged += OnSelectedLocationsChanged;
            horizontalSelectionDrawingBehavior.SelectedHorizontalRowsChanged += OnSelectedRowChanged;
            _drawingBehaviorsService.AddBehavior(horizontalSelectionDrawingBehavior);
            activeSelectionBehavior = horizontalSelectionDrawingBehavior;
            if (!EditMode)
            {
                horizontalSelectionDrawingBehavior.SelectAllRows();
            }
            else
            {
                horizontalSelectionDrawingBehavior.SetSelectedRows(SelectedHorizontals);
            }
        }

        /// <summary>
        /// Copies the rows chosen in the drawing into SelectedHorizontals, whose setter then
        /// rewrites the text box.
        /// </summary>
        private void OnSelectedRowChanged(object sender, SelectedHorizontalRowsChangedArgs e)
        {
            SelectedHorizontals = e.SelectedHorizontalRows.ToList();
        }

        /// <summary>
        /// Unsubscribes this view model's handlers from the active behaviour, removes it from the
        /// drawing service and clears the field. Unknown behaviour types are left registered and
        /// the field is kept.
        /// </summary>
        private void DeactivateBehaviorForCommand()
        {
            if (activeSelectionBehavior is null)
            {
                return;
            }

            if (activeSelectionBehavior is VerticalSelectionDrawingBehavior verticalSelectionDrawingBehavior)
            {
                verticalSelectionDrawingBehavior.SelectedVerticalsChanged -= OnSelectedVerticalsChanged;
                _drawingBehaviorsService.RemoveBehavior(verticalSelectionDrawingBehavior);
                activeSelectionBehavior = null;
            }
            else if (activeSelectionBehavior is SpliceLocationSelectionDrawingBehavior spliceLocationSelectionDrawingBehavior)
            {
                spliceLocationSelectionDrawingBehavior.SelectedLocationsChanged -= OnSelectedLocationsChanged;
                _drawingBehaviorsService.RemoveBehavior(spliceLocationSelectionDrawingBehavior);
                activeSelectionBehavior = null;
            }
            else if (activeSelectionBehavior is HorizontalSelectionDrawingBehavior horizontalSelectionDrawingBehavior)
            {
                horizontalSelectionDrawingBehavior.SelectedLocationsChanged -= OnSelectedLocationsChanged;
                horizontalSelectionDrawingBehavior.SelectedHorizontalRowsChanged -= OnSelectedRowChanged;
                _drawingBehaviorsService.RemoveBehavior(horizontalSelectionDrawingBehavior);
                activeSelectionBehavior = null;
            }
        }

        /// <summary>
        /// Rebuilds the preview lines for position based splices, and only when highlight
        /// behaviour, metadata and a positive Position all exist. Otherwise it clears points and
        /// lines. Vertical splices get a short horizontal line across each selected vertical.
        /// Receptor and head/sill splices in position mode get the splice center lines of the
        /// ticked head and sill members. The drawing is invalidated in every case.
        /// </summary>
        public void AddHightlightPoints()
        {
            if (this.HighlightPointsBehavior is not null && this.ElevationMetadata is not null && Position > 0)
            {
                List<Point3D> highlightLocations = new List<Point3D>();
                if (this.SelectedSpliceType == SPLICE_TYPE_VERTICAL && this.SelectedVerticals.Count > 0)
                {
                    HighlightPointsBehavior.Lines.Clear();
                    // Each selected vertical gets a line at height Position spanning its profile
                    // width. For example, X = 100, Profile = 2.5 and Position = 48 give a line
                    // from (100, 48) to (102.5, 48).
                    foreach (MetaVertical v in ElevationMetadata.Verticals.Where( v => SelectedVerticals.Contains(v.VerticalNumber)))
                    {
                        Point3D p1 = new Point3D(v.X, Position);
                        Point3D p2 = new Point3D(v.X + v.Profile, Position);
                        HighlightPointsBehavior.Lines.Add(new Line(p1, p2));
                    }

                }
                else if (SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL && UsePosition)
                {
                    HighlightPointsBehavior.Lines.Clear();
                    if (ContinuousSillIsChecked)
                    {
                        // The receptor run is the one whose span contains Position, with both ends
                        // inclusive. If no run contains it, no sill line is drawn. A receptor
                        // without an assembly uses a profile of 0.
                        ReceptorRun sillReceptorRun = this.ElevationMetadata.SillReceptor?.ReceptorRuns
                                .FirstOrDefault(rr => (rr.X <= Position) && (rr.RightX >= Position));
                        if(sillReceptorRun is not null)
                        {
                            var profile = ElevationMetadata.SillReceptor.Assembly?.Profile ?? 0;
                            Line line = sillReceptorRun.ReceptorFragmentsUnspliced.GetSpliceCenterLine(Position, ElevationMetadata.FrameHeight, profile);
                            if (line is not null)
                            {
                                HighlightPointsBehavior.Lines.Add(line);
                            }
                        }
                    }
                    if (ContinuousHeadIsChecked)
                    {
                        ReceptorRun headReceptorRun = this.ElevationMetadata.HeadReceptor?.ReceptorRuns
                            .FirstOrDefault(rr => (rr.X <= Position) && (rr.RightX >= Position));
                        if (headReceptorRun is not null)
                        {
                            var profile = ElevationMetadata.HeadReceptor.Assembly?.Profile ?? 0;
                            Line line = headReceptorRun.ReceptorFragmentsUnspliced.GetSpliceCenterLine(Position, ElevationMetadata.FrameHeight, profile);
                            if (line is not null)
                            {
                                HighlightPointsBehavior.Lines.Add(line);
                            }
                        }
                    }
                }
                else if ((SelectedSpliceType == SPLICE_TYPE_HEAD_SILL) && UsePosition)
                {
                    HighlightPointsBehavior.Lines.Clear();
                    if (ContinuousSillIsChecked)
                    {
                        // All sill horizontals across panels are gathered, with Distinct dropping
                        // duplicates shared by panels. Each one contributes a center line if it
                        // returns one for this Position.
                        foreach (var bh in this.ElevationMetadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Sill).Distinct())
                        {
                            var line = bh.GetSpliceCenterLine(Position, ElevationMetadata.FrameHeight);
                            if(line is not null)
                            {
                                HighlightPointsBehavior.Lines.Add(line);
                            }
                        }
                    }
                    if (ContinuousHeadIsChecked)
                    {
                        foreach (var bh in this.ElevationMetadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Head).Distinct())
                        {
                            var line = bh.GetSpliceCenterLine(Position, ElevationMetadata.FrameHeight);
                            if (line is not null)
                            {
                                HighlightPointsBehavior.Lines.Add(line);
                            }
                        }
                    }
                }
                else
                {
                    // Other types and modes, such as horizontals or location mode, have no preview
                    // lines here.
                    this.HighlightPointsBehavior.Points.Clear();
                    HighlightPointsBehavior.Lines.Clear();
                }
            }
            else if (this.HighlightPointsBehavior is not null)
            {
                this.HighlightPointsBehavior.Points.Clear();
                HighlightPointsBehavior.Lines.Clear();
            }
            this.HighlightPointsBehavior?.ActiveDrawing?.Invalidate();

        }

        /// <summary>
        /// Carries the drawing's vertical selection into SelectedVerticals, which also rewrites the
        /// text box and the preview.
        /// </summary>
        private void OnSelectedVerticalsChanged(object sender, SelectedVerticalsChangedArgs e)
        {
            SelectedVerticals = e.VerticalNumbers.ToList();
        }

        /// <summary>
        /// Either location behaviour reports its clicked splice points here. The RelativeLocations
        /// setter then re-evaluates AddSpliceCommand.
        /// </summary>
        private void OnSelectedLocationsChanged(object sender, SelectedLocationsChangedArgs e)
        {
            RelativeLocations = e.Locations;
        }

        private DelegateCommand _addSpliceCommand;
        /// <summary>
        /// The command observes Position, the splice type, the selected verticals and the
        /// position mode. The other inputs raise CanExecuteChanged from their own setters.
        /// </summary>
        public DelegateCommand AddSpliceCommand => _addSpliceCommand ?? (_addSpliceCommand = new DelegateCommand(AddSplice, CanAddSplice).ObservesProperty(() => Position).ObservesProperty(() => SelectedSpliceType).ObservesProperty(() => SelectedVerticals).ObservesProperty(() => UsePosition));

        /// <summary>
        /// Verticals need a positive Position and at least one vertical. Head/sill and receptor
        /// types need a ticked head or sill, plus either a clicked location or position mode with
        /// Position &gt; 0. Horizontals need a clicked location, or position mode with Position
        /// &gt; 0. For example, Head and Sill with sill ticked, UsePosition true and Position 36
        /// returns true.
        /// </summary>
        private bool CanAddSplice()
        {
            if (SelectedSpliceType == SPLICE_TYPE_VERTICAL && Position > 0 && SelectedSpliceType is not null && SelectedVerticals is not null && SelectedVerticals.Count > 0)
                return true;
            else if ((SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL || SelectedSpliceType == SPLICE_TYPE_HEAD_SILL) && RelativeLocations?.Count > 0 && (ContinuousSillIsChecked || ContinuousHeadIsChecked))
                return true;
            else if ((SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL || SelectedSpliceType == SPLICE_TYPE_HEAD_SILL) && UsePosition && Position > 0 && (ContinuousSillIsChecked || ContinuousHeadIsChecked))
                return true;
            else if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER && RelativeLocations?.Count > 0)
                return true;
            else if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER && UsePosition && Position > 0)
                return true;
            return false;

        }

        /// <summary>
        /// Builds a command for the current type and either replaces the edited command or appends
        /// the new one. It then rebuilds and processes the elevation and saves the job. IsBusy
        /// covers the whole run. Errors are logged with the user notified, and an edit always ends
        /// by navigating back through Cancel.
        /// </summary>
        private async void AddSplice()
        {
            IsBusy = true;
            try
            {
                var active = ActiveElevation;
                if (active is null)
                {
                    throw new ArgumentException("Unable To add splice command because the elevation was found to be inactive. Please reload the elevation and try again.");
                }

                // Without metadata, no command is built. The user is told, and the tab view is
                // reloaded so its state is rebuilt.
                if (this.ElevationMetadata is null)
                {
                    this.QuickToaster?.ShowError("Unable to add splice command. Please try renavigating to the tool tab on the elevation and try again.");
                    RegionManager.RequestNavigate(nameof(ToolTabRegionNames.SpliceToolTabRegion), nameof(SpliceToolTabView));
                    return;
                }

                SpliceCommand spliceCommand = new SpliceCommand();
                if (SelectedSpliceType == SPLICE_TYPE_VERTICAL)
                {
                    spliceCommand = SetVerticalCommandProperties();
                }
                else if (SelectedSpliceType == SPLICE_TYPE_CONTINUOUS_HEAD_SILL)
                {
                    spliceCommand = SetContinuousHeadSillCommandProperties();
                }
                else if (SelectedSpliceType == SPLICE_TYPE_HORIZTONAL_PLATE_COVER)
                {
                    spliceCommand = SetHorizontalPPFCCommandProperties();
                }
                else if (SelectedSpliceType == SPLICE_TYPE_HEAD_SILL)
                {
                    spliceCommand = SetHeadSillCommandProperties();
                }
                else
                {
                    throw new InvalidOperationException($"SelectedSpliceType invalid: {SelectedSpliceType}");
                }

                // The edited command is found by Id and replaced at the same index, so its order
                // among the elevation commands is kept. If no command has that Id, nothing is
                // replaced or added, yet the elevation is still processed and saved.
                if (EditMode)
                {
                    var cmd = active.ElevationCommands.FirstOrDefault(c => c.Id == CommandInEdit?.Id);
                    if (cmd is not null)
                    {
                        int index = active.ElevationCommands.IndexOf(cmd);
                        if (index == -1)
                        {
                            throw new InvalidOperationException("Failed to update the splice command. Please try again.");
                        }
                        active.ElevationCommands[index] = spliceCommand;
                    }
                }
                else
                {
                    active.ElevationCommands.Add(spliceCommand);
                }

                // The model is rebuilt and marked dirty before processing, and the job is sent to
                // the API only after processing finishes.
                active.UpdateModel();
                active.Model.IsDirty = true;
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                this.Position = 0;
                if (EditMode)
                {
                    this.CommandInEdit = null;
                }

            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception(message: "Error adding splice to elevation.", ex), true);
            }
            finally
            {
                IsBusy = false;
                // EditMode is still true here, because it is never reset in this method, so every
                // edit, even a failed one, navigates away.
                if(EditMode)
                {
                    this.Cancel();
                }
            }
        }

        /// <summary>
        /// Builds a SillHead command. Selection holds the ticked HorizontalMetaGroupType values
        /// rather than indexes. The command stores either Position with UsePosition set, or the
        /// clicked locations, plus the four splice flags.
        /// </summary>
        private SpliceCommand SetHeadSillCommandProperties()
        {
            SpliceCommand spliceCommand = new SpliceCommand()
            {
                Type = SpliceType.SillHead,
            };
            if (this.ContinuousSillIsChecked)
            {
                spliceCommand.Selection.Add((int)HorizontalMetaGroupType.ContinuousSill);
            }
            if (this.ContinuousHeadIsChecked)
            {
                spliceCommand.Selection.Add((int)HorizontalMetaGroupType.ContinuousHead);
            }
            if (UsePosition)
            {
                spliceCommand.UsePosition = true;
                spliceCommand.SplicePosition = this.Position;
            }
            else
            {
                spliceCommand.RelativeLocations = RelativeLocations.ToArray();
            }

            spliceCommand.SpliceFaceCovers = this.SpliceFaceCovers;
            spliceCommand.SplicePressurePlates = this.SplicePressurePlates;
            spliceCommand.SpliceBackMembers = this.SpliceBackMembers;
            spliceCommand.SpliceGlazingAdaptor = this.SpliceGlazingAdaptor;

            return spliceCommand;
        }

        /// <summary>
        /// Builds a Vertical command from Position and the selected verticals, together with the
        /// four splice flags.
        /// </summary>
        private SpliceCommand SetVerticalCommandProperties()
        {
            SpliceCommand spliceCommand = new SpliceCommand()
            {
                SplicePosition = this.Position,
                Selection = this.SelectedVerticals,
                Type = SpliceType.Vertical
            };

            // A full selection is stored as the single marker -1. For example, 4 verticals with
            // selection 0,1,2,3 becomes {-1}, which OnNavigatedTo later reads back as all
            // verticals.
            if (SelectedVerticals.Count == ElevationMetadata.Verticals.Count)
            {
                spliceCommand.Selection = new List<int>{ -1 };
            }

            spliceCommand.SpliceFaceCovers = this.SpliceFaceCovers;
            spliceCommand.SplicePressurePlates = this.SplicePressurePlates;
            spliceCommand.SpliceBackMembers = this.SpliceBackMembers;
            spliceCommand.SpliceGlazingAdaptor = this.SpliceGlazingAdaptor;

            return spliceCommand;
        }

        /// <summary>
        /// Builds a Receptor command from the ticked head and sill group values, plus either
        /// Position or the clicked locations. The four splice flags are not copied onto it.
        /// </summary>
        private SpliceCommand SetContinuousHeadSillCommandProperties()
        {
            SpliceCommand spliceCommand = new SpliceCommand()
            {
                Type = SpliceType.Receptor,
            };
            if (this.ContinuousSillIsChecked)
            {
                spliceCommand.Selection.Add((int)HorizontalMetaGroupType.ContinuousSill);
            }
            if (this.ContinuousHeadIsChecked)
            {
                spliceCommand.Selection.Add((int)HorizontalMetaGroupType.ContinuousHead);
            }
            if (UsePosition)
            {
                spliceCommand.UsePosition = true;
                spliceCommand.SplicePosition = this.Position;
            }
            else
            {
                spliceCommand.RelativeLocations = RelativeLocations.ToArray();
            }

            return spliceCommand;
        }

        /// <summary>
        /// Builds a Horizontal command from either Position or the clicked locations, the four
        /// splice flags, and the selected rows. SelectedHorizontals must not be null, otherwise it
        /// throws.
        /// </summary>
        private SpliceCommand SetHorizontalPPFCCommandProperties()
        {
            SpliceCommand spliceCommand = new SpliceCommand()
            {
                Type = SpliceType.Horizontal
            };

            if(UsePosition)
            {
                spliceCommand.SplicePosition = Position;
                spliceCommand.UsePosition = true;
            }
            else
            {
                spliceCommand.RelativeLocations = RelativeLocations.ToArray();
            }
            spliceCommand.SpliceFaceCovers = this.SpliceFaceCovers;
            spliceCommand.SplicePressurePlates = this.SplicePressurePlates;
            spliceCommand.SpliceBackMembers = this.SpliceBackMembers;
            spliceCommand.SpliceGlazingAdaptor = this.SpliceGlazingAdaptor;

            if(SelectedHorizontals is null)
            {
                throw new InvalidOperationException($"Selected horizontals cannot be null when adding a splice to pressure plates and face covers.");
            }

            // Rows collapse to ALL_ROWS when the marker is already present or when every row is
            // selected. For example, 3 rows with selection 0,1,2 becomes {-1}, while 0,2 is stored
            // as is.
            if (SelectedHorizontals.Contains(ALL_ROWS) || SelectedHorizontals.Count == ElevationMetadata.HorizontalRows.Count)
            {
                spliceCommand.Selection = new List<int> { ALL_ROWS };
            }
            else
            {
                spliceCommand.Selection.AddRange(SelectedHorizontals);
            }

            return spliceCommand;
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        /// <summary>
        /// Clears Position, which also clears the preview, removes every drawing behaviour, not
        /// only this tab's, and navigates the splice region back to its tab view.
        /// </summary>
        private void Cancel()
        {
            Position = 0;
            _drawingBehaviorsService.RemoveAll();
            RegionManager.RequestNavigate(nameof(ToolTabRegionNames.SpliceToolTabRegion), nameof(SpliceToolTabView));
        }

        /// <summary>
        /// Verticals are always offered. Receptors are offered when the framing system has a
        /// continuous head or sill, and the checkboxes are pre-set to match. Horizontals are
        /// offered when it has pressure plates or face covers, and Head and Sill whenever a framing
        /// system exists. For example, a continuous sill plus face covers gives Verticals,
        /// Receptors / Sub Sill, Horizontals, Head and Sill.
        /// </summary>
        private void UpdateAvailableCommands()
        {
            List<string> commands = new List<string>() { SPLICE_TYPE_VERTICAL };
            if (ActiveElevation is not null)
            {
                var fs = this.ActiveElevation.FramingSystem;
                if (fs is not null)
                {
                    if (fs.HasContinuousHead || fs.HasContinuousSill)
                    {
                        commands.Add(SPLICE_TYPE_CONTINUOUS_HEAD_SILL);
                        ContinuousHeadIsChecked = fs.HasContinuousHead;
                        ContinuousSillIsChecked = fs.HasContinuousSill;
                    }
                    if (fs.HasPressurePlates || fs.HasFaceCovers)
                    {
                        commands.Add(SPLICE_TYPE_HORIZTONAL_PLATE_COVER);
                    }
                    commands.Add(SPLICE_TYPE_HEAD_SILL);
                }
            }
            AvailableCommands = commands;
            // Only an unset type defaults to the first entry, Verticals. A type kept from before
            // is left as is, even if it is no longer in the list.
            if(SelectedSpliceType is null)
            {
                SelectedSpliceType = AvailableCommands.FirstOrDefault();
            }
            // The selection behaviour is rebuilt here even if the SelectedSpliceType setter above
            // already built one, so the result reflects the checkbox values just set.
            DeactivateBehaviorForCommand();
            ActivateBehaviorForSelectedCommand();
        }

        /// <summary>
        /// No controls are toggled here or in the override below. AddSplice signals work in
        /// progress through IsBusy instead.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {

        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            
        }
    }
}
