/*
 * Code-behind and view model for a notice asking the user to review in-swing doors. Navigation
 * sets the door count from a parameter named "NumberOfInSwingDoors" when one is passed. Both
 * commands close the view through the injected window manager: review passes false to GoBack, and
 * remind-later passes true.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Notifications
{
    public partial class InSwingDoorChangeNotificationView : UserControl
    {
        public InSwingDoorChangeNotificationView()
        {
            this.InitializeComponent();
        }
    }

    public class InSwingDoorChangeNotificationViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        private string _title = "Important! Review your in-swing doors!";
        private string _caption = "";
        private string _bodyText = "";
        private int _numberOfInSwingDoors;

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
        /// Set from outside through IWindowManagerAware; while it is null, both commands do
        /// nothing.
        /// </summary>
        public IWindowManager? WindowManager { get; set; }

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

        /// <summary>
        /// Returning true lets Prism reuse this instance whenever it navigates to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without the key, the count keeps its earlier value, which can carry over from a
            // previous navigation because the instance is reused.
            if (navigationContext.Parameters.ContainsKey("NumberOfInSwingDoors"))
            {
                NumberOfInSwingDoors = navigationContext.Parameters.GetValue<int>("NumberOfInSwingDoors");
            }
        }
    }
}
