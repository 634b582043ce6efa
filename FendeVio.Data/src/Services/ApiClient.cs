/*
 * Builds and exposes one service object per API area, and every one of them is constructed from
 * the same base URL and HttpClient. A few areas are served through caching wrappers: door frames,
 * door leaves, quick tips, user pins, framing systems and vendors. Each wrapper is also kept in a
 * private field, which lets ClearAllCaches reach it directly. The job patch client is the one
 * member that is built from this client itself rather than from the URL and HttpClient.
 */
using Microsoft.Extensions.Caching.Memory;
using System.Net.Http;
using FendeVio.Data.Contracts;

namespace FendeVio.Data.Services;

public class ApiClient : IApiClient
{
    /// <summary>
    /// These fields hold the same objects as the matching public properties and are the only route
    /// ClearAllCaches uses to reach the caches.
    /// </summary>
    private readonly DoorFramesCacheClient _doorFramesCacheClient;
    private readonly DoorLeavesCacheClient _doorLeavesCacheClient;
    private readonly QuickTipsCache _quickTipsCache;
    private readonly UserPinsCacheClient _userPinsCacheClient;
    private readonly FramingSystemsDataService _framingSystemsDataService;
    private readonly VendorCacheService _vendorCacheService;

    public IAdminDoorFramesService AdminDoorFrames { get; }
    public IDoorFramesService DoorFrames { get; }
    public IDoorFramesService DoorFramesCache { get; set; }

    public IAdminPartsService AdminParts { get; }
    public IPartsService Parts { get; }

    public IAdminDoorLeavesService AdminDoorLeaves { get; }
    public IDoorLeavesService DoorLeaves { get; }

    public IVendorsService Vendors { get; }

    public IAdminFramingSystemsService AdminFramingSystems { get; }
    /// <summary>
    /// This property is settable, but ClearAllCaches clears _framingSystemsDataService, so an
    /// object assigned here later is not cleared by that method. UserPins below behaves the same
    /// way.
    /// </summary>
    public IFramingSystemsService FramingSystems { get; set; }

    public IAdminFinishesService AdminFinishes { get; }
    public IDatasetService Datasets { get; }
    public IFinishesService Finishes { get; }
    public IPartTypesService PartTypes { get; }
    public IJobsService Jobs { get; }
    public IEntrancesService Entrances { get; }
    public IAdminEntrancesService AdminEntrances { get; }
    public IGlassTypesService GlassTypes { get; }
    public IGlassProductsService GlassProducts { get; }
    public IAdminGlassProductsService AdminGlassProducts { get; }
    public ICadDetailsService CadDetails { get; }

    public ILaborRulesetsService LaborRulesets { get; }
    public IDefaultLaborSettingsService DefaultLaborSettings { get; }
    /// <summary>
    /// These two aliases return the same instances as LaborRulesets and DefaultLaborSettings, so
    /// both names share one service object.
    /// </summary>
    public ILaborRulesetsService LaborConfigurations => LaborRulesets;
    public IDefaultLaborSettingsService DefaultJobLaborConfigurations => DefaultLaborSettings;
    public IAdminFlagsClient AdminFlags { get; }
    public IRoamingUserSettingsService RoamingUserSettings { get; }
    public IJobPatchClient JobPatchClient { get; }
    public HttpClient HttpClient { get; }

    public IUserPinsService UserPins { get; set; }

    public ICatalogUpdateService CatalogUpdates { get; }

    public IDatasetSettingsService DatasetSettings { get; }

    public ILatestUpdatesService LatestUpdates { get; }

    public IBugReportService BugReports { get; }

    public INewsFeedService NewsFeed { get; }

    public IQuickTipsService QuickTips { get; }

    public IUpdatePostsService UpdatePosts { get; }

    public ICompaniesService Companies { get; }

    public ITeamWbpSettingsService TeamWbpSettings { get; }

    public ITitleBlockService TitleBlocks { get; }

    public IOperableWindowTemplateService OperableWindowTemplates { get; }

    public ITransfersService Transfers { get; }

    public IContactsService Contacts { get; }

    public IUserFlagsService UserFlags { get; }

    public IVendorUpdateService VendorUpdateService { get; }

    public IStoredResourcesService StoredResources { get; }

    public ISampleJobsService SampleJobs { get; }

    public INavigationTelemetryService NavigationTelemetry { get; }

    public IClientEventLogService ClientEventLog { get; }

    public IMeService Me { get; }
    public ICrashDumpsService CrashDumps { get; }
    public IAdminAuditRecordsService AdminAuditRecords { get; }

