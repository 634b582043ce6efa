/*
 * Answers whether the current user may edit the active job, toggle its read-only flag, change or
 * delete the catalog, or manage team settings. It combines the active job from IAppService with
 * checks from IUserPermissionsService. ActiveJobChanged is raised whenever a job is opened, closed
 * or updated, and since the properties are evaluated on each read, listeners re-read them after
 * the event.
 */
using Prism.Events;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.Services
{
    public class EditorPermissionContext : IEditorPermissionContext
    {
        private readonly IUserPermissionsService _userPermissionsService;
        private readonly IAppService _appService;

        public EditorPermissionContext(
            IUserPermissionsService userPermissionsService,
            IAppService appService,
            IEventAggregator eventAggregator)
        {
            _userPermissionsService = userPermissionsService;
            _appService = appService;

            // The opened and updated events carry a payload that is ignored; the closed event
            // carries none, so the method is subscribed directly.
            eventAggregator.GetEvent<JobOpenedEvent>().Subscribe(_ => RaiseActiveJobChanged());
            eventAggregator.GetEvent<JobClosedEvent>().Subscribe(RaiseActiveJobChanged);
            eventAggregator.GetEvent<JobUpdatedEvent>().Subscribe(_ => RaiseActiveJobChanged());
        }

        public bool CanEditActiveJob
        {
            get
            {
                // Editing needs both a writable job and update rights on its owner; with no open
                // job the owner passed on is null.
                return !IsActiveJobReadOnly && _userPermissionsService.CanUpdateJob(_appService.Job?.Owner);
            }
        }
        public bool IsActiveJobReadOnly => _appService.Job?.IsReadOnly ?? false;
        public bool CanToggleActiveJobReadOnly
        {
            get
            {
                // Only update rights count here, so a user with those rights can clear the
                // read-only flag while CanEditActiveJob is still false.
                return _userPermissionsService.CanUpdateJob(_appService.Job?.Owner);
            }
        }

        public bool CanEditCatalog
        {
            get
            {
                return _userPermissionsService.CanUpdateCatalog();
            }
        }

        public bool CanDeleteCatalog
        {
            get
            {
                return _userPermissionsService.CanDeleteCatalog();
            }
        }
        public bool CanManageTeamSettings
        {
            get
            {
                return _userPermissionsService.CanManageTeamSettings();
            }
        }

        /// <summary>
        /// Raised with EventArgs.Empty; the job itself is not passed to handlers.
        /// </summary>
        public event System.EventHandler ActiveJobChanged;

        private void RaiseActiveJobChanged()
        {
            ActiveJobChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
