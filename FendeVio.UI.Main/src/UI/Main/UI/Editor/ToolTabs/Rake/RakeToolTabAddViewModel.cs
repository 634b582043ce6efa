/*
 * Drives the add and edit panel for rakes. Activate creates a RakeDrawingBehavior and registers it
 * with the drawing service. The behavior reports point changes through PointListModifiedEvent,
 * which rebuilds the Points list, and typed edits in a Point2DViewModel are written back into the
 * behavior's points by position. OnNavigatedTo loads an existing rake into the behavior when an
 * edit request arrives. This only works after Activate, because the behavior is null before that.
 * Save turns the points into a NewRakeCommand, replaces or adds it in the elevation's commands,
 * reprocesses the elevation, patches the job and navigates back to the rake list view.
 */
using FendeVio.Core.Metadata;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using devDept.Geometry;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake;
using CalvaVex.MVVM.Dialogs;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Rake
{
    /// <summary>
    /// Point2DViewModel, the coordinate row type used here, is defined below in the same namespace.
    /// </summary>
    public class RakeToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IUserSettingsService _userSettingsService;
        private bool _isEditMode;

        private ObservableCollection<Point2DViewModel> _points;
        private bool _isValidRake;
        private bool? _isTopRake;
        /// <summary>
        /// Existing command being edited. Save finds it by reference in ElevationCommands and puts
        /// the new command in its place.
        /// </summary>
        private NewRakeCommand _rakeCommandInEdit;

        public RakeToolTabAddViewModel(
            ILocalUserSettingsService localUserSettingsService,
            IEventAggregator eventAggregator,
            IErrorLogger errorLogger,
            IDrawingBehaviorsService drawingBehaviorsService,
            IAppService appService,
            IApiClient apiClient,
            IMessageDialog messageDialog,
            IUserSettingsService userSettingsService,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _drawingBehaviorService = drawingBehaviorsService;
            _messageDialog = messageDialog;
            Position = DockState.DockedBottom;
            IsEditMode = false;
            _userSettingsService = userSettingsService;
        }

        // IRegionManagerAware 

        #region IRegionManagerAware Implementation

        public IRegionManager RegionManager { get; set; }

        #endregion

        // IWindowManagerAware 

        #region IWindowManagerAware Implementation

        public IWindowManager WindowManager { get; set; }

        #endregion

        // IUserSettingsAware 

        #region IUserSettingsAware Implementation

        public DockState Position { get; set; }

        #endregion

        // Public Properties 

        public bool IsEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }

        /// <summary>
        /// A new behavior is created on every Activate. It is null until the first activation.
        /// </summary>
        public RakeDrawingBehavior? RakeDrawingBehavior { get; set; }

        /// <summary>
        /// Replaced as a whole collection by the event handler. The handler subscribes to each item
        /// so typed coordinates reach the behavior.
        /// </summary>
        public ObservableCollection<Point2DViewModel> Points
        {
            get => _points;
            set => SetProperty(ref _points, value);
        }

        public bool IsValidRake
        {
            get => _isValidRake;
            set => SetProperty(ref _isValidRake, value);
        }

        /// <summary>
        /// Null until the behavior reports a top or bottom side. Save refuses to run while it is
        /// null.
        /// </summary>
        public bool? IsTopRake
        {
            get => _isTopRake;
            set => SetProperty(ref _isTopRake, value);
        }

        public NewRakeCommand RakeCommandInEdit
        {
            get => _rakeCommandInEdit;
            set => SetProperty(ref _rakeCommandInEdit, value);
        }

        // Lifecycle 

        #region Lifecycle

        public override void Activate()
        {
            base.Activate();
            IsValidRake = false;
            // Each activation builds a new behavior. Deactivate unsubscribes from it and removes
            // it, so an old behavior's events no longer update this view model.
            RakeDrawingBehavior = new RakeDrawingBehavior(_drawingBehaviorService);
            RakeDrawingBehavior.PointListModifiedEvent += RakeDrawingBehavior_PointListModifiedEvent;
            _drawingBehaviorService.AddBehavior(RakeDrawingBehavior);
            // Starts each activation with an empty list. The first behavior event then fills it.
            Points = new ObservableCollection<Point2DViewModel>();
        }

        public override void Deactivate()
        {
            if (RakeDrawingBehavior is not null)
            {
                RakeDrawingBehavior.PointListModifiedEvent -= RakeDrawingBehavior_PointListModifiedEvent;
                _drawingBehaviorService.RemoveBehavior(RakeDrawingBehavior);
            }
            ToasterQuickTip.ClearMessages(new ClearAll());
            base.Deactivate();
        }

        #endregion

        // INavigationAware 

        #region INavigationAware Implementation

        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            object request = navigationContext.Parameters["request"];
            // The edit path needs the behavior created in Activate. Any other request, or none,
            // opens the panel in add mode.
            if (RakeDrawingBehavior is not null && request is EditRakeCommandRequest editRequest)
            {
                IsEditMode = true;
                RakeCommandInEdit = editRequest.RakeCommand;
                var points = new System.Collections.Generic.List<Point3D>();
                if (RakeCommandInEdit.Points.Count > 0)
                {
                    // Stored points are (X, Y) tuples, with Item1 as X and Item2 as Y. Z keeps its
                    // default.
                    points = RakeCommandInEdit.Points.Select(p => new Point3D(p.Item1, p.Item2)).ToList();
                }
                else
                {
                    // For migration: convert StartX/Y and EndX/Y to points
                    var startPoint = new Point3D(RakeCommandInEdit.StartX, RakeCommandInEdit.StartY);
                    // A command with no point list becomes a two-point rake from its start and end
                    // coordinates.
                    var endPoint = new Point3D(RakeCommandInEdit.EndX, RakeCommandInEdit.EndY);
                    points.Add(startPoint);
                    points.Add(endPoint);
                }
                RakeDrawingBehavior.LoadEditedRakeIntoBehavior(points, RakeCommandInEdit);
            }
            else
            {
                IsEditMode = false;
            }
            // The method is async void, so the quick tip loads after navigation has already
            // returned to the caller.
            await FetchQuickTip();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            HintMessage = "Hold Ctrl = Turn Off Snapping\r\nHold Z = Lock Y\r\nHold X = Lock X\r\nEsc = Undo";
            ShowHint();
        }

        #endregion

        // PointListModifiedEvent calls the method below 

        #region Point List Tracking

        private void RakeDrawingBehavior_PointListModifiedEvent(object sender, PointsListModifiedEventArgs e)
        {
            try
            {
                var points = new ObservableCollection<Point2DViewModel>();

                // Validity and side are copied before the early return below, so they update even
                // when the list is left as it is.
                IsValidRake = e.IsValidRake;
                IsTopRake = e.IsTopRake;

                // The list is rebuilt only when the point count or a coordinate changes. Typed edits
                // that already match the behaviour leave Points as it is. Validity and top/bottom
                // still update every time.
                if (Points.Count == e.PointList.Count &&
                    Points.Select(p => (p.X, p.Y)).SequenceEqual(e.PointList.Select(p => (p.X, p.Y))))
                    return;

                // Old rows are unsubscribed first. Otherwise a stale row could still write its
                // coordinates into the behavior.
                foreach (Point2DViewModel point2DViewModel in Points)
                    point2DViewModel.PropertyChanged -= P_PropertyChanged;

                foreach (Point3D point in e.PointList)
                    points.Add(new Point2DViewModel(point.X, point.Y) { Index = points.Count + 1 });

                Points = points;

                // Subscribing after the rows are built means setting X and Y in the constructor
                // never writes back into the behavior.
                foreach (Point2DViewModel point2DViewModel in Points)
                    point2DViewModel.PropertyChanged += P_PropertyChanged;
            }
            catch (Exception ex)
            {
                _ = _errorLogger.Catch(ex, true);
            }
        }

        private void P_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is Point2DViewModel point && RakeDrawingBehavior is not null)
            {
                // Rows and behavior points share positions: row i edits behavior point i.
                int index = Points.IndexOf(point);
                if (index != -1 && index <= RakeDrawingBehavior.Points.Count())
                {
                    var newPoint = new Point3D(point.X, point.Y);
                    RakeDrawingBehavior.Points[index] = newPoint;
                    // Asks the behavior to check the rake again with the edited point. If it
                    // reports back with the same coordinates, the handler's match check keeps the
                    // current rows, so the row being typed into is not replaced.
                    RakeDrawingBehavior.DetermineIfRakeIsComplete(true, newPoint);
                }
            }
        }

        public void RemoveCoordinate(Point2DViewModel pointToRemove)
        {
            try
            {
                if (Points.Contains(pointToRemove))
                {
                    // The position is taken before removal, so it still addresses the same point
                    // in the behavior's list.
                    int indexToRemove = Points.IndexOf(pointToRemove);

                    // Remove from ViewModel
                    Points.Remove(pointToRemove);

                    // Reindex remaining points
                    for (int j = 0; j < Points.Count; j++)
                    {
                        // Rows are renumbered from 1. Removing the second of four leaves indices
                        // 1, 2 and 3.
                        Points[j].Index = j + 1;
                    }

                    // Remove from Behavior
                    if (RakeDrawingBehavior is not null)
                    {
                        // The behavior may hold fewer points than the rows, so the removal is
                        // guarded by its count.
                        if (indexToRemove < RakeDrawingBehavior.Points.Count)
                        {
                            RakeDrawingBehavior.Points.RemoveAt(indexToRemove);
                        }

                        // Since we removed from ViewModel directly, we need to manually trigger the check
                        if (RakeDrawingBehavior.Points.Count > 0)
                        {
                            var lastPoint = RakeDrawingBehavior.Points.LastOrDefault();
                            if (lastPoint != null)
                            {
                                // The last remaining point is used to ask the behavior whether the
                                // shortened rake is still complete.
                                RakeDrawingBehavior.DetermineIfRakeIsComplete(true, lastPoint);
                            }
                        }
                        else
                        {
                            // With no points left the behavior is not asked, so validity is
                            // cleared here directly.
                            IsValidRake = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = _errorLogger.Catch(ex, true);
                QuickToaster?.ShowError($"Error removing coordinate: {ex.Message}");
            }
        }

        #endregion

        // Commands 

        #region Cancel Command

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ??= new(Cancel);

        private void Cancel()
        {
            IsValidRake = false;
            // Returns to the rake list view without changing the elevation's commands.
            RegionManager.RequestNavigate("RakeToolTabRegion", "RakeToolTabView");
        }

        #endregion

        #region AddRake Command

        private DelegateCommand _addRakeCommand;
        /// <summary>
        /// ObservesProperty re-evaluates CanSaveRake whenever IsValidRake changes, so the button
        /// follows the behavior's validity.
        /// </summary>
        public DelegateCommand AddRakeCommand => _addRakeCommand ??= new DelegateCommand(Save, CanSaveRake).ObservesProperty(() => IsValidRake);

        private bool _isSaving;

        /// <summary>
        /// _isSaving keeps the command disabled while a save is awaiting, which blocks a second
        /// click from adding the rake twice.
        /// </summary>
        private bool CanSaveRake() => IsValidRake && !_isSaving;

        private async void Save()
        {
            if (_isSaving) return;
            _isSaving = true;
            // The flag is raised before the first await, so the button disables straight away.
            AddRakeCommand.RaiseCanExecuteChanged();
            try
            {
                if (ActiveElevation is null)
                {
                    QuickToaster?.ShowError("The Active Elevation was somehow unset before being able to save the rake command. Please close and open the elevation and try again.");
                    return;
                }

                if (!IsTopRake.HasValue)
                {
                    QuickToaster?.ShowError("Save function does not know if this is a top or bottom rake.");
                    return;
                }

                // An empty list and a single point get separate messages. Both stop the save.
                if (Points.Count == 0)
                {
                    QuickToaster?.ShowError("Rake does not contain valid data points.");
                    return;
                }
                if (Points.Count < 2)
                {
                    QuickToaster?.ShowError("Could not save rake command as it has less than two points.");
                    return;
                }

                var rakeCommand = new NewRakeCommand();

                // Add all points to the rake command
                foreach (var point in Points)
                {
                    // Points are saved in list order, which is the order the rows show.
                    rakeCommand.Points.Add(new Tuple<double, double>(point.X, point.Y));
                }

                // For migration compatibility, also set start/end coordinates
                rakeCommand.StartX = Points.First().X;
                rakeCommand.StartY = Points.First().Y;
                // Start is the first point and end the last. Points (0,0), (5,2), (10,4) give
                // start (0,0) and end (10,4).
                rakeCommand.EndX = Points.Last().X;
                rakeCommand.EndY = Points.Last().Y;
                rakeCommand.IsTopRake = IsTopRake.Value;

                // Builds PointCoordString, which the duplicate check below compares.
                rakeCommand.GeneratePointCoordString();

                if (IsEditMode && RakeCommandInEdit is not null)
                {
                    // Update existing command
                    int indexOfRakeCommand = ActiveElevation.ElevationCommands.IndexOf(RakeCommandInEdit);
                    // The new command takes the old command's position, so the command order in
                    // the elevation is kept.
                    ActiveElevation.ElevationCommands[indexOfRakeCommand] = rakeCommand;
                }
                else
                {
                    // Check for duplicates using PointCoordString for exact matching
                    bool rakeExists = ActiveElevation.ElevationCommands
                        .OfType<NewRakeCommand>()
                        .Any(existing => existing.IsTopRake == rakeCommand.IsTopRake &&
                                        existing.PointCoordString == rakeCommand.PointCoordString);

                    // A duplicate has the same side and the same PointCoordString. The same points
                    // on the other side count as a different rake.
                    if (rakeExists)
                    {
                        QuickToaster?.ShowWarning("A rake with these points has already been added.");
                        return;
                    }

                    ActiveElevation.ElevationCommands.Add(rakeCommand);
                }

                // The model is updated and marked dirty before the elevation is reprocessed and
                // the job is patched.
                ActiveElevation.UpdateModel();
                ActiveElevation.Model.IsDirty = true;

                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                // Navigation only follows a successful process and job update. On an exception the
                // panel stays open and the error is logged.
                RegionManager.RequestNavigate("RakeToolTabRegion", "RakeToolTabView");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                // Runs on the early returns as well, so a failed validation re-enables the button.
                _isSaving = false;
                AddRakeCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // Any change of elevation sends the panel back to the rake list, dropping an add or
            // edit in progress.
            RegionManager.RequestNavigate("RakeToolTabRegion", "RakeToolTabView");
        }

        public override void DisableControlsOnAsyncActionExecute() { }

        public override void EnableControlsAfterAsyncActionExecute() { }

        private async Task FetchQuickTip()
        {
            // The tip is fetched unless the ShowRakesTip setting is false.
            if (_userSettingsService.RoamingUserSettings.QuickTipSettings.ShowRakesTip != false)
            {
                try
                {
                    var response = await _apiClient.QuickTips.GetAllAsync();
                    // The tip is found by its exact title. If no title matches, nothing is shown.
                    var rakesTip = response.FirstOrDefault(i => i.Title == "Rake tool tab extended for bottom slopes");
                    if (rakesTip != null)
                    {
                        ToasterQuickTip.ShowCustomMessage(rakesTip, "ShowRakesTip", _userSettingsService);
                    }
                }
                catch (Exception ex)
                {
                    // A failed fetch is only logged, and the panel works without the tip.
                    _errorLogger.Log(ex);
                }
            }
        }
    }

    /// <summary>
    /// One editable coordinate row. SetProperty raises PropertyChanged only when a value actually
    /// changes, and the add view model uses that notification to copy edits into the drawing
    /// behavior. Index is the row's 1-based display number.
    /// </summary>
    public class Point2DViewModel : BindableBase
    {
        private bool _isInitilizing;
        private double _x;
        private double _y;
        private int _index;

        public Point2DViewModel(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X
        {
            get => _x;
            set => SetProperty(ref _x, value);
        }

        public double Y
        {
            get => _y;
            set => SetProperty(ref _y, value);
        }

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }
    }
}
