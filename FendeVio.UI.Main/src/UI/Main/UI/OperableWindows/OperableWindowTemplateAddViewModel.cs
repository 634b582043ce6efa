/*
 * Drives the page that creates or edits an operable window template of Standard, Hung or Sliding
 * type. Navigation delivers an OperableWindowTemplateAddNavigationRequest to OnNavigatedTo, which
 * installs the template and sets the panel count and type while the _initilizeTemplateType flag
 * blocks a rebuild. Afterwards, changing WindowTemplateType rebuilds WindowTemplate as the
 * matching subtype, and changing NumberOfPanels adds or removes panels in place, capped at 6.
 * SaveCommand calls the API only in Catalog scope, then hands the template back through
 * WindowManager.GoBack; CancelCommand goes back with no result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowTemplateAddViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
{
	/// <summary>
	/// True only while OnNavigatedTo runs; it lets the WindowTemplateType setter record the loaded
	/// type without rebuilding the template.
	/// </summary>
	bool _initilizeTemplateType = false;
	private readonly IWindowNavigationService _navigationService;
	private readonly IMessageDialog _messageDialog;
	private readonly IAppService _appService;
	private readonly IJobOperationsService _jobOperationsService;
	private readonly IEventAggregator _eventAggregator;
	private readonly IMapper _mapper;
	private readonly IApiClient _apiClient;
	private readonly IErrorLogger _errorLogger;
	
	public Notifier Toaster { get; set; }

	/// <summary>
	/// Every use of QuickToaster is null-conditional, so when no notifier is set, warnings and
	/// errors are not shown; errors are still logged.
	/// </summary>
	public Notifier QuickToaster { get; set; }
	public Notifier ToasterQuickTip { get; set; }

	/// <summary>
	/// Copied from the navigation request; Mode chooses create or update in SaveWindowTemplate, and
	/// Scope decides whether the API is called at all.
	/// </summary>
	public ModificationMode Mode { get; set; }
	public ObjectScope Scope { get; set; }
	
	/// <summary>
	/// Save and Cancel use it null-conditionally, so with no window manager set neither leaves the
	/// page.
	/// </summary>
	public IWindowManager WindowManager { get; set; }
	
	public  string Title { get; set; }
	
	private  OperableWindowTemplateViewModel  _windowTemplate;

	public OperableWindowTemplateViewModel  WindowTemplate
	{
		get => _windowTemplate;
		set => SetProperty(ref _windowTemplate, value);
	}
	private  ObservableCollection<DropdownItem>  _PartTypeList;

	public  ObservableCollection<DropdownItem>  PartTypeList
	{
		get => _PartTypeList;
		set => SetProperty(ref _PartTypeList, value);
	}

	private int _numberOfPanels;
	/// <summary>
	/// Setting the count resizes the panel list of the current template when it is a
	/// StandardPanelWindowTemplateViewModel; otherwise only the value is stored.
	/// </summary>
	public int NumberOfPanels
	{
		get => _numberOfPanels;
		set
		{
			// Values above 6 are clamped to 6 with a warning toast before being stored.
			if (value > 6)
			{
				value = 6;
				QuickToaster?.ShowWarning($"Number of panels is limited to 6");
			}
			SetProperty(ref _numberOfPanels, value);

			if (WindowTemplate != null && WindowTemplate is StandardPanelWindowTemplateViewModel sp)
			{
				if (sp.WindowPanels.Count < NumberOfPanels)
				{
					// New panels continue numbering from the current count. Hung templates keep
					// their list in descending order, so new panels go to the front: growing from
					// 2 to 4 inserts panel 3 and then panel 4 at index 0, giving 4, 3, 2, 1, while
					// other types append to give 1, 2, 3, 4.
					for (int i = sp.WindowPanels.Count; i < NumberOfPanels; i++)
					{
						if (WindowTemplate is HungWindowTemplateViewModel)
						{
							sp.WindowPanels.Insert(0, new WindowPanelViewModel(new WindowPanel(),i+1, WindowTemplate.Type));
						}
						else
						{
							sp.WindowPanels.Add(new WindowPanelViewModel(new WindowPanel(), i+1, WindowTemplate.Type));
						}
					}
				}
				else if (sp.WindowPanels.Count > NumberOfPanels)
				{
					// Removes the highest-numbered panels, so going from 4 to 2 drops panels 3 and
					// 4; for hung templates these are at the front of the list.
					for (int i = sp.WindowPanels.Count; i > NumberOfPanels; i--)
					{
						sp.WindowPanels.RemoveAt(WindowTemplate is HungWindowTemplateViewModel ? 0 : i-1);
					}
				}
				// Raised even though the template reference is unchanged, so bindings on the
				// template refresh and SaveCommand, which observes WindowTemplate, re-evaluates
				// CanSave.
				this.RaisePropertyChanged(nameof(WindowTemplate));
			}
		}
	}

	private OperableWindowTemplateType _windowTemplateType;

	public OperableWindowTemplateType WindowTemplateType
	{
		get => _windowTemplateType;
		set
		{
			SetProperty(ref _windowTemplateType, value);
			// WindowTemplate must already be set because it is read here; the rebuild runs only
			// when the type actually differs and the guard flag is clear.
			if (WindowTemplate.Type != _windowTemplateType && !_initilizeTemplateType)
			{
				if (_windowTemplateType == OperableWindowTemplateType.Standard)
				{
					// The panel count is adjusted on the current template first, and the new view
					// model is then built from that template's model; each branch sets the first
					// panel Left and, for the two-panel types, the second Right.
					NumberOfPanels = 1;
					var wt1 = new StandardPanelWindowTemplateViewModel(WindowTemplate.ToModel());
					wt1.WindowPanels[0].Side = Side.Left;
					wt1.WindowPanels = new ObservableCollection<WindowPanelViewModel>(wt1.WindowPanels.OrderBy(wp => wp.DisplayIndex).ToList());
					WindowTemplate = wt1;
				}
				else if (_windowTemplateType == OperableWindowTemplateType.Hung)
				{
					NumberOfPanels = 2;
					var wt1 = new HungWindowTemplateViewModel(WindowTemplate.ToModel());
					wt1.WindowPanels[0].Side = Side.Left;
					wt1.WindowPanels[1].Side = Side.Right;
					// Hung is the only type sorted descending by DisplayIndex, matching the
					// front-of-list inserts and removals done by NumberOfPanels.
					wt1.WindowPanels = new ObservableCollection<WindowPanelViewModel>(wt1.WindowPanels.OrderByDescending(wp => wp.DisplayIndex).ToList());
					WindowTemplate = wt1;
				}
				else if (_windowTemplateType == OperableWindowTemplateType.Sliding)
				{
					NumberOfPanels = 2;
					var wt1 = new SlidingWindowTemplateViewModel(WindowTemplate.ToModel());
					wt1.WindowPanels[0].Side = Side.Left;
					wt1.WindowPanels[1].Side = Side.Right;
					wt1.WindowPanels = new ObservableCollection<WindowPanelViewModel>(wt1.WindowPanels.OrderBy(wp => wp.DisplayIndex).ToList());
					WindowTemplate = wt1;
				}

				// Applied to whichever template is current after the branches; for a type not
				// handled above, the existing template keeps its class but takes the new Type.
				WindowTemplate.Type = _windowTemplateType;
			}
		}
	}


	public OperableWindowTemplateAddViewModel(IWindowNavigationService navigationService,
		IMessageDialog messageDialog,
		IAppService appService,
		IJobOperationsService jobOperationsService,
		IEventAggregator eventAggregator,
		IMapper mapper,
		IApiClient apiClient,
		IErrorLogger errorLogger)
	{
		_navigationService = navigationService;
		_messageDialog = messageDialog;
		_appService = appService;
		_jobOperationsService = jobOperationsService;
		_eventAggregator = eventAggregator;
		_mapper = mapper;
		_apiClient = apiClient;
		_errorLogger = errorLogger;

		Title = "New Window Template";
	}

	/// <summary>
	/// Returning true lets Prism reuse an existing instance of this view model for any navigation
	/// to the view.
	/// </summary>
	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		return true;
	}

	public void OnNavigatedFrom(NavigationContext navigationContext)
	{
	}

	

	public void OnNavigatedTo(NavigationContext navigationContext)
	{
		try
		{
			// A missing or wrongly typed "request" parameter ends in an exception that the catch
			// below reports as a load error.
			var request = (OperableWindowTemplateAddNavigationRequest)navigationContext.Parameters["request"];
			Mode = request.Mode;
			Scope = request.Scope;
			// Set before any property assignment so that setting WindowTemplateType below only
			// records the type.
			_initilizeTemplateType = true;
			if (Mode == ModificationMode.Edit)
			{
				if (request.WindowTemplate != null)
				{
					WindowTemplate = request.WindowTemplate;
				}
				else
				{
					throw new InvalidOperationException("WindowTemplate must be provided when in ModificationMode.Edit OperableWindowTemplateAddNavigationRequest ");
				}

				var description = WindowTemplate.Description;
				// For example, a description of "Bay 2" gives the title "Edit (Bay 2) - Window
				// Template"; null or empty gives the generic edit title.
				if (description != null && description != string.Empty)
				{
					Title = "Edit (" + description + ") - Window Template";
				}
				else
				{
					Title = "Edit - Window Template";
				}

				// Each branch casts to the subtype its Type value names, so a template whose Type
				// and class disagree throws here. Setting NumberOfPanels to the existing count
				// changes no panels but refreshes bindings.
				if (WindowTemplate.Type == OperableWindowTemplateType.Standard)
				{
					var wt = (StandardPanelWindowTemplateViewModel)WindowTemplate;
					NumberOfPanels = wt.WindowPanels.Count;
					WindowTemplateType = OperableWindowTemplateType.Standard;
				}
				else if (WindowTemplate.Type == OperableWindowTemplateType.Hung)
				{
					var wt = (HungWindowTemplateViewModel)WindowTemplate;
					NumberOfPanels = wt.WindowPanels.Count;
					WindowTemplateType = OperableWindowTemplateType.Hung;
					
					// Re-sorted descending by DisplayIndex so the list matches the order the
					// NumberOfPanels setter keeps for Hung templates.
					if (WindowTemplate is HungWindowTemplateViewModel ht)
						ht.WindowPanels = new ObservableCollection<WindowPanelViewModel>(ht.WindowPanels.OrderByDescending(wp =>wp.DisplayIndex).ToList());
				}
				else if (WindowTemplate.Type == OperableWindowTemplateType.Sliding)
				{
					var wt = (SlidingWindowTemplateViewModel)WindowTemplate;
					NumberOfPanels = wt.WindowPanels.Count;
					WindowTemplateType = OperableWindowTemplateType.Sliding;
				}
			}
			else
			{
				// Create mode starts from a standard template at version 1. WindowTemplate is
				// assigned before the type and panel count because both setters read it, and the
				// count is set to 1 before the first panel is accessed.
				var tm = new StandardPanelWindowTemplate();
				tm.Version = 1;
				tm.Description = "New Window Template";

				var wt = new StandardPanelWindowTemplateViewModel(tm);
				WindowTemplate = wt;
				WindowTemplateType = OperableWindowTemplateType.Standard;
				NumberOfPanels = 1;
				wt.WindowPanels[0].Side = Side.Left;
					
			}

			return;
		}
		catch (Exception e)
		{
			// Load failures are shown and logged but not rethrown, so the page stays open with
			// whatever state was set before the failure.
			QuickToaster?.ShowError("Error loading window template: " + e.Message);
			_errorLogger.Log(e);
			return;
		}
		finally
		{
			// Cleared on every exit path so later user changes to the type rebuild the template.
			_initilizeTemplateType = false;
		}
		
	}

	private DelegateCommand _saveCommand;

	/// <summary>
	/// Created on first read and reused afterwards.
	/// </summary>
	public DelegateCommand SaveCommand =>
		_saveCommand ?? (_saveCommand = new DelegateCommand(SaveWindowTemplate, CanSave).ObservesProperty(() => WindowTemplate));
	/// <summary>
	/// CanSave is re-queried whenever WindowTemplate changes.
	/// </summary>
	private bool CanSave()
	{
		if (WindowTemplate == null)
			return false;
		return true;
	}

	/// <summary>
	/// Declared async void, so every failure has to be handled inside; the catch shows and logs it,
	/// and the page stays open without going back.
	/// </summary>
	private async void SaveWindowTemplate()
	{
		try
		{
			// For any scope other than Catalog, nothing is sent to the API and the current
			// template is handed straight back.
			if (Scope == ObjectScope.Catalog)
			{
				if (Mode == ModificationMode.Create)
				{
					// Create posts the template and replaces WindowTemplate with a view model over
					// the returned model, so the caller receives the server's copy; the returned
					// object must be the same subtype or the cast throws, and a selected type that
					// disagrees with the template's class throws.
					if (WindowTemplateType == OperableWindowTemplateType.Standard && WindowTemplate is StandardPanelWindowTemplateViewModel standardTemplate)
					{
						var newWindowTemplate = await _apiClient.OperableWindowTemplates.CreateAsync(standardTemplate.ToModel());
						WindowTemplate = new StandardPanelWindowTemplateViewModel((StandardPanelWindowTemplate)newWindowTemplate);
					}
					else if (WindowTemplateType == OperableWindowTemplateType.Hung && WindowTemplate is HungWindowTemplateViewModel hungTemplate)
					{
						var newWindowTemplate = await _apiClient.OperableWindowTemplates.CreateAsync(hungTemplate.ToModel());
						WindowTemplate = new HungWindowTemplateViewModel((HungWindowTemplate)newWindowTemplate);
					}
					else if (WindowTemplateType == OperableWindowTemplateType.Sliding && WindowTemplate is SlidingWindowTemplateViewModel slidingTemplate)
					{
						var newWindowTemplate = await _apiClient.OperableWindowTemplates.CreateAsync(slidingTemplate.ToModel());
						WindowTemplate = new SlidingWindowTemplateViewModel((SlidingWindowTemplate)newWindowTemplate);
					}
					else
					{
						throw new InvalidOperationException($"Unknown WindowTemplateType {WindowTemplate.Type}");
					}
					
				}
				else if (Mode == ModificationMode.Edit)
				{
					// Edit awaits the update and keeps the current WindowTemplate, so the caller
					// receives the local view model rather than a server copy.
					if (WindowTemplate.Type == OperableWindowTemplateType.Hung && WindowTemplate is HungWindowTemplateViewModel hungTemplate)
					{
						await _apiClient.OperableWindowTemplates.UpdateAsync(hungTemplate.ToModel());
					}
					else if (WindowTemplate.Type == OperableWindowTemplateType.Sliding && WindowTemplate is SlidingWindowTemplateViewModel slidingTemplate)
					{
						await _apiClient.OperableWindowTemplates.UpdateAsync(slidingTemplate.ToModel());
					}
					else if (WindowTemplate.Type == OperableWindowTemplateType.Standard && WindowTemplate is StandardPanelWindowTemplateViewModel standardTemplate)
					{
						await _apiClient.OperableWindowTemplates.UpdateAsync(standardTemplate.ToModel());
					}
					else
					{
						throw new InvalidOperationException($"Unknown WindowTemplateType {WindowTemplate.Type}");
					}
				}
            }

			// Reached in every scope once any API call has succeeded; the template is passed back
			// as the navigation result.
			WindowManager?.GoBack(WindowTemplate);
		}
		catch (Exception e)
		{
			QuickToaster?.ShowError("Error saving window template: " + e.Message);
			_errorLogger.Log(e);
			return;
		}
	}

	private DelegateCommand _cancelCommand;

	public DelegateCommand CancelCommand =>
		_cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

	private void Cancel()
	{
		// Goes back without passing a template, so nothing edited on this page is returned.
		WindowManager?.GoBack();
	}
}