    /// <summary>
    /// The memory cache is used only by the vendor wrapper. Every other service receives baseUrl
    /// and httpClient directly, so they all share one set of default request headers.
    /// </summary>
    public ApiClient(string baseUrl, System.Net.Http.HttpClient httpClient, IMemoryCache memoryCache)
    {
        // This must be assigned first, because PartTypes below reads the HttpClient property
        // rather than the httpClient parameter.
        HttpClient = httpClient;
        AdminParts = new AdminPartsService(baseUrl, httpClient);
        AdminDoorFrames = new AdminDoorFramesService(baseUrl, httpClient);
        AdminDoorLeaves = new AdminDoorLeavesService(baseUrl, httpClient);
        AdminFramingSystems = new AdminFramingSystemsService(baseUrl, httpClient);
        AdminFinishes = new AdminFinishesService(baseUrl, httpClient);
        Entrances = new EntrancesService(baseUrl, httpClient);
        AdminEntrances = new AdminEntrancesService(baseUrl, httpClient);
        Finishes = new FinishesService(baseUrl, httpClient);
        Parts = new PartsService(baseUrl, httpClient);
        // Vendors is backed by memoryCache around a plain VendorsService, unlike the other caching
        // wrappers, which are built from the URL and HttpClient.
        _vendorCacheService = new VendorCacheService(memoryCache, new VendorsService(baseUrl, httpClient));
        Vendors = _vendorCacheService;
        Datasets = new DatasetService(baseUrl, httpClient);
        // Both the private field and the public property refer to one instance, so cached data
        // fetched through DoorFrames is what ClearCache empties.
        _doorFramesCacheClient = new DoorFramesCacheClient(baseUrl, httpClient);
        DoorFrames = _doorFramesCacheClient;
        _doorLeavesCacheClient = new DoorLeavesCacheClient(baseUrl, httpClient);
        DoorLeaves = _doorLeavesCacheClient;
        _framingSystemsDataService = new FramingSystemsDataService(baseUrl, httpClient);
        FramingSystems = _framingSystemsDataService;
        // This gets the same object as httpClient only because HttpClient was set from that
        // parameter at the top of the constructor.
        PartTypes = new PartTypesService(baseUrl, HttpClient);
        Jobs = new JobsService(baseUrl, httpClient);
        GlassTypes = new GlassTypesService(baseUrl, httpClient);
        GlassProducts = new GlassProductsService(baseUrl, httpClient);
        AdminGlassProducts = new AdminGlassProductsService(baseUrl, httpClient);
        CadDetails = new CadDetailsService(baseUrl, httpClient);
        RoamingUserSettings = new RoamingUserSettingsService(baseUrl, httpClient);
        CatalogUpdates = new CatalogUpdateService(baseUrl, httpClient);
        LaborRulesets = new LaborRulesetsService(baseUrl, httpClient);
        DefaultLaborSettings = new DefaultLaborSettingsService(baseUrl, httpClient);
        LatestUpdates = new LatestUpdatesService(baseUrl, httpClient);
        AdminFlags = new AdminFlagsClient(baseUrl, httpClient);
        // The dispatcher receives this client while the properties assigned after this line are
        // still null.
        JobPatchClient = new JobUpdateDispatcher(this);
        DatasetSettings = new DatasetSettingsService(baseUrl, httpClient);
        BugReports = new BugReportService(baseUrl, httpClient);
        NewsFeed = new NewsFeedService(baseUrl, httpClient);
        _quickTipsCache = new QuickTipsCache(baseUrl, httpClient);
        QuickTips = _quickTipsCache;
        UpdatePosts = new UpdatePostsService(baseUrl, httpClient);
        Companies = new CompaniesService(baseUrl, httpClient);
        _userPinsCacheClient = new UserPinsCacheClient(baseUrl, httpClient);
        UserPins = _userPinsCacheClient;
        TeamWbpSettings = new TeamWbpSettingsService(baseUrl, httpClient);
        TitleBlocks = new TitleBlockService(baseUrl, httpClient);
        OperableWindowTemplates = new OperableWindowTemplateService(baseUrl, httpClient);
        Transfers = new TransfersService(baseUrl, httpClient);
        Contacts = new ContactsService(baseUrl, httpClient);
        UserFlags = new UserFlagsService(baseUrl, httpClient);
        VendorUpdateService = new VendorUpdateService(baseUrl, httpClient);
        StoredResources = new StoredResourcesService(baseUrl, httpClient);
        SampleJobs = new SampleJobsService(baseUrl, httpClient);
        NavigationTelemetry = new NavigationTelemetryService(baseUrl, httpClient);
        ClientEventLog = new ClientEventLogService(baseUrl, httpClient);
        Me = new MeService(baseUrl, httpClient);
        CrashDumps = new CrashDumpsService(baseUrl, httpClient);
        AdminAuditRecords = new AdminAuditRecordsService(baseUrl, httpClient);
    }

    /// <summary>
    /// Empties the six cached services held in private fields. All the other services are left
    /// untouched.
    /// </summary>
    public void ClearAllCaches()
    {
        _doorFramesCacheClient.ClearCache();
        _doorLeavesCacheClient.ClearCache();
        _quickTipsCache.ClearCache();
        _userPinsCacheClient.ClearCache();
        _framingSystemsDataService.ClearCache();
        _vendorCacheService.ClearCache();
    }
}
