using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Prism.Commands;
using Telerik.Windows.Controls;
using FendeVio.Models;
using FendeVio.Modules.Main.Controls;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Interaction logic for AssemblyQuickView.xaml
    /// </summary>
    public partial class AssemblyQuickView : UserControl
    {
        public AssemblyQuickView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the header value.
        /// </summary>
        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(AssemblyQuickView), new PropertyMetadata(default(string)));

        /// <summary>
        /// Gets or sets the <see cref="IAssemblyViewModel"/> value.
        /// </summary>
        public IAssemblyViewModel Assembly
        {
            get => (IAssemblyViewModel) GetValue(AssemblyProperty);
            set => SetValue(AssemblyProperty, value);
        }
        /// <summary>
        /// Identifies the <see cref="Assembly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AssemblyProperty = DependencyProperty.Register(nameof(Assembly), typeof(IAssemblyViewModel), typeof(AssemblyQuickView), new PropertyMetadata(null, OnAssemblyChanged));

        /// <summary>
        /// Occurs when the <see cref="Assembly"/> changed.
        /// </summary>
        private static void OnAssemblyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The member column is looked up by name, so until it exists this handler does nothing
            // and the column keeps its XAML default.
            var view = (AssemblyQuickView) d;
            if (view.PART_MemberColumn == null)
                return;

            // Door leaf assemblies hide the member column; any other assembly, or null, shows it
            // again.
            view.PART_MemberColumn.Visibility = e.NewValue is DoorLeafAssemblyViewModel ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets the OpenEditViewCommand command value.
        /// </summary>
        public ICommand OpenEditViewCommand
        {
            get => (ICommand) GetValue(OpenEditViewCommandProperty);
            set => SetValue(OpenEditViewCommandProperty, value);
        }
        /// <summary>
        /// Identifies the <see cref="OpenEditViewCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OpenEditViewCommandProperty = DependencyProperty.Register(nameof(OpenEditViewCommand), typeof(ICommand), typeof(AssemblyQuickView), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Gets or sets the AssignNewAssemblyCommand command value.
        /// </summary>
        public ICommand AssignNewAssemblyCommand
        {
            get => (ICommand) GetValue(AssignNewAssemblyCommandProperty);
            set => SetValue(AssignNewAssemblyCommandProperty, value);
        }
        /// <summary>
        /// Identifies the <see cref="AssignNewAssemblyCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AssignNewAssemblyCommandProperty = DependencyProperty.Register(nameof(AssignNewAssemblyCommand), typeof(ICommand), typeof(AssemblyQuickView), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Gets or sets the AssemblyType value.
        /// </summary>
        public AssemblyType AssemblyType
        {
            get => (AssemblyType) GetValue(AssemblyTypeProperty);
            set => SetValue(AssemblyTypeProperty, value);
        }
        /// <summary>
        /// Identifies the <see cref="AssemblyType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AssemblyTypeProperty = DependencyProperty.Register(nameof(AssemblyType), typeof(AssemblyType), typeof(AssemblyQuickView), new PropertyMetadata(default(AssemblyType)));

        /// <summary>
        /// Gets or sets the command to invoke to set an assembly as the default.
        /// </summary>
        public DelegateCommand<IAssemblyViewModel> SetDefaultAssemblyCommand
        {
            get => (DelegateCommand<IAssemblyViewModel>) GetValue(SetDefaultAssemblyCommandProperty);
            set => SetValue(SetDefaultAssemblyCommandProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="SetDefaultAssemblyCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SetDefaultAssemblyCommandProperty = DependencyProperty.Register(nameof(SetDefaultAssemblyCommand), typeof(DelegateCommand<IAssemblyViewModel>), typeof(AssemblyQuickView), new PropertyMetadata(default(DelegateCommand<IAssemblyViewModel>)));

        private void IsDefault_Checked(object sender, RoutedEventArgs e)
        {
            // Passes the current Assembly, which may be null; with no command bound, checking the
            // box has no effect.
            SetDefaultAssemblyCommand?.Execute(Assembly);
        }

        /// <summary>
        /// Gets or sets the collection of Parts used to populate the Part Number suggestion list (typically from the Framing System).
        /// </summary>
        public IEnumerable<Part> Parts
        {
            get => (IEnumerable<Part>) GetValue(PartsProperty);
            set => SetValue(PartsProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Parts"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PartsProperty = DependencyProperty.Register(nameof(Parts), typeof(IEnumerable<Part>), typeof(AssemblyQuickView), new FrameworkPropertyMetadata(null, OnPartsPropertyChanged));

        /// <summary>
        /// Gets or sets the FinishesById value.
        /// </summary>
        public IReadOnlyDictionary<string, Finish> FinishesById
        {
            get => (IReadOnlyDictionary<string, Finish>) GetValue(FinishesByIdProperty);
            set => SetValue(FinishesByIdProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="FinishesById"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FinishesByIdProperty = PartAutoCompleteBox.FinishesByIdProperty.AddOwner(typeof(AssemblyQuickView),
            new FrameworkPropertyMetadata(null, OnPartsPropertyChanged));

        /// <summary>
        /// Occurs when the <see cref="Parts"/> dependency property is changed.
        /// </summary>
        private static void OnPartsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AssemblyQuickView) d).RefreshDataGrid();
        }

        /// <summary>
        /// Refreshes the data grid.
        /// </summary>
        public void RefreshDataGrid()
        {
            // Assign to the data grid part numbers for column suggestion.
            PART_PartNumberColumn.SetValue(PartNumberDataGridColumn.ItemsSourceProperty, GetValue(PartsProperty));
            // Both Parts and FinishesById route here, so the column always receives the latest
            // pair of values together, whichever of the two changed.
            PART_PartNumberColumn.SetValue(PartNumberDataGridColumn.FinishesByIdProperty, GetValue(FinishesByIdProperty));
        }

        /// <summary>
        /// Gets or sets the Vendor value.
        /// </summary>
        public Vendor Vendor
        {
            get => (Vendor) GetValue(VendorProperty);
            set => SetValue(VendorProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Vendor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VendorProperty = DependencyProperty.Register(nameof(Vendor), typeof(Vendor),
            typeof(AssemblyQuickView), new PropertyMetadata(default(Vendor)));

        /// <summary>
        /// Gets or sets the IsFraction value.
        /// </summary>
        public bool IsFraction
        {
            get => (bool) GetValue(IsFractionProperty);
            set => SetValue(IsFractionProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsFraction"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFractionProperty = DependencyProperty.Register(nameof(IsFraction), typeof(bool),
            typeof(AssemblyQuickView), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Gets or sets the ShowReveal value.
        /// </summary>
        public bool? ShowReveal
        {
            // The property is registered as bool, so the getter unboxes to bool and the nullable
            // setter should only be given true or false.
            get => (bool) GetValue(ShowRevealProperty);
            set => SetValue(ShowRevealProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ShowReveal"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRevealProperty = DependencyProperty.Register(nameof(ShowReveal), typeof(bool),
            typeof(AssemblyQuickView), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Indicates if the framing system assembly view mode.
        /// </summary>
        public bool IsFramingSystemView => Assembly?.IsFramingSystemAssembly ?? false;

        private void Delete_Part_Click(object sender, RoutedEventArgs e)
        {
            // Commit changes before deletion to avoid losing changes
            MainDataGrid.CommitEdit();

            // The row's view model is taken from the clicked element's DataContext; any other
            // sender or context is ignored.
            if (!(sender is FrameworkElement senderControl)) return;
            if (!(senderControl.DataContext is AssemblyPartViewModel assemblyPartViewModel)) return;
            // Removal goes through the assembly's part collection, so the grid updates from the
            // collection change rather than being edited directly.
            Assembly?.AssemblyParts.Remove(assemblyPartViewModel);
        }

    }
}
