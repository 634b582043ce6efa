/*
 * Shows the navigation menu tree and passes item clicks and selections to MenuTreeViewModel.
 * MenuTreeItem is a tree item with an icon: setting IconBaseName loads a matching .ico from the
 * assembly's resources and exposes it as a read-only IconImage. DisableMenuItems collapses groups
 * by clearing the view model's open flags.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;
using FendeVio.Services;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Menu
{
    /// <summary>
    /// Interaction logic for MenuTreeView
    /// </summary>
    public partial class MenuTreeView : UserControl
    {
        public MenuTreeView()
        {
            InitializeComponent();
            // Expands every node so that all menu entries are visible at startup.
            MenuTree.ExpandAll();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignores selection changes to anything that is not a MenuTreeItem, including
            // deselection to null.
            if (!(e.NewValue is MenuTreeItem item))
            {
                return;
            }

            // DataContext must be a MenuTreeViewModel, or this cast throws.
            MenuTreeViewModel vm = (MenuTreeViewModel)this.DataContext;
            vm.MenuItemClickedCommand.Execute(item);
            // Marks the event handled so it stops bubbling past this tree.
            e.Handled = true;
        }

        private void RadTreeView_ItemClick(object sender, RadRoutedEventArgs e)
        {
            if (!(e.Source is MenuTreeItem item))
            {
                return;
            }

            MenuTreeViewModel vm = (MenuTreeViewModel)this.DataContext;
            vm.MenuItemClickedCommand.Execute(item);
        }

        /// <summary>
        /// "All" collapses both the vendor and job groups. Any other value collapses only the job
        /// group.
        /// </summary>
        public void DisableMenuItems(string itemGroup)
        {
            MenuTreeViewModel vm = (MenuTreeViewModel)this.DataContext;

            if (itemGroup == "All")
            {
                vm.IsVendorOpen = false;
            }

            vm.IsJobOpen = false;
        }
    }

    public class MenuTreeItem : RadTreeViewItem
    {
        #region IconBaseName

        public static readonly DependencyProperty IconBaseNameProperty =
            DependencyProperty.Register(
                "IconBaseName",
                typeof(string),
                typeof(MenuTreeItem),
                new PropertyMetadata(null, IconBaseNameChanged));

        /// <summary>
        /// Runs on every change of IconBaseName. A null name leaves the current IconImage as it is.
        /// </summary>
        private static void IconBaseNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuTreeItem me = d as MenuTreeItem;
            if (me == null)
            {
                return;
            }
            string baseName = me.IconBaseName;
            if (baseName == null)
            {
                return;
            }

            Stream iconStream = null;
            try
            {
                Uri iconUri = new Uri("pack://application:,,,/FendeVio.Controls;component/Resources/Images/" + baseName + ".ico");
                // Any failure to resolve the pack URI or open the resource returns early, so
                // IconImage keeps its previous value.
                iconStream = Application.GetResourceStream(iconUri).Stream;
            }
            catch (Exception)
            {
                // not found
                return;
            }

            // The .ico is decoded with System.Drawing and re-encoded as PNG, because
            // BitmapFrame.Create reads from the PNG stream.
            System.Drawing.Icon icon = new System.Drawing.Icon(iconStream);


            using (System.Drawing.Bitmap bmp = icon.ToBitmap())
            {
                MemoryStream strm = new MemoryStream();
                bmp.Save(strm, ImageFormat.Png);
                // The MemoryStream is left open because the BitmapFrame reads from it.
                me.IconImage = BitmapFrame.Create(strm);
            }
        }

        public string IconBaseName
        {
            get { return (string)GetValue(IconBaseNameProperty); }
            set { SetValue(IconBaseNameProperty, value); }
        }

        #endregion

        #region UniqueKey

        public static readonly DependencyProperty UniqueKeyProperty =
            DependencyProperty.Register(
                "UniqueKey",
                typeof(string),
                typeof(MenuTreeItem),
                new PropertyMetadata(null));

        public string UniqueKey
        {
            get { return (string)GetValue(UniqueKeyProperty); }
            set { SetValue(UniqueKeyProperty, value); }
        }

        #endregion

        #region IconImage

        /// <summary>
        /// Registered read-only, so only this class or a subclass can set IconImage, through the
        /// key. Bindings and styles can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey IconImagePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IconImage",
                typeof(ImageSource),
                typeof(MenuTreeItem),
                new FrameworkPropertyMetadata(
                  null,
                  FrameworkPropertyMetadataOptions.None
                ));

        public static readonly DependencyProperty IconImageProperty =
            IconImagePropertyKey.DependencyProperty;

        public ImageSource IconImage
        {
            get { return (ImageSource)GetValue(IconImageProperty); }
            protected set { SetValue(IconImagePropertyKey, value); }
        }

        #endregion
    }
}
