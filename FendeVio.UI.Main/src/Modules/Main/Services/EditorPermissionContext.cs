using Prism.Events;
using FendeVio.Core.Processing;
using FendeVio.Models;
using System;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Editor permission projection backed by the shared <see cref="IUserPermissionsService"/>
/// and the editor's current <see cref="AppService.Job"/>.
/// </summary>
public class EditorPermissionContext : IEditorPermissionContext
{
    private readonly IUserPermissionsService _userPermissionsService;
    private readonly IAppService _appService;

    public event EventHandler? ActiveJobChanged;

    public EditorPermissionContext(
        IUserPermissionsService userPermissionsService,
        IAppService appService,
        IEventAggregator eventAggregator)
    {
        _userPermissionsService = userPermissionsService;
        _appService = appService;

        // Bridge Prism aggregator events into a single ActiveJobChanged signal so consumers
        // only have to subscribe once. JobOpened + JobUpdated cover both transitions into
        // a job and changes to the active job; JobClosed covers transitions back to "no job".
        eventAggregator.GetEvent<JobOpenedEvent>()
            .Subscribe(_ => RaiseActiveJobChanged(), ThreadOption.UIThread);

        // Subscribed without ThreadOption.UIThread, so this handler runs on the publisher's
        // thread, unlike the other two.
        eventAggregator.GetEvent<JobClosedEvent>()
            .Subscribe(RaiseActiveJobChanged);

        eventAggregator.GetEvent<JobUpdatedEvent>()
            .Subscribe(_ => RaiseActiveJobChanged(), ThreadOption.UIThread);
    }

    /// <summary>
    /// A read-only job blocks editing even for a user allowed to update it; with no open job, the
    /// permission check receives a null owner.
    /// </summary>
    public bool CanEditActiveJob => !IsActiveJobReadOnly && _userPermissionsService.CanUpdateJob(_appService.Job?.Owner);

    /// <summary>
    /// No open job counts as not read-only.
    /// </summary>
    public bool IsActiveJobReadOnly => _appService.Job?.IsReadOnly ?? false;

    /// <summary>
    /// Ignores the read-only flag, so a user who may update the job can still turn read-only off.
    /// </summary>
    public bool CanToggleActiveJobReadOnly => _userPermissionsService.CanUpdateJob(_appService.Job?.Owner);

    public bool CanEditCatalog => _userPermissionsService.CanUpdateCatalog();

    public bool CanDeleteCatalog => _userPermissionsService.CanDeleteCatalog();

    public bool CanManageTeamSettings => _userPermissionsService.CanManageTeamSettings();

    private void RaiseActiveJobChanged()
    {
        ActiveJobChanged?.Invoke(this, EventArgs.Empty);
    }
}
