/*
 * Backs the team links settings tab. Each navigation to the tab loads links, invites and the link
 * code from ITeamLinkService into bindable collections. Each command sends one request, shows a
 * refusal in a dialog and then reloads everything. Opening and Closed add and remove subscriptions
 * to the link and invite change events, whose handlers also reload; the two tokens they keep are
 * the only state shared between those calls. Exceptions from loading or from commands go to
 * IErrorLogger rather than to the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Hubs;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models.Teams;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Settings
{
    /// <summary>
    /// The Team Links tab of the settings hub: the team's links to other teams, the invites waiting
    /// for it and its link code. While the tab is open, link and invite changes pushed by the server
    /// reload the lists.
    /// </summary>
    public class TeamLinksViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private readonly ITeamLinkService _teamLinkService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Non-null only between Opening and Closed; Opening tests them so a second call does not
        /// subscribe twice.
        /// </summary>
        private SubscriptionToken _linkChangedToken;
        private SubscriptionToken _inviteChangedToken;
        private string _linkCode;
        private DelegateCommand<TeamLink> _revokeLinkCommand;
        private DelegateCommand<TeamLinkInvite> _acceptInviteCommand;
        private DelegateCommand<TeamLinkInvite> _declineInviteCommand;
        private DelegateCommand<TeamLinkInvite> _cancelInviteCommand;

        public TeamLinksViewModel(ITeamLinkService teamLinkService, IEventAggregator eventAggregator, IMessageDialog messageDialog, IErrorLogger errorLogger)
        {
            _teamLinkService = teamLinkService;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _errorLogger = errorLogger;
        }

        public IWindowManager WindowManager { get; set; }

        public ObservableCollection<TeamLink> Links { get; } = new ObservableCollection<TeamLink>();

        public ObservableCollection<TeamLinkInvite> Invites { get; } = new ObservableCollection<TeamLinkInvite>();

        /// <summary>The code another team enters to link to this one.</summary>
        public string LinkCode
        {
            get => _linkCode;
            set => SetProperty(ref _linkCode, value);
        }

        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
        public DelegateCommand<TeamLink> RevokeLinkCommand => _revokeLinkCommand ??= new DelegateCommand<TeamLink>(async link => await RevokeLinkAsync(link));

        /// <summary>
        /// Each answer lambda reduces the service result to its ProblemDetails error, which
        /// AnswerInviteAsync treats as success when null.
        /// </summary>
        public DelegateCommand<TeamLinkInvite> AcceptInviteCommand => _acceptInviteCommand ??= new DelegateCommand<TeamLinkInvite>(async invite =>
            await AnswerInviteAsync(invite, async i => (await _teamLinkService.AcceptInvite(new TeamLinkAcceptInviteRequest(i.Id))).Error));

        public DelegateCommand<TeamLinkInvite> DeclineInviteCommand => _declineInviteCommand ??= new DelegateCommand<TeamLinkInvite>(async invite =>
            await AnswerInviteAsync(invite, async i => (await _teamLinkService.DeclineInvite(new TeamLinkDeclineInviteRequest(i.Id))).Error));

        /// <summary>Withdraws an invite this team sent.</summary>
        public DelegateCommand<TeamLinkInvite> CancelInviteCommand => _cancelInviteCommand ??= new DelegateCommand<TeamLinkInvite>(async invite =>
            await AnswerInviteAsync(invite, async i => (await _teamLinkService.CancelInvite(new TeamLinkCancelInviteRequest(i.Id))).Error));

        public async Task LoadAsync()
        {
            try
            {
                // All three fetches finish before anything is cleared, so a fetch that throws
                // leaves the previous lists and code on screen.
                var links = await _teamLinkService.GetLinks();
                var invites = await _teamLinkService.GetInvites();
                var code = await _teamLinkService.GetLinkCode();

                Links.Clear();
                // A null list from the service counts as empty, and revoked links are never shown.
                foreach (var link in links ?? new())
                {
                    if (!link.Revoked) Links.Add(link);
                }

                Invites.Clear();
                foreach (var invite in invites ?? new()) Invites.Add(invite);

                // A null code response clears LinkCode rather than keeping the old value.
                LinkCode = code?.Code;
            }
            catch (Exception e)
            {
                // A failed load is logged and swallowed, because callers such as the event
                // handlers and navigation discard the task.
                await _errorLogger.Catch(e, false);
            }
        }

        private async Task RevokeLinkAsync(TeamLink link)
        {
            // A null parameter, such as a command fired without a bound item, does nothing.
            if (link == null) return;
            // Nothing is sent unless the user confirms the warning.
            if (!_messageDialog.WarningPrompt($"Unlink from '{link.TargetCompanyName}' ({link.TargetTeamName})?", "Revoke team link")) return;

            try
            {
                var result = await _teamLinkService.RevokeLink(new TeamLinkRevokeRequest(link.Id));
                if (!result.Success) _messageDialog.ShowError("Revoke team link", result.Error.Detail);
                // The lists reload whether or not the revoke succeeded.
                await LoadAsync();
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// Sends the hub an answer to an invite; a refusal (an invite another team must answer, or
        /// one no longer pending) is shown with the hub's reason. The lists reload either way.
        /// </summary>
        private async Task AnswerInviteAsync(TeamLinkInvite invite, Func<TeamLinkInvite, Task<ProblemDetails>> answer)
        {
            if (invite == null) return;

            try
            {
                var error = await answer(invite);
                if (error != null) _messageDialog.ShowError("Team link invite", error.Detail);
                await LoadAsync();
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        /// <summary>Starts following link and invite changes; called when the hub opens.</summary>
        public void Opening()
        {
            // Handlers run on the UI thread because LoadAsync edits the bound
            // ObservableCollections; the reload is started without awaiting.
            _linkChangedToken ??= _eventAggregator.GetEvent<TeamLinkChangedEvent>().Subscribe(change => { _ = LoadAsync(); }, ThreadOption.UIThread);
            _inviteChangedToken ??= _eventAggregator.GetEvent<TeamLinkInviteChangedEvent>().Subscribe(change => { _ = LoadAsync(); }, ThreadOption.UIThread);
        }

        /// <summary>Stops following the changes; called when the hub closes.</summary>
        public void Closed()
        {
            // Each token is unsubscribed from its matching event, so each event loses only this
            // view model's handler.
            if (_linkChangedToken != null) _eventAggregator.GetEvent<TeamLinkChangedEvent>().Unsubscribe(_linkChangedToken);
            if (_inviteChangedToken != null) _eventAggregator.GetEvent<TeamLinkInviteChangedEvent>().Unsubscribe(_inviteChangedToken);
            // Clearing the tokens lets the next Opening subscribe again.
            _linkChangedToken = null;
            _inviteChangedToken = null;
        }

        /// <summary>
        /// Always true, so navigation reuses this instance and its subscriptions.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Every navigation to the tab reloads; the task is discarded, which LoadAsync allows
            // by catching its own exceptions.
            _ = LoadAsync();
        }
    }
}
