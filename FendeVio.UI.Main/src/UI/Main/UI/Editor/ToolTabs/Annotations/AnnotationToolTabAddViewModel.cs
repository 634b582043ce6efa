/*
 * Adds or edits one text or leader annotation on the active elevation, with a live preview drawing
 * behavior in the CAD view. OnNavigatedTo reads the "request" parameters and creates the preview
 * for the requested type. It fills Note, FontSize, Color, the origin and the leader path from a
 * passed annotation, or takes the last used color for a new one, then registers the preview with
 * the drawing behaviors service. The Note, FontSize and Color setters push changes into the
 * preview, and the preview's origin and leader events write back into OriginPoint and
 * LeaderLinearPath. SaveNote updates or adds the annotation, reprocesses the elevation, patches
 * the job and ends in Cancel, which removes the preview, resets the inputs and navigates the
 * region back to its default view.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using System;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using Annotation = FendeVio.Models.Annotation;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    public class AnnotationToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IDrawingBehaviorsService _drawingBehaviorService = null;
        private readonly IAppService _appService = null;
        private readonly IErrorLogger _errorLogger = null;
        private readonly IApiClient _apiClient = null;
        private readonly IUserSettingsService _userSettings = null;
        /// <summary>
        /// Set to true on every navigation in and never reset here; while true, Cancel marks the
        /// model dirty and reprocesses the active elevation.
        /// </summary>
        private bool _isEditMode = false;
        #region Properties

        public IRegionManager RegionManager { get; set; }

        /// <summary>   Gets or sets a manager for window. </summary>   .
        public IWindowManager WindowManager { get; set; }

        public DockState Position { get; set; } = DockState.DockedBottom;

        /// <summary> The annotationPreviewDrawingBehavior</summary>
        internal AnnotationPreviewDrawingBehavior annotationPreviewDrawingBehavior { get; set; } = null;

        private string _note;
        public string Note
        {
            get { return _note; }
            set
            {
                // SetProperty raises the change notification for bindings, then the same value
                // goes to the preview so the drawn text follows the text box as it is typed.
                SetProperty(ref _note, value);
                if (annotationPreviewDrawingBehavior != null)
                {
                    annotationPreviewDrawingBehavior.UpdateText(_note);
                }
            }
        }

        private int _fontSize;
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                SetProperty(ref _fontSize, value);
                if (annotationPreviewDrawingBehavior != null)
                {
                    annotationPreviewDrawingBehavior.UpdateFontSize(_fontSize);
                }
            }
        }

        private Color _color;
        public Color Color
        {
            get { return _color; }
            set
            {
                SetProperty(ref _color, value);
                if (annotationPreviewDrawingBehavior != null)
                {
                    annotationPreviewDrawingBehavior.UpdateColor(_color);
                }
            }
        }

        private AnnotationType _type;

        /// <summary>
        /// Chooses which kind of annotation SaveNote creates when no existing annotation is being
        /// edited.
        /// </summary>
        public AnnotationType Type
        {
            get { return _type; }
            set
            {
                SetProperty(ref _type, value);
            }
        }

        private Point3D _originPoint;
        /// <summary>
        /// Null until the user places the origin or an edited annotation supplies one;
        /// SaveAnnotationCommand observes it, so changes here re-run CanSave.
        /// </summary>
        public Point3D OriginPoint
        {
            get { return _originPoint; }
            set
            {
                SetProperty(ref _originPoint, value);
            }
        }

        private LinearPath _leaderLinearPath;

        /// <summary>
        /// Set from the preview's LeaderLineSet event or rebuilt from a stored leader annotation;
        /// null means no leader points are written on save.
        /// </summary>
        public LinearPath LeaderLinearPath
        {
            get { return _leaderLinearPath; }
            set 
            {
                SetProperty(ref _leaderLinearPath, value);
            }
        }


        #endregion Properties

        #region Constructors


        #region Constructors

        /// <summary>   Constructor.
        ///
        /// </summary>   .
        public AnnotationToolTabAddViewModel(
            ILocalUserSettingsService localUserSettingsService,
            IEventAggregator eventAggregator,
            IErrorLogger errorLogger,
            IDrawingBehaviorsService drawingBehaviorsService,
            IAppService appService,
            IApiClient apiClient,
            IUserSettingsService userSettingsService, 
            IEditorPermissionContext editorPermissionContext, 
            IErrorContext errorContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            this.Position = DockState.DockedBottom;
            this._errorLogger = errorLogger;
            this._drawingBehaviorService = drawingBehaviorsService;
            this._appService = appService;
            this._apiClient = apiClient;
            this._userSettings = userSettingsService;
        }
        #endregion Constructors

        #endregion Constructors

        #region Methods


        /// <summary>   Activates this Pane Model.
        /// 
        /// Call base method, then perform any other activation actions you require to ensure your parent tool is
        /// actively acting as an edit to the model. Add CAD behaviors, hook up CAD commands, set CAD layers, etc.
        /// </summary>   .
        public override void Activate()
        {
            // The hint is set before base.Activate so it is in place when the tool becomes active.
            HintMessage = $"Left Click sets the text insertion point.\r\nESC unsets the insertion position";
            base.Activate();
        }

        /// <summary>   Deactivates this Pane Model.
        /// 
        /// Call base method, then perform any other deactivation actions you require to ensure your parent tool is
        /// no longer active as an editor of the model. Remove CAD behaviors, remove CAD commands, remove CAD layers, etc.
        /// </summary>   .
        public override void Deactivate()
        {
            // Cancel runs after the base deactivation, so leaving the tool drops the preview and
            // unsaved inputs and sends the region back to the default view.
            base.Deactivate();
            Cancel();
        }

        public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            FontSize = 4; // default. If editing, this will be overridden. This fixes problem where editing a note from 1 annotation to another doesn't update the custom slider's value

            // A value of another type in "request" makes this cast throw InvalidCastException;
            // only a null value reaches the check below.
            var navigationParameters = (AddEditAnnotationNavigationParameters)navigationContext.Parameters["request"];
            if (navigationParameters == null)
            {
                throw new ArgumentNullException("request", "Navigation parameters must contain a request object.");
            }

            _isEditMode = true;
            Type = navigationParameters.Type;

            // A new preview is built on every navigation in, for the requested type only.
            annotationPreviewDrawingBehavior = new AnnotationPreviewDrawingBehavior(Type);

            var navigationParameterAnnotation = navigationParameters.Annotation;
            // A passed annotation means edit mode: EditedNoteId is what later steers SaveNote to
            // update rather than create, and the preview and OriginPoint start at the stored X and
            // Y.
            if (navigationParameterAnnotation != null)
            {
                annotationPreviewDrawingBehavior.EditedNoteId = navigationParameterAnnotation.Id;
                annotationPreviewDrawingBehavior.OriginPoint = new Point3D(navigationParameterAnnotation.OriginX, navigationParameterAnnotation.OriginY);
                OriginPoint = new Point3D(navigationParameterAnnotation.OriginX, navigationParameterAnnotation.OriginY);
            }
            else
            {
                // A new annotation starts in the color remembered from the last save that changed
                // it.
                Color = _userSettings.RoamingUserSettings.EditorSettings.LastUsedAnnotationColor;
            }

            if (navigationParameterAnnotation is TextAnnotation textAnnotation)
            {
                Note = textAnnotation.Note;
                FontSize = textAnnotation.FontSize;
                // IsRed overrides the stored color: null or false reads as false and keeps
                // textAnnotation.Color, true shows red.
                Color = textAnnotation.IsRed.GetValueOrDefault() ? Color.Red : textAnnotation.Color;
            }
            else if (navigationParameterAnnotation is LeaderAnnotation leaderAnnotation)
            {
                Note = leaderAnnotation.Note;
                FontSize = leaderAnnotation.FontSize;
                Color = leaderAnnotation.IsRed.GetValueOrDefault() ? Color.Red : leaderAnnotation.Color;

                // Stored leader points are X/Y pairs; each becomes a Point3D so the path can be
                // drawn and edited in the preview.
                var points = new System.Collections.Generic.List<Point3D>();
                foreach (var point in leaderAnnotation.LeaderPoints)
                {
                    points.Add(new Point3D(point.Item1, point.Item2));
                }

                LeaderLinearPath = new LinearPath(points)
                {
                    Color = leaderAnnotation.IsRed.GetValueOrDefault() ? Color.Red : leaderAnnotation.Color,
                    ColorMethod = colorMethodType.byLayer
                };

                annotationPreviewDrawingBehavior.LeaderLinearPath = LeaderLinearPath;
                // Start and end are set only when at least two points are stored, and only the
                // first two set the preview's start and end.
                if (points.Count >= 2)
                {
                    annotationPreviewDrawingBehavior.LeaderStart = new Point3D(points.First().X, points.First().Y);
                    annotationPreviewDrawingBehavior.LeaderEnd = new Point3D(points.Skip(1).First().X, points.Skip(1).First().Y);
                }
            }

            // The handlers are attached only after the preview is seeded, and Cancel detaches
            // these same two before removing the behavior.
            annotationPreviewDrawingBehavior.OriginPointSet += OriginPointSet;
            annotationPreviewDrawingBehavior.LeaderLineSet += LeaderLinearPathSet;

            // Adding the behavior to the service is the last step, after all preview state above
            // has been set.
            _drawingBehaviorService.AddBehavior(annotationPreviewDrawingBehavior);
        }

        private void OriginPointSet(object sender, OriginPointEventArgs e)
        {
            OriginPoint = e.OriginPoint;
        }

        private void LeaderLinearPathSet(object sender, LeaderLinearPathEventArgs e)
        {
            LeaderLinearPath = e.LinearPath;
        }

        private DelegateCommand _cancelAnnotationEdit;
        public DelegateCommand CancelAnnotationEdit =>
            _cancelAnnotationEdit ??= new DelegateCommand(Cancel);

        /// <summary>
        /// Async void, so callers cannot await it; errors in the try are logged without being shown
        /// to the user, and the finally block always resets the inputs and navigates, even after an
        /// error.
        /// </summary>
        private async void Cancel()
        {
            try
            {
                if (annotationPreviewDrawingBehavior != null) 
                {
                    annotationPreviewDrawingBehavior.OriginPointSet -= OriginPointSet;
                    annotationPreviewDrawingBehavior.LeaderLineSet -= LeaderLinearPathSet;

                    _drawingBehaviorService.RemoveBehavior(annotationPreviewDrawingBehavior);
                }

                if (_isEditMode)
                {
                    if (ActiveElevation != null)
                    {
                        // Runs only when an elevation is active; the model is marked dirty before
                        // it is reprocessed.
                        ActiveElevation.Model.IsDirty = true;
                        await _appService.ProcessActiveElevation();
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
            finally
            {
                // An empty Note and a null OriginPoint make CanSave false, so the observed Save
                // command is disabled after a cancel or a save.
                Note = "";
                FontSize = 4;
                Color = _userSettings.RoamingUserSettings.EditorSettings.LastUsedAnnotationColor;
                OriginPoint = null;
                LeaderLinearPath = null;
                // Returns the tool tab region to the same default view the container opens with.
                RegionManager.RequestNavigate("AnnotationToolTabRegion", "AnnotationToolTabView");
            }
        }

        private DelegateCommand _saveAnnotationCommand;
        public DelegateCommand SaveAnnotationCommand =>
            _saveAnnotationCommand ??= new DelegateCommand(SaveNote, CanSave).ObservesProperty(() => OriginPoint).ObservesProperty(() => Note);

        bool CanSave()
        {
            // Example: Note "" gives false; Note "Door" with OriginPoint null gives false; Note
            // "Door" with an origin gives true. A note of only spaces passes.
            return Note != string.Empty && Note != null && OriginPoint != null;
        }

        /// <summary>
        /// Async void; every exception, including the two guard checks below, ends in the catch and
        /// is logged with the flag set to true, and Cancel is then not reached, so the inputs stay
        /// as they were.
        /// </summary>
        async void SaveNote()
        {
            try
            {
                if (ActiveElevation == null)
                {
                    throw new ArgumentException("ActiveElevation cannot be null when trying to save a note.");
                }

                if (OriginPoint == null)
                {
                    throw new ArgumentException("OriginPoint cannot be null when trying to save a note.");
                }

                if (Note == null || Note == string.Empty)
                {
                    // With no text nothing is saved and Cancel is not called, leaving the tab open
                    // for the user to add text.
                    QuickToaster.ShowWarning("No note text to save. Text can be added in the \"Notes Tooltab\" text box.");
                }
                else if (annotationPreviewDrawingBehavior != null)
                {
                    // EditedNoteId is set only in OnNavigatedTo when an annotation was passed, so
                    // its presence selects update over create and Type is not consulted on this
                    // path.
                    if (annotationPreviewDrawingBehavior.EditedNoteId != null)
                    {
                        // We have an existing annotation to modify.
                        var annotation = ActiveElevation.Annotations.FirstOrDefault(n => n.Id == annotationPreviewDrawingBehavior.EditedNoteId);

                        if (annotation != null)
                        {
                            // The matching annotation in the elevation's list is changed in place;
                            // origin and color are set on the base type for both kinds.
                            annotation.OriginX = OriginPoint.X;
                            annotation.OriginY = OriginPoint.Y;
                            annotation.Color = Color;

                            if (annotation is TextAnnotation textAnnotation)
                            {
                                textAnnotation.Note = Note;
                                textAnnotation.FontSize = FontSize;
                                // IsRed is cleared so the chosen Color shows; otherwise loading
                                // for edit would force red again.
                                if (textAnnotation.IsRed.GetValueOrDefault())
                                {
                                    textAnnotation.IsRed = false;
                                }
                            }
                            else if (annotation is LeaderAnnotation leaderAnnotation)
                            { 
                                leaderAnnotation.Note = Note;
                                leaderAnnotation.FontSize = FontSize;

                                if (leaderAnnotation.IsRed.GetValueOrDefault())
                                {
                                    leaderAnnotation.IsRed = false;
                                }

                                // Leader points are replaced as a whole only when a path exists; a
                                // null path keeps the stored points.
                                if (LeaderLinearPath != null)
                                {
                                    leaderAnnotation.LeaderPoints.Clear();
                                    foreach (var point in LeaderLinearPath.Vertices)
                                    {
                                        leaderAnnotation.LeaderPoints.Add(new Tuple<double, double> (point.X, point.Y));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // After this warning the method still carries on to reprocess the
                            // elevation, patch the job and cancel.
                            QuickToaster.ShowWarning("Note could not be edited. Please navigate away and back to the note tooltab and try again.");
                        }
                    }
                    else if(Type == AnnotationType.TextAnnotation)
                    {
                        // We are creating a new TextAnnotation
                        var newAnnotation = new TextAnnotation(ActiveElevation.Id, OriginPoint.X, OriginPoint.Y, Note, FontSize, Color);
                        // If Type is neither annotation kind, nothing is added, but the steps from
                        // the color check onward still run.
                        ActiveElevation.Annotations.Add(newAnnotation);
                    }
                    else if (Type == AnnotationType.LeaderAnnotation)
                    {
                        // We are creating a new LeaderAnnotation
                        var leaderAnnotation = new LeaderAnnotation(ActiveElevation.Id, OriginPoint.X, OriginPoint.Y, Note, FontSize, Color);
                        if (LeaderLinearPath != null)
                        {
                            foreach (var point in LeaderLinearPath.Vertices)
                            {
                                leaderAnnotation.LeaderPoints.Add(new Tuple<double, double>(point.X, point.Y));
                            }
                        }
                        ActiveElevation.Annotations.Add(leaderAnnotation);
                    }

                    // The roaming settings are written only when the saved color differs from the
                    // remembered one.
                    if (Color != _userSettings.RoamingUserSettings.EditorSettings.LastUsedAnnotationColor)
                    {
                        var userSettingsCopy = _userSettings.RoamingUserSettings;
                        if (userSettingsCopy != null) 
                        { 
                            userSettingsCopy.EditorSettings.LastUsedAnnotationColor = Color;
                            _userSettings.UpdateRoamingUserSettings(userSettingsCopy); 
                        }
                    }

                    // Order: mark dirty, reprocess the elevation, then patch the job through the
                    // API; if any awaited step throws, the catch logs it and the preview and
                    // inputs stay in place.
                    ActiveElevation.Model.IsDirty = true;
                    await _appService.ProcessActiveElevation();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                    // The null-conditional skips clearing when the preview has no active drawing.
                    annotationPreviewDrawingBehavior.ActiveDrawing?.TempEntities.Clear();

                    // Cancel is not awaited; because edit mode is set, it also marks the model
                    // dirty and reprocesses the elevation once more.
                    Cancel();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Left empty, so this view model changes no controls while an async action runs.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
           
        }

        /// <summary>
        /// Left empty, matching the disable override above.
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {
            
        }

        #endregion Methods
    }
}
