/*
 * Backs a notification about in-swing doors. Navigation may supply a door count, and two commands
 * close the view through the assigned window manager: Review passes false and Remind Later passes
 * true.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Notifications;

public class InSwingDoorChangeNotificationViewModel : BindableBase, INavigationAware, FendeVio.UI.Common.Prism.IWindowManagerAware
{
    private int _numberOfInSwingDoors;
    private string _title = "Important! Review your in-swing doors!";
    private string _caption = "";
    private string _bodyText = "";

    public InSwingDoorChangeNotificationViewModel()
    {
        ReviewCommand = new DelegateCommand(OnReview);
        RemindLaterCommand = new DelegateCommand(OnRemindLater);
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string Caption
    {
        get => _caption;
        set => SetProperty(ref _caption, value);
    }

    public string BodyText
    {
        get => _bodyText;
        set => SetProperty(ref _bodyText, value);
    }

    public int NumberOfInSwingDoors
    {
        get => _numberOfInSwingDoors;
        set => SetProperty(ref _numberOfInSwingDoors, value);
    }

    /// <summary>
    /// The host is left to assign this; while it is null, both commands do nothing.
    /// </summary>
    public FendeVio.UI.Common.Prism.IWindowManager WindowManager { get; set; }

    public DelegateCommand ReviewCommand { get; }
    public DelegateCommand RemindLaterCommand { get; }

    private void OnReview()
    {
        WindowManager?.GoBack(false);
    }

    private void OnRemindLater()
    {
        WindowManager?.GoBack(true);
    }

    // INavigationAware implementation

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true lets navigation reuse an existing instance instead of creating a new one.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The count changes only when the parameter is present; otherwise the previous value
        // stays, which is zero on a fresh instance.
        if (navigationContext.Parameters.ContainsKey("NumberOfInSwingDoors"))
        {
            NumberOfInSwingDoors = navigationContext.Parameters.GetValue<int>("NumberOfInSwingDoors");
        }
    }
}
