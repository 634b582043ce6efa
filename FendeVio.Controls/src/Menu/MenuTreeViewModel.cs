/*
 * Holds the menu's group expansion flags and turns clicks on menu items into a MenuItemClicked
 * event carrying the item's header text. MenuTreeView calls the command from both its selection
 * and click handlers. Subscribers tell items apart by that header string.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using FendeVio.Services;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Menu
{
    public class MenuTreeViewModel : ViewModelBase
    {
        // Menu collapsed item stats let me know if the menu items are exposed or not
        private bool _IsJobOpen;
        /// <summary>
        /// Set to false by MenuTreeView.DisableMenuItems when the group is "All".
        /// </summary>
        private bool _IsVendorOpen;
        private bool _IsStandardElevationOpen;

        /// <summary>
        /// Receives the clicked item's header, for example "Jobs" for an item whose Header is that
        /// string.
        /// </summary>
        public event Action<string> MenuItemClicked;

        public bool IsJobOpen
        {
            get { return _IsJobOpen; }
            set { Set(ref _IsJobOpen, value); }
        }

        public bool IsVendorOpen
        {
            get { return _IsVendorOpen; }
            set { Set(ref _IsVendorOpen, value); }
        }

        public bool IsStandardElevationOpen
        {
            get { return _IsStandardElevationOpen; }
            set { Set(ref _IsStandardElevationOpen, value); }
        }

        private RelayCommand<MenuTreeItem> _MenuItemClickedCommand;

        public RelayCommand<MenuTreeItem> MenuItemClickedCommand
        {
            get
            {
                return _MenuItemClickedCommand ?? (_MenuItemClickedCommand = new RelayCommand<MenuTreeItem>(ExecuteMenuItemClickedCommand));
            }
        }

        private void ExecuteMenuItemClickedCommand(MenuTreeItem item)
        {
            if (item == null)
            {
                return;
            }

            // Header must be a string or null, or the cast throws InvalidCastException. Nothing is
            // raised when no handler is attached.
            this.MenuItemClicked?.Invoke((string)item.Header);
        }

        public MenuTreeViewModel()
        {

        }
    }
}
