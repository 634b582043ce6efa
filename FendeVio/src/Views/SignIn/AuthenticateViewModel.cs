/*
 * Runs desktop sign-in and opens a team's dataset. Navigation either prepares an OpenID Connect
 * login, whose start URL the view shows, or on reconnect reuses the already registered API client.
 * When the view hands back the redirect data, SignInCompleted builds the token service, the
 * authenticated HTTP client and the API client and registers them in the shared DryIoc container.
 * It then loads the team accounts and either opens one directly or shows a grouped list for the
 * user to pick from. ContinueStartup needs both the API client and a session id; it picks a
 * dataset, replaces any earlier hub connection and its socket service, and navigates to the
 * editor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DryIoc;
using IContainer = DryIoc.IContainer;
using Mindscape.Raygun4Net;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.App.Diagnostics;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Main.Account;
using CalvaVex.MVVM.Dialogs;
using System;
using IdentityModel.OidcClient;
using Microsoft.AspNetCore.SignalR.Client;
using Prism.Regions;
using System.Text;
using System.Text.Json;
namespace FendeVio.App.Views.SignIn;

public class AuthenticateViewModel : BindableBase, INavigationAware
{
    public bool ShowWebView = true;
    #region Fields & Properties
    /// <summary>
    /// Built once in the constructor and used for PrepareLoginAsync and ProcessResponseAsync, then
    /// handed to AccessTokenService, so token refreshes run with the same options.
    /// </summary>
    private readonly OidcClient _oidcClient;
    private readonly IRegionManager _regionManager;
    private readonly IAppService appService;
    /// <summary>
    /// The DryIoc container that this class fills after sign-in and again on each dataset switch.
    /// Later resolves therefore see whatever was registered most recently.
    /// </summary>
    private readonly IContainer kernel;
    private readonly IMessageDialog _messageDialog;
    private readonly IErrorLogger _errorLogger;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    /// <summary>
    /// Both header names go on the API HttpClient's default headers and on the hub connection's
    /// headers, so the two channels carry the same session and dataset.
    /// </summary>
    private const string SESSION_ID_HEADER = "SessionId";
    private const string DATASET_HEADER = "Dataset";
    /// <summary>
    /// Login state from PrepareLoginAsync. ProcessResponseAsync must get the same state that
    /// produced StartUrl, and BeginAuthorization only prepares a new one while this is null, so
    /// Retry reuses it.
    /// </summary>
    private AuthorizeState? _state;
    /// <summary>
    /// Null until SignInCompleted or the reconnect path sets it; ContinueStartup throws before
    /// doing anything else if it is still null.
    /// </summary>
    private ApiClient? apiClient;

    /// <summary>
    /// FENDEVIO_SERVER_URL (e.g. http://127.0.0.1:5080) points the API, its hub and the sign-in service
    /// at one server: the API at the address, the hub at /hub, the sign-in authority at /signin/.
    /// Unset, the service addresses stand.
    /// </summary>
    private static readonly string? ServerUrl = Environment.GetEnvironmentVariable("FENDEVIO_SERVER_URL")?.TrimEnd('/') is { Length: > 0 } url ? url : null;
    /// <summary>
    /// TrimEnd runs before the length test, so a variable set to just "/" trims to empty and leaves
    /// ServerUrl null, falling back to the fixed address.
    /// </summary>
    private static readonly string ApiUrl = ServerUrl ?? "https://api.service.example";

    public AuthenticateViewModel(
        IRegionManager regionManager,
        IAppService appService,
        IEventAggregator eventAggregator,
        IContainer kernel,
        IMessageDialog messageDialog,
        IErrorLogger errorLogger,
        ILocalUserSettingsService localUserSettingsService)
    {
        _regionManager = regionManager;
        this.appService = appService;
        this.kernel = kernel;
        _messageDialog = messageDialog;
        _errorLogger = errorLogger;
        _localUserSettingsService = localUserSettingsService;

        var options = new OidcClientOptions
        {
            Authority = ServerUrl == null ? "https://accounts.portal.example/" : ServerUrl + "/signin/",
            ClientSecret = "-",
            ClientId = "<client-id>",
            Scope = "openid profile email phone offline_access",
            RedirectUri = "http://localhost/signin-oidc",
            Browser = new SignInWindow("Authenticating ...", 800, 600),
            RefreshTokenInnerHttpHandler = new HttpClientHandler()
        };
        // Creating the client makes no network call; the first contact with the authority happens
        // in PrepareLoginAsync.
        _oidcClient = new OidcClient(options);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    private string? _startUrl;
    public string? StartUrl
    {
        get => _startUrl;
        set
        {
            // Raises the change notice even when the value is unchanged, unlike SetProperty, so
            // setting the same start URL again on Retry still notifies the view.
            _startUrl = value;
            RaisePropertyChanged(nameof(StartUrl));
        }
    }

    private string? _redirectUri;
    public string? RedirectUri
    {
        get => _redirectUri;
        set => SetProperty(ref _redirectUri, value);
    }

    // Show loading dialog when web view is in process of intiating authorization process
    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set 
        { 
            _isLoading = value; 
            RaisePropertyChanged(nameof(IsLoading));
        }
    }

    private bool _processingResponse;
    /// <summary>
    /// Set true while SignInCompleted handles the redirect. Only the exception path and
    /// BeginAuthorization set it back to false; a returned login error or a successful sign-in
    /// leaves it true.
    /// </summary>
    public bool ProcessingResponse
    {
        get => _processingResponse;
        set 
        { 
            _processingResponse = value; 
            RaisePropertyChanged(nameof(ProcessingResponse));
        }
    }

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        set 
        { 
            // SetProperty only notifies when the value changes, and the following line then
            // notifies again unconditionally, so every assignment reaches the view.
            SetProperty(ref _errorMessage, value);
            RaisePropertyChanged(nameof(ErrorMessage));
        }
    }   
    private bool _showDatasetSelection;
    /// <summary>
    /// Turned on when more than one team exists and none is auto-opened, and also on the reconnect
    /// path.
    /// </summary>
    public bool ShowDatasetSelection
    {
        get => _showDatasetSelection;
        set => SetProperty(ref _showDatasetSelection, value);
    }

    private ICollectionView? _datasets;
    public ICollectionView? Datasets
    {
        get => _datasets;
        private set => SetProperty(ref _datasets, value);
    }
    /// <summary>
    /// The team id that the auto-open checkbox refers to. The SelectedDataset setter compares
    /// against it to decide whether to clear the checkbox.
    /// </summary>
    private string? _autoOpenTeamId;

    /// <summary>
    /// The stored team id and the checkbox state are loaded before the list is built and the last
    /// team is selected. Otherwise the selection would be compared against a stale id and clear the
    /// checkbox. For example, with stored id "T1" and auto-open on, selecting T1 here keeps the
    /// checkbox on.
    /// </summary>
    private void SetDatasets(List<TeamAccount> teams)
    {
        _autoOpenTeamId = GetLastSelectedTeamId();
        LoadAutoOpenSetting();

        // Wraps the given list and shows teams grouped by company, companies sorted by name and
        // teams sorted by name within each company.
        var collectionView = new ListCollectionView(teams);
        collectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TeamAccount.CompanyName)));
        collectionView.SortDescriptions.Add(new SortDescription(nameof(TeamAccount.CompanyName), ListSortDirection.Ascending));
        collectionView.SortDescriptions.Add(new SortDescription(nameof(TeamAccount.TeamName), ListSortDirection.Ascending));
        Datasets = collectionView;

        TrySelectLastUsedTeamAccount(teams);
    }

    private void TrySelectLastUsedTeamAccount(List<TeamAccount> teams)
    {
        var lastTeamId = GetLastSelectedTeamId();
        // A blank or missing stored id means no team is preselected, and the list opens with
        // nothing chosen.
        if (string.IsNullOrEmpty(lastTeamId))
        {
            return;
        }

        // The comparison is ordinal, so it is case-sensitive: "abc" does not match "ABC". A stored
        // id absent from the list leaves the selection unchanged.
        var lastUsedTeam = teams.Find(t => 
            string.Equals(t.TeamId, lastTeamId, StringComparison.Ordinal));
        
        if (lastUsedTeam is not null)
        {
            SelectedDataset = lastUsedTeam;
        }
    }

    private string? GetLastSelectedTeamId()
    {
        // The setting comes back as an object with an empty-string default. Blank or whitespace
        // values become null, so every caller has only one "no team" case to handle.
        var value = _localUserSettingsService.LoadLocalSetting(
            LocalSettingConstants.LastSelectedTeamAccountId,
            string.Empty);
        var id = value?.ToString();
        return string.IsNullOrWhiteSpace(id) ? null : id;
    }

    private void SaveLastSelectedTeamAccount(string teamId)
    {
        // Overwrites the single stored team id; only one last team is ever remembered.
        _localUserSettingsService.SaveLocalSetting(
            LocalSettingConstants.LastSelectedTeamAccountId, teamId);
    }


    private TeamAccount? _selectedDataset;
    public TeamAccount? SelectedDataset
    {
        get => _selectedDataset;
        set
        {
            // SetProperty returns false when the new value equals the current one. In that case
            // neither the command refresh nor the auto-open check runs.
            if (!SetProperty(ref _selectedDataset, value))
            {
                return;
            }

            SelectDatasetCommand.RaiseCanExecuteChanged();

            // Uncheck auto-open if user selects a different dataset
            if (value is not null && AutoOpenDataset &&
                !string.Equals(value.TeamId, _autoOpenTeamId, StringComparison.Ordinal))
            {
                AutoOpenDataset = false;
            }
        }
    }

    private bool _autoOpenDataset;
    public bool AutoOpenDataset
    {
        get => _autoOpenDataset;
        set
        {
            // Skips the save when nothing changed, so reloading the same value never writes the
            // setting again.
            if (!SetProperty(ref _autoOpenDataset, value))
            {
                return;
            }

            // The flag is saved on every change, whether on or off. Turning it off does not clear
            // the stored team id.
            _localUserSettingsService.SaveLocalSetting(
                LocalSettingConstants.AutoOpenLastDataset, value);

            // Turning auto-open on with a team selected makes that team the stored one, so the
            // next sign-in opens it directly.
            if (value && SelectedDataset is not null)
            {
                _autoOpenTeamId = SelectedDataset.TeamId;
                SaveLastSelectedTeamAccount(SelectedDataset.TeamId);
            }
        }
    }

    private void LoadAutoOpenSetting()
    {
        // Writes the backing field rather than the property, so loading does not trigger the
        // setter's save and team-recording steps. The notice is raised by hand afterwards.
        var value = _localUserSettingsService.LoadLocalSetting(
            LocalSettingConstants.AutoOpenLastDataset, false);
        // The stored value may arrive as a bool or as text. "True" or "true" parse to true;
        // anything else, including null, gives false.
        _autoOpenDataset = value is bool b ? b :
            bool.TryParse(value?.ToString(), out var result) && result;
        RaisePropertyChanged(nameof(AutoOpenDataset));
    }

    private bool GetAutoOpenSetting()
    {
        // Same parsing as LoadAutoOpenSetting, but it leaves the bound property untouched. This
        // matters because it runs before any list is shown.
        var value = _localUserSettingsService.LoadLocalSetting(
            LocalSettingConstants.AutoOpenLastDataset, false);
        return value is bool b ? b :
            bool.TryParse(value?.ToString(), out var result) && result;
    }

    private TeamAccount? GetAutoOpenTeamAccount(List<TeamAccount> teams)
    {
        // Returns a team only when auto-open is on and the stored id matches one of the given
        // teams. Otherwise it returns null and the caller falls through to the list or the single
        // team.
        if (!GetAutoOpenSetting())
        {
            return null;
        }

        var lastTeamId = GetLastSelectedTeamId();
        if (string.IsNullOrEmpty(lastTeamId))
        {
            return null;
        }

        return teams.Find(t => string.Equals(t.TeamId, lastTeamId, StringComparison.Ordinal));
    }

    private DelegateCommand<string>? _signInCompletedCommand;
    /// <summary>
    /// Created on first access; the view invokes it with the redirect response data from the
    /// sign-in window.
    /// </summary>
    public DelegateCommand<string> SignInCompletedCommand => _signInCompletedCommand ??= new DelegateCommand<string>(SignInCompleted);
    private async void SignInCompleted(string data)
    {
        ProcessingResponse = true;
        try
        {
            // Validates the response against the login state prepared earlier, so this only works
            // after BeginAuthorization has set _state.
            LoginResult? loginResult = await _oidcClient.ProcessResponseAsync(data, _state, cancellationToken: CancellationToken.None);
            if (loginResult!.IsError)
            {
                // A user cancel is shown as a fixed prompt; any other error text from the login
                // result is shown as it is.
                ErrorMessage = loginResult.Error == "UserCancel" ? "You must sign in to continue." : loginResult.Error;
                return;
            }

            // Roles are merged before the principal is installed, so role checks on the thread
            // principal include roles that only the access token carries.
            MergeRolesFromAccessToken(loginResult.User, loginResult.AccessToken);

            // Sets both the app domain default principal and the current thread's principal.
            // GetUserFromClaimsPrincipal reads it back later from Thread.CurrentPrincipal.
            AppDomain.CurrentDomain.SetThreadPrincipal(loginResult.User);
            Thread.CurrentPrincipal = loginResult.User;
            
            // This single token service is shared by the client factory, the delegating handler
            // and the hub's token provider, so a refresh made by one is seen by all of them.
            IAccessTokenService accessTokenService =
                new AccessTokenService(
                    _oidcClient,
                    loginResult.AccessToken!,
                    loginResult.RefreshToken!,
                    loginResult.AccessTokenExpiration,
                    loginResult.IdentityToken);
            kernel!.RegisterInstance(accessTokenService);
            kernel!.RegisterInstance<IAuthenticatedApiHttpClientFactory>(
                new AuthenticatedApiHttpClientFactory((AccessTokenService)accessTokenService));

            // Each request gets a "Bearer" access token from the token service. The inner handler
            // also sends default Windows credentials.
            AccessTokenDelegatingHandler accessTokenDelegatingHandler = 
                new AccessTokenDelegatingHandler((AccessTokenService)accessTokenService, "Bearer",
                new HttpClientHandler {UseDefaultCredentials = true});
            // The base address serves the calls made with a relative path (RemoteJobSyncService).
            HttpClient httpClient = new HttpClient(accessTokenDelegatingHandler) { BaseAddress = new Uri(ApiUrl + "/") };
            httpClient.DefaultRequestHeaders.Add("X-API-Version", Assembly.GetEntryAssembly()!.GetName().Version?.ToString());

            apiClient = new ApiClient(
                ApiUrl,
                httpClient, kernel.GetRequiredService<IMemoryCache>());
            // Registered both as ApiClient and as IApiClient, so both resolve to this one
            // instance. The reconnect path in OnNavigatedTo resolves the concrete type.
            kernel!.RegisterInstance(httpClient);
            kernel!.RegisterInstance(apiClient);
            kernel!.RegisterInstance<IApiClient>(apiClient);

            // Hands the API client to the app service before any team query is made.
            appService.InitApiConnection(apiClient);

            // If no associated teams, notify & sign out
            List<TeamAccount> teams = await apiClient.Companies.GetAssociatedTeamAccountsAsync();
            // With no teams the user is signed out, told where to start, and the application shuts
            // down.
            if (teams.Count == 0)
            {
                SignOutWindow signOutWindow = new();
                await signOutWindow.Invoke();

                _messageDialog.ShowMessage(
                    "This account does not appear to be associated with a company and team. " +
                    "Log in to 'portal.example' in a web browser to get started.");
                Application.Current.Shutdown();
                return;
            }

            // If last used team is available, attempt to open it directly
            var autoOpenTeamAccount = GetAutoOpenTeamAccount(teams);
            if (autoOpenTeamAccount is not null)
            {
                await ContinueStartup(autoOpenTeamAccount);
                return;
            }

            // If more than one team (dataset), have user open one of them
            if (teams.Count > 1)
            {
                SetDatasets(teams);
                ShowDatasetSelection = true;
                return;
            }

            // If only one team (dataset), open it directly
            await ContinueStartup(teams[0]);
        }
        catch (Exception ex)
        {
            // A socket failure wrapped in another exception also shows the connection dialog. The
            // full exception text is then shown in every case.
            if (ex.InnerException is SocketException)
            {
                _messageDialog.SocketException();
            }
            ProcessingResponse = false;
            ErrorMessage = $"Unexpected error: {ex}";
        }
    }

    /// <summary>
    /// The headers tie the hub connection to this session and dataset. The token provider is called
    /// on each connect, including automatic reconnects, so a refreshed token is used. The caller
    /// builds the connection.
    /// </summary>
    private IHubConnectionBuilder CreateHubConnectionBuilder(
        IAccessTokenService accessTokenService, 
        string sessionId,
        string datasetId)
    {
        var connectionBuilder = new HubConnectionBuilder()
            .WithUrl(
                ApiUrl + "/hub",
                options =>
            {
                options.UseDefaultCredentials = true;
                options.Headers.Add(SESSION_ID_HEADER, sessionId);
                options.Headers.Add(DATASET_HEADER, datasetId);
                options.AccessTokenProvider = () => accessTokenService.GetAccessTokenAsync();
            })
            .AddNewtonsoftJsonProtocol()
            .WithAutomaticReconnect();
        return connectionBuilder;
    }

    private DelegateCommand? _selectDatasetCommand;
    /// <summary>
    /// Enabled only when a team is selected and no open is running. Watching both properties
    /// re-enables it once IsBusy resets.
    /// </summary>
    public DelegateCommand SelectDatasetCommand => _selectDatasetCommand ??= new DelegateCommand(SelectDataset,
        () => SelectedDataset != null && !IsBusy)
        .ObservesProperty(() => SelectedDataset)
        .ObservesProperty(() => IsBusy);
    private async void SelectDataset()
    {
        // IsBusy guards against a second click starting another open while the first is awaiting.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            if (SelectedDataset is null)
            {
                return;
            }           
            // ContinueStartup throws only its two precondition errors; its later failures go to
            // the error logger. This catch therefore mostly sees a missing API client or session
            // id.
            await ContinueStartup(SelectedDataset);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Unexpected error: {ex}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Requires SignInCompleted, or the reconnect path, to have set the API client, and requires
    /// the app service to carry a session id; it throws otherwise.
    /// </summary>
    private async Task ContinueStartup(TeamAccount teamAccount)
    {
        if (apiClient == null)
        {
            throw new InvalidOperationException("Cannot call ContinueStartup() without first creating the API HttpClient.");
        }
        if (appService.SessionId == null)
        {
            throw new InvalidOperationException("Cannot call ContinueStartup() without first setting the AppService.SessionId.");
        }

        try
        {
            // Check subscription status
            if (teamAccount.SubscriptionStatus == SubscriptionStatus.TrialNotStarted)
            {
                _messageDialog.ShowMessage(
                        "The trial for your company account has not started yet. Contact the manager of the company account and " +
                        "have them begin the trial by logging into 'portal.example' and following the steps there.");
                // Datasets is null when no list was shown (auto-open or a single team), so there
                // is nothing else to pick and the application closes. With a list, the user stays
                // and can pick another team.
                if (Datasets is null)
                {
                    Application.Current.Shutdown();
                }
                return;
            }
            else if (teamAccount.SubscriptionStatus == SubscriptionStatus.Active
            || teamAccount.SubscriptionStatus == SubscriptionStatus.Trialing)
            {
                // Persist last successfully opened team account for auto-open
                SaveLastSelectedTeamAccount(teamAccount.TeamId);
            }
            else
            {
                _messageDialog.ShowMessage(
                        "There is an issue with your account. Log into 'portal.example' using a web browser for more details or contact support.",
                        "Account Subscription Error");
                if (Datasets is null)
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            // Find or create dataset
            List<TeamDataset> datasets = await apiClient.Datasets.SearchAsync(teamAccount.TeamId);
            TeamDataset dataset;
            if (datasets.Count == 0)
            {
                dataset = await apiClient.Datasets.InitializeDatasetAsync(teamAccount.TeamId);
            }
            else
            {
                dataset = datasets[0];
            }

            // Each header is removed before it is added, because Add appends another value rather
            // than replacing. Without this, a team switch would send two dataset ids.
            apiClient.HttpClient.DefaultRequestHeaders.Remove(DATASET_HEADER);
            apiClient.HttpClient.DefaultRequestHeaders.Add(DATASET_HEADER, dataset.Id);
            apiClient.HttpClient.DefaultRequestHeaders.Remove(SESSION_ID_HEADER);
            apiClient.HttpClient.DefaultRequestHeaders.Add(SESSION_ID_HEADER, appService.SessionId);

            // If a connection already exists, clean up its resources (tear down previous connection when switching datasets)
            HubConnection? oldHubConnection = kernel.GetService<HubConnection>();
            bool priorConnection = false;
            if (oldHubConnection is not null)
            {
                priorConnection = true;
                try
                {
                    var socketClientService = kernel.GetService<ISocketClientService>();
                    if (socketClientService is not null)
                    {
                        await socketClientService.CleanUpConnection();
                    }
                    
                    // A stop is only requested for a connection that is not already disconnected;
                    // disposal runs either way.
                    if (oldHubConnection.State != HubConnectionState.Disconnected)
                    {
                        await oldHubConnection.StopAsync();
                    }
                    
                    await oldHubConnection.DisposeAsync();
                    
                    // Brief delay to allow background polling threads to exit
                    await Task.Delay(100);
                }
                catch (Exception)
                {
                    // Ignore errors during cleanup - connection may already be closed
                }

                // Unregister old instances - will be recreated after initialization
                try
                {
                    // The old instances are removed so the registrations made below replace them
                    // rather than sit beside them.
                    kernel!.Unregister<HubConnection>();
                    kernel!.Unregister<ISocketClientService>();

                }
                catch (Exception)
                {
                    // Ignore if already unregistered
                }
            }

            // Clear all caches so that queries use the new dataset
            if (priorConnection)
            {
                apiClient.ClearAllCaches();
                // Unlike GetService above, Resolve throws when the service is not registered.
                var localDataCacheClient = kernel.Resolve<IDataCacheClient>();
                localDataCacheClient.Invalidate();
            }

            // Create a new hub connection
            IHubConnectionBuilder connectionBuilder = CreateHubConnectionBuilder(
                kernel.GetRequiredService<IAccessTokenService>(),
                appService.SessionId,
                dataset.Id);
            HubConnection hubConnection = connectionBuilder.Build();
            // The new connection is registered before the socket client service is resolved below,
            // so the container can supply this connection when it builds that service.
            kernel!.RegisterInstance(hubConnection);

            // Create SocketClientService fresh with new connection
            kernel.Register<ISocketClientService, SocketClientService>(Reuse.Singleton);
            try
            {
                // On the first open there may be nothing to unregister; that failure is ignored,
                // and a fresh singleton is registered either way.
                kernel.Unregister<ITeamLinkService>();
            }
            catch (Exception)
            {
                // Ignore if not registered
            }
            kernel.Register<ITeamLinkService, TeamLinkService>(Reuse.Singleton);
            
            var socketClient = kernel.Resolve<ISocketClientService>();
            // The socket client is initialized before the app service is given it, so the app
            // service receives an initialized client.
            await socketClient.Initialize();
            appService.SetSignalRConnection(socketClient);

            // Throws when no principal was installed. On a switch, the principal from the first
            // sign-in is read again.
            var user = GetUserFromClaimsPrincipal(Thread.CurrentPrincipal
                ?? throw new InvalidOperationException("No signed-in principal on the current thread."));
            // On a switch the user is the same, so the crash reporter identity and the stored
            // email are set only on the first open.
            if (!priorConnection)
            {
                App.RaygunClient.UserInfo = new RaygunIdentifierMessage(user.Email)
                {
                    IsAnonymous = false,
                    FullName = user.FirstName + " " + user.LastName,
                    Email = user.Email
                };

                // Persist last signed-in email for quick sign out next time
                _localUserSettingsService.SaveLocalSetting(
                    LocalSettingConstants.LastSignedInEmail, user.Email);
            }

            // The dataset is published on the app service only after its hub connection is ready
            // and before the editor is shown.
            appService.DatasetId = dataset.Id;
            appService.Dataset = dataset;
            
            NavigationParameters parameters = new();
            parameters.Add("user", user);
            // Lets the editor tell a first open from a team switch; the success text is added only
            // for a switch.
            parameters.Add("priorConnection", priorConnection);
            if (priorConnection)
            {
                parameters.Add("teamSwitchSuccess", "Successfully switched to team '" + teamAccount.TeamName + "'");
            }
            _regionManager.RequestNavigate("WindowContentRegion", "EditorView", parameters);

            // Upload any pending crash dumps from previous sessions
            if (!priorConnection)
            {
                // Runs only on the first open. It is started without being awaited, so the editor
                // opens without waiting for the prompt or the upload.
                var crashDumpUploadService = new CrashDumpUploadService(
                    apiClient,
                    _localUserSettingsService,
                    App.RaygunClient,
                    user.Email);
                crashDumpUploadService.PromptAndUploadPendingDumpsAsync();
            }
        }
        catch (Exception ex)
        {
            // Failures after the precondition checks are logged here and not rethrown, so callers
            // see no exception from these steps.
            _errorLogger.Catch2(ex, true);
        }
    }

    private User GetUserFromClaimsPrincipal(IPrincipal principal)
    {
        // The cast throws if the principal is not a ClaimsPrincipal.
        var claimsPrincipal = (ClaimsPrincipal)principal;

        User user = new()
        {
            Email = claimsPrincipal.Claims.First(c => c.Type == "email").Value,
            FirstName = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "given_name")?.Value,
            LastName = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "family_name")?.Value,
            PhoneNumber = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "phone_number")?.Value,
        };

        return user;
    }

    /// <summary>
    /// Adds role claims from the access token JWT into the principal identity.
    /// This covers cases where the identity token for the desktop client doesn't include roles,
    /// or when only the access token contains the canonical role list (e.g., user.is_admin).
    /// </summary>
    private static void MergeRolesFromAccessToken(ClaimsPrincipal? principal, string accessToken)
    {
        // Returns without changes when there is no claims identity or no access token.
        if (principal?.Identity is not ClaimsIdentity identity || string.IsNullOrWhiteSpace(accessToken))
        {
            return;
        }

        foreach (var role in ReadRolesFromJwt(accessToken))
        {
            // Uses the identity's own role claim type, so IsInRole sees the added roles. The
            // HasClaim check stops duplicates: for roles ["admin","admin"], only the first is
            // added.
            if (!identity.HasClaim(identity.RoleClaimType, role))
            {
                identity.AddClaim(new Claim(identity.RoleClaimType, role));
            }
        }
    }

    /// <summary>
    /// Reads role values from a JWT payload (supports string or string[] formats).
    /// </summary>
    private static List<string> ReadRolesFromJwt(string jwt)
    {
        var roles = new List<string>();

        // A JWT has dot-separated header, payload and signature segments; only the second segment,
        // the payload, is read.
        var parts = jwt.Split('.');
        if (parts.Length < 2)
        {
            return roles;
        }

        try
        {
            var payloadBytes = Base64UrlDecode(parts[1]);
            var payloadJson = Encoding.UTF8.GetString(payloadBytes);
            var payload = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(payloadJson);

            if (payload is null)
            {
                return roles;
            }

            // Common claim names used by IdentityServer: "roles" or "role"
            foreach (var claimName in new[] {"roles", "role"})
            {
                if (!payload.TryGetValue(claimName, out var roleValue))
                {
                    continue;
                }

                if (roleValue.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in roleValue.EnumerateArray())
                    {
                        // GetString throws for a non-string array item, such as a number. The
                        // outer catch then returns the roles collected before that item.
                        var r = item.GetString();
                        if (!string.IsNullOrWhiteSpace(r))
                        {
                            roles.Add(r!);
                        }
                    }
                }
                else if (roleValue.ValueKind == JsonValueKind.String)
                {
                    var r = roleValue.GetString();
                    if (!string.IsNullOrWhiteSpace(r))
                    {
                        roles.Add(r!);
                    }
                }
            }
        }
        catch
        {
            // Swallow decode/serialization errors; worst case roles remain empty.
        }

        return roles;
    }

    /// <summary>
    /// Base64Url-decodes a JWT segment.
    /// </summary>
    private static byte[] Base64UrlDecode(string input)
    {
        var padded = input.Replace('-', '+').Replace('_', '/');
        // Base64Url omits padding, so it is restored from the length. A 10-character segment has
        // 10 % 4 = 2 and gets "==" to reach 12. A remainder of 1 gets no padding, and
        // FromBase64String throws; ReadRolesFromJwt catches that.
        switch (padded.Length % 4)
        {
            case 2:
                padded += "==";
                break;
            case 3:
                padded += "=";
                break;
        }

        return Convert.FromBase64String(padded);
    }

    
    private DelegateCommand? _retryCommand;
    public DelegateCommand RetryCommand => _retryCommand ??= new DelegateCommand(Retry);
    /// <summary>
    /// Clears the error and runs the login preparation again. Because a non-null _state is kept,
    /// this only re-sets the start and redirect URLs, without a new PrepareLoginAsync.
    /// </summary>
    private async void Retry()
    {
        ErrorMessage = null;
        await BeginAuthorization();
    }

    #endregion


    #region INavigation Implementation

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning false makes the region manager create a new view and view model on each
        // navigation here, rather than reuse this one.
        return false;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The navigation must pass a bool "Reconnect" parameter; if it is missing or of another
        // type, this line throws.
        bool reconnect = (bool)navigationContext.Parameters["Reconnect"];
        if (reconnect)
        {
            try
            {
                // Reuses the ApiClient registered by an earlier sign-in and skips the login
                // entirely; Resolve throws if none was registered.
                apiClient = kernel.Resolve<ApiClient>();            
                List<TeamAccount> teams = await apiClient.Companies.GetAssociatedTeamAccountsAsync();
                SetDatasets(teams);
                ShowDatasetSelection = true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException is SocketException)
                {
                    _messageDialog.SocketException();
                }
                ErrorMessage = $"Unexpected error: {ex}";
            }
        }
        else
        {
            await BeginAuthorization();
        }
    }
    #endregion  
    private async Task BeginAuthorization()
    {
        // Starts at 1 and is raised before each call, so there are at most three attempts. The
        // first failure shows "(2)", and after the third failure it reaches 4 and the loop ends,
        // having waited 2 seconds after each of the three failures.
        ProcessingResponse = false;

        // Prepare for login
        int tries = 1;
        while (_state == null && tries <= 3)
        {
            try
            {
                tries++;
                _state = await _oidcClient.PrepareLoginAsync();
            }
            catch (Exception)
            {
                ErrorMessage = $"Could not connect. Retrying... ({tries})";
                await Task.Delay(2000);
            }
        }
        if (_state == null)
        {
            ErrorMessage = "Could not connect to server. Unable to check for valid license.";
            return;
        }
        // The view uses StartUrl to start the sign-in page and RedirectUri to recognise the
        // returning response.
        RedirectUri = _state.RedirectUri;
        StartUrl = _state.StartUrl;
    }
}
