/*
 * Gives the test tool tab its active-tool behaviour. When the tool is activated and elevation
 * metadata is present, it creates a rake drawing behaviour and registers it with the drawing
 * behaviours service. When the tool is deactivated, it unregisters that behaviour. Activate and
 * Deactivate each run the base class step first and then this class's own private step.
 */
using Prism.Events;
using Prism.Regions;
using CalvaVex.MVVM.Dialogs;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Rake;
using FendeVio.Modules.Main.UI.Cad;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.TestToolTab
{
    public class TestToolTabViewModel : ActiveToolViewModel, IRegionManagerAware
    {
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IUserSettingsService _userSettingsService;

        public string Header { get; set; } = "Test";

        public TestToolTabViewModel(IAppService appService, IErrorLogger errorLogger,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog, IApiClient apiClient,
            ILocalUserSettingsService localUserSettingsService,
            IUserSettingsService userSettingsService,
            IDrawingBehaviorsService drawingBehaviorsService, IEditorPermissionContext editorPermissionContext)
            : base(localUserSettingsService, eventAggregator, appService,
                editorPermissionContext)
        {
            _appService = appService;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _userSettingsService = userSettingsService;
            _drawingBehaviorsService = drawingBehaviorsService;
            // Docks at the bottom by default; the public setter still lets the position be changed
            // afterwards.
            Position = DockState.DockedBottom;

            // Empty hook that runs only after every field and Position have been assigned.
            RunsAtEndOfConstructor();
        }

        public DockState Position { get; set; }
        public IRegionManager RegionManager { get; set; }
        #region ToolTabView Overrides

        public override void DisableControlsOnAsyncActionExecute()
        {
            // We don't really have any async operations that will dispose of elevations in this context.
        }

        /// <summary>
        /// Matches the empty disable override above: nothing is disabled, so nothing needs
        /// re-enabling.
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {

        }
        #endregion

        #region ActiveToolViewModelOverrides
        private void RunsAtEndOfConstructor()
        {

        }

        public override void Activate()
        {
            base.Activate();
            _Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            _Deactivate();
        }

        #endregion

        #region New 023 Drawing Behaviors

        /// <summary>
        /// Holds the instance registered by the last activation, so that deactivation removes that
        /// same object from the service.
        /// </summary>
        public RakeDrawingBehavior behavior { get; set; }

        private void _Activate()
        {
            // Without elevation metadata, no new behaviour is created or registered on this
            // activation.
            if (this.ElevationMetadata != null)
            {
                // A new behaviour is built on each qualifying activation, and it receives the same
                // service it is then added to.
                behavior = new RakeDrawingBehavior(_drawingBehaviorsService);
                _drawingBehaviorsService.AddBehavior(behavior);
            }

        }
        private void _Deactivate()
        {
            // The null check covers a deactivation that comes before any activation has created a
            // behaviour.
            if (behavior != null) { _drawingBehaviorsService.RemoveBehavior(behavior); }
        }

        #endregion
    }
}
