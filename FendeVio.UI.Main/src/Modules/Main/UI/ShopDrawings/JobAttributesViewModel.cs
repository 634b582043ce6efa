/*
 * Backs the title-block attribute editor. On navigation it reads the title-block drawing file and
 * builds attribute and image-mapping view models from the current job and the file's entities,
 * then takes a snapshot of the attributes for later resets. ResetListItem and Save depend on the
 * job and snapshot set there, so OnNavigatedTo must run first. Save writes the filtered lists into
 * the job and patches it through the API, putting the old lists back if the patch throws. Cancel
 * and a successful Save both leave through WindowManager.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.ShopDrawings;
using FendeVio.UI.Common.Prism;
using FendeVio.Data.Services;
using FendeVio.Core;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.UI.Main.UI.CoverPage;
using FendeVio.Help;
using FendeVio.UI.Common.Extensions;
using Attribute = devDept.Eyeshot.Entities.Attribute;
namespace FendeVio.Modules.Main.UI.ShopDrawings;
public class JobAttributesViewModel : Prism.Mvvm.BindableBase, INavigationAware, IWindowManagerAware
{
    readonly Prism.Events.IEventAggregator _eventAggregator;
    readonly CalvaVex.MVVM.Dialogs.IMessageDialog _messageDialog;
    readonly IAppService _appService;
    readonly IApiClient _apiClient;
    readonly ILoggerFactory _loggerFactory;
    public JobAttributesViewModel(
        Prism.Events.IEventAggregator eventAggregator,
        CalvaVex.MVVM.Dialogs.IMessageDialog messageDialog,
        IAppService appService,
        IApiClient apiClient,
        ILoggerFactory loggerFactory)
    {
        SaveCommand = new DelegateCommand(Save);
        CancelCommand = new DelegateCommand(Cancel);
        _eventAggregator = eventAggregator;
        _messageDialog = messageDialog;
        _appService = appService;
        _apiClient = apiClient;
        _loggerFactory = loggerFactory;
        _titleBlockAttributes = new ObservableCollection<CoverPageAttributeViewModel>();
    }
    public IWindowManager WindowManager { get; set; }
    string _title = "Title Block Attributes";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    ObservableCollection<CoverPageAttributeViewModel> _titleBlockAttributes;
    public ObservableCollection<CoverPageAttributeViewModel> TitleBlockAttributes
    {
        get => _titleBlockAttributes;
        set => SetProperty(ref _titleBlockAttributes, value);
    }

    /// <summary>
    /// Deep copy of the attribute list taken at navigation, used by ResetListItem to restore values
    /// that are not generated; it stays unset when the list is empty.
    /// </summary>
    List<CoverPageAttributeViewModel> _resetStateJobCoverPageProfile;

    [JsonIgnore]
    ObservableCollection<ImageMapViewModel> _imageMapping;
    [JsonIgnore]
    public ObservableCollection<ImageMapViewModel> ImageMapping
    {
        get => _imageMapping;
        set => SetProperty(ref _imageMapping, value);
    }
    Job _job;
    public string? TitleBlockFilePath { get; private set; }
    public DrawingMetadata? Metadata { get; private set; }
    public DelegateCommand SaveCommand { get; set; }
    public DelegateCommand CancelCommand { get; set; }
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;


    public void OnNavigatedFrom(NavigationContext navigationContext)
    {

    }
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // A missing job or title-block path stops navigation with an exception.
        if (_appService.Job == null)
        {
            throw new ArgumentNullException("Job cannot be null");
        }
        _job = _appService.Job;

        this.TitleBlockFilePath = navigationContext.Parameters["titleBlockPath"] as string;
        // The scale parameter is optional; when it is absent the SCALE attribute keeps the body it
        // was loaded with.
        var scale = navigationContext.Parameters["scale"] as string;
        if (TitleBlockFilePath == null)
        {
            throw new ArgumentNullException("TitleBlockFilePath cannot be null");
        }
        // Reads the title-block file synchronously so its Attribute entities can be matched
        // against the job's saved attributes.
        var readFile = new devDept.Eyeshot.Translators.ReadAutodesk(TitleBlockFilePath);
        readFile.DoWork();
        var coverPageHelpers = new CoverPageHelpers(_loggerFactory.CreateLogger<CoverPageHelpers>());
        var items = _job.NewTitleBlockAttributes.Select(i => new CoverPageAttributeViewModel(i.Anchor, i.Title, i.Body, i.IsTitleBlockEntity)).ToList();
        var attributeEntites = readFile.Entities.OfType<Attribute>().ToList();
        // Drops saved title-block attributes for which IsBaseAnchor is false against every
        // attribute text in the file, while items that are not title-block attributes are kept;
        // ToList copies the matches first, so removing them from items during the loop is allowed.
        foreach (var item in items.Where(a => a.IsTitleBlockAttribute && !attributeEntites.Any(i => a.IsBaseAnchor(i.TextString))).ToList())
        {
            items.Remove(item);
        }


        // Attributes loaded from the file are appended after the saved ones.
        var loaded = coverPageHelpers.LoadAttributeEntities(items, readFile, _job);
        TitleBlockAttributes.Clear();
        if (items.Any())
        {
            TitleBlockAttributes.AddRange(items);
        }
        if (loaded.Any())
        {
            TitleBlockAttributes.AddRange(loaded);
        }
        if (TitleBlockAttributes.Any())
        {
            // Sheet number is removed under both spellings.
            var ss = TitleBlockAttributes.FirstOrDefault(i => i.BaseAnchor == "SHEET NUMBER" || i.BaseAnchor == "SHEETNUMBER");
            if (ss != null)
            {
                TitleBlockAttributes.Remove(ss);
            }
            var scaleAnchor = TitleBlockAttributes.FirstOrDefault(i => i.BaseAnchor == "SCALE");
            if (scaleAnchor != null && scale != null)
            {
                scaleAnchor.Body = scale;
            }

            // A JSON round trip yields new objects, so later edits to the bound items leave the
            // reset values unchanged.
            var resetState = JsonConvert.SerializeObject(TitleBlockAttributes);

            _resetStateJobCoverPageProfile = JsonConvert.DeserializeObject<List<CoverPageAttributeViewModel>>(resetState) ?? throw new Exception("Deep copy produced a null object.");
        }

        // Null entries are dropped; the job's list is replaced only when some were removed, and a
        // null list becomes an empty one, because null?.Count differs from 0.
        var validMappings = (_job.TitleBlockImageMappings?.Where(i => i != null).ToList()) ?? new List<ImageMapping>();
        if (_job.TitleBlockImageMappings?.Count != validMappings.Count)
        {
            _job.TitleBlockImageMappings = validMappings;
        }

        var vmMappings = validMappings
            .Select(i => new ImageMapViewModel(i, _job))
            .ToList();

        ImageMapping = new(coverPageHelpers.LoadImageBlocksTitleBlockAttributes(vmMappings, readFile, _job));

        // Each non-null image in the cover page profile is offered to every mapping through
        // AddImageOptionIfNotDuplicate, after null entries are pruned from the profile.
        if (_job.CoverPageProfile?.ImageMapping != null)
        {
            var validCoverPageMappings = _job.CoverPageProfile.ImageMapping.Where(i => i != null).ToList();
            if (_job.CoverPageProfile.ImageMapping.Count != validCoverPageMappings.Count)
            {
                _job.CoverPageProfile.ImageMapping = validCoverPageMappings;
            }

            foreach (var i in validCoverPageMappings)
            {
                if (i.Bytes != null)
                {
                    foreach (var v in ImageMapping)
                    {
                        v.AddImageOptionIfNotDuplicate(i.Bytes);
                    }
                }
            }
        }

        _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
            new HelpContextChangedEventArgs("/docs/sd-title-blocks.md", "ViewOpened"));
    }


    DelegateCommand<string> _resetListItem;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public DelegateCommand<string> ResetListItemCommand => _resetListItem ?? (_resetListItem = new DelegateCommand<string>(ResetListItem));
    void ResetListItem(string anchor)
    {
        var found = TitleBlockAttributes.FirstOrDefault(i => i.BaseAnchor == anchor);
        if (found == null)
        {
            return;
        }
        // After confirmation, a generated attribute is rebuilt from the job; any other attribute
        // gets its Title and Body back from the navigation snapshot, or null if the snapshot lacks
        // that anchor.
        if (found.IsGeneratedAttribute)
        {
            if (!this._messageDialog.Prompt("Regenerate " + anchor + "?", "Confirm Reset"))
            {
                return;
            }
            found.SetDefaultProperties(_job, true);
        }
        else
        {
            if (!this._messageDialog.Prompt("Resetting will remove any unsaved changes?", "Confirm Reset"))
            {
                return;
            }
            found.Title = _resetStateJobCoverPageProfile.FirstOrDefault(i => i.BaseAnchor == anchor)?.Title;
            found.Body = _resetStateJobCoverPageProfile.FirstOrDefault(i => i.BaseAnchor == anchor)?.Body;
        }
    }
    void Cancel()
    {
        WindowManager.GoBack();
    }
    /// <summary>
    /// Only attributes with a non-empty title or body are saved, along with mappings whose anchor
    /// name is not blank.
    /// </summary>
    async void Save()
    {
        var titleBlocks = TitleBlockAttributes
            .Where(i => !string.IsNullOrEmpty(i.Title) || !string.IsNullOrEmpty(i.Body))
            .Select(i => i.ToModel())
            .ToList();

        var imageMappings = ImageMapping
            .Where(i => i is not null && !string.IsNullOrWhiteSpace(i.AnchorName))
            .Select(i => new ImageMapping(i.AnchorName!, i.RawBytes))
            .Where(im => im is not null)
            .ToList();

        // The old lists are kept so that a failed patch leaves the job as it was; on failure the
        // error is only logged and the view stays open.
        var previousTitleBlocks = _job.NewTitleBlockAttributes;
        var previousImageMappings = _job.TitleBlockImageMappings;
        _job.NewTitleBlockAttributes = titleBlocks;
        _job.TitleBlockImageMappings = imageMappings;
        try
        {
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }
        catch (Exception ex)
        {
            _job.NewTitleBlockAttributes = previousTitleBlocks;
            _job.TitleBlockImageMappings = previousImageMappings;
            _loggerFactory.CreateLogger<JobAttributesViewModel>().LogError(ex, "Saving title block attributes failed.");
            return;
        }
        // Navigates back only after the patch succeeds.
        this.WindowManager.GoBack(true);
    }
}
