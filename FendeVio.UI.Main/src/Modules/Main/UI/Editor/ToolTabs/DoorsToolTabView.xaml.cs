/*
 * Holds a WPF tool tab for editing entrances in a Telerik grid, a Prism view model that hosts it
 * in a docked region, and a Prism event that carries a highlight flag. The container view model
 * navigates its region to DoorsToolTabView whenever it is navigated to. The view's handlers check
 * mark and panel-range edits before writing them through the DoorsToolTabViewModel in DataContext.
 * They share that model's ValidationMessage, setting it on each rejected edit and clearing it once
 * the input is accepted. A panel-range change updates the command, persists it, then reloads the
 * entrances.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Entrances;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Prism pub/sub event whose payload says whether panels should be highlighted;
    /// SubscribersCount reports how many subscriptions are currently registered on it.
    /// </summary>
    public class HighlightAllPanelsEvent : Prism.Events.PubSubEvent<HighlightEventArgs>
    {
        /// <summary>
        /// Gets the number of subscribers for this event.
        /// </summary>
        public int SubscribersCount => Subscriptions.Count;
    }

    public class HighlightEventArgs
    {
        public bool Highlight { get; set; }
    }

    /// <summary>
    /// Interaction logic for DoorsToolTabContainer.xaml
    /// </summary>
    public partial class DoorsToolTabContainer : System.Windows.Controls.UserControl
    {
        public DoorsToolTabContainer()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Docks at the bottom under the "Entrances" header and hosts the entrance tool tab region.
    /// </summary>
    public class DoorsToolTabContainerViewModel : ToolTabHostBase, IToolTabHost, FendeVio.Modules.Main.Docking.IPaneModel, Prism.Regions.INavigationAware, FendeVio.UI.Common.Prism.IRegionManagerAware
    {
        public Telerik.Windows.Controls.Docking.DockState Position { get; set; } = Telerik.Windows.Controls.Docking.DockState.DockedBottom;

        public string Header { get; set; } = "Entrances";

        public DoorsToolTabContainerViewModel(Prism.Regions.IRegionManager regionManager, Prism.Events.IEventAggregator eventAggregator)
            : base(regionManager, eventAggregator)
        {
            RegionManager = regionManager;
            // This region name must match the literal used in OnNavigatedTo, or navigation targets
            // a different region.
            RegionName = "EntranceToolTabRegion";
            DefaultToolTabViewName = nameof(DoorsToolTabView);
        }

        public void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            // Every navigation to the container asks the region to show the default door view
            // again.
            RegionManager.RequestNavigate("EntranceToolTabRegion", nameof(DoorsToolTabView));
        }

        public bool IsNavigationTarget(Prism.Regions.NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for any navigation request instead of
            // creating a new one.
            return true;
        }

        public void OnNavigatedFrom(Prism.Regions.NavigationContext navigationContext) { }
    }

    /// <summary>
    /// Interaction logic for DoorsToolTabView.xaml
    /// </summary>
    public partial class DoorsToolTabView : UserControl
    {
        // Matches a single panel number or an explicit range, e.g. "5" or "3-7".
        private static readonly Regex PanelRangeRegex = new Regex(@"^\s*(\d{1,3})\s*(?:-\s*(\d{1,3})\s*)?$", RegexOptions.Compiled);

        public DoorsToolTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes Contains the default first filter operator where the column offers it, otherwise
        /// IsEqualTo; if neither is offered, the grid's own default stays.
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

        private void MarkTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Edits are ignored unless both the view and the text box row have the expected
                // data contexts.
                if (DataContext is not DoorsToolTabViewModel viewModel)
                {
                    return;
                }

                var textBox = (TextBox)sender;
                if (textBox.DataContext is not EntranceToolTabWrapper entrance)
                {
                    return;
                }

                // Null text counts as empty and whitespace is trimmed, so " A1 " against a stored
                // "A1" is treated as unchanged and nothing is saved.
                var newMark = textBox.Text?.Trim() ?? string.Empty;
                if (newMark == (entrance.Code ?? string.Empty))
                {
                    return; // nothing changed
                }

                // A mark must be unique per job.
                if (viewModel.IsMarkInUse(newMark, entrance.Command))
                {
                    // The stored Code is not changed here, so the entrance keeps its previous
                    // mark.
                    viewModel.ValidationMessage = $"Door mark \"{newMark}\" is already used on this job. Each mark must be unique.";
                    return;
                }

                // Code is set before the save command runs, so the command receives the wrapper
                // with the new mark.
                viewModel.ValidationMessage = null;
                entrance.Code = newMark;
                viewModel.SaveDescriptionCommand.Execute(entrance);
            }
            catch
            {
                // Leave the previous value in place on error.
            }
        }

        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Only committed edits with a changed value are saved; when OldData is null, any
            // commit is saved, such as a first entry into an empty cell.
            if (args.EditAction != GridViewEditAction.Commit || (args.OldData != null && args.OldData.Equals(args.NewData)))
            {
                return;
            }

            // The cast below assumes a non-null DataContext is a DoorsToolTabViewModel and throws
            // otherwise.
            if (DataContext == null)
            {
                return;
            }

            ((DoorsToolTabViewModel)DataContext).SaveDescriptionCommand.Execute(args.Cell.DataContext);
        }

        /// <summary>
        /// Commits the panel start/end edit when the user leaves the text box.
        /// </summary>
        private void PanelRangeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is not DoorsToolTabViewModel viewModel)
                {
                    return;
                }

                var textBox = (TextBox)sender;
                // Blank text is ignored and leaves any existing validation message as it is.
                var invalid = textBox.Text;
                if (string.IsNullOrWhiteSpace(invalid))
                {
                    return;
                }

                // Each side allows one to three digits, so int.Parse cannot overflow; "3 - 7"
                // yields start 3 and end 7, while "5" yields start and end 5.
                var match = PanelRangeRegex.Match(invalid);
                if (!match.Success)
                {
                    viewModel.ValidationMessage = "Enter a panel number or range, e.g. 5 or 5-7.";
                    return;
                }

                var newStart = int.Parse(match.Groups[1].Value);
                var newEnd = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : newStart;

                if (newStart == 0)
                {
                    viewModel.ValidationMessage = "Zero is not a valid start panel.";
                    return;
                }
                if (newStart > newEnd)
                {
                    viewModel.ValidationMessage = "Start panel cannot be greater than end panel.";
                    return;
                }

                // With no active elevation or a panel count of zero, no upper bound is checked;
                // with four panels, "3-5" is rejected because 5 exceeds 4.
                var maxPanels = viewModel.ActiveElevation?.NumberOfPanels ?? 0;
                if (maxPanels > 0 && newEnd > maxPanels)
                {
                    viewModel.ValidationMessage = $"Panel {newEnd} exceeds the {maxPanels} panel(s) in this elevation.";
                    return;
                }

                // The message is cleared before the selection check, so valid input with no
                // selected row clears it without changing any data.
                viewModel.ValidationMessage = null;
                if (EntranceGridView.SelectedItem is not EntranceToolTabWrapper wrapped)
                {
                    return;
                }

                // Apply to the in-memory row resolved by id, then persist its command.
                var entity = viewModel.Entrances.FirstOrDefault(e2 => e2.Command.Id == wrapped.Command.Id);
                // The row is found by command Id in the view model's Entrances list rather than by
                // using the selected wrapper directly.
                if (entity == null)
                {
                    return;
                }

                if (entity.Command.StartPanel == newStart && entity.Command.EndPanel == newEnd)
                {
                    return; // nothing changed
                }

                entity.Command.StartPanel = newStart;
                entity.Command.EndPanel = newEnd;
                // The command is persisted first, and LoadEntrances then rebuilds the rows so the
                // grid shows the new start and end.
                viewModel.UpdateAssemblyCommand(entity.Command);

                // Refresh the start/end display.
                viewModel.LoadEntrances();
            }
            catch
            {
                // Leave the previous range in place on error.
            }
        }

        private void EntranceGridView_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is not DoorsToolTabViewModel viewModel)
            {
                return;
            }

            // The selection is cleared only when ActiveToolViewModel decides focus has moved
            // somewhere that warrants it.
            if (sender is DependencyObject dependencyObject && ActiveToolViewModel.ShouldClearSelectionOnLostFocus(dependencyObject))
            {
                viewModel.SelectedEntrance = null;
            }
        }
    }
}
