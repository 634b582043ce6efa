/*
 * Code-behind for a WPF user control that edits a list of joint configurations. Each configuration
 * holds primary and secondary assembly selections and three part lists. The host supplies the
 * dialog service, option lists, framing system assemblies and a part-adding callback through
 * dependency properties, while the control creates and owns the JointConfigurations collection.
 * Button and combo box handlers find their target configuration from the sender's DataContext,
 * from an ancestor ItemsControl, or by searching the collection, and then change that
 * configuration's observable collections directly. Hovering the help area toggles
 * IsHelpModeActive, which raises PropertyChanged and walks the generated item containers to show
 * or collapse named overlay borders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Assemblies;
using System.Collections.ObjectModel;
using CalvaVex.MVVM.Dialogs;
using Telerik.Windows.Controls;
using FendeVio.Models.Assemblies;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public partial class JointMappingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsHelpModeActive. It starts false, so help mode is off until the
        /// pointer first enters the help area.
        /// </summary>
        private bool _isHelpModeActive;

        /// <summary>
        /// Raised for IsHelpModeActive, a plain CLR property; the dependency properties below
        /// notify through the WPF property system instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. Being virtual, a derived class can add work
        /// around the notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Dialog service supplied by the host, null by default. While it is null,
        /// DeleteJointConfiguration_Click returns at once and no configuration can be removed.
        /// </summary>
        public static readonly DependencyProperty MessageDialogProperty =
            DependencyProperty.Register("MessageDialog",
                typeof(IMessageDialog), typeof(JointMappingView), new PropertyMetadata(null));

        public IMessageDialog MessageDialog
        {
            get { return (IMessageDialog)GetValue(MessageDialogProperty); }
            set { SetValue(MessageDialogProperty, value); }
        }
        
        /// <summary>
        /// Defaults to true, so the control starts expanded unless the host binds or sets false.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool),
                typeof(JointMappingView), new PropertyMetadata(true));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Parts catalogue supplied by the host, null until bound or set.
        /// </summary>
        public static readonly DependencyProperty PartsListProperty =
            DependencyProperty.Register("PartsList", typeof(IEnumerable<Part>),
                typeof(JointMappingView), new PropertyMetadata(null));

        public IEnumerable<Part> PartsList
        {
            get { return (IEnumerable<Part>)GetValue(PartsListProperty); }
            set { SetValue(PartsListProperty, value); }
        }

        /// <summary>
        /// Assembly options for the primary dropdowns, supplied by the host and null until set.
        /// </summary>
        public static readonly DependencyProperty PrimaryAssemblyOptionsProperty =
           DependencyProperty.Register("PrimaryAssemblyOptions", typeof(IEnumerable<AssemblyOption>),
               typeof(JointMappingView), new PropertyMetadata(null));

        public IEnumerable<AssemblyOption> PrimaryAssemblyOptions
        {
            get { return (IEnumerable<AssemblyOption>)GetValue(PrimaryAssemblyOptionsProperty); }
            set { SetValue(PrimaryAssemblyOptionsProperty, value); }
        }

        /// <summary>
        /// Assembly options for the secondary dropdowns. AddJointConfiguration_Click copies this
        /// reference into each new configuration at the moment it is created.
        /// </summary>
        public static readonly DependencyProperty SecondaryAssemblyOptionsProperty =
            DependencyProperty.Register("SecondaryAssemblyOptions", typeof(IEnumerable<AssemblyOption>),
                typeof(JointMappingView), new PropertyMetadata(null));

        public IEnumerable<AssemblyOption> SecondaryAssemblyOptions
        {
            get { return (IEnumerable<AssemblyOption>)GetValue(SecondaryAssemblyOptionsProperty); }
            set { SetValue(SecondaryAssemblyOptionsProperty, value); }
        }


        /// <summary>
        /// Framing system assemblies supplied by the host, registered with a change callback.
        /// GetAssemblyTypeFromName searches this list by name as its last resort.
        /// </summary>
        public static readonly DependencyProperty FramingSystemAssembliesProperty =
           DependencyProperty.Register("FramingSystemAssemblies",
               typeof(IEnumerable<IFramingSystemAssemblyViewModel>),
               typeof(JointMappingView),
               new PropertyMetadata(null, OnFramingSystemAssembliesChanged));

        public IEnumerable<IFramingSystemAssemblyViewModel> FramingSystemAssemblies
        {
            get { return (IEnumerable<IFramingSystemAssemblyViewModel>)GetValue(FramingSystemAssembliesProperty); }
            set { SetValue(FramingSystemAssembliesProperty, value); }
        }

        /// <summary>
        /// Change callback for FramingSystemAssemblies.
        /// </summary>
        private static void OnFramingSystemAssembliesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Callback stored as a dependency property so the host can bind a delegate to it.
        /// TabItem_AddingNewPart forwards part-adding events here.
        /// </summary>
        public static readonly DependencyProperty AddingNewPartHandlerProperty =
            DependencyProperty.Register("AddingNewPartHandler", typeof(Action<object, AddingNewPartEventArgs>),
                typeof(JointMappingView), new PropertyMetadata(null));

        public Action<object, AddingNewPartEventArgs> AddingNewPartHandler
        {
            get { return (Action<object, AddingNewPartEventArgs>)GetValue(AddingNewPartHandlerProperty); }
            set { SetValue(AddingNewPartHandlerProperty, value); }
        }

        /// <summary>
        /// Configurations owned by this control. It is an auto-property without change
        /// notification, so replacing the whole collection is not announced to bindings; adding and
        /// removing items is.
        /// </summary>
        public ObservableCollection<JointConfigurationViewModel> JointConfigurations { get; set; }

        public JointMappingView()
        {
            // Created before InitializeComponent, so the collection already exists when the XAML
            // is loaded and its bindings are resolved.
            JointConfigurations = new ObservableCollection<JointConfigurationViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// True while the pointer is over the help area. Changing it raises PropertyChanged and
        /// refreshes the overlay borders in every generated configuration container.
        /// </summary>
        public bool IsHelpModeActive
        {
            get => _isHelpModeActive;
            set
            {
                // The equality guard skips the notification and the visual-tree walk when repeated
                // mouse events set the same value.
                if (_isHelpModeActive != value)
                {
                    _isHelpModeActive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHelpModeActive)));
                    UpdateHelpOverlayVisibility();
                }
            }
        }

        /// <summary>
        /// Appends an empty configuration. Each collection is newly created, so no two
        /// configurations share a list.
        /// </summary>
        private void AddJointConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Create a new joint configuration and add it to the collection

            var newJointConfig = new JointConfigurationViewModel
            {
                PrimaryAssemblies = new ObservableCollection<AssemblySelectionItem>(),
                SecondaryAssemblies = new ObservableCollection<AssemblySelectionItem>(),
                SsgBridgeParts = new ObservableCollection<AssemblyPartViewModel>(),
                EndPlugParts = new ObservableCollection<AssemblyPartViewModel>(),
                PerJointParts = new ObservableCollection<AssemblyPartViewModel>(),

                SecondaryAssemblyOptions = SecondaryAssemblyOptions
            };

            // Adding to the observable collection is what makes the new configuration appear in
            // the bound items control.
            JointConfigurations.Add(newJointConfig);
        }

        private void DeleteJointConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Without a dialog there is no way to confirm, so the delete is abandoned.
            if (MessageDialog == null) { return; }

            // WarningPrompt returning true is taken as the user's confirmation; any other answer
            // leaves the list unchanged.
            if (MessageDialog.WarningPrompt("Deleting this joint configuration cannot be undone. Are you sure you want to continue?", "Confirm Delete?"))
            {
                // The Delete button sits inside the configuration's item template, so its
                // DataContext is the configuration to remove.
                var configuration = (sender as Button)?.DataContext as JointConfigurationViewModel;

                if (configuration != null)
                {
                    JointConfigurations.Remove(configuration);
                }
            }
        }

        /// <summary>
        /// Adds the configuration's current primary dropdown selection to its PrimaryAssemblies
        /// list and then clears the selection.
        /// </summary>
        private void AddPrimaryAssembly_Click(object sender, RoutedEventArgs e)
        {

            var button = sender as Button;
            // The Add button's DataContext is the configuration that owns the dropdown.
            var configuration = (button?.DataContext as JointConfigurationViewModel);
            if (configuration != null && configuration.SelectedPrimaryAssembly != null)
            {
                // Duplicates are detected by comparing the listed item's Name with the selection's
                // DisplayName. This check runs before the divider check, so a selection whose name
                // is already listed is left selected rather than cleared.
                if (!configuration.PrimaryAssemblies.Any(a => a.Name ==
                        configuration.SelectedPrimaryAssembly.DisplayName))
                {
                    // Check if the assembly is a divider
                    if (configuration.SelectedPrimaryAssembly.AssemblyId == "DIVIDER"
                        || configuration.SelectedPrimaryAssembly.AssemblyId == "HEADER_DIVIDER")
                    {
                        // Reset selection and return without adding
                        configuration.SelectedPrimaryAssembly = null;
                        // Entries with AssemblyId "DIVIDER" or "HEADER_DIVIDER" only separate
                        // groups in the dropdown. They are never added; the selection is cleared
                        // instead.
                        return;
                    }

                    // AssemblyTypes is copied into a new list, so later changes to the option's
                    // list do not reach the added item.
                    var newAssemblySelectionItem = new AssemblySelectionItem
                    {
                        Name = configuration.SelectedPrimaryAssembly.DisplayName,
                        AssemblyId = configuration.SelectedPrimaryAssembly.AssemblyId,
                        AssemblyTypes = new List<AssemblyType>(configuration.SelectedPrimaryAssembly.AssemblyTypes),
                        AssemblyDetails = configuration.SelectedPrimaryAssembly.AssemblyDetails
                    };


                    configuration.PrimaryAssemblies.Add(newAssemblySelectionItem);

                    // Clearing the selection lets the same dropdown be used again for the next
                    // assembly.
                    configuration.SelectedPrimaryAssembly = null;
                }
            }
        }

        /// <summary>
        /// Secondary counterpart of AddPrimaryAssembly_Click, with the same duplicate-by-name
        /// check, divider skip, copy and reset, applied to SecondaryAssemblies.
        /// </summary>
        private void AddSecondaryAssembly_Click(object sender, RoutedEventArgs e)
        {
            // Check if an assembly is selected from the secondary dropdown
            var button = sender as Button;
            // The button's DataContext is the configuration that owns the secondary dropdown.
            var configuration = (button?.DataContext as JointConfigurationViewModel);
            if (configuration != null && configuration.SelectedSecondaryAssembly != null)
            {
                // Only add the selected assembly if it does not already exist in the list
                if (!configuration.SecondaryAssemblies.Any(a => a.Name ==
                        configuration.SelectedSecondaryAssembly.DisplayName))
                {
                    // Divider entries are rejected here in the same way as in the primary
                    // handlers.
                    if (configuration.SelectedSecondaryAssembly.AssemblyId == "DIVIDER"
                        || configuration.SelectedSecondaryAssembly.AssemblyId == "HEADER_DIVIDER")
                    {
                        // Reset selection and return without adding
                        configuration.SelectedSecondaryAssembly = null;
                        return;
                    }
                    // Create a new AssemblySelectionItem from the selected assembly.
                    var newAssemblySelectionItem = new AssemblySelectionItem
                    {
                        Name = configuration.SelectedSecondaryAssembly.DisplayName,
                        AssemblyId = configuration.SelectedSecondaryAssembly.AssemblyId,
                        AssemblyTypes = new List<AssemblyType>(configuration.SelectedSecondaryAssembly.AssemblyTypes),
                        AssemblyDetails = configuration.SelectedSecondaryAssembly.AssemblyDetails
                    };


                    // Add the new item to the SecondaryAssemblies collection.
                    configuration.SecondaryAssemblies.Add(newAssemblySelectionItem);

                    // Reset the selected dropdown value to null so that the placeholder is displayed.
                    configuration.SelectedSecondaryAssembly = null;
                }
            }
        }

        /// <summary>
        /// Adds the primary assembly as soon as the dropdown selection changes, repeating the steps
        /// of AddPrimaryAssembly_Click without an Add button.
        /// </summary>
        private void PrimaryAssemblyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as RadComboBox;
            var configuration = comboBox?.DataContext as JointConfigurationViewModel;
            // Clearing the selection at the end may raise SelectionChanged again. In that call
            // SelectedPrimaryAssembly is null, so this check ends it without adding anything.
            if (configuration != null && configuration.SelectedPrimaryAssembly != null)
            {
                // Only add the selected assembly if it does not already exist in the list
                if (!configuration.PrimaryAssemblies.Any(a => a.Name ==
                        configuration.SelectedPrimaryAssembly.DisplayName))
                {
                    // Check if the assembly is a divider
                    if (configuration.SelectedPrimaryAssembly.AssemblyId == "DIVIDER"
                        || configuration.SelectedPrimaryAssembly.AssemblyId == "HEADER_DIVIDER")
                    {
                        // Reset selection and return without adding
                        configuration.SelectedPrimaryAssembly = null;
                        return;
                    }

                    var newAssemblySelectionItem = new AssemblySelectionItem
                    {
                        Name = configuration.SelectedPrimaryAssembly.DisplayName,
                        AssemblyId = configuration.SelectedPrimaryAssembly.AssemblyId,
                        AssemblyTypes = new List<AssemblyType>(configuration.SelectedPrimaryAssembly.AssemblyTypes),
                        AssemblyDetails = configuration.SelectedPrimaryAssembly.AssemblyDetails
                    };

                    // For example, picking an option with DisplayName "Jambs" when no listed item
                    // has Name "Jambs" adds one item named "Jambs" and then clears the dropdown.
                    configuration.PrimaryAssemblies.Add(newAssemblySelectionItem);

                    configuration.SelectedPrimaryAssembly = null;
                }
            }
        }

        /// <summary>
        /// Selection-driven counterpart for the secondary dropdown, mirroring
        /// PrimaryAssemblyComboBox_SelectionChanged on SecondaryAssemblies and
        /// SelectedSecondaryAssembly.
        /// </summary>
        private void SecondaryAssemblyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Check if an assembly is selected from the secondary dropdown
            var comboBox = sender as RadComboBox;
            var configuration = comboBox?.DataContext as JointConfigurationViewModel;
            // The null selection left by the reset below makes any re-raised SelectionChanged end
            // here.
            if (configuration != null && configuration.SelectedSecondaryAssembly != null)
            {
                // Only add the selected assembly if it does not already exist in the list
                if (!configuration.SecondaryAssemblies.Any(a => a.Name ==
                        configuration.SelectedSecondaryAssembly.DisplayName))
                {
                    // Check if the assembly is a divider
                    if (configuration.SelectedSecondaryAssembly.AssemblyId == "DIVIDER"
                        || configuration.SelectedSecondaryAssembly.AssemblyId == "HEADER_DIVIDER")
                    {
                        // Reset selection and return without adding
                        configuration.SelectedSecondaryAssembly = null;
                        return;
                    }
                    // Create a new AssemblySelectionItem from the selected assembly.
                    var newAssemblySelectionItem = new AssemblySelectionItem
                    {
                        Name = configuration.SelectedSecondaryAssembly.DisplayName,
                        AssemblyId = configuration.SelectedSecondaryAssembly.AssemblyId,
                        AssemblyTypes = new List<AssemblyType>(configuration.SelectedSecondaryAssembly.AssemblyTypes),
                        AssemblyDetails = configuration.SelectedSecondaryAssembly.AssemblyDetails
                    };


                    // Add the new item to the SecondaryAssemblies collection.
                    configuration.SecondaryAssemblies.Add(newAssemblySelectionItem);

                    // Reset the selected dropdown value to null so that the placeholder is displayed.
                    configuration.SelectedSecondaryAssembly = null;
                }
            }
        }

        /// <summary>
        /// Removes one listed primary assembly. The clicked button belongs to the assembly's row,
        /// so the owning configuration has to be found through the visual tree.
        /// </summary>
        private void RemovePrimaryAssembly_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the button that was clicked.
            var button = sender as Button;

            // Retrieve the assembly item from the selected row
            var selectedAssembly = button?.DataContext as AssemblySelectionItem;

            // The row's DataContext is the AssemblySelectionItem, not the configuration.
            if (selectedAssembly != null)
            {
                // Traverse up the visual tree to find the parent ItemsControl
                var parentItemsControl = button.GetParents().OfType<ItemsControl>().FirstOrDefault();
                // The nearest ItemsControl ancestor is the list of assemblies, and its DataContext
                // is expected to be the owning configuration; otherwise nothing is removed.
                if (parentItemsControl != null)
                {
                    // Retrieve the JointConfigurationViewModel that owns the ItemsControl
                    var configuration = parentItemsControl.DataContext as JointConfigurationViewModel;

                    if (configuration != null)
                    {
                        // Remove the assembly from the collection
                        configuration.PrimaryAssemblies.Remove(selectedAssembly);
                    }
                }
            }
        }

        /// <summary>
        /// Secondary counterpart of RemovePrimaryAssembly_Click, using the same ancestor lookup to
        /// reach the owning configuration and removing from SecondaryAssemblies.
        /// </summary>
        private void RemoveSecondaryAssembly_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the button that was clicked.
            var button = sender as Button;

            // Retrieve the assembly item from the selected row
            var selectedAssembly = button?.DataContext as AssemblySelectionItem;

            if (selectedAssembly != null)
            {
                // Traverse up the visual tree to find the parent ItemsControl
                var parentItemsControl = button.GetParents().OfType<ItemsControl>().FirstOrDefault();
                if (parentItemsControl != null)
                {
                    // Retrieve the JointConfigurationViewModel that owns the ItemsControl
                    var configuration = parentItemsControl.DataContext as JointConfigurationViewModel;

                    if (configuration != null)
                    {
                        // Remove the assembly from the collection
                        configuration.SecondaryAssemblies.Remove(selectedAssembly);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a blank part row to the SSG bridge list of the configuration that owns the Add
        /// button.
        /// </summary>
        private void AddSsgBridgePart_Click(object sender, RoutedEventArgs e)
        {
            var configuration = (sender as Button)?.DataContext as JointConfigurationViewModel;

            if (configuration != null)
            {
                configuration.SsgBridgeParts.Add(new AssemblyPartViewModel());
            }
        }

        /// <summary>
        /// Removes a bridge part row. The button's DataContext is the part, so the owner is found
        /// by searching every configuration.
        /// </summary>
        private void RemoveSsgBridgePart_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var part = button?.DataContext as AssemblyPartViewModel;
            // The first configuration whose SsgBridgeParts contains this part instance is taken as
            // its owner. If none contains it, nothing is removed.
            var configuration = JointConfigurations.FirstOrDefault(c => c.SsgBridgeParts.Contains(part));

            if (configuration != null)
            {
                configuration.SsgBridgeParts.Remove(part);
            }
        }

        /// <summary>
        /// Appends a blank part row to the end plug list of the configuration that owns the button.
        /// </summary>
        private void AddEndPlugPart_Click(object sender, RoutedEventArgs e)
        {
            var configuration = (sender as Button)?.DataContext as JointConfigurationViewModel;

            if (configuration != null)
            {
                configuration.EndPlugParts.Add(new AssemblyPartViewModel());
            }
        }

        /// <summary>
        /// Removes an end plug part row, locating its owner by searching every configuration for
        /// the part instance.
        /// </summary>
        private void RemoveEndPlugPart_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var part = button?.DataContext as AssemblyPartViewModel;
            var configuration = JointConfigurations.FirstOrDefault(c => c.EndPlugParts.Contains(part));

            if (configuration != null)
            {
                configuration.EndPlugParts.Remove(part);
            }
        }

        /// <summary>
        /// Appends a blank part row to the per-joint list of the configuration that owns the
        /// button.
        /// </summary>
        private void AddPerJointPart_Click(object sender, RoutedEventArgs e)
        {
            var configuration = (sender as Button)?.DataContext as JointConfigurationViewModel;

            if (configuration != null)
            {
                configuration.PerJointParts.Add(new AssemblyPartViewModel());
            }
        }

        /// <summary>
        /// Removes a per-joint part row, locating its owner by searching every configuration for
        /// the part instance.
        /// </summary>
        private void RemovePerJointPart_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var part = button?.DataContext as AssemblyPartViewModel;
            var configuration = JointConfigurations.FirstOrDefault(c => c.PerJointParts.Contains(part));

            if (configuration != null)
            {
                configuration.PerJointParts.Remove(part);
            }
        }

        /// <summary>
        /// Forwards a part-adding request to AddingNewPartHandler with the original sender and
        /// arguments. If no handler is set, the request is dropped.
        /// </summary>
        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            // Pass the event to any higher-level handler so the menu can open
            if (AddingNewPartHandler != null)
            {
                AddingNewPartHandler(sender, e);
            }
        }

        // When the TextBox gets keyboard focus (e.g. tabbing through the UI), select all its text.
        private void QuantityTextBox_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text on keyboard focus means typing replaces the quantity instead
            // of appending to it.
            if (sender is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        // When the mouse is captured (i.e. when clicking), select all text.
        private void QuantityTextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // A mouse click also places the caret, so selecting all on mouse capture keeps the
            // whole quantity selected after a click.
            if (sender is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Maps an assembly name to an AssemblyType through ordered checks. Names starting with
        /// "All " or "Intermediate " are tested for "Vertical", then "Horizontal", then "Jamb", so
        /// "All Horizontal Jambs" maps to IntermediateHorizontals. Three exact, case-sensitive
        /// names come next, then a lookup by name in FramingSystemAssemblies, and finally None. A
        /// null name throws at the first StartsWith.
        /// </summary>
        private AssemblyType GetAssemblyTypeFromName(string assemblyName)
        {
            // Check for "All" or "Intermediate" verticals and horizontals
            if (assemblyName.StartsWith("All ") || assemblyName.StartsWith("Intermediate "))
            {
                // A prefixed name containing none of the three words, such as "All Panels", does
                // not return here and falls through to the later checks.
                if (assemblyName.Contains("Vertical"))
                    return AssemblyType.IntermediateVerticals;
                else if (assemblyName.Contains("Horizontal"))
                    return AssemblyType.IntermediateHorizontals;
                else if (assemblyName.Contains("Jamb"))
                    return AssemblyType.Jambs;
            }

            // If the selected assembly is "Captured Horizontals", return AssemblyType.IntermediateHorizontals
            if (assemblyName == "Captured Horizontals")
            {
                return AssemblyType.IntermediateHorizontals;
            }

            // If the selected assembly is "Captured Verticals", return AssemblyType.IntermediateVerticals
            if (assemblyName == "Captured Verticals")
            {
                return AssemblyType.IntermediateVerticals;
            }

            // Return appropriate AssemblyType for Jambs
            if (assemblyName == "Jambs")
            {
                return AssemblyType.Jambs;
            }

            // Attempt to find the assembly type in the framing system assemblies list
            if (FramingSystemAssemblies != null)
            {
                // The first framing system assembly with exactly this name wins, so duplicate
                // names resolve to the earliest entry.
                var assembly = FramingSystemAssemblies.FirstOrDefault(a => a.Name == assemblyName);
                if (assembly != null)
                {
                    return assembly.Type;
                }
            }

            // Return None if no matching type is found
            return AssemblyType.None;
        }

        /// <summary>
        /// Entering the help area turns help mode on, which shows the overlays.
        /// </summary>
        private void JointConfigurationHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            IsHelpModeActive = true;
        }

        /// <summary>
        /// Leaving the help area turns help mode off, which collapses the overlays.
        /// </summary>
        private void JointConfigurationHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            IsHelpModeActive = false;
        }

        /// <summary>
        /// Shows or collapses the five named help overlay borders in every configuration container
        /// to match IsHelpModeActive.
        /// </summary>
        private void UpdateHelpOverlayVisibility()
        {
            // Find the items control holding the joint configurations
            var itemsControl = FindName("JointConfigurationsItemsControl") as ItemsControl;
            // If the named items control is not present, there are no containers to update.
            if (itemsControl == null) return;

            foreach (var item in itemsControl.Items)
            {
                // ContainerFromItem returns null for items whose container has not been generated
                // yet, and those items are skipped.
                var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container != null)
                {
                    // Each overlay is looked up by name inside this container's visual tree. A
                    // missing or non-Border element is ignored by the null checks below.
                    var primaryOverlay = FindChildByName(container, "PrimaryAssemblyDropdownHelpOverlay") as Border;
                    var secondaryOverlay = FindChildByName(container, "SecondaryAssemblyDropdownHelpOverlay") as Border;
                    var partsListOverlay = FindChildByName(container, "PartsListHelpOverlay") as Border;
                    var endPlugOverlay = FindChildByName(container, "EndPlugPartsHelpOverlay") as Border;
                    var bridgeOverlay = FindChildByName(container, "SsgBridgePartsHelpOverlay") as Border;

                    // Collapsed rather than Hidden, so inactive overlays take up no layout space.
                    if (IsHelpModeActive)
                    {
                        if (primaryOverlay != null) primaryOverlay.Visibility = Visibility.Visible;
                        if (secondaryOverlay != null) secondaryOverlay.Visibility = Visibility.Visible;
                        if (partsListOverlay != null) partsListOverlay.Visibility = Visibility.Visible;
                        if (endPlugOverlay != null) endPlugOverlay.Visibility = Visibility.Visible;
                        if (bridgeOverlay != null) bridgeOverlay.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (primaryOverlay != null) primaryOverlay.Visibility = Visibility.Collapsed;
                        if (secondaryOverlay != null) secondaryOverlay.Visibility = Visibility.Collapsed;
                        if (partsListOverlay != null) partsListOverlay.Visibility = Visibility.Collapsed;
                        if (endPlugOverlay != null) endPlugOverlay.Visibility = Visibility.Collapsed;
                        if (bridgeOverlay != null) bridgeOverlay.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        // Helper method to find child elements by name
        private FrameworkElement FindChildByName(DependencyObject parent, string name)
        {
            // Recursion ends at a null parent or at a leaf with no children.
            if (parent == null) return null;

            // Depth-first, pre-order search: each child is tested before its own subtree, and
            // siblings are visited in visual order.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // The first element whose Name matches exactly is returned, even if later siblings
                // or deeper elements share the name.
                if (child is FrameworkElement element && element.Name == name)
                    return element;

                // The match is sought in this child's subtree before moving to the next sibling.
                var result = FindChildByName(child, name);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
