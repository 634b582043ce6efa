/*
 * Hosts three settings tabs (General, Team and Team Links) in one document. Navigation reads a
 * "Tab" parameter, selects that tab, sets the matching title and then forwards the same navigation
 * context to each child in turn. The window manager and notifiers assigned to the hub are pushed
 * down to the children as they are set. The toolbar Save and Cancel commands relay to the child
 * view models' own commands. Opening and closing are forwarded only to the Team Links child.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Settings.Hub;

/// <summary>
/// Parent settings document.
/// One instance is shared across Settings, Team Settings, and Team Links form content.
/// </summary>
public class SettingsHubViewModel : BindableBase, IDocumentPaneModel, INavigationAware, IWindowManagerAware, IToasterAware
{
    private readonly IErrorLogger _errorLogger;
    private int _selectedTabIndex;
    private IWindowManager _windowManager;
    private Notifier _toaster;
    private Notifier _quickToaster;
    private Notifier _toasterQuickTip;
    /// <summary>
    /// Each command is created on first access through ??= and cached, so bindings always get the
    /// same instance.
    /// </summary>
    private DelegateCommand _saveGeneralCommand;
    private DelegateCommand _cancelGeneralCommand;
    private DelegateCommand _saveTeamCommand;
    private DelegateCommand _cancelTeamCommand;

    #region ctor

    /// <summary>
    /// The constructor only stores the children; window manager and notifiers reach them later,
    /// when the host sets the hub's properties.
    /// </summary>
    public SettingsHubViewModel(
        IErrorLogger errorLogger,
        EditorSettingsViewModel generalTab,
        EditTeamWbpSettingsViewModel teamTab,
        TeamLinksViewModel teamLinksTab)
    {
        _errorLogger = errorLogger;
        GeneralTab = generalTab;
        TeamTab = teamTab;
        TeamLinksTab = teamLinksTab;
    }

    #endregion

    #region Properties

    private string _title = "Settings";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            // The title is recomputed only when the index actually changes, because SetProperty
            // returns false for an unchanged value.
            if (SetProperty(ref _selectedTabIndex, value))
            {
                // TitleForTab throws for any value that is not General, Team or TeamLinks, but the
                // index field has already been stored and announced by then.
                Title = TitleForTab((SettingsHubTab)value);
            }
        }
    }

    public IWindowManager WindowManager
    {
        get => _windowManager;
        // There is no change check, so every assignment, null included, is pushed to each non-null
        // child.
        set
        {
            _windowManager = value;
            PropagateWindowManager(value);
        }
    }

    public Notifier Toaster
    {
        get => _toaster;
        // Only the General tab receives this notifier directly; the Team tab gets it through the
        // navigation parameter added in ForwardNavigationToTeam.
        set
        {
            _toaster = value;
            PropagateToaster(value);
        }
    }

    public Notifier QuickToaster
    {
        get => _quickToaster;
        set
        {
            _quickToaster = value;
            PropagateQuickToaster(value);
        }
    }

    public Notifier ToasterQuickTip
    {
        get => _toasterQuickTip;
        set
        {
            _toasterQuickTip = value;
            PropagateToasterQuickTip(value);
        }
    }

    #endregion

    #region IDocumentPaneModel / INavigationAware

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The order matters: the tab is selected before the children navigate. Any exception,
        // including an out-of-range tab from the title lookup, is logged through Catch and not
        // rethrown, and the remaining steps are skipped.
        try
        {
            var tab = ReadTabParameter(navigationContext);
            SelectedTabIndex = (int)tab;
            ForwardNavigationToChildren(navigationContext);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Always true, so any navigation request for this view reuses the existing hub instance
    /// instead of creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Only the Team Links child takes part in the document open/close lifecycle; the other tabs
    /// get no notice.
    /// </summary>
    public void Opening()
    {
        TeamLinksTab.Opening();
    }

    public void Closed()
    {
        TeamLinksTab.Closed();
    }

    #endregion

    #region Helpers

    private static SettingsHubTab ReadTabParameter(NavigationContext navigationContext)
    {
        var raw = navigationContext.Parameters["Tab"];
        // A missing parameter, or one that is not a boxed SettingsHubTab (for example the string
        // "Team" or a plain int), falls back to General.
        return raw is SettingsHubTab tab ? tab : SettingsHubTab.General;
    }

    private static string TitleForTab(SettingsHubTab tab) => tab switch
    {
        SettingsHubTab.General => "Settings",
        SettingsHubTab.Team => "Team Settings",
        SettingsHubTab.TeamLinks => "Team Links",
        _ => throw new ArgumentOutOfRangeException(nameof(tab), tab, null)
    };

    private void PropagateWindowManager(IWindowManager windowManager)
    {
        if (GeneralTab != null)
        {
            GeneralTab.WindowManager = windowManager;
        }

        if (TeamTab != null)
        {
            TeamTab.WindowManager = windowManager;
        }

        if (TeamLinksTab != null)
        {
            TeamLinksTab.WindowManager = windowManager;
        }
    }

    private void PropagateToaster(Notifier toaster)
    {
        if (GeneralTab != null)
        {
            GeneralTab.Toaster = toaster;
        }

        // TeamTab receives the toaster through the "ParentToaster" navigation parameter instead.
    }

    private void PropagateQuickToaster(Notifier quickToaster)
    {
        if (GeneralTab != null)
        {
            GeneralTab.QuickToaster = quickToaster;
        }
    }

    private void PropagateToasterQuickTip(Notifier toasterQuickTip)
    {
        if (GeneralTab != null)
        {
            GeneralTab.ToasterQuickTip = toasterQuickTip;
        }
    }

    /// <summary>
    /// The children navigate in a fixed order, and all of them share the one context. A parameter
    /// added while forwarding to Team is therefore also visible to Team Links.
    /// </summary>
    private void ForwardNavigationToChildren(NavigationContext navigationContext)
    {
        ForwardNavigationToGeneral(navigationContext);
        ForwardNavigationToTeam(navigationContext);
        ForwardNavigationToTeamLinks(navigationContext);
    }

    #endregion

    #region Composed child sub-view-models (Tab 0)

    public EditorSettingsViewModel GeneralTab { get; }

    /// <summary>
    /// Forwards the toolbar Save button to the composed
    /// <see cref="EditorSettingsViewModel.SaveCommand"/>.
    /// </summary>
    public DelegateCommand SaveGeneralCommand => _saveGeneralCommand
        ??= new DelegateCommand(() => GeneralTab.SaveCommand.Execute());

    public DelegateCommand CancelGeneralCommand => _cancelGeneralCommand
        ??= new DelegateCommand(() => GeneralTab.CancelCommand.Execute());

    private void ForwardNavigationToGeneral(NavigationContext navigationContext)
    {
        GeneralTab.OnNavigatedTo(navigationContext);
    }

    #endregion

    #region Composed child sub-view-models (Tab 1)

    public EditTeamWbpSettingsViewModel TeamTab { get; }

    /// <summary>
    /// These commands have no CanExecute predicate, so they stay enabled whatever state the child
    /// is in.
    /// </summary>
    public DelegateCommand SaveTeamCommand => _saveTeamCommand
        ??= new DelegateCommand(() => TeamTab.SaveCommand.Execute());

    /// <summary>
    /// Cancel on the Team tab runs the child's CloseCommand, because that child has no separate
    /// cancel command here.
    /// </summary>
    public DelegateCommand CancelTeamCommand => _cancelTeamCommand
        ??= new DelegateCommand(() => TeamTab.CloseCommand.Execute());

    private void ForwardNavigationToTeam(NavigationContext navigationContext)
    {
        // Ensure ParentToaster-aware navigation handlers see our Toaster even if the parameter is unset.
        if (Toaster != null && navigationContext.Parameters["ParentToaster"] == null)
        {
            // A ParentToaster supplied by the caller is left as is; the hub's Toaster only fills
            // the gap when none was passed.
            navigationContext.Parameters.Add("ParentToaster", Toaster);
        }

        TeamTab.OnNavigatedTo(navigationContext);
    }

    #endregion

    #region Composed child sub-view-models (Tab 2)

    public TeamLinksViewModel TeamLinksTab { get; }

    private void ForwardNavigationToTeamLinks(NavigationContext navigationContext)
    {
        TeamLinksTab.OnNavigatedTo(navigationContext);
    }

    #endregion
}
