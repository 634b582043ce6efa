/*
 * Routes UI events from the framing system editor to an EditFramingSystemViewModel taken from
 * DataContext, and publishes help-context changes through the Prism event aggregator. Each
 * DataContext change moves the SwapTabs subscription from the old view model to the new one, and a
 * raised SwapTabs switches the view to the components tab. Other handlers do the following:
 * forward assembly-list and new-part events to view-model commands; open a parts picker whose
 * result fills the focused text box or goes to the clipboard; narrow stop/adapter assembly choices
 * by adapter type; and clear the apply-to-all flags on every other stop/adapter option when one
 * option is checked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Events;
using Telerik.Windows.Controls;
using ToastNotifications.Messages;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Help;
using FendeVio.UI.Common.Controls;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using AddingNewPartEventArgs = FendeVio.Modules.Main.Controls.AddingNewPartEventArgs;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Interaction logic for EditFramingSytemView.xaml
    /// </summary>
    public partial class EditFramingSystemView : UserControl
    {
        /// <summary>
        /// Publishes HelpContextChangedEvent when the components tab becomes the subject of help.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        public EditFramingSystemView(IEventAggregator eventAggregator)
        {
            InitializeComponent();

            DataContextChanged += EditFramingSystemView_DataContextChanged;
            _eventAggregator = eventAggregator;
        }

        private void EditFramingSystemView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old view model stops a replaced model from still switching tabs on
            // this view and from keeping this view referenced through its event.
            if (e.OldValue != null)
            {
                ((EditFramingSystemViewModel) e.OldValue).SwapTabs -= SwapTabsToComponents;
            }

            // The cast throws if DataContext is set to a non-null object of another type; a null
            // DataContext leaves nothing subscribed.
            var viewModel = (EditFramingSystemViewModel) DataContext;
            if (viewModel != null)
            {
                viewModel.SwapTabs += SwapTabsToComponents;
            }
        }

        private void JointMappingView_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the loaded JointMappingView instance to the view model so it can reach the
            // control directly; nothing happens when DataContext or sender has another type.
            var viewModel = DataContext as EditFramingSystemViewModel;
            if (viewModel != null)
            {
                var tab = sender as JointMappingView;
 
                if (tab != null)
                {
                    viewModel.JointMappingView = tab;                   
                }
            }
        }
        private void AssemblyList_Event(object sender, RoutedEventArgs e)
        {
            // The routed event and five view-model commands go to ForwardToCommand, which chooses
            // which command the event triggers.
            if (DataContext is EditFramingSystemViewModel viewModel)
                AssemblyListQuickView.ForwardToCommand(e, viewModel.AddingNewAssemblyCommand, viewModel.AssemblyDeletedCommand,
                    viewModel.EditAssemblyCommand, viewModel.CopyAssemblyCommand, viewModel.PasteAssemblyCommand);
        }

        /// <summary>
        /// The assembly whose row took focus becomes the one a new part is created for.
        /// </summary>
        private void AssemblyList_GotFocus(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element inside the row that took focus, and its DataContext is
            // the row's assembly; focus on elements bound to anything else is ignored.
            if (DataContext is EditFramingSystemViewModel viewModel && (e.OriginalSource as FrameworkElement)?.DataContext is IFramingSystemAssemblyViewModel assembly)
                viewModel.AssemblyGotFocusCommand.Execute(assembly);
        }

        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            if (DataContext == null) return;
            // Blank or whitespace part numbers are dropped here, so CreateNewPartCommand never
            // sees them.
            if (string.IsNullOrWhiteSpace(e.PartNumber))
            {
                return;
            }
            var viewModel = (EditFramingSystemViewModel) DataContext;
            // The command may be null, and CanExecute receives the same event args that Execute
            // will receive.
            if ((viewModel.CreateNewPartCommand != null) && (viewModel.CreateNewPartCommand.CanExecute(e)))
                viewModel.CreateNewPartCommand.Execute(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            if (DataContext == null) return;
            var viewModel = (EditFramingSystemViewModel) DataContext;
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument.
            if (viewModel == null) return;
            // The picker is scoped to the framing system's vendor, so without a VendorId no dialog
            // opens.
            if (viewModel.VendorId == null) return;
            var request = new PartsPickerRequest(viewModel.VendorId, PartsPickerMode.CatalogPicker);
            if (viewModel.WindowManager == null)
            {
                throw new NullReferenceException("WindowManager");
            }
            // A null result from the dialog ends the handler without changing any text or the
            // clipboard.
            var part = (FendeVio.Models.Part) viewModel.WindowManager.ShowDialog("PartsPickerView", request);
            if (part == null)
            {
                return;
            }

            // If a TextBox holds keyboard focus after the dialog closes, the picked display part
            // number replaces its text; otherwise the number is copied to the clipboard and a
            // success toast reports it.
            var fe = Keyboard.FocusedElement as TextBox;
            if (fe != null)
            {
                fe.Text = part.DisplayPartNumber;
            }
            else
            {
                viewModel.Toaster.ShowSuccess(part.DisplayPartNumber + " Copied to ClipBoard");
                Clipboard.SetText(part.DisplayPartNumber);
            }
#pragma warning restore CS8604 // Possible null reference argument.
#pragma warning restore CS8602 // Dereference of a possibly null reference.

        }

        private void SwapTabsToComponents(object sender, EventArgs e)
        {
            // Switches by position to the second tab and points help at the components page.
            MainTabControl.SelectedIndex = 1;
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/fs-components.md", "TabSelected"));
        }


        private void TabControl_Selected(object sender, SelectionChangedEventArgs e)
        {
            var tc = sender as TabControl;
            if (tc is null)
                return;
            var selectedTabItem = tc.SelectedItem as TabItem;
            if (selectedTabItem is null)
                return;
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Help switches to the components page only when the selected TabItem's Tag is the
            // string Components; other tabs leave the help context as it was.
            if (selectedTabItem.Tag as string == "Components")
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            {
                _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/fs-components.md", "TabSelected"));
            }
        }

        private void SAO_SelectedItem_Handler(object sender, EventArgs e)
        {
            var viewModel = (EditFramingSystemViewModel)DataContext;

            if (viewModel.FramingSystem is not null)
            {
                // The combo box's DataContext is the stop/adapter option row it belongs to, and
                // that row becomes the framing system's selected option; the cast throws if the
                // row is bound to another type.
                viewModel.FramingSystem.SelectedStopAdapterOption = (StopAdapterOptionViewModel)((FendeVio.UI.Common.Controls.ComboBox)sender).DataContext;
            }
        }

        private void StopAdapterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stopAdapterType = (EnumerationMember)((RadComboBox)sender).SelectedItem;
            // A null selected item leaves the option's current assembly list unchanged.
            if (stopAdapterType is null)
                return;
            var stopAdapterOption = (StopAdapterOptionViewModel)((RadComboBox)sender).DataContext;

            // Types are compared by their string form. For example, a selection whose Value prints
            // as OperableWindowAdapter gets the operable window adapter assemblies, and any other
            // type gets the stop assemblies.
            if (stopAdapterType.Value.ToString() == FendeVio.Models.StopAdapterType.OperableWindowAdapter.ToString())
            {
                // Stop/Adapter type is Operable Window
                // This is the list of Cap Assemblies that should be permissible
                // for selection.
                stopAdapterOption.StopAdapterAssemblyOptions = stopAdapterOption.FramingSystem.OperableWindowAdapterAssemblies;
            }
            else
            {
                // Stop/Adapter type is something other than
                // Operable Window (such as 5/8 Stop or 3/8 Stop)
                // This is the list of Cap Assemblies that should be
                // permissible for selection.
                stopAdapterOption.StopAdapterAssemblyOptions = stopAdapterOption.FramingSystem.StopAssemblies;
            }
#pragma warning restore CS8604 // Possible null reference argument.
        }

        /// <summary>
        /// Checking this box on one option clears ApplyToAllRegularOpenings on every option with a
        /// different Id. Options that share the checked option's Id keep their flag.
        /// </summary>
        private void There_Can_Only_Be_One_All_Lites_Checked(object sender, RoutedEventArgs e)
        {
            var stopAdapterOption = (StopAdapterOptionViewModel)((CheckBox)sender).DataContext;
            var viewModel = (EditFramingSystemViewModel)DataContext;

            // Iterate through the list of possible options.
            if (viewModel.FramingSystem != null)
                // and clear the checked value for anything that isn't the one
                // that has been checked.
                foreach (var thisStopAdapterOption in viewModel.FramingSystem.StopAdapterOptions)
                    if (thisStopAdapterOption.Id != stopAdapterOption.Id)
                        thisStopAdapterOption.ApplyToAllRegularOpenings = false;
        }

        /// <summary>
        /// Works the same way as the regular-openings handler, but for
        /// ApplyToAllOperableWindowOpenings. Only options with a different Id are cleared.
        /// </summary>
        private void There_Can_Only_Be_One_OpWin_Checked(object sender, RoutedEventArgs e)
        {
            var stopAdapterOption = (StopAdapterOptionViewModel)((CheckBox)sender).DataContext;
            var viewModel = (EditFramingSystemViewModel)DataContext;

            // Iterate through the list of possible options.
            if (viewModel.FramingSystem != null)
                // and clear the checked value for anything that isn't the one
                // that has been checked.
                foreach (var thisStopAdapterOption in viewModel.FramingSystem.StopAdapterOptions)
                    if (thisStopAdapterOption.Id != stopAdapterOption.Id)
                        thisStopAdapterOption.ApplyToAllOperableWindowOpenings = false;
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void Button_Click_Docs(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the documentation address to the shell, which opens it in the
            // default browser.
            Process.Start(new ProcessStartInfo()
            {
                FileName = "https://docs.example/docs/16/custom-parts/framing-systems/opening/",
                UseShellExecute = true
            });
        }

        // Selects the full text on double-click.
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox textBox)
                textBox.SelectAll();
        }
    }
}
