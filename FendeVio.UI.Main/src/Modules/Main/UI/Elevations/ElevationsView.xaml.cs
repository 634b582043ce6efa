/*
 * Code-behind for the elevations overview grid: it restores the grid's saved layout once the grid
 * has loaded, saves it when the control unloads, and reports the grid's item counts to
 * ElevationsViewModel whenever the grid's items change. Layouts are stored under the base name
 * ElevationsOverview, and load or save errors go to the error logger instead of propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;
using CalvaVex.MVVM.IO;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Interaction logic for ElevationsView.xaml
    /// </summary>
    public partial class ElevationsView : UserControl
    {
        private const string LAYOUT_FILE_BASENAME = "ElevationsOverview";
        private readonly GridLayoutService _gridLayoutService;
        private readonly IErrorLogger _errorLogger;

        public ElevationsView(IFileService fileService, IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;

            _gridLayoutService = new GridLayoutService(fileService, errorLogger);

            InitializeComponent();

            Unloaded += Control_Unloaded;
            ElevationsGrid.Loaded += GridView_Loaded;
            ElevationsGrid.Items.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// A set DataContext must be an ElevationsViewModel or the cast throws; Items.Count and
        /// Items.TotalItemCount become the displayed and total result counts.
        /// </summary>
        private void OnCollectionChanged(object? sender, EventArgs e)
        {
            if (DataContext != null) {
                ElevationsViewModel viewModel = (ElevationsViewModel)DataContext;
                viewModel.DisplayedResults = this.ElevationsGrid.Items.Count;
                viewModel.TotalResults = this.ElevationsGrid.Items.TotalItemCount;
            }
        }

        private void GridView_Loaded(object? sender, RoutedEventArgs e)
        {
            // ContextIdle defers the load until higher-priority dispatcher work such as layout and
            // rendering has run.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
            {
                try
                {
                    _gridLayoutService.LoadLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex);
                }
            });
        }

        private void Control_Unloaded(object? sender, RoutedEventArgs e)
        {
            try
            {
                _gridLayoutService.SaveLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }

            // Both handlers are removed, so if this instance is loaded again it neither restores
            // nor saves the layout.
            Unloaded -= Control_Unloaded;
            ElevationsGrid.Loaded -= GridView_Loaded;
        }

        /// <summary>
        /// Where Contains is offered it becomes the first default filter operator, otherwise
        /// IsEqualTo; if neither is offered the grid's own default stays.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                args.DefaultOperator1 = FilterOperator.Contains;
            }
            else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }

        }        
    }
}
