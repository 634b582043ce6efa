using System;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Data.Contracts;


namespace FendeVio.Data.Services;

/// <summary>
/// The client interface for the api
/// </summary>
public interface IApiClient
{
    IClientEventLogService ClientEventLog { get; }
    
    IAdminDoorFramesService AdminDoorFrames { get; }
    IAdminDoorLeavesService AdminDoorLeaves { get; }
    IAdminFinishesService AdminFinishes { get; }
    IAdminFramingSystemsService AdminFramingSystems { get; }
    IAdminGlassProductsService AdminGlassProducts { get; }
    IAdminPartsService AdminParts { get; }

    IDatasetService Datasets { get; }
    
    IDoorFramesService DoorFrames { get; }
    IDoorLeavesService DoorLeaves { get; }
    IEntrancesService Entrances { get; }
    IAdminEntrancesService AdminEntrances { get; }

    IFinishesService Finishes { get; }
    /// <summary>
    /// This is the only service property with a setter, so the framing systems service can be
    /// swapped after the client is built.
    /// </summary>
    IFramingSystemsService FramingSystems { get; set; }
    IGlassProductsService GlassProducts { get; }
    IGlassTypesService GlassTypes { get; }

    /// <summary>
    /// The underlying HttpClient is exposed so callers can make requests the generated services do
    /// not cover.
    /// </summary>
    System.Net.Http.HttpClient HttpClient { get; }
    
    IJobPatchClient JobPatchClient { get; }
    IJobsService Jobs { get; }

    IPartsService Parts { get; }
    IPartTypesService PartTypes { get; }

    IVendorsService Vendors { get; }
    IRoamingUserSettingsService RoamingUserSettings { get; }
    IUserPinsService UserPins { get; }
    ICatalogUpdateService CatalogUpdates { get; }
    
    ILaborRulesetsService LaborRulesets { get; }
    IDefaultLaborSettingsService DefaultLaborSettings { get; }
    /// <summary>
    /// The labor rulesets and default labor settings under the names the labor configuration
    /// screens use.
    /// </summary>
    ILaborRulesetsService LaborConfigurations { get; }
    IDefaultLaborSettingsService DefaultJobLaborConfigurations { get; }
    IAdminFlagsClient AdminFlags { get; }
    IDatasetSettingsService DatasetSettings { get; }

    ILatestUpdatesService LatestUpdates { get; }
    IBugReportService BugReports { get; }
    INewsFeedService NewsFeed { get; }
    IQuickTipsService QuickTips { get; }
    IUpdatePostsService UpdatePosts { get; }

    ICompaniesService Companies { get; }
    ITeamWbpSettingsService TeamWbpSettings { get; }
    ITitleBlockService TitleBlocks { get; }
    IOperableWindowTemplateService OperableWindowTemplates { get; }
    ITransfersService Transfers { get; }
    ICadDetailsService CadDetails { get; }
    IUserFlagsService UserFlags { get; }
    IContactsService Contacts { get; }
    IVendorUpdateService VendorUpdateService { get; }
    IStoredResourcesService StoredResources { get; }
    ISampleJobsService SampleJobs { get; }
    INavigationTelemetryService NavigationTelemetry { get; }
    IMeService Me { get; }
    ICrashDumpsService CrashDumps { get; }
    IAdminAuditRecordsService AdminAuditRecords { get; }

    /// <summary>
    /// Clears the cached data held by the client's services in one call.
    /// </summary>
    void ClearAllCaches();
}
