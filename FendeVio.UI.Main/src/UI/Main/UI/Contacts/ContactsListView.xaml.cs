/*
 * Code-behind for the contacts grid. It restores the saved grid layout after the grid loads and
 * saves it when the view unloads, both through GridLayoutService under one base file name. It
 * copies the grid's item counts to the view model whenever the items change. Committed cell edits
 * are passed to the view model's SaveCommand with the row's contact id. Layout save errors go to
 * the error logger, while layout load errors are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.Contacts
{
    /// <summary>
    /// Interaction logic for ContactsListView.xaml
    /// </summary>
    public partial class ContactsListView : UserControl
    {
        // Base name of the saved grid layout file.
        private const string LAYOUT_FILE_BASENAME = "ContactsListView";

        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        public ContactsListView(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            InitializeComponent();

            // Layout saving is tied to the whole control's unload, but loading waits for the
            // grid's own Loaded event, when its columns exist.
            Unloaded += Control_Unloaded;
            ContactGridView.Loaded += OnGridViewLoaded;
            // Keep the view model's displayed and total item counts in sync with the grid.
            ContactGridView.Items.CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (DataContext != null)
            {
                var cl_ViewModel = (ContactsListViewModel)DataContext;
                // Displayed count comes from Items.Count and the total from Items.TotalItemCount
                // of the same collection.
                cl_ViewModel.DisplayedResults = ContactGridView.Items.Count;
                cl_ViewModel.TotalResults = ContactGridView.Items.TotalItemCount;
            }
        }


        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(ContactGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                // Logging instead of rethrowing keeps an unload from failing because the layout
                // file could not be written.
                _errorLogger.Catch(ex, false);
            }
        }


        private void OnGridViewLoaded(object sender, RoutedEventArgs e)
        {
            // The search filter is attached only when the event came from a RadGridView.
            if (sender is RadGridView)
            {
                SearchControl.CreateFilterDescriptor(ContactGridView);
            }

            // Defer to a lower priority so the GridView has realized its columns before we
            // try to apply a saved layout.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    var layoutService = new GridLayoutService(_fileService, _errorLogger);
                    try
                    {
                        layoutService.LoadLayoutFor(ContactGridView, LAYOUT_FILE_BASENAME);
                    }
                    catch (Exception)
                    {
                        // Corrupt / uninitialized layout shouldn't crash the view.
                    }
                }),
                System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Proceeds only for a committed edit whose value changed, with a view model present and a
        /// row whose contact has an id. The view model's SaveCommand then receives that id.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (args.EditAction != Telerik.Windows.Controls.GridView.GridViewEditAction.Commit)
                return;

            if (args.OldData == args.NewData)
                return;

            if(DataContext == null)
            {
                return;
            }

            var cl_ViewModel = (ContactsListViewModel)DataContext;
            var contactViewModel = (ContactViewModel)args.Cell.ParentRow.Item;

            // Rows whose contact has no id are skipped, since SaveCommand is keyed by id.
            if(contactViewModel.Id == null)
                return;

            cl_ViewModel.SaveCommand.Execute(contactViewModel.Id);

        }
    }
}
